namespace HTMLReport_Core
{
    /// <summary>
    /// Is used, when a header is added, and the table functions must be used to maintain this object
    /// </summary>
    public class TableRow : FilledElement
    {
        /// <summary>
        /// Rows hold td or th cells added by Table.
        /// </summary>
        protected override string Name => "tr";

        internal TableRow()
        {
        }
    }
}
