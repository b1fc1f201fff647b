using System;
using Database.Columns;

namespace Database.Exceptions
{
    /// <summary>
    /// A value could not be written to a column; Position is the number of values the column had
    /// written before it.
    /// </summary>
    public class WriteException : DBException
    {
        public object Value;
        public string ColumnName;
        public int Position;

        public WriteException(object value, BaseColumnHandler column, int position, Exception innerException = null) :
            base($"Could not write value '{value}' at position {position} to Column '{column?.Name}'", 100, innerException)
        {
            Value = value;
            ColumnName = column?.Name;
            Position = position;
        }
    }
}
