namespace Database.TableOperations
{
    /// <summary>
    /// ToTable in derived types runs PreProcess, Process and PostProcess, then builds the new
    /// table.
    /// </summary>
    public abstract class TableOperation
    {
        /// <summary>
        /// Joins the values of a multi-column key (joins, grouping); a control character, so values
        /// of two columns never match across their border.
        /// </summary>
        protected const char KeySeparator = '\u001F';

        public TableHandler Table { get; protected set; }

        protected string[] SelectedColumns;

        protected TableOperation(TableHandler table, string[] selectedColumns)
        {
            Table = table;
            SelectedColumns = selectedColumns;
        }

        public abstract TableHandler ToTable(string newTableName);

        protected abstract void PreProcess();
        protected abstract void Process();
        protected abstract void PostProcess();
    }
}
