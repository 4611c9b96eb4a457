using System.Diagnostics;

//Utils
namespace JumpTrack.Core
{

    public static class Utils
    {
        // --------------------------------------------------
        /// <summary>
        /// Used to log events to Application Event Log
        /// </summary>
        /// <param name="Event">Object to be logged in event viewer</param>
        /// <param name="et">Type of event i.e. Information, Error, Warning</param>
        public static void LogEvent(string Event, EventLogEntryType et)
        {
            // Creating an event source needs administrative rights; without them this call throws
            // on first use.
            if (!EventLog.SourceExists("JumpTrack Event"))
            {
                EventLog.CreateEventSource("JumpTrack Event", "Application");
            }

            // Any exception here reaches the caller, including the catch blocks in Database.
            EventLog.WriteEntry("JumpTrack Event", Event, et);


        }
    }
}
