/*
 * Carries one log row's fields from Log.BuildLogEntry to Log.CreateLogEntry, which sends each as a
 * stored-procedure parameter.
 */
namespace JumpTrack.Core.Models
{
    internal class LogEntry
    {
        public string logType { get; set; }

        public string logEvent { get; set; }

        public string logSource { get; set; }

        public string message1 { get; set; }

        public string message2 { get; set; }

        public string JTVersion { get; set; }
        
        public int APILogID { get; set; }
    }
}
