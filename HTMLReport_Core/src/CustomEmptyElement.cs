namespace HTMLReport_Core
{
    /// <summary>
    /// Can build a custom empty element
    /// </summary>
    public class CustomEmptyElement : EmptyElement
    {
        private string Tag;
        /// <summary>
        /// Whatever tag is given becomes the XML name, so an invalid tag fails only when the page
        /// is built.
        /// </summary>
        protected override string Name => Tag;

        /// <param name="psTag">the tag of the element</param>
        public CustomEmptyElement(string psTag)
            => Tag = psTag;
    }
}
