namespace HTMLReport_Core
{
    /// <summary>
    /// Connected to the HTML-Element, gives the Website-Metadata
    /// </summary>
    public class Head : FilledElement
    {
        public Head() { }

        protected override string Name => "head";
    }
}
