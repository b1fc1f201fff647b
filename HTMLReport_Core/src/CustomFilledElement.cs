namespace HTMLReport_Core
{
    /// <summary>
    /// Represents a custom filled element with a given tag
    /// </summary>
    public class CustomFilledElement : FilledElement
    {
        private string Tag;
        /// <summary>
        /// The tag is used as the XML name, so an invalid one throws only at build time.
        /// </summary>
        protected override string Name => Tag;

        /// <param name="psTag">tag of the element</param>
        public CustomFilledElement(string psTag)
            => Tag = psTag;
    }
}
