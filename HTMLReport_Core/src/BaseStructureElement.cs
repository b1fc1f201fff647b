namespace HTMLReport_Core
{
    public abstract class BaseStructureElement : FilledElement
    {
        protected BaseStructureElement() { }

        /// <summary>
        /// Adds a new paragraph to the element and returns that paragraph
        /// </summary>
        public Paragraph AddParagraph()
        {
            // Returns the new paragraph rather than this, so it can be filled further.
            Paragraph paragraph = new Paragraph();
            AddElement(paragraph);
            return paragraph;
        }

        /// <summary>
        /// Adds a paragraph with text
        /// </summary>
        public Paragraph AddParagraph(string psText)
        {
            Paragraph paragraph = new Paragraph(psText);
            AddElement(paragraph);
            return paragraph;
        }
    }
}
