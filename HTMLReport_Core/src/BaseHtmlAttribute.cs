using System.Xml.Linq;
namespace HTMLReport_Core
{
    /// <summary>
    /// Represents a Attribute that can be associated with a BaseHtmlElement
    /// </summary>
    public abstract class BaseHtmlAttribute
    {
        protected string Name;
        protected string Value;

        /// <param name="psName">The Name of the Attribute</param>
        /// <param name="psValue">The Value of the Attribute, can be in double quotes or as a normal string</param>
        public BaseHtmlAttribute(string psName, string psValue)
        {
            Name = psName;
            Value = psValue;
        }

        /// <summary>
        /// For internal use, returns the HTML representation of the Attribute
        /// </summary>
        internal virtual XAttribute BuildAttribute(string psPath)
        {
            // Name and Value go out verbatim, and an XName that is not a valid XML name throws
            // here rather than at construction.
            return new XAttribute((XName)Name, Value);
        }
    }
}
