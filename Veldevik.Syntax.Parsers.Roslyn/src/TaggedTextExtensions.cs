using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Veldevik.Common;
using Microsoft.CodeAnalysis;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Provides methods of the class <see cref="TaggedText"/>.
    /// </summary>
    public static class TaggedTextExtensions
    {
        /// <summary>
        /// An HTML color string format.
        /// </summary>
        public const string HtmlColor = "<font color={0}>{1}</font>";

        /// <summary>
        /// Converts the text element to string, optionally using HTML formatting.
        /// </summary>
        /// <param name="text">An element to convert.</param>
        /// <param name="useFormatting">
        /// Whether to apply HTML formatting.
        /// </param>
        /// <param name="colors">
        /// An optional array of three color elements to use different color values
        /// for items tagged with the following tags: 
        /// - "Keyword"; 
        /// - "Struct", "Enum", "TypeParameter", "Class", "Delegate", "Interface";
        /// - "Method", "ExtensionMethod".
        /// </param>
        /// <returns>A string that contains the element value.</returns>
        public static string ToDisplayString(this TaggedText text,
            bool useFormatting, System.Drawing.Color[] colors)
        {
            // Unformatted text is returned as is, without HTML escaping.
            if (!useFormatting)
                return text.ToString();
            // Escaped before wrapping so that characters such as angle brackets in generic names
            // are not read as markup.
            string s = text.ToString().ToHtml();
            // Each slot falls back to its default when the array is null, too short, or holds
            // Color.Empty.
            System.Drawing.Color kw =
                (colors != null) && (colors.Length > 0) &&
                (colors[0] != System.Drawing.Color.Empty) ?
                colors[0] : System.Drawing.Color.Blue;
            System.Drawing.Color type =
                (colors != null) && (colors.Length > 1) &&
                (colors[1] != System.Drawing.Color.Empty) ?
                colors[1] : System.Drawing.Color.Teal;
            System.Drawing.Color method =
                (colors != null) && (colors.Length > 2) &&
                (colors[2] != System.Drawing.Color.Empty) ?
                colors[2] : ParserConsts.DefaultMethodForeColor;
            // Tags are compared as exact, case-sensitive strings; any tag not listed is left
            // uncolored.
            switch (text.Tag)
            {
                case "Keyword":
                    return string.Format(HtmlColor,
                        ColorHelper.ColorToHtml(kw), s);

                case "Struct":
                case "Enum":
                case "TypeParameter":
                case "Class":
                case "Delegate":
                case "Interface":
                    return string.Format(HtmlColor,
                        ColorHelper.ColorToHtml(type), s);

                case "Method":
                case "ExtensionMethod":
                    return string.Format(HtmlColor,
                        ColorHelper.ColorToHtml(method), s);

                default:
                    return s;
            }
        }

        /// <summary>
        /// Converts the list of text elements to string, optionally using HTML formatting.
        /// </summary>
        /// <param name="texts">A list to convert.</param>
        /// <param name="useFormatting">
        /// Whether to apply HTML formatting.
        /// </param>
        /// <param name="colors">
        /// An optional array of three color elements to use different color values
        /// for items tagged with the following tags: 
        /// - "Keyword"; 
        /// - "Struct", "Enum", "TypeParameter", "Class", "Delegate", "Interface";
        /// - "Method", "ExtensionMethod".
        /// </param>
        /// <returns>A string that contains the element values.</returns>
        public static string ToDisplayString(this System.Collections.Generic.IList<TaggedText> texts,
            bool useFormatting, System.Drawing.Color[] colors)
        {
            // Texts are joined with no separator; spacing comes from the texts themselves.
            StringBuilder sb = new StringBuilder();
            foreach (var p in texts)
            {
                sb.Append(p.ToDisplayString(useFormatting, colors));
            }
            return sb.ToString();
        }
    }
}
