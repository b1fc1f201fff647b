using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    public interface IIndentationProvider
    {
        /// <summary>The indentation of a line in columns; negative when it can't be told.</summary>
        int GetIndent(Document document, int index, bool useSpaces, int spacesInTab);
    }

    /// <summary>
    /// Tells the indentation of a line with code from Roslyn's formatter: the line is formatted and
    /// the width of its leading white space taken. Empty lines are left to the syntax-based indent.
    /// </summary>
    public class IndentationProvider : IIndentationProvider
    {
        public int GetIndent(Document document, int index, bool useSpaces, int spacesInTab)
        {
            if (document == null || !document.TryGetText(out var text) && (text = document.GetTextAsync().Result) == null)
                return -1;
            if (index < 0 || index >= text.Lines.Count)
                return -1;
            var line = text.Lines[index];
            var lineText = line.ToString();
            if (string.IsNullOrWhiteSpace(lineText))
                return -1;
            var root = document.GetSyntaxRootAsync().Result;
            if (root == null)
                return -1;
            var options = document.Project.Solution.Workspace.Options
                .WithChangedOption(FormattingOptions.UseTabs, root.Language, !useSpaces)
                .WithChangedOption(FormattingOptions.TabSize, root.Language, spacesInTab)
                .WithChangedOption(FormattingOptions.IndentationSize, root.Language, spacesInTab);
            var leadingLength = lineText.Length - lineText.TrimStart().Length;
            var changes = Formatter.GetFormattedTextChanges(
                root, new TextSpan(line.Start, leadingLength), document.Project.Solution.Workspace, options);
            var formatted = text.WithChanges(changes.Where(c => c.Span.End <= line.Start + leadingLength && c.Span.Start >= line.Start - 2));
            var newLine = formatted.Lines[index].ToString();
            var indent = newLine.Substring(0, newLine.Length - newLine.TrimStart().Length);
            return indent.Sum(ch => ch == '\t' ? Math.Max(spacesInTab, 1) : 1);
        }
    }
}
