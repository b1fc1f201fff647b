/*
 * Declares the editor-side shapes for signature help, code fixes and refactorings. Providers
 * return ISignatureHelpItems, which hold SignatureHelpItem overloads, and each overload holds
 * SignatureHelpParameter entries. Display parts are kept as untyped IList, and documentation as
 * factories that return IEnumerable. Only the TaggedText elements inside them are used, and
 * anything else is dropped without notice. ToDisplayString builds the signature through a
 * ToDisplayString extension on TaggedText lists, and GetDescription produces plain documentation
 * text when it is asked for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>Why signature help was asked for; the values are those of Roslyn's own enum.</summary>
    public enum SignatureHelpTriggerReason
    {
        InvokeSignatureHelpCommand,
        TypeCharCommand,
        RetriggerCommand,
    }

    public interface ISignatureHelpProvider
    {
        ISignatureHelpItems GetItems(Document document, int position, SignatureHelpTriggerInfo triggerInfo, CancellationToken cancellationToken = default(CancellationToken));
    }

    public interface ISignatureHelpItems
    {
        IList<SignatureHelpItem> Items { get; }

        TextSpan ApplicableSpan { get; }

        int ArgumentIndex { get; }

        int ArgumentCount { get; }

        string ArgumentName { get; }

        int? SelectedItemIndex { get; }
    }

    /// <summary>One signature (overload) with its parameters, in Roslyn's tagged display parts.</summary>
    public class SignatureHelpItem
    {
        public bool IsVariadic { get; set; }

        public IList PrefixDisplayParts { get; set; }

        public IList SuffixDisplayParts { get; set; }

        public IList SeparatorDisplayParts { get; set; }

        public IList DescriptionParts { get; set; }

        /// <summary>
        /// GetDescription calls this with CancellationToken.None each time it is used. Nothing is
        /// cached, so an expensive factory runs again on every call.
        /// </summary>
        public Func<CancellationToken, IEnumerable> DocumentationFactory { get; set; }

        /// <summary>
        /// Starts as an empty list so that ToDisplayString can loop without a check. Assigning null
        /// would make ToDisplayString throw.
        /// </summary>
        public IList<SignatureHelpParameter> Parameters { get; set; } = new List<SignatureHelpParameter>();

        /// <summary>The signature as "Prefix(param1, param2)Suffix", HTML-coloured when asked.</summary>
        public string ToDisplayString(bool useFormatting, Color[] colors)
        {
            // Example: prefix "Foo(", separator ", ", parameters "int a" and "string b", suffix
            // ")" give "Foo(int a, string b)".
            var sb = new StringBuilder();
            sb.Append(ToTagged(PrefixDisplayParts).ToDisplayString(useFormatting, colors));
            // The separator is rendered once and reused. It is appended only between parameters,
            // never before the first or after the last.
            var separator = ToTagged(SeparatorDisplayParts).ToDisplayString(useFormatting, colors);
            for (int i = 0; i < Parameters.Count; i++)
            {
                if (i > 0)
                    sb.Append(separator);
                sb.Append(Parameters[i].ToDisplayString(useFormatting, colors));
            }

            sb.Append(ToTagged(SuffixDisplayParts).ToDisplayString(useFormatting, colors));
            return sb.ToString();
        }

        /// <summary>The documentation summary of the signature.</summary>
        public string GetDescription()
        {
            return GetText(DocumentationFactory);
        }

        internal static IList<TaggedText> ToTagged(IList parts)
        {
            // A null list gives an empty list, and entries that are not TaggedText are skipped, so
            // mixed or foreign lists never throw here.
            return parts == null ? new List<TaggedText>() : parts.OfType<TaggedText>().ToList();
        }

        internal static string GetText(Func<CancellationToken, IEnumerable> factory)
        {
            if (factory == null)
                return string.Empty;
            var parts = factory(CancellationToken.None);
            // Only the Text of each part is joined, so tags and any formatting are lost. A null
            // factory or a null result gives an empty string.
            return parts == null ? string.Empty : string.Concat(parts.OfType<TaggedText>().Select(t => t.Text));
        }

        /// <summary>One parameter of a signature.</summary>
        public class SignatureHelpParameter
        {
            public string Name { get; set; }

            public bool IsOptional { get; set; }

            public IList PrefixDisplayParts { get; set; }

            public IList SuffixDisplayParts { get; set; }

            public IList DisplayParts { get; set; }

            public IList SelectedDisplayParts { get; set; }

            public Func<CancellationToken, IEnumerable> DocumentationFactory { get; set; }

            /// <summary>
            /// Only prefix, display and suffix parts are rendered; SelectedDisplayParts plays no
            /// part in this string.
            /// </summary>
            public string ToDisplayString(bool useFormatting, Color[] colors)
            {
                return ToTagged(PrefixDisplayParts).ToDisplayString(useFormatting, colors)
                    + ToTagged(DisplayParts).ToDisplayString(useFormatting, colors)
                    + ToTagged(SuffixDisplayParts).ToDisplayString(useFormatting, colors);
            }

            public string GetDescription()
            {
                return GetText(DocumentationFactory);
            }
        }
    }

    /// <summary>
    /// Split into a cheap yes/no check (HasCodeFixes) and fetching the fixes (GetCodeFixes), both
    /// for one diagnostic within a span. allDocuments is passed through to the implementation.
    /// </summary>
    public interface ICodeFixServiceProvider
    {
        System.Threading.Tasks.Task<IEnumerable<CodeFixCollection>> GetCodeFixes(
            Document document, TextSpan textSpan, Diagnostic diagnostic, bool allDocuments, CancellationToken cancellationToken);

        System.Threading.Tasks.Task<bool> HasCodeFixes(
            Document document, TextSpan textSpan, Diagnostic diagnostic, bool allDocuments, CancellationToken cancellationToken);
    }

    public interface ICodeRefactoringServiceProvider
    {
        System.Threading.Tasks.Task<IEnumerable<CodeRefactoring>> GetRefactoringsAsync(
            Document document, TextSpan textSpan, bool allDocuments, CancellationToken cancellationToken);

        System.Threading.Tasks.Task<bool> HasCodeRefactors(
            Document document, TextSpan textSpan, bool allDocuments, CancellationToken cancellationToken);
    }
}
