#region


#endregion

namespace HTMLReport_Core
{
    /// <summary>
    ///     Div-Element
    /// </summary>
    public class Div : BaseText
    {
        /// <summary>
        ///     Html-Tag-Name
        /// </summary>
        protected override string Name
        {
            get { return "div"; }
        }

        /// <summary>
        ///     The Constructor
        /// </summary>
        public Div() : base("") { }

        /// <summary>
        ///     The Constructor
        /// </summary>
        /// <param name="psVal">
        ///     Initial Content
        /// </param>
        public Div(string psVal) : base(psVal) { }

        /// <summary>
        ///     Adds a child div element to this div.
        /// </summary>
        public Div AddDiv()
        {
            // The new div is already attached as a child; the return value lets the caller fill it
            // further.
            var oDiv = new Div();
            AddElement(oDiv);
            return oDiv;
        }

        /// <summary>
        ///     Adds a child div element to this div.
        /// </summary>
        public Div AddDiv(string psText)
        {
            // Text is given to the child div, not to this one; the child is returned so calls can
            // continue on it.
            var oDiv = new Div(psText);
            AddElement(oDiv);
            return oDiv;
        }
    }
}
