/*
 * Writes two kinds of records to the database through stored procedures: API call records, and
 * general log entries tagged with a level, event, source, two messages, the library version and an
 * optional API record ID. API links the two by inserting the API record first and passing its
 * returned ID into the log entry. Every write goes through Database.ExecuteProc, which only logs
 * failures, so a failed write does not stop the caller.
 */
using JumpTrack.Core.Models;
using System;
using System.Data;
using System.Data.SqlClient;

namespace JumpTrack.Core
{
    public class Log
    {
        internal static void CreateLogEntry(LogEntry log)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandTimeout = 120;
            // Strings longer than the given sizes are cut rather than rejected; the two messages
            // may hold up to 3000 characters.
            Database.ProcCommand.AddParam("@LogType", log.logType, ParameterDirection.Input, 100, cmd);
            Database.ProcCommand.AddParam("@LogEvent", log.logEvent, ParameterDirection.Input, 100, cmd);
            Database.ProcCommand.AddParam("@LogSource", log.logSource, ParameterDirection.Input, 100, cmd);
            Database.ProcCommand.AddParam("@LogMessage1", log.message1, ParameterDirection.Input, 3000, cmd);
            Database.ProcCommand.AddParam("@LogMessage2", log.message2, ParameterDirection.Input, 3000, cmd);
            Database.ProcCommand.AddParam("@JTVersion", log.JTVersion, ParameterDirection.Input, 32, cmd);
            // An ID of 0 is passed when no API record is linked.
            Database.ProcCommand.AddParam("@APILogID", log.APILogID, ParameterDirection.Input, cmd);
            Database.ExecuteProc("_jumpTrack.cujumpTrackInsertIntegrateLog", cmd);
        }

        public static int InsertAPI_Log(string source, string URL, string method, string statusCode, string statusText, string body, string responseText, string errorMessage)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandTimeout = 120;

            Database.ProcCommand.ResetCommand(cmd);
            Database.ProcCommand.AddParam("@Source", source, ParameterDirection.Input, 4000, cmd);
            Database.ProcCommand.AddParam("@Url", URL, ParameterDirection.Input, 8000, cmd);
            Database.ProcCommand.AddParam("@Method", method, ParameterDirection.Input, 16, cmd);
            Database.ProcCommand.AddParam("@StatusCode", statusCode, ParameterDirection.Input, 32, cmd);
            Database.ProcCommand.AddParam("@StatusText", statusText, ParameterDirection.Input, 128, cmd);
            // Size -1 sends Body and ResponseText as NVARCHAR(MAX) with no cut, while the other
            // fields are cut to their sizes.
            Database.ProcCommand.AddParam("@Body", body, ParameterDirection.Input, -1, cmd);
            Database.ProcCommand.AddParam("@ResponseText", responseText, ParameterDirection.Input, -1, cmd);
            Database.ProcCommand.AddParam("@ErrorMessage", errorMessage, ParameterDirection.Input, 4000, cmd);
            Database.ProcCommand.AddParam("@APILogID", ParameterDirection.Output, cmd);
            Database.ExecuteProc("_jumpTrack.InsertAPI_Log", cmd);
            // Reads the ID the procedure assigned through the output parameter; Convert.ToInt32
            // turns a null value into 0.
            return Convert.ToInt32(Database.ProcCommand.GetOutParamValue("@APILogID", cmd));
        }

        //This function logs the API call by storing information in the APIIntegrateLog and 
        //also creates a JumpTrack Log Entry
        public static int API(string APISource, string URL, string method, string statusCode, string statusText, string body, string responseText, string errorMessage = "")
        {
            int apilogid = InsertAPI_Log(APISource, URL, method, statusCode, statusText, body, responseText, errorMessage);
            // statusText fills both message fields, and the entry records Configs.Version and the
            // new API record ID.
            CreateLogEntry(BuildLogEntry("info", "Insert API Log", APISource, statusText, statusText, Configs.Version, apilogid));
            return apilogid;
        }

        //This function logs an Error State to JumpTrackIntegrateLog database table
        public static void Error(string logEvent, string source, string msg1, string msg2, int APILogID)
        {
            CreateLogEntry(BuildLogEntry("Error", logEvent, source, msg1, msg2, Configs.Version, APILogID));
        }

        ///This function logs an Info State to JumpTrackIntegrateLog database table
        public static void Info(string logEvent, string source, string msg1, string msg2, int APILogID)
        {
            // Error and Info differ only in the level text they store.
            CreateLogEntry(BuildLogEntry("Info", logEvent, source, msg1, msg2, Configs.Version, APILogID));
        }

        /// <summary>
        /// Copies its arguments into a LogEntry unchanged.
        /// </summary>
        internal static LogEntry BuildLogEntry(string logType, string logEvent, string logSource, string message1, string message2, string JTVersion, int APILogID)
        {
            return new LogEntry()
            {
                logType = logType,
                logEvent = logEvent,
                logSource = logSource,
                message1 = message1,
                message2 = message2,
                JTVersion = JTVersion,
                APILogID = APILogID

            };
        }
    }
}
