namespace HTMLReport_Core
{
    /// <summary>
    /// interal use
    /// </summary>
    internal class Col : EmptyElement
    {
        public Col() { }
        protected override string Name => "col";
    }
}
