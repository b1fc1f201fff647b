namespace HTMLReport_Core
{
    /// <summary>
    /// Represents any Attribute given by name and value, can be associated with a BaseHtmlElement
    /// </summary>
    public class CustomAttribute : BaseHtmlAttribute
    {
        /// <param name="psName">The Name of the Attribute</param>
        /// <param name="psValue">The Value of the Attribute</param>
        public CustomAttribute(string psName, string psValue)
            : base(psName, psValue) { }
    }
}
