using System;
using System.CodeDom.Compiler;
using System.ServiceProcess;
using JumpTrack.Core;


namespace JumpTrackUpdate
{
    static class Program
    {

        static void Main()
        {
            // Set before the service starts, so the unhandled-exception handler can include the
            // install directory in its log entry.
            JumpTrackUpdateStatus.ApplicationPath = AppDomain.CurrentDomain.BaseDirectory;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            ServiceBase.Run(new JumpTrackUpdateStatus());
        }

        /// <summary>
        /// When unhandled exceptions are raised, we need to log something as the effect usually is that
        /// the service silently ceases to exist.  This event allows us to do this.
        /// </summary>
        /// <param name="sender">The instance of AppDomain raising the event.</param>
        /// <param name="e">The event data.</param>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            // Logging here does not stop the process from ending; on this runtime an unhandled
            // exception still terminates the service.
            JumpTrack.Core.Log.Error("Update Order", "Program.cs", ex.Message + " " + ex.StackTrace, JumpTrackUpdateStatus.ApplicationPath, 0);
        }
    }
}
