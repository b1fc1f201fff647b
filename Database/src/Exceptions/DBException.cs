/*
 * Root database exception that adds an integer Priority, defaulting to 100, to a message and an
 * optional inner exception.
 */
using System;

namespace Database.Exceptions
{
    public class DBException : Exception
    {
        public int Priority { get; protected set; }

        public DBException(string message, int priority = 100, Exception innerException = null) : base(message, innerException)
        {
            Priority = priority;
        }
    }
}
