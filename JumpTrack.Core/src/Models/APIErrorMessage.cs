/*
 * Holds an error code and its message as two settable strings.
 */
namespace JumpTrack.Core.Models
{
    public class APIErrorMessage
    {
        public string code { get; set; }
        public string message { get; set; }

    }
}
