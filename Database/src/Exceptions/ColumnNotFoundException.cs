/*
 * Signals a lookup of a column name that the named table lacks, keeping both names as public
 * fields beside a message that quotes them; priority defaults to 100.
 */
using System;

namespace Database.Exceptions
{
    public class ColumnNotFoundException : DBException
    {
        public string ColumnName;
        public string TableName;

        public ColumnNotFoundException(string columnName, string tableName, int priority = 100, Exception innerException = null) :
            base($"Column with name '{columnName}' does not exist in Table '{tableName}'", priority, innerException)
        {
            ColumnName = columnName;
            TableName = tableName;
        }
    }
}
