/*
 * Holds a nested exception type for unsupported types that only passes its message on to
 * Exception.
 */
using System;

namespace ApplicationLogic.DatabaseWrapper.DBExceptions
{
    public class Exceptions
    {

        public class UnsupportedTypeException : Exception
        {
            public UnsupportedTypeException(string message) : base(message)
            {

            }
        }
    }

}
