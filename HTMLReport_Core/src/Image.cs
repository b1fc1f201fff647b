using Microsoft.VisualBasic.CompilerServices;

namespace HTMLReport_Core
{
    /// <summary>
    /// Represents an Image that shall be displayed on the Site itself, or alone, when not adding them to a hyperlink
    /// </summary>
    public class Image : EmptyElement
    {
        protected override string Name => "img";

        /// <summary>
        /// Creates a image object, by specifying it's name (will be displayed in case image can't be loaded or as tooltip), path of the picture, width of the pixture by relative size of the parent (element), height by relative size of parent
        /// </summary>
        /// <param name="psName">Name-'Tag' of the image</param>
        /// <param name="psPath">path where the picture is stored</param>
        public Image(string psName, string psPath)
        {
            // The source file is copied next to the page on build, and src is set to its file
            // name.
            AddAttribute(new SourceAttribute(psPath));
            AddAttribute(new CustomAttribute("alt", psName));
            AddAttribute(new CustomAttribute("width", "100%"));
            AddAttribute(new CustomAttribute("height", "100%"));
            // The attribute is written as given with "100%" sizes.
            AddAttribute(new CustomAttribute("v-align", "top"));
        }

        /// <summary>
        /// Creates a image object, by specifying it's name (will be displayed in case image can't be loaded or as tooltip), path of the picture, width of the pixture in pixels, height of the picture in pixels
        /// </summary>
        /// <param name="psName">Name-'Tag' of the image</param>
        /// <param name="psPath">path where the picture is stored</param>
        public Image(string psName, string psPath, int piWidth, int piHeight)
        {
            AddAttribute(new SourceAttribute(psPath));
            AddAttribute(new CustomAttribute("alt", psName));
            // Integers are written without a unit, which HTML reads as pixels.
            AddAttribute(new CustomAttribute("width", Conversions.ToString(piWidth)));
            AddAttribute(new CustomAttribute("height", Conversions.ToString(piHeight)));
        }

        /// <summary>
        /// Creates a image object, by specifying it's name (will be displayed in case image can't be loaded or as tooltip), path of the picture, width of the pixture in specific css-Websites, height of the picture in specific css-Websites
        /// </summary>
        /// <param name="psName">Name-'Tag' of the image</param>
        /// <param name="psPath">path where the picture is stored</param>
        /// <param name="psWidth">Width in special css-Unit e.g. px, %, in</param>
        /// <param name="psHeight">Height in special css-Unit, as seen in width</param>
        public Image(string psName, string psPath, string psWidth, string psHeight)
        {
            AddAttribute(new SourceAttribute(psPath));
            AddAttribute(new CustomAttribute("alt", psName));
            // Strings are written unchanged, so they must already carry their unit.
            AddAttribute(new CustomAttribute("width", psWidth));
            AddAttribute(new CustomAttribute("height", psHeight));
        }
    }
}
