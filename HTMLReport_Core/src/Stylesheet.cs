namespace HTMLReport_Core
{
    /// <summary>
    /// Represents an stylesheet (/css)
    /// </summary>
    public class Stylesheet : EmptyElement
    {
        protected override string Name => "link";

        /// <param name="psRef">reference to the stylesheet</param>
        public Stylesheet(string psRef)
        {
            // Using a ResourceAttribute copies the CSS file next to the page and points href at
            // it.
            AddAttribute(new ResourceAttribute("href", psRef));
            AddAttribute(new CustomAttribute("rel", "stylesheet"));
        }
    }
}
