/*
 * Signals a column name that already exists; the message names only the column, while the table
 * name is kept in a field. Priority defaults to 100.
 */
using System;

namespace Database.Exceptions
{
    public class DuplicateColumnException : DBException
    {
        public string ColumnName;
        public string TableName;

        public DuplicateColumnException(string columnName, string tableName, int priority = 100, Exception innerException = null) :
            base($"Column {columnName} already exists", priority, innerException)
        {
            ColumnName = columnName;
            TableName = tableName;
        }
    }
}
