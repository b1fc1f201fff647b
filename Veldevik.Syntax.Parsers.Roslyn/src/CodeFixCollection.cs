/*
 * Immutable holders that pair a provider object and a text span with the Roslyn code fixes offered
 * there. Each CodeFix ties one CodeAction to the project it applies to and the diagnostics it
 * addresses.
 */
using System.Collections.Generic;

using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    public class CodeFixCollection
    {
        /// <summary>
        /// Stores the arguments as given; fixes keeps the passed sequence itself, so a lazy
        /// enumerable is evaluated again on each enumeration.
        /// </summary>
        public CodeFixCollection(object provider, TextSpan texSpan,
            IEnumerable<CodeFix> fixes)
        {
            Provider = provider;
            TextSpan = texSpan;
            Fixes = fixes;
        }

        public object Provider { get; }

        public TextSpan TextSpan { get; }

        public IEnumerable<CodeFix> Fixes { get; }
    }

    public class CodeFix
    {
        public CodeFix(Project project, CodeAction action, IEnumerable<Diagnostic> diagnostics)
        {
            Project = project;
            Action = action;
            Diagnostics = diagnostics;
        }

        public Project Project { get; }

        public CodeAction Action { get; }

        public IEnumerable<Diagnostic> Diagnostics { get; }

        public Diagnostic PrimaryDiagnostic { get; }
    }
}
