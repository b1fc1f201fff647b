namespace HTMLReport_Core
{
    /// <summary>
    /// Represents a List (determines list type)
    /// </summary>
    public class List : FilledElement
    {
        public List() 
        {
        }

        protected override string Name => "ul";

        /// <summary>
        /// Adds an Item to the List: Invisible to the user
        /// </summary>
        public List AddItem(BaseHtmlElement poItem)
        {
            // Wraps the element in an li with no class attribute.
            AddElement(new ListItem(poItem));
            return this;
        }

        /// <summary>
        /// Adds an Item to the List, which will be assigned with a class name or set of names
        /// </summary>
        public List AddItem(BaseHtmlElement poItem, params string[] psClass)
        {
            // Class names are joined by spaces, e.g. "navbar-item", "active" becomes "navbar-item
            // active"; with none given an empty class attribute is written.
            AddElement(new ListItem(poItem).AddAttribute(new ClassAttribute(string.Join(" ", psClass))));
            return this;
        }
    }
}
