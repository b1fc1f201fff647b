#region


#endregion

namespace HTMLReport_Core
{
    /// <summary>
    ///     The Paragraph Element
    /// </summary>
    public class Paragraph : BaseText
    {
        /// <summary>
        ///     The Html-Tag-Name
        /// </summary>
        protected override string Name
        {
            // Both constructors feed BaseText, so the text may contain "<n>" placeholders filled
            // by Insert.
            get { return "p"; }
        }

        /// <summary>
        ///     The Constructor
        /// </summary>
        public Paragraph() : base("") { }

        /// <summary>
        ///     The Constructor
        /// </summary>
        /// <param name="psText">
        ///     Initial Content
        /// </param>
        public Paragraph(string psText) : base(psText) { }
    }
}
