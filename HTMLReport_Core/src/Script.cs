namespace HTMLReport_Core
{
    /// <summary>
    /// Represents a script/function
    /// </summary>
    public class Script : FilledElement
    {
        public Script() { }

        /// <summary>
        /// Content comes only from added child elements.
        /// </summary>
        protected override string Name => "script";
    }
}
