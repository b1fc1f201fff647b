/*
 * Holds the refactoring actions that a provider object offered for one text span, in read-only
 * properties set once in the constructor.
 */
using System.Collections.Generic;

using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.CodeActions;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    public class CodeRefactoring
    {
        public CodeRefactoring(object provider, TextSpan texSpan,
            IEnumerable<CodeAction> actions)
        {
            Provider = provider;
            TextSpan = texSpan;
            Actions = actions;
        }

        public object Provider { get; }

        public TextSpan TextSpan { get; }

        public IEnumerable<CodeAction> Actions { get; }
    }
}
