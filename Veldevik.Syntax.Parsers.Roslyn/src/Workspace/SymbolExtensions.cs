/*
 * Turns Roslyn symbols into quick-info text and merges edit sets. ToExtendedDisplayString renders
 * a symbol with a format that shows parameters, types, containing types and constant values. It
 * adds a kind label for locals, parameters, range variables and extension methods.
 * GetDocumentationComment takes the summary and returns text from the symbol's XML documentation
 * and flattens references to plain names. MergeChanges does not involve symbols: it folds two
 * consecutive lists of TextChange into one list against the original text, and it takes the
 * replacement text from the final text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>The parts of a symbol's XML documentation that quick info shows.</summary>
    public class SymbolDocumentationComment
    {
        public string SummaryText { get; set; }

        public string ReturnsText { get; set; }
    }

    public static class SymbolExtensions
    {
        /// <summary>
        /// The minimally qualified base keeps type names short where the context allows. The member
        /// options add the containing type and constant values, and the kind options add keywords
        /// such as "class" or "namespace".
        /// </summary>
        private static readonly SymbolDisplayFormat ExtendedFormat = SymbolDisplayFormat.MinimallyQualifiedFormat
            .WithMemberOptions(SymbolDisplayMemberOptions.IncludeParameters | SymbolDisplayMemberOptions.IncludeType
                | SymbolDisplayMemberOptions.IncludeRef | SymbolDisplayMemberOptions.IncludeContainingType
                | SymbolDisplayMemberOptions.IncludeConstantValue)
            .WithKindOptions(SymbolDisplayKindOptions.IncludeMemberKeyword | SymbolDisplayKindOptions.IncludeTypeKeyword
                | SymbolDisplayKindOptions.IncludeNamespaceKeyword)
            .WithParameterOptions(SymbolDisplayParameterOptions.IncludeType | SymbolDisplayParameterOptions.IncludeName
                | SymbolDisplayParameterOptions.IncludeParamsRefOut | SymbolDisplayParameterOptions.IncludeDefaultValue)
            .WithLocalOptions(SymbolDisplayLocalOptions.IncludeType | SymbolDisplayLocalOptions.IncludeConstantValue);

        /// <summary>
        /// The symbol's declaration as quick info shows it, e.g. "(local variable) int x", with
        /// keywords, types and methods coloured when HTML formatting is used.
        /// </summary>
        public static string ToExtendedDisplayString(this ISymbol symbol, bool useHtmlFormatting, Color[] colors)
        {
            var text = symbol.ToDisplayParts(ExtendedFormat).ToList().ToDisplayString(useHtmlFormatting, colors);
            var prefix = GetKindPrefix(symbol);
            // Kinds without a prefix, such as types, fields and ordinary methods, come back
            // without the parenthesized label.
            return prefix == null ? text : "(" + prefix + ") " + text;
        }

        /// <summary>The summary and returns texts of the symbol's XML documentation, or null.</summary>
        public static SymbolDocumentationComment GetDocumentationComment(this ISymbol symbol)
        {
            var xml = symbol.GetDocumentationCommentXml();
            // Undocumented symbols give empty or whitespace-only XML, and this returns null rather
            // than an empty comment object.
            if (string.IsNullOrWhiteSpace(xml))
                return null;
            try
            {
                // Malformed XML is caught below and also gives null. A missing summary or returns
                // element leaves only that property null.
                var element = XElement.Parse(xml);
                return new SymbolDocumentationComment
                {
                    SummaryText = GetText(element.Element("summary")),
                    ReturnsText = GetText(element.Element("returns")),
                };
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// Merges two sets of changes made one after the other (the second on the text the first
        /// gave) into one set against the original text; <paramref name="text"/> is the final text.
        /// </summary>
        public static IList<TextChange> MergeChanges(this SourceText text, IEnumerable<TextChange> oldChanges, IEnumerable<TextChange> newChanges)
        {
            // Every change as an interval of the intermediate text: the first set where its new
            // text stands, the second set where it replaces. Overlapping or touching intervals
            // form one merged change.
            var intervals = new List<(int Start, int End, int Delta, bool IsOld)>();
            // Running total of the length change made by the first-set changes so far. It shifts
            // each change's start from original to intermediate coordinates, so the first set must
            // be walked in start order.
            int delta = 0;
            foreach (var c in oldChanges.OrderBy(c => c.Span.Start))
            {
                var start = c.Span.Start + delta;
                var length = (c.NewText ?? string.Empty).Length;
                intervals.Add((start, start + length, length - c.Span.Length, true));
                delta += length - c.Span.Length;
            }

            // The second set is already in intermediate coordinates and needs no shift. All
            // intervals are sorted together below.
            foreach (var c in newChanges)
                intervals.Add((c.Span.Start, c.Span.End, (c.NewText ?? string.Empty).Length - c.Span.Length, false));

            var result = new List<TextChange>();
            // Total length change that the first set and the second set made in all earlier
            // groups, used to map group bounds back to the original text and forward to the final
            // text.
            int oldBefore = 0, newBefore = 0;
            int i = 0;
            var sorted = intervals.OrderBy(x => x.Start).ThenBy(x => x.End).ToList();
            while (i < sorted.Count)
            {
                int groupStart = sorted[i].Start, groupEnd = sorted[i].End, oldIn = 0, newIn = 0;
                // Using <= lets intervals that only touch join the group, so an edit right next to
                // an earlier one becomes a single change.
                while (i < sorted.Count && sorted[i].Start <= groupEnd)
                {
                    groupEnd = Math.Max(groupEnd, sorted[i].End);
                    if (sorted[i].IsOld)
                        oldIn += sorted[i].Delta;
                    else
                        newIn += sorted[i].Delta;
                    i++;
                }

                // Worked example: the original is "abc". The first set replaces "b" with "XY",
                // giving "aXYc"; the second inserts "Z" at 4, giving "aXYcZ". The intervals are
                // (1,3,+1,old) and (4,4,+1,new). Group one maps to original [1,2) and final [1,3),
                // which gives "XY". With oldBefore at 1, group two maps to original [3,3) and
                // final [4,5), which gives "Z".
                var originalSpan = TextSpan.FromBounds(groupStart - oldBefore, groupEnd - oldBefore - oldIn);
                var finalSpan = TextSpan.FromBounds(groupStart + newBefore, groupEnd + newBefore + newIn);
                // The replacement is cut from text, so text must be the final text after both
                // sets.
                result.Add(new TextChange(originalSpan, text.ToString(finalSpan)));
                oldBefore += oldIn;
                newBefore += newIn;
            }

            return result;
        }

        private static string GetText(XElement element)
        {
            if (element == null)
                return null;
            // A cref such as "T:System.String" loses its prefix and becomes "System.String". An
            // element with a name attribute gives that name, other elements give their inner
            // value, and text nodes keep their XML string form.
            var parts = element.Nodes().Select(n => n is XElement e
                ? (string)e.Attribute("cref") is string cref ? cref.Substring(cref.IndexOf(':') + 1) : (string)e.Attribute("name") ?? e.Value
                : n.ToString());
            // Carriage returns are removed, line feeds become spaces, and the ends are trimmed;
            // indentation inside the text remains.
            return string.Join(string.Empty, parts).Replace("\r", string.Empty).Replace("\n", " ").Trim();
        }

        private static string GetKindPrefix(ISymbol symbol)
        {
            switch (symbol.Kind)
            {
                case SymbolKind.Local:
                    return ((ILocalSymbol)symbol).IsConst ? "local constant" : "local variable";
                case SymbolKind.Parameter:
                    return "parameter";
                case SymbolKind.RangeVariable:
                    return "range variable";
                // Only extension methods get a label; all other methods fall through to null.
                case SymbolKind.Method when ((IMethodSymbol)symbol).IsExtensionMethod:
                    return "extension";
                default:
                    return null;
            }
        }
    }
}
