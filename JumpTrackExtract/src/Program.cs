/*
 * Entry point that records the install directory, hooks process-wide logging of unhandled
 * exceptions and hands a JumpTrackSendManifest to the service controller to run.
 */
using System;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.Diagnostics;
using System.ServiceProcess;
using JumpTrack.Core;


namespace JumpTrackExtract
{
    internal static class Program
    {

        private static void Main()
        {
            JumpTrackSendManifest.ApplicationPath = AppDomain.CurrentDomain.BaseDirectory;
            // The handler only logs; it does not keep the process from ending.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            ServiceBase.Run(new JumpTrackSendManifest());
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            Log.Error("Submit to JumpTrack", "Program.cs", ex.Message + " " + ex.StackTrace, JumpTrackSendManifest.ApplicationPath, 0);
        }

    }
}
