namespace HTMLReport_Core
{
    /// <summary>
    ///     Caption-Element
    /// </summary>
    public class Caption : BaseText
    {
        /// <summary>
        ///     Html-Tag-Name
        /// </summary>
        protected override string Name
        {
            // Renders as a caption tag; content and inserts are handled by BaseText.
            get { return "caption"; }
        }

        /// <summary>
        ///     The Constructor
        /// </summary>
        /// <param name="psValue">
        ///     Initial Content
        /// </param>
        public Caption(string psValue) : base(psValue) { }
    }
}
