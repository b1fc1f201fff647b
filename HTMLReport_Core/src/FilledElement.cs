using System.Collections.Generic;
using System.Xml.Linq;

namespace HTMLReport_Core
{
    public abstract class FilledElement : BaseHtmlElement
    {
        /// <summary>
        /// Children are rendered in the order added.
        /// </summary>
        protected List<BaseHtmlElement> Children;

        protected FilledElement() => Children = new List<BaseHtmlElement>();

        /// <summary>
        /// Adds a Element to the Element
        /// </summary>
        public virtual FilledElement AddElement(BaseHtmlElement poElement)
        {
            Children.Add(poElement);
            return this;
        }

        /// <summary>
        /// Adds an Element to the Element, giving the Option to not return the FilledElement itself, but the new Child-Element
        /// </summary>
        public virtual FilledElement AddElement(BaseHtmlElement poElement, bool pbReturnSelf)
        {
            // The child is added before the cast, so a non-FilledElement child stays added even
            // when the cast then throws.
            Children.Add(poElement);
            if (pbReturnSelf)
                return this;
            // Throws InvalidCastException if the child is not a FilledElement.
            return (FilledElement)poElement;
        }

        internal override XNode BuildHTML(string psPath)
        {
            XElement xelement = new XElement((XName)Name);
            foreach (BaseHtmlAttribute baseHtmlAttribute in Attributes) 
                xelement.Add(baseHtmlAttribute.BuildAttribute(psPath));

            foreach (BaseHtmlElement baseHtmlElement in Children) 
                xelement.Add(baseHtmlElement.BuildHTML(psPath));
            return xelement;
        }
    }
}
