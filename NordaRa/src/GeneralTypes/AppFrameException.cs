using System;

namespace NordaRa.GeneralTypes
{
    /// <summary>
    /// Error of the framework start and the licence checks. Hint names what the user can check,
    /// e.g. the file concerned.
    /// </summary>
    public class AppFrameException : Exception
    {
        public string Hint { get; }

        public AppFrameException(string message) : base(message)
        {
        }

        public AppFrameException(string message, string hint) : base(message)
        {
            Hint = hint;
        }

        public AppFrameException(string message, string hint, Exception innerException) : base(message, innerException)
        {
            Hint = hint;
        }
    }
}
