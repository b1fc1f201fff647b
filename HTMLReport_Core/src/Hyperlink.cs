using System.Xml.Linq;

namespace HTMLReport_Core
{
    /// <summary>
    /// Represents a Hyperlink on a HTML-Page. Must be associated with a object displaying the link either as Text or as a image.
    /// </summary>
    public class Hyperlink : FilledElement
    {
        protected string DisplayText;
        protected string Ref;

        protected override string Name => "a";

        /// <summary>
        /// For internal use only, for displaying the image, that is associated with the link as the Hyperlink the link itself
        /// </summary>
        public Hyperlink(string psLink, Image poImage)
        {
            Ref = psLink;
            AddElement(poImage);
            // The image is a child; the link text stays null.
            AddAttribute(new CustomAttribute("href", Ref));
        }

        /// <summary>
        /// Creates a link to the specified ref, displaying the given text.
        /// </summary>
        /// <param name="psLink">The link, where to redirect</param>
        /// <param name="psDisplayText">The text, that should be displayed</param>
        public Hyperlink(string psLink, string psDisplayText)
        {
            DisplayText = psDisplayText;
            Ref = psLink;
            // Text links have no children; the text is rendered as element content.
            AddAttribute(new CustomAttribute("href", Ref));
        }

        internal override XNode BuildHTML(string psPath)
        {
            // DisplayText is set as content first, then attributes are added; a null text gives no
            // text node.
            XElement xelement = new XElement((XName)Name, DisplayText);
            foreach (BaseHtmlAttribute baseHtmlAttribute in Attributes)
                xelement.Add(baseHtmlAttribute.BuildAttribute(psPath));
            foreach (BaseHtmlElement baseHtmlElement in Children)
                xelement.Add(baseHtmlElement.BuildHTML(psPath));
            return xelement;
        }
    }
}
