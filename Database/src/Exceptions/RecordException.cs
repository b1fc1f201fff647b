/*
 * Reports a record whose value count differs from the expected one, with four overloads for lists
 * and arrays of objects or strings. Each builds the same message and fixes the priority at 99.
 */
using System;
using System.Collections.Generic;

namespace Database.Exceptions
{
    public class RecordException : DBException
    {
        /// <summary>
        /// For a record of "a" and "b" with expectedLength 3, the message reads: Could not write
        /// Record: 'a;b'. Given 2 values, expected 3.
        /// </summary>
        public RecordException(List<object> record, int expectedLength, Exception innerException = null) : 
            base($"Could not write Record: '{string.Join(";",record)}'. Given {record.Count} values, expected {expectedLength}", 99, innerException)
        {
        }

        public RecordException(List<string> record, int expectedLength, Exception innerException = null) :
            base($"Could not write Record: '{string.Join(";", record)}'. Given {record.Count} values, expected {expectedLength}", 99, innerException)
        {
        }

        public RecordException(object[] record, int expectedLength, Exception innerException = null) :
            base($"Could not write Record: '{string.Join(";", record)}'. Given {record.Length} values, expected {expectedLength}", 99, innerException)
        {
        }

        public RecordException(string[] record, int expectedLength, Exception innerException = null) :
            base($"Could not write Record: '{string.Join(";", record)}'. Given {record.Length} values, expected {expectedLength}", 99, innerException)
        {
        }
    }
}
