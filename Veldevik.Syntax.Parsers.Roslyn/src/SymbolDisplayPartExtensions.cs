using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Veldevik.Common;
using Microsoft.CodeAnalysis;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Provides methods of the class <see cref="SymbolDisplayPart"/>.
    /// </summary>
    public static class SymbolDisplayPartExtensions
    {
        /// <summary>
        /// An HTML color string format.
        /// </summary>
        public const string HtmlColor = "<font color={0}>{1}</font>";

        /// <summary>
        /// Converts the text element to string, optionally using HTML formatting.
        /// </summary>
        /// <param name="part">An element to convert.</param>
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
        public static string ToDisplayString(this SymbolDisplayPart part,
            bool useFormatting, System.Drawing.Color[] colors)
        {
            // Unformatted text is returned as is, without HTML escaping.
            if (!useFormatting)
                return part.ToString();
            // Escaped before wrapping so that characters such as angle brackets in generic names
            // are not read as markup.
            string s = part.ToString().ToHtml();
            // Each slot falls back to its default when the array is null, too short, or holds
            // Color.Empty; for example, a one-element array customizes only keywords.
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
            switch (part.Kind)
            {
                case SymbolDisplayPartKind.Keyword:
                    return string.Format(HtmlColor,
                        ColorHelper.ColorToHtml(kw), s);

                case SymbolDisplayPartKind.DelegateName:
                case SymbolDisplayPartKind.EnumName:
                case SymbolDisplayPartKind.InterfaceName:
                case SymbolDisplayPartKind.StructName:
                case SymbolDisplayPartKind.TypeParameterName:
                case SymbolDisplayPartKind.ClassName:
                    return string.Format(HtmlColor,
                        ColorHelper.ColorToHtml(type), s);

                case SymbolDisplayPartKind.MethodName:
                case SymbolDisplayPartKind.ExtensionMethodName:
                    return string.Format(HtmlColor,
                        ColorHelper.ColorToHtml(method), s);

                // Punctuation, parameter names and other kinds are escaped but not colored.
                default:
                    return s;
            }
        }

        /// <summary>
        /// Converts the list of text elements to string, optionally using HTML formatting.
        /// </summary>
        /// <param name="parts">A list to convert.</param>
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
        public static string ToDisplayString(this System.Collections.Generic.IList<SymbolDisplayPart> parts,
            bool useFormatting, System.Drawing.Color[] colors)
        {
            // Parts are joined with no separator; spacing comes from the parts themselves.
            StringBuilder sb = new StringBuilder();
            foreach (var p in parts)
            {
                sb.Append(p.ToDisplayString(useFormatting, colors));
            }
            return sb.ToString();
        }
    }
}
