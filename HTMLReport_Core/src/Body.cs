namespace HTMLReport_Core
{
    /// <summary>
    /// Represents the body of a website, will overwrite all basic methods for a filled element to ensure, that the elements will be added to the invisible child Div Box.
    /// </summary>
    public class Body : BaseStructureElement
    {
        protected Div Box;
        protected override string Name => "body";

        /// <summary>
        /// Every body element lives inside this box div, which is the body's only direct child.
        /// </summary>
        public Body()
        {
            Box = new Div();
            Box.AddAttribute(new ClassAttribute("box"));
            Children.Add(Box);
        }

        /// <summary>
        /// Returns the result from Box, so chaining continues on the box, not the body.
        /// </summary>
        public override FilledElement AddElement(BaseHtmlElement poElement)
        {
            return Box.AddElement(poElement);
        }

        public override FilledElement AddElement(BaseHtmlElement poElement, bool pbReturnSelf)
        {
            return Box.AddElement(poElement, pbReturnSelf);
        }

        /// <summary>
        /// Adds a Title to the Body
        /// </summary>
        public Body AddTitle(string psTitel, int piSize)
        {
            // Goes to the Box directly, matching the AddElement overrides.
            Box.AddElement(new Title(psTitel, piSize));
            return this;
        }

        /// <summary>
        /// Adds a Title to the Body with linked elements
        /// </summary>
        public Body AddTitle(string psTitel, int piSize, params BaseHtmlElement[] poElements)
        {
            Box.AddElement(new Title(psTitel, piSize).Insert(poElements));
            return this;
        }
    }
}
