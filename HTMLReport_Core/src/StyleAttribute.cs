namespace HTMLReport_Core
{
    /// <summary>
    /// Reprents a Style, should be assoiated with a BaseHtmlElement
    /// </summary>
    public class StyleAttribute : BaseHtmlAttribute
    {
        /// <summary>
        /// The value is passed through as raw CSS text.
        /// </summary>
        public StyleAttribute(string psValue)
            : base("style", psValue) { }     // call the base class with the attribute "style"
    }
}
