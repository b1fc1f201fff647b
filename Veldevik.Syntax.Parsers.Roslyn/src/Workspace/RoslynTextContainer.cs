using System;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Holds the editor text as a Roslyn <see cref="SourceText"/>; <see cref="Changed"/> tells the
    /// parser that the text has to be pushed to the workspace again.
    /// </summary>
    public class RoslynTextContainer : SourceTextContainer
    {
        private SourceText currentText = SourceText.From(string.Empty);

        public override SourceText CurrentText => currentText;

        /// <summary>Gets or sets whether the text changed since it was last pushed to the workspace.</summary>
        public bool Changed { get; set; } = true;

        public override event EventHandler<TextChangeEventArgs> TextChanged;

        /// <summary>Replaces the text; nothing happens when it is the same.</summary>
        public void UpdateText(string text)
        {
            text ??= string.Empty;
            var oldText = currentText;
            if (oldText.Length == text.Length && oldText.ToString() == text)
                return;
            currentText = SourceText.From(text);
            Changed = true;
            TextChanged?.Invoke(this, new TextChangeEventArgs(oldText, currentText, new TextChangeRange[0]));
        }

        /// <summary>Takes the text of the parser's lines after an edit in the editor.</summary>
        public void OnTextChanged(SyntaxParser parser, ITextUndo operation)
        {
            UpdateText(parser?.Strings?.Text);
        }
    }
}
