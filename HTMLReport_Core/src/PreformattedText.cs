namespace HTMLReport_Core
{
    /// <summary>
    ///     Preformatted Text-Element (pre)
    /// </summary>
    public class PreformattedText : BaseText
    {
        /// <summary>
        ///     The Html-Tag-Name
        /// </summary>
        protected override string Name
        {
            // Renders as pre; the content is emitted as text nodes, so whitespace is passed
            // through unchanged.
            get { return "pre"; }
        }

        /// <summary>
        ///     The Constructor
        /// </summary>
        /// <param name="psVal">
        ///     Initial Content
        /// </param>
        public PreformattedText(string psVal) : base(psVal) { }
    }
}
