#region

using System;
using System.Linq;

#endregion

namespace HTMLReport_Core
{
    /// <summary>
    ///     The Title Element (H1 - H6)
    /// </summary>
    public class Title : BaseText
    {
        /// <summary>
        ///     The Title-Level
        /// </summary>
        private int Size;

        /// <summary>
        ///     The Html-Tag-Name
        /// </summary>
        protected override string Name
        {
            // Levels above 6 are capped, e.g. Size 9 renders as "h6".
            get { return string.Format("h{0}", Math.Min(Size, 6)); }
        }

        /// <summary>
        ///     The Constructor
        /// </summary>
        /// <param name="psTitle">
        ///     Title text
        /// </param>
        /// <param name="piSize">
        ///     H-Size
        /// </param>
        public Title(string psTitle, int piSize) : base(psTitle)
        {
            // Levels below 1 are raised, e.g. 0 or -3 becomes 1, so the tag is always h1 to h6.
            Size = Math.Max(1, piSize);
            // Every title carries the "headline" class in addition to any attributes added later.
            AddAttribute(new ClassAttribute("headline"));
        }
    }
}
