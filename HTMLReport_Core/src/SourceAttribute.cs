namespace HTMLReport_Core
{
    /// <summary>
    /// For internal use, as this attribute represents a Source for other HTML-Attributes.
    /// </summary>
    public class SourceAttribute : ResourceAttribute
    {
        /// <summary>
        /// The value becomes "./" plus the file name, and the file is copied next to the page on
        /// build.
        /// </summary>
        public SourceAttribute(string psFile)
            : base("src", psFile) { }   // call the base Class with the name "src"
    }
}
