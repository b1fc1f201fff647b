namespace HTMLReport_Core
{
    /// <summary>
    /// Sits above the Body (from where you can Navigate to other parts of the Website)
    /// </summary>
    public class Header : BaseStructureElement
    {
        protected override string Name => "div";

        /// <summary>
        /// Renders as a div with class "header".
        /// </summary>
        public Header() => AddAttribute(new ClassAttribute("header"));
    }
}
