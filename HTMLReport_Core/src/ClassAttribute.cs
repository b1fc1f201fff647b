namespace HTMLReport_Core
{
    /// <summary>
    /// Represents a Class, can be associated with a BaseHtmlElement
    /// </summary>
    public class ClassAttribute : BaseHtmlAttribute
    {
        /// <summary>
        /// The value is emitted as given, so several class names must already be joined by spaces.
        /// </summary>
        public ClassAttribute(string psValue)
            : base("class", psValue) { }  // Call the base-Class with the attribute "class"
    }
}
