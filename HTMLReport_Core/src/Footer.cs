namespace HTMLReport_Core
{
    /// <summary>
    /// Follows behind the Body, should contain the footer of the Website
    /// </summary>
    public class Footer : BaseStructureElement
    {
        protected override string Name => "div";

        /// <summary>
        /// Renders as a div with class "footer", not a footer tag.
        /// </summary>
        public Footer() => AddAttribute(new ClassAttribute("footer"));
    }
}
