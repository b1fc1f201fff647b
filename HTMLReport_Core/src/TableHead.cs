namespace HTMLReport_Core
{
    /// <summary>
    /// This will be reached, when any row will be added to a table as a header, so it cannot be maintained but the table functions must be used
    /// </summary>
    public class TableHead : FilledElement
    {
        protected override string Name => "thead";

        internal TableHead()
        {
        }
    }
}
