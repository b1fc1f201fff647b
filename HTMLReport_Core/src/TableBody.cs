namespace HTMLReport_Core
{
    /// <summary>
    /// This will be reached, when a row will be added to a table, so it cannot be maintained but the tables functions must be used
    /// </summary>
    public class TableBody : FilledElement
    {
        protected override string Name => "tbody";

        internal TableBody()
        {
        }
    }
}
