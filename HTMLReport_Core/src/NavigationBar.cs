/*
 * Builds a vertical navigation menu as a styled unordered list whose items are hyperlinks wrapped
 * in list items. Each item gets the class navbar-item, plus active for the highlighted one.
 * BuildHTML hands rendering to that list, so the output is a ul element rather than a navbar tag.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace HTMLReport_Core
{
    public class NavigationBar : EmptyElement
    {
        protected List NavigationList;
        protected override string Name => "navbar";

        /// <param name="piRelWidth">Width in percent of the page</param>
        /// <param name="psColor">Color in Hex</param>
        public NavigationBar(int piRelWidth, string psColor)
        {
            // The width is a percentage of the page and the color is inserted as given: 20 and
            // "#333" give "width: 20%; background-color: #333;".
            NavigationList = new List();
            NavigationList
                .AddAttribute(new StyleAttribute($"list-style-type: none; margin: 0; padding: 0; width: {piRelWidth}%; background-color: {psColor}; height: 100%; position: fixed; overflow: auto;"))
                .AddAttribute(new ClassAttribute("navbar"));
        }

        /// <summary>
        /// Adds an ineractable element to the navigation bar
        /// </summary>
        public NavigationBar AddItem(string psDisplayText, string psLink, bool pbActive = false)
        {
            // The class names are joined with a space, so an active item gets class "navbar-item
            // active".
            if (pbActive)
                NavigationList.AddItem(new Hyperlink(psLink, psDisplayText), "navbar-item", "active");
            else
            {
                NavigationList.AddItem(new Hyperlink(psLink, psDisplayText), "navbar-item");
            }
            return this;
        }

        /// <summary>
        /// Adds an interactable element to the navigation bar
        /// </summary>
        public NavigationBar AddItem(Hyperlink poItem, bool pbActive = false)
        {
            if (pbActive)
                NavigationList.AddItem(poItem, "navbar-item", "active");
            else
            {
                NavigationList.AddItem(poItem, "navbar-item");
            }
            return this;
        }

        /// <summary>
        /// Only the inner list is rendered, along with its style and navbar class.
        /// </summary>
        internal override XNode BuildHTML(string psPath) => NavigationList.BuildHTML(psPath);
    }
}
