namespace HTMLReport_Core
{
    /// <summary>
    /// Used in list, represents the item across all types of lists (order and not), visible to the user
    /// </summary>
    internal class ListItem : FilledElement
    {
        protected override string Name => "li";

        /// <summary>
        /// The li always holds exactly the one item passed in.
        /// </summary>
        internal ListItem(BaseHtmlElement poItem) => AddElement(poItem);
    }
}
