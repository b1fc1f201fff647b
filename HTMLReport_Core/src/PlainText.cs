#region

using System;
using System.Xml.Linq;

#endregion

namespace HTMLReport_Core
{
    /// <summary>
    ///     PlainText-Element. Contains clear Text without tags
    /// </summary>
    public class PlainText : BaseText
    {
        /// <summary>
        ///     The Html-Tag-Name
        /// </summary>
        protected override string Name
        {
            // Never serialised as a tag, because BuildHTML below returns a bare text node.
            get { return "text"; }
        }

        /// <summary>
        ///     The Constructor
        /// </summary>
        /// <param name="psText">
        ///     Initial Content
        /// </param>
        public PlainText(string psText) : base(psText) { }

        /// <summary>
        ///     Builds the HTML part of this Object and its sub-elements
        /// </summary>
        /// <returns>
        ///     HTML-Element
        /// </returns>
        internal override XNode BuildHTML(string psPath)
        {
            // Returns Value without attributes, children or placeholder processing, so "<n>"
            // remains literal text. XText handles markup escaping.
            return new XText(Value);
        }
    }
}
