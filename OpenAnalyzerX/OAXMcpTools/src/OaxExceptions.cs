using System;

namespace OAXMcpTools
{
    /// <summary>
    /// A tool call named something that does not fit (a node that is gone, a missing argument). The
    /// message goes to the client as the error of the call.
    /// </summary>
    public class OaxArgumentException : Exception
    {
        public OaxArgumentException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The instance cannot answer right now. The hint tells the client what to do about it.
    /// </summary>
    public class OaxUnavailableException : Exception
    {
        public string Hint { get; }

        public OaxUnavailableException(string message, string hint) : base(message)
        {
            Hint = hint;
        }
    }

    /// <summary>
    /// The run-through mode stopped this step. The hint tells the client how to go on.
    /// </summary>
    public class OaxRunThroughStoppedException : Exception
    {
        public string Hint { get; }

        public OaxRunThroughStoppedException(string message, string hint) : base(message)
        {
            Hint = hint;
        }
    }
}
