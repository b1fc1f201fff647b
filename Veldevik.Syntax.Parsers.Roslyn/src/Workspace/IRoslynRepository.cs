/*
 * Describes the editor services a Roslyn-based parser offers for its one document in a shared
 * Roslyn solution, on top of ICodeCompletionRepository. These cover the document's identity and
 * semantic model; adding, replacing and removing it; completion and symbol lookup; references and
 * implementations; breakpoint and declaration ranges; smart formatting and indentation; outlining
 * and structure guides; and code fixes and refactorings. Editor positions travel as
 * System.Drawing.Point, while outlining results come as TextSpan. GetPositionFromPos takes a
 * SourceText and an int offset and returns a Point. The asynchronous members take a
 * CancellationToken, and several take an allDocuments flag.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// The completion repository of a <see cref="RoslynParser"/>: the parser's document in the
    /// Roslyn solution and the services on it.
    /// </summary>
    public interface IRoslynRepository : ICodeCompletionRepository
    {
        Document Document { get; }

        /// <summary>
        /// DocumentId and ProjectName have setters, unlike Document and Model, which are read-only.
        /// </summary>
        DocumentId DocumentId { get; set; }

        string ProjectName { get; set; }

        SemanticModel Model { get; }

        DocumentId AddDocument(string fileName, SourceText text);

        bool ReplaceDocument(DocumentId documentId, SourceText text);

        bool RemoveDocument();

        Task CodeCompletionAsync(Point position, CodeCompletionArgs e, CancellationToken ct);

        ISymbol FindDeclaration(SemanticModel model, Point position, bool includeCandidates = true);

        Task<IEnumerable<ReferencedSymbol>> FindReferencesAsync(ISymbol symbol, bool allDocuments, CancellationToken cancellationToken);

        Task<IEnumerable<ISymbol>> FindImplementations(ISymbol symbol, CancellationToken cancellationToken);

        Point GetPositionFromPos(SourceText text, int pos);

        IRange GetRangeAt(Point position);

        IRange GetRangeAt(Point position, IList<IRange> ranges);

        IRange GetDeclarationAt(Point position);

        /// <summary>
        /// Returns an IRange, whereas CsStatements and VBStatements report a TextSpan.
        /// </summary>
        IRange GetBreakpointStatementAtPosition(Point position);

        /// <summary>
        /// Both SmartFormat overloads take their positions by ref, so the call can change the
        /// caller's Point values. Both also take an ITextUndoList.
        /// </summary>
        bool SmartFormat(ref Point position, bool useSpaces, int spacesInTab, ITextUndoList operations);

        bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList operations);

        string GetSmartIndent(int index, bool autoIndent, bool useSpaces, int spacesInTab);

        string GetXmlComment();

        bool ProcessAutoComplete(string text, Point position, out string code);

        bool ProcessSnippetBody(string text, Point position, out string code);

        /// <summary>
        /// Both IsCollapsible overloads hand back outlineText and span through out parameters; only
        /// the node overload has the checkStatements flag.
        /// </summary>
        bool IsCollapsible(SyntaxNode node, out string outlineText, out TextSpan span, bool checkStatements);

        bool IsCollapsible(IEnumerable<SyntaxTrivia> triviaList, out string outlineText, out TextSpan span);

        bool IsStructureGuideNode(SyntaxNode node, out TextSpan span);

        bool IsContentDivider(SyntaxNode node, out TextSpan span);

        Task<IList<ICodeFix>> GetCodeFixesAsync(ISyntaxError error, bool allDocuments, CancellationToken cancellationToken);

        Task<bool> HasCodeFixesAsync(ISyntaxError error, bool allDocuments, CancellationToken cancellationToken);

        Task<IList<ICodeRefactor>> GetCodeRefactorsAsync(Point startPos, Point endPos, bool allDocuments, CancellationToken cancellationToken);

        Task<bool> HasCodeRefactorsAsync(Point startPos, Point endPos, bool allDocuments, CancellationToken cancellationToken);
    }
}
