using System.Xml.Linq;

namespace HTMLReport_Core
{
    /// <summary>
    /// Represents an element without Tags, e.g. Link (cannot contain other HTML-Elements)
    /// </summary>
    public abstract class EmptyElement : BaseHtmlElement
    {
        protected EmptyElement() { }

        /// <summary>
        /// Only the attributes are rendered; the element never has content.
        /// </summary>
        internal override XNode BuildHTML(string psPath)
        {
            XElement xelement = new XElement((XName)Name);
            foreach (BaseHtmlAttribute baseHtmlAttribute in Attributes)
                xelement.Add(baseHtmlAttribute.BuildAttribute(psPath));
            return xelement;
        }
    }
}
