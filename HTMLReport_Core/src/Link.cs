namespace HTMLReport_Core
{
    /// <summary>
    /// Represents an Link (CSS and other imports are a example)
    /// </summary>
    public class Link : EmptyElement
    {
        protected override string Name => "link";

        /// <param name="psRef">link</param>
        public Link(string psRef) => AddAttribute(new CustomAttribute("href", psRef));
    }
}
