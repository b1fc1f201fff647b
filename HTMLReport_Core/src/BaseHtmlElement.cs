using System.Collections.Generic;
using System.Xml.Linq;

namespace HTMLReport_Core
{
    /// <summary>
    /// Represents an HTML-Element, can be parent or have no children (empty element)
    /// </summary>
    public abstract class BaseHtmlElement
    {
        /// <summary>
        /// Attributes are emitted in the order they were added; adding the same name twice makes
        /// XElement throw on build.
        /// </summary>
        protected List<BaseHtmlAttribute> Attributes;

        protected abstract string Name { get; }

        /// <summary>
        /// Builds the HTML version of that class
        /// </summary>
        internal abstract XNode BuildHTML(string psPath);

        /// <summary>
        /// Every element starts with an empty attribute list, so AddAttribute never meets null.
        /// </summary>
        protected BaseHtmlElement() => Attributes = new List<BaseHtmlAttribute>();

        /// <summary>
        /// add's a new Attribute to the Element
        /// </summary>
        /// <param name="poAttrib">Attribute to associate with Element</param>
        public BaseHtmlElement AddAttribute(BaseHtmlAttribute poAttrib)
        {
            Attributes.Add(poAttrib);
            // Returns the base type, so chained calls lose the concrete type and need a cast.
            return this;
        }
    }
}
