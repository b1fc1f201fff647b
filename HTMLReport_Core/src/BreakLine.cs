#region


#endregion

namespace HTMLReport_Core
{
    /// <summary>
    ///     A single br-Element
    /// </summary>
    public class BreakLine : EmptyElement
    {
        /// <summary>
        ///     Create a BR-Element
        /// </summary>
        public BreakLine() { }


        /// <summary>
        ///     The Html-Tag-Name
        /// </summary>
        protected override string Name
        {
            // Empty element, so it renders as a self-closing br with no text content.
            get { return "br"; }
        }
    }
}
