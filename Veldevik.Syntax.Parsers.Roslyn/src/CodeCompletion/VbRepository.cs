/*
 * Supplies the Visual Basic behaviour behind a Roslyn-backed editor repository by overriding
 * RoslynRepository hooks. It handles closing-statement auto-completion from a single compiler
 * error, brace and XML-doc comment completion ahead of the base completion, and outlining spans
 * for blocks and comment runs. It also decides structure guide lines, dividers after End
 * statements, and the block, indent and declaration kinds. Formatting goes through the nested
 * CaseCorrection rewriter, either by rewriting the new root before base formatting or by emitting
 * text changes beforehand, always against a semantic model and limited to a span. The static
 * CorrectKeywordsCase and CorrectIdentifiersCase switches are shared by every instance and read
 * during each visit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Veldevik.Common;
using Range = Veldevik.Common.Range;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// A <see cref="RoslynRepository"/> implementation for Visual Basic.
    /// </summary>
    public class VbRepository : RoslynRepository
    {
        /// <summary>
        /// Gets or sets whether the case of the keywords is corrected during formatting. The default value is <c>true</c>.
        /// </summary>
        public static bool CorrectKeywordsCase { get; set; } = true;

        /// <summary>
        /// Gets or sets whether the case of the identifiers is corrected during formatting. The default value is <c>true</c>.
        /// </summary>
        public static bool CorrectIdentifiersCase { get; set; } = true;

        /// <summary>
        /// Kept alongside the base class so RegisterDefaultNamespaces can reach the solution; the
        /// null-conditional call there lets a null solution skip registration without an exception.
        /// </summary>
        private readonly IRoslynSolution roslynSolution;

        /// <summary>
        /// The same solution object goes to the base constructor and to the local field, so both
        /// refer to one solution.
        /// </summary>
        public VbRepository(ISyntaxParser owner, IRoslynSolution roslynSolution, bool caseSensitive)
            : base(owner, roslynSolution, caseSensitive) =>
            this.roslynSolution = roslynSolution;

        /// <summary>
        /// Finds the closest node at or above the caret whose subtree holds diagnostics and counts
        /// its non-hidden diagnostics. When exactly one remains and it is an error, GetCode turns
        /// its ID into the closing text for the caller to insert. Every other outcome returns false
        /// with an empty code.
        /// </summary>
        public override bool ProcessAutoComplete(string text, Point position, out string code)
        {
            // Assigned first so the out value is defined on every path that returns false.
            code = string.Empty;
            SyntaxNode node = GetIncompleteNode(position);
            if (node is not null)
            {
                // Hidden diagnostics are dropped so that only visible problems decide whether
                // exactly one diagnostic applies.
                IEnumerable<Diagnostic> diagnostics = node.GetDiagnostics().Where(t => t.Severity != DiagnosticSeverity.Hidden);

                // A cap of zero or less means no limit. Because Take runs before the count, a cap
                // of 1 reduces two errors to one, so the first error would still drive completion.
                if (ParserConsts.MaxDiagnosticCount > 0)
                {
                    diagnostics = diagnostics.Take(ParserConsts.MaxDiagnosticCount);
                }

                // Count enumerates the filtered query. With two or more remaining diagnostics
                // nothing is completed, because the missing closing statement would be ambiguous.
                if (diagnostics.Count() == 1)
                {
                    foreach (var diag in diagnostics)
                    {
                        VisualBasicDiagnosticFormatter.Instance.Format(diag, null);

                        // Adding statement autocompletion only for errors.
                        if (diag.Severity == DiagnosticSeverity.Error)
                        {
                            // "Missing 'End Sub'."
                            return GetCode(diag, out code);
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Wraps the base formatter. When the undo list shows no recorded operation, end is put
        /// back to the caller's value, so a format that edited nothing leaves the selection end as
        /// it was passed in.
        /// </summary>
        public override bool SmartFormat(
            ref Point start,
            ref Point end,
            bool useSpaces,
            int spacesInTab,
            bool extended,
            ITextUndoList operations)
        {
            // Captured before the base call because the base may move end through the ref
            // parameter.
            var oldEnd = end;
            var result = base.SmartFormat(ref start, ref end, useSpaces, spacesInTab, extended, operations);

            if (operations.Count == 0)
            {
                end = oldEnd;
            }

            return result;
        }

        /// <summary>
        /// Visual Basic XML documentation lines start with three apostrophes. CompleteComment uses
        /// the length of this marker to step the completion start back over what the user typed.
        /// </summary>
        public override string GetXmlComment() => "'''";

        /// <summary>
        /// The two Visual Basic-specific completions get the first chance. A handled XmlComment or
        /// Brace request returns at once, and every other request, or an unhandled one of those
        /// two, falls through to the base completion.
        /// </summary>
        public override async Task CodeCompletionAsync(Point position, CodeCompletionArgs e, CancellationToken ct)
        {
            switch (e.CompletionType)
            {
                case CodeCompletionType.XmlComment:
                    if (CompleteComment(position, e))
                    {
                        return;
                    }

                    break;

                case CodeCompletionType.Brace:
                    if (CompleteBrace(position, e))
                    {
                        return;
                    }

                    break;
            }

            await base.CodeCompletionAsync(position, e, ct);
        }

        /// <summary>
        /// Decides whether a block can be folded and which part folds. Declaration blocks always
        /// fold, while statement blocks fold only when checkStatements is true. The folded span
        /// starts right after a header element (a keyword, the whole header statement, or the
        /// declared name) and runs to the end of the node, so the header stays visible.
        /// </summary>
        public override bool IsCollapsible(SyntaxNode node, out string outlineText, out TextSpan span, bool checkStatements)
        {
            outlineText = "...";
            span = node.Span;
            bool result = false;
            // (0,0) serves as the marker for no header found. While it stays unset, the whole node
            // span is folded.
            TextSpan startBlockSpan = new(0, 0);

#pragma warning disable IDE0010
            switch (node.Kind())
            {
                case SyntaxKind.SyncLockBlock:
                    // The folded region starts right after the SyncLock keyword, so the lock
                    // expression folds together with the body.
                    var syncLockBlock = node as SyncLockBlockSyntax;
                    // A statement the parser had to synthesize is missing from the source, so its
                    // keyword span gives no useful start and the full node span is kept.
                    if (!syncLockBlock.SyncLockStatement.IsMissing)
                    {
                        startBlockSpan = syncLockBlock.SyncLockStatement.SyncLockKeyword.Span;
                    }

                    result = checkStatements;
                    break;

                case SyntaxKind.DoLoopUntilBlock:
                case SyntaxKind.DoWhileLoopBlock:
                case SyntaxKind.SimpleDoLoopBlock:
                    // All three Do loop kinds share DoLoopBlockSyntax, so one cast covers them and
                    // folding starts after the Do keyword.
                    var doLoopBlock = node as DoLoopBlockSyntax;
                    if (!doLoopBlock.DoStatement.IsMissing)
                    {
                        startBlockSpan = doLoopBlock.DoStatement.DoKeyword.Span;
                    }

                    result = checkStatements;
                    break;

                case SyntaxKind.ForBlock:
                    // Folding starts after the whole For header line, so the loop variable and
                    // bounds stay visible.
                    startBlockSpan = (node as ForBlockSyntax).ForStatement.Span;
                    result = checkStatements;
                    break;

                case SyntaxKind.ForEachBlock:
                    var forEachBlock = node as ForEachBlockSyntax;
                    if (!forEachBlock.ForEachStatement.IsMissing)
                    {
                        startBlockSpan = forEachBlock.ForEachStatement.Span;
                    }

                    result = checkStatements;
                    break;

                case SyntaxKind.SelectBlock:
                    // Only the Select keyword stays visible; the Case expression folds with the
                    // body.
                    startBlockSpan = (node as SelectBlockSyntax).SelectStatement.SelectKeyword.Span;
                    result = checkStatements;
                    break;

                case SyntaxKind.TryBlock:
                    startBlockSpan = (node as TryBlockSyntax).TryStatement.Span;
                    result = checkStatements;
                    break;

                case SyntaxKind.WhileBlock:
                    startBlockSpan = (node as WhileBlockSyntax).WhileStatement.WhileKeyword.Span;
                    result = checkStatements;
                    break;

                case SyntaxKind.WithBlock:
                    // With and Using blocks set no header, so the unset marker keeps the entire
                    // node span, including the opening line, in the fold.
                    _ = (node as WithBlockSyntax);
                    result = checkStatements;
                    break;

                case SyntaxKind.UsingBlock:
                    _ = (node as UsingBlockSyntax);
                    result = checkStatements;
                    break;

                case SyntaxKind.MultiLineIfBlock:
                    startBlockSpan = (node as MultiLineIfBlockSyntax).IfStatement.Span;
                    result = checkStatements;
                    break;

                // From here on, declaration kinds fold whatever checkStatements says.
                case SyntaxKind.NamespaceBlock:
                    // For a namespace the fold starts after its name.
                    startBlockSpan = (node as NamespaceBlockSyntax).NamespaceStatement.Name.Span;
                    result = true;
                    break;

                case SyntaxKind.EnumBlock:
                    startBlockSpan = (node as EnumBlockSyntax).EnumStatement.Span;
                    result = true;
                    break;

                case SyntaxKind.ClassBlock:
                case SyntaxKind.InterfaceBlock:
                case SyntaxKind.StructureBlock:
                    startBlockSpan = (node as TypeBlockSyntax).BlockStatement.Span;
                    result = true;
                    break;

                case SyntaxKind.FunctionBlock:
                case SyntaxKind.SubBlock:
                case SyntaxKind.ConstructorBlock:
                    startBlockSpan = (node as MethodBlockBaseSyntax).BlockStatement.Span;
                    result = true;
                    break;

                case SyntaxKind.PropertyBlock:
                    // Property and event folds start after the identifier, so parameter lists and
                    // As clauses fold away with the body.
                    startBlockSpan = (node as PropertyBlockSyntax).PropertyStatement.Identifier.Span;
                    result = true;
                    break;

                case SyntaxKind.EventBlock:
                    startBlockSpan = (node as EventBlockSyntax).EventStatement.Identifier.Span;
                    result = true;
                    break;

                case SyntaxKind.GetAccessorBlock:
                case SyntaxKind.SetAccessorBlock:
                    // The BlockStatement of an accessor is its Get or Set line, and the fold
                    // starts after it.
                    startBlockSpan = ((node as AccessorBlockSyntax) as MethodBlockBaseSyntax).BlockStatement.Span;
                    result = true;
                    break;
            }

#pragma warning restore IDE0010
            if (result)
            {
                // A header that really starts at offset 0 with a non-zero length still counts;
                // only the exact (0,0) marker is treated as no header.
                if (startBlockSpan.Start != 0 || startBlockSpan.Length != 0)
                {
                    // Worked example: a node spanning 100 to 200 (length 100) with a header at 100
                    // of length 20 gives a new start of 120 and a length of 100 - (120 - 100) =
                    // 80, so the fold still ends at 200.
                    span = new(startBlockSpan.Start + startBlockSpan.Length, span.Length - ((startBlockSpan.Start + startBlockSpan.Length) - span.Start));
                }
            }

            return result;
        }

        /// <summary>
        /// Folds a run of comment trivia into one region covering from the earliest to the latest
        /// comment. Whitespace and line breaks in the run do not move the bounds but lie inside
        /// them. Any documentation comment replaces the outline text, and a plain comment sets it
        /// only while nothing has been set yet.
        /// </summary>
        public override bool IsCollapsible(
            IEnumerable<SyntaxTrivia> triviaList,
            out string outlineText,
            out TextSpan span)
        {
            outlineText = string.Empty;
            var result = false;
            span = new(0, 0);

            // -1 marks that no comment has been seen yet, so the first comment sets both bounds
            // directly.
            int start = -1;
            int end = -1;
            foreach (SyntaxTrivia trivia in triviaList)
            {
                var kind = trivia.Kind();
#pragma warning disable IDE0010
                switch (kind)
                {
                    case SyntaxKind.DocumentationCommentTrivia:
                    case SyntaxKind.CommentTrivia:
                        if (trivia.IsKind(SyntaxKind.DocumentationCommentTrivia))
                        {
                            outlineText = GetCommentSummary(trivia);
                        }
                        else if (string.IsNullOrEmpty(outlineText))
                        {
                            outlineText = GetFirstLineComment(trivia);
                        }

                        result = true;
                        start = start == -1 ? trivia.FullSpan.Start : Math.Min(start, trivia.FullSpan.Start);
                        end = end == -1 ? trivia.FullSpan.End : Math.Max(end, trivia.FullSpan.End);
                        break;
                }
            }

            // Without a comment in the list, the span stays (0,0) and the method returns false.
            if (result)
            {
                if (string.IsNullOrEmpty(outlineText))
                {
                    outlineText = "...";
                }

                // Example: comments covering 10 to 30 and 32 to 50 give a span starting at 10 with
                // length 40.
                span = new(start, end - start);
            }

            return result;
        }

        /// <summary>
        /// A guide line is reported only for a listed block whose closing statement exists in the
        /// source. Declaration kinds also need ParserConsts.DeclarationGuideLines, and statement
        /// kinds need ParserConsts.StatementsGuideLines. The span is always the node span, and any
        /// other kind returns false.
        /// </summary>
        public override bool IsStructureGuideNode(SyntaxNode node, out TextSpan span)
        {
            span = node.Span;

#pragma warning disable IDE0010
            switch (node.Kind())
            {
                case SyntaxKind.ClassBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                    {
                        return false;
                    }

                    // The type pattern rechecks the node type, so the End statement is only read
                    // after the cast succeeds.
                    return node is ClassBlockSyntax ca && !ca.EndBlockStatement.IsMissing;

                case SyntaxKind.StructureBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                    {
                        return false;
                    }

                    return node is StructureBlockSyntax sa && !sa.EndBlockStatement.IsMissing;

                case SyntaxKind.InterfaceBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                    {
                        return false;
                    }

                    return node is InterfaceBlockSyntax ia && !ia.EndBlockStatement.IsMissing;

                case SyntaxKind.EnumBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                    {
                        return false;
                    }

                    return node is EnumBlockSyntax ea && !ea.EndEnumStatement.IsMissing;

                case SyntaxKind.NamespaceBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                    {
                        return false;
                    }

                    return node is NamespaceBlockSyntax na && !na.EndNamespaceStatement.IsMissing;

                case SyntaxKind.FunctionBlock:
                case SyntaxKind.SubBlock:
                case SyntaxKind.ConstructorBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                    {
                        return false;
                    }

                    return node is MethodBlockBaseSyntax ma && !ma.EndBlockStatement.IsMissing;

                case SyntaxKind.PropertyBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                    {
                        return false;
                    }

                    return node is PropertyBlockSyntax pa && !pa.EndPropertyStatement.IsMissing;

                case SyntaxKind.EventBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                    {
                        return false;
                    }

                    return node is EventBlockSyntax eva && !eva.EndEventStatement.IsMissing;

                case SyntaxKind.GetAccessorBlock:
                case SyntaxKind.SetAccessorBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                    {
                        return false;
                    }

                    return node is AccessorBlockSyntax aa && !aa.EndBlockStatement.IsMissing;

                case SyntaxKind.DoLoopUntilBlock:
                case SyntaxKind.DoLoopWhileBlock:
                    if (!ParserConsts.StatementsGuideLines)
                    {
                        return false;
                    }

                    return node is DoLoopBlockSyntax doa && !doa.LoopStatement.IsMissing;

                case SyntaxKind.ForBlock:
                    if (!ParserConsts.StatementsGuideLines)
                    {
                        return false;
                    }

                    // For and For Each blocks may have a null NextStatement. The property pattern
                    // treats null the same as a missing Next, and both give no guide.
                    return node is ForBlockSyntax fora && fora.NextStatement is { IsMissing: false };

                case SyntaxKind.ForEachBlock:
                    if (!ParserConsts.StatementsGuideLines)
                    {
                        return false;
                    }

                    return node is ForEachBlockSyntax forea && forea.NextStatement is { IsMissing: false };

                case SyntaxKind.SelectBlock:
                    if (!ParserConsts.StatementsGuideLines)
                    {
                        return false;
                    }

                    return node is SelectBlockSyntax sela && !sela.EndSelectStatement.IsMissing;

                case SyntaxKind.TryBlock:
                    if (!ParserConsts.StatementsGuideLines)
                    {
                        return false;
                    }

                    return node is TryBlockSyntax trya && !trya.EndTryStatement.IsMissing;

                case SyntaxKind.MultiLineIfBlock:
                    if (!ParserConsts.StatementsGuideLines)
                    {
                        return false;
                    }

                    return node is MultiLineIfBlockSyntax ifa && !ifa.EndIfStatement.IsMissing;

                case SyntaxKind.WhileBlock:
                    if (!ParserConsts.StatementsGuideLines)
                    {
                        return false;
                    }

                    return node is WhileBlockSyntax whilea && !whilea.EndWhileStatement.IsMissing;

                case SyntaxKind.UsingBlock:
                    if (!ParserConsts.StatementsGuideLines)
                    {
                        return false;
                    }

                    return node is UsingBlockSyntax usinga && !usinga.EndUsingStatement.IsMissing;

                case SyntaxKind.WithBlock:
                    if (!ParserConsts.StatementsGuideLines)
                    {
                        return false;
                    }

                    return node is WithBlockSyntax witha && !witha.EndWithStatement.IsMissing;
            }

#pragma warning restore IDE0010
            return false;
        }

        /// <summary>
        /// Treats the listed End statements as dividers between sibling members. The parent of an
        /// End statement is its own block, so the divider is left out only when that block is the
        /// last content of its enclosing block.
        /// </summary>
        public override bool IsContentDivider(SyntaxNode node, out TextSpan span)
        {
            span = node.Span;

#pragma warning disable IDE0010
            switch (node.Kind())
            {
                case SyntaxKind.EndStructureStatement:
                case SyntaxKind.EndInterfaceStatement:
                case SyntaxKind.EndClassStatement:
                case SyntaxKind.EndNamespaceStatement:
                case SyntaxKind.EndSubStatement:
                case SyntaxKind.EndFunctionStatement:
                case SyntaxKind.EndPropertyStatement:
                    // Example: a class holding Sub1, Sub2 and Sub3 gets dividers after End Sub of
                    // Sub1 and Sub2 but not after Sub3, which sits just before End Class.
                    return !IsLastContentNode(node.Parent);
            }

#pragma warning restore IDE0010

            return false;
        }

        /// <summary>
        /// Splits the comma- and space-separated default namespace list for the chosen technology
        /// and registers it with the solution under this repository's project. For example,
        /// "System, System.Drawing" becomes two entries, because RemoveEmptyEntries drops the empty
        /// piece between the comma and the space.
        /// </summary>
        public override void RegisterDefaultNamespaces(
            TechnologyEnvironment technology = TechnologyEnvironment.WinForms)
        {
            // A technology outside the two cases leaves def null, and that null is passed to
            // RegisterNamespaces.
            string[] def = null;
            switch (technology)
            {
                case TechnologyEnvironment.WinForms:
                    def = ParserConsts.DefaultWinFormsNamespaces.Split(
                        new char[] { ',', ' ' },
                        StringSplitOptions.RemoveEmptyEntries);
                    break;

                case TechnologyEnvironment.WPF:
                    def = ParserConsts.DefaultWPFNamespaces.Split(
                        new char[] { ',', ' ' },
                        StringSplitOptions.RemoveEmptyEntries);
                    break;
            }

            roslynSolution?.RegisterNamespaces(def, ProjectId);
        }

        /// <summary>
        /// Non-keyword tokens such as identifiers always qualify. A keyword qualifies only when it
        /// names a predefined type, so Integer or String pass and If or Dim do not.
        /// </summary>
        protected override bool IsValidReferenceToken(SyntaxToken token)
        {
            return !SyntaxFacts.IsKeywordKind(token.Kind()) || SyntaxFacts.IsPredefinedType(token.Kind());
        }

        /// <summary>
        /// When the node is the type named in a New expression, the whole object creation
        /// expression is returned instead of the bare type name. Any other node is returned
        /// unchanged.
        /// </summary>
        protected override SyntaxNode GetDeclarationNode(SyntaxNode node, int pos)
        {
            if (node.Parent is ObjectCreationExpressionSyntax objExpr &&
                objExpr.Type == node)
            {
                return objExpr;
            }

            return node;
        }

        /// <summary>
        /// Offers a closing quote or closing parenthesis right after an opening one is typed. The
        /// completion holds the caret marker followed by the closing character and is inserted at
        /// the caret as an empty range. A true result stops CodeCompletionAsync from running the
        /// base completion.
        /// </summary>
        protected virtual bool CompleteBrace(Point position, CodeCompletionArgs e)
        {
            if (!GetDocumentTextAndTree(out Document doc, out SourceText text, out SyntaxTree tree))
            {
                return false;
            }

            // Looking one column left of the caret examines the character just typed, and Math.Max
            // keeps column 0 from becoming -1.
            int pos = GetPosFromPosition(text, new Point(Math.Max(position.X - 1, 0), position.Y));
            SyntaxToken token = tree.GetRoot().FindToken(pos);
            string code = string.Empty;

            // True only when the token's trailing trivia contains a CR or LF, which means the
            // token ends its line.
            bool HasLineBreak(SyntaxToken token)
            {
                if (token.HasTrailingTrivia)
                {
                    string text = token.TrailingTrivia.ToString();
                    return text.Contains("\r") || text.Contains("\n");
                }

                return false;
            }

            if (token.IsKind(SyntaxKind.StringLiteralToken))
            {
                // With the caret just after a newly typed opening quote, the column to its left is
                // the quote itself, the literal's SpanStart, so a closing quote is offered. A
                // quote typed at the end of an existing literal lies past SpanStart and gets
                // nothing.
                if (pos <= token.SpanStart)
                {
                    code = SyntaxConsts.DefaultCaretAndSelectSymbol + "\"";
                }
            }
            else if (token.IsKind(SyntaxKind.OpenParenToken))
            {
                // For "(" followed directly by ")" on the same line nothing is added. If any other
                // token follows, or the parenthesis ends its line, ")" is offered.
                if (!token.GetNextToken().IsKind(SyntaxKind.CloseParenToken) ||
                    HasLineBreak(token))
                {
                    code = SyntaxConsts.DefaultCaretAndSelectSymbol + ")";
                }
            }

            // StartPosition and EndPosition both at the caret make the range empty, so the brace
            // text is inserted rather than replacing anything.
            if (!string.IsNullOrEmpty(code))
            {
                e.EndPosition = position;
                e.StartPosition = position;
                e.Provider = new BraceInfo();
                (e.Provider as BraceInfo).Brace = code;
                e.SelIndex = 0;
                e.Interval = 0;
                e.NeedShow = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs when the caret sits exactly at the start of a documentation comment. It builds a
        /// doc template for the declaration the comment precedes and sets the range to cover the
        /// typed marker. It returns true for any such position, even when no template is produced,
        /// so base completion is skipped there as well.
        /// </summary>
        protected virtual bool CompleteComment(Point position, CodeCompletionArgs e)
        {
            if (!GetDocumentTextAndTree(out Document doc, out SourceText text, out SyntaxTree tree))
            {
                return false;
            }

            int pos = GetPosFromPosition(text, position);
            string comment = GetXmlComment();
            SyntaxTrivia trivia = tree.GetRoot().FindTrivia(pos);

            // The empty-marker check guards overrides of GetXmlComment that return an empty
            // string. pos >= 0 rejects positions that could not be mapped into the text.
            if (comment != string.Empty && pos >= 0 && pos == trivia.SpanStart && IsXmlCommentArea(trivia))
            {
                // A documentation comment is leading trivia of the token that follows it, for
                // example the Public modifier of the Sub statement below it. That token's parent
                // must be a declaration statement for a template to be produced.
                SyntaxToken token = tree.GetRoot().FindToken(pos);
                if (token.Parent is DeclarationStatementSyntax dec)
                {
                    string template = GetCommentTemplateForNode(dec, comment);
                    if (template != string.Empty)
                    {
                        e.EndPosition = position;
                        // Example: if ''' was typed at columns 4 to 6 and the caret is at 7, the
                        // start moves back to column 4 so the typed marker is replaced by the
                        // template.
                        e.StartPosition = new(Math.Max(0, position.X - comment.Length), position.Y);
                        e.Provider = new CommentInfo();
                        (e.Provider as CommentInfo).Text = template;
                        e.SelIndex = 0;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks nodes and tokens depth first and adds a range for every element whose kind is in
        /// kinds. Nested matches are included, each parent before its descendants, and the
        /// recursion is as deep as the tree.
        /// </summary>
        protected virtual void ProcessStatementRange(
            SourceText text,
            SyntaxNodeOrToken node,
            IList<IRange> ranges,
            SyntaxKind[] kinds)
        {
            var kind = node.Kind();
            if (kinds.Contains(kind))
            {
                AddRange(text, node.Span, ranges);
            }

            foreach (var child in node.ChildNodesAndTokens())
            {
                ProcessStatementRange(text, child, ranges, kinds);
            }
        }

        protected virtual void AddRange(SourceText text, TextSpan span, IList<IRange> ranges)
        {
            // Zero-width spans, such as those of missing tokens, are skipped so no empty range is
            // added.
            if (span.IsEmpty)
            {
                return;
            }

            var start = GetPositionFromPos(text, span.Start);
            var end = GetPositionFromPos(text, span.End);
            ranges.Add(new Range(start, end));
        }

        /// <summary>
        /// The start comes from the first span with a non-zero start, and the length runs from that
        /// start to the End of the last span. For example, (10,5) and (20,5) give (10,15). A span
        /// at offset 0 counts as no start, so (0,5) and (8,4) give (8,4).
        /// </summary>
        protected virtual TextSpan ConcatSpans(TextSpan[] spans)
        {
            var start = 0;
            var length = 0;

            foreach (var span in spans)
            {
                start = start == 0 ? span.Start : start;
                length = start != 0 ? span.End - start : 0;
            }

            return new TextSpan(start, length);
        }

        /// <summary>
        /// When the owner enables CaseCorrection and the span holds at least one token, the tokens
        /// of the new root are case-corrected before the base class formats it. Otherwise newRoot
        /// goes to the base unchanged.
        /// </summary>
        protected override Document CreateFormattedDocument(
            Document document,
            SyntaxNode newRoot,
            TextSpan span,
            bool useSpaces,
            int spacesInTab)
        {
            // Validate if there are nodes in the selected span minus trivias, if not we don't even evaluate
            if (Owner is not null &&
                (Owner.Options & SyntaxParserOptions.CaseCorrection) != 0 &&
                newRoot.DescendantTokens(span).Any())
            {
                // The semantic model must come from the document that holds newRoot, so that
                // symbol lookups line up with the tokens being rewritten. Each .Result blocks the
                // calling thread until Roslyn finishes.
                Document processed = document.WithSyntaxRoot(newRoot);
                if (!processed.TryGetSyntaxRoot(out SyntaxNode newSyntaxRoot))
                {
                    newSyntaxRoot = processed.GetSyntaxRootAsync().Result;
                }

                if (!processed.TryGetSemanticModel(out SemanticModel newSemanticModel))
                {
                    newSemanticModel = processed.GetSemanticModelAsync().Result;
                }

                // Tokens are taken from newSyntaxRoot because ReplaceTokens runs on that tree, and
                // the dictionary keys must be tokens of the tree being rewritten.
                var tokens = newSyntaxRoot.DescendantTokens(span);
                var correction = new CaseCorrection(newSemanticModel, span);
                var replacements = new Dictionary<SyntaxToken, SyntaxToken>();
                // All changes are collected before any replacement, since replacing one token
                // produces a new tree whose tokens no longer match the ones gathered here.
                foreach (var token in tokens)
                {
                    var newToken = correction.VisitToken(token);
                    if (newToken != token)
                    {
                        replacements[token] = newToken;
                    }
                }

                if (replacements.Count > 0)
                {
                    // Apply the changed tokens replacing the old ones in one operation
                    newRoot = newSyntaxRoot.ReplaceTokens(replacements.Keys, (token, _) => replacements[token]);
                }
            }

            return base.CreateFormattedDocument(
                document,
                newRoot,
                span,
                useSpaces,
                spacesInTab);
        }

        /// <summary>
        /// Returns case-correction edits as text changes against the current document, before
        /// formatting. Each change replaces only the token span, so surrounding trivia is left
        /// alone. The result is null when the option is off, the span has no tokens, or nothing
        /// differs, and callers must allow for that.
        /// </summary>
        protected override IEnumerable<TextChange> PreProcessFormatChanges(
            Document document,
            SyntaxTree tree,
            SourceText text,
            TextSpan span)
        {
            // Created only when the first difference is found, which is why an unchanged span
            // gives null rather than an empty list.
            IList<TextChange> list = null;

            if (Owner is not null && (Owner.Options & SyntaxParserOptions.CaseCorrection) != 0)
            {
                var tokens = tree.GetRoot().DescendantTokens(span);
                if (tokens.Any())
                {
                    if (!document.TryGetSemanticModel(out SemanticModel model))
                    {
                        model = document.GetSemanticModelAsync().Result;
                    }

                    var correction = new CaseCorrection(model, span);
                    foreach (var token in tokens)
                    {
                        var newToken = correction.VisitToken(token);
                        if (newToken != token)
                        {
                            if (list == null)
                            {
                                list = new List<TextChange>();
                            }

                            list.Add(new TextChange(token.Span, newToken.ValueText));
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// The last child of a Visual Basic block is its End statement. A member is therefore the
        /// last content when it is the second-to-last child of an enclosing block that IsBlockNode
        /// accepts. Parents outside that list, such as a compilation unit, always give false.
        /// </summary>
        protected bool IsLastContentNode(SyntaxNode node)
        {
            SyntaxNode parent = node?.Parent;

            if (parent is not null)
            {
                if (IsBlockNode(parent, node.Span.End))
                {
                    var childs = parent.ChildNodes();
                    if (childs.Count() > 1 && childs.ElementAt(childs.Count() - 2) == node)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Matches on runtime type, so MethodBlockBaseSyntax and TypeBlockSyntax also match every
        /// block type derived from them. EndBlockStatementSyntax makes End statements count as
        /// block syntax too.
        /// </summary>
        protected override bool IsBlockSyntax(SyntaxNode node)
        {
            // We use a white list of nodes that we need to mark here, using a blacklist may cause more problems
            // as outlining needs that these nodes contains a end block marker.
            return node is AccessorBlockSyntax
                or CaseBlockSyntax
                or ClassBlockSyntax
                or ConstructorBlockSyntax
                or DoLoopBlockSyntax
                or EndBlockStatementSyntax
                or EnumBlockSyntax
                or EventBlockSyntax
                or ForBlockSyntax
                or InterfaceBlockSyntax
                or MethodBlockBaseSyntax
                or MethodBlockSyntax
                or ModuleBlockSyntax
                or MultiLineIfBlockSyntax
                or NamespaceBlockSyntax
                or OperatorBlockSyntax
                or PropertyBlockSyntax
                or SelectBlockSyntax
                or StructureBlockSyntax
                or SyncLockBlockSyntax
                or TryBlockSyntax
                or TypeBlockSyntax
                or UsingBlockSyntax
                or WhileBlockSyntax
                or WithBlockSyntax;
        }

        /// <summary>
        /// Case and Case Else statement lines count as indent nodes in addition to whatever the
        /// base class accepts.
        /// </summary>
        protected override bool IsIndentNode(SyntaxNode node, int pos) =>
            base.IsIndentNode(node, pos) ||
            node.IsKind(SyntaxKind.CaseStatement) ||
            node.IsKind(SyntaxKind.CaseElseStatement);

        /// <summary>
        /// Classifies by kind alone, and pos plays no part. Besides whole blocks, the If header
        /// statement, ElseIf blocks and Case blocks count. Module, SyncLock, With and Using blocks
        /// return false.
        /// </summary>
        protected override bool IsBlockNode(SyntaxNode node, int pos)
        {
            var kind = node.Kind();
#pragma warning disable IDE0010
            switch (kind)
            {
                case SyntaxKind.NamespaceBlock:
                case SyntaxKind.ClassBlock:
                case SyntaxKind.StructureBlock:
                case SyntaxKind.InterfaceBlock:
                case SyntaxKind.EnumBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.SubBlock:
                case SyntaxKind.ConstructorBlock:
                case SyntaxKind.PropertyBlock:
                case SyntaxKind.GetAccessorBlock:
                case SyntaxKind.SetAccessorBlock:
                case SyntaxKind.EventBlock:
                case SyntaxKind.WhileBlock:
                case SyntaxKind.MultiLineIfBlock:
                case SyntaxKind.ElseIfBlock:
                case SyntaxKind.IfStatement:
                case SyntaxKind.SelectBlock:
                case SyntaxKind.CaseBlock:
                case SyntaxKind.TryBlock:
                case SyntaxKind.ForBlock:
                case SyntaxKind.ForEachBlock:
                case SyntaxKind.SimpleDoLoopBlock:
                case SyntaxKind.DoWhileLoopBlock:
                case SyntaxKind.DoUntilLoopBlock:
                case SyntaxKind.DoLoopUntilBlock:
                case SyntaxKind.DoLoopWhileBlock:
                    return true;
            }
#pragma warning restore IDE0010
            return false;
        }

        /// <summary>
        /// The comment marker is placed in front of every line. Parameter lines come only from a
        /// MethodBaseSyntax with a parameter list; a Sub declared without parentheses has no list
        /// and gets none.
        /// </summary>
        protected virtual string GetCommentTemplateForNode(
            VisualBasicSyntaxNode node,
            string comment)
        {
            var template = new StringBuilder();
            // The result has this shape: "''' <summary>", then a caret line, then the closing
            // summary tag. It is followed by one param line per parameter and an optional returns
            // line. Lines are joined with CRLF.
            template.Append(comment + " " + string.Format(ParserConsts.XmlTag, "summary"));
            template.Append("\r\n");
            template.Append(comment + " " + SyntaxConsts.DefaultCaretSymbol);
            template.Append("\r\n");
            template.Append(comment + " " + string.Format(ParserConsts.XmlEndTag, "summary".ToLower()));

            if (node is MethodBaseSyntax method)
            {
                ParameterListSyntax param = method.ParameterList;
                if (param is not null)
                {
                    foreach (var par in param.Parameters)
                    {
                        template.Append("\r\n");
                        template.Append(comment + " " + string.Format(ParserConsts.XmlComplexTag, "param", "name", par.Identifier));
                    }
                }

                // Only top-level statements of the method block are scanned. A Return nested
                // inside an If or a loop adds no returns line, and the first top-level Return adds
                // exactly one.
                if (method is MethodStatementSyntax methodSt &&
                    methodSt.Parent is MethodBlockSyntax methodBlock)
                {
                    var sts = methodBlock.Statements;
                    foreach (var st in sts)
                    {
                        if (st is ReturnStatementSyntax)
                        {
                            template.Append("\r\n");
                            template.Append(comment + " " + string.Format(ParserConsts.XmlTag, "returns"));
                            template.Append(string.Format(ParserConsts.XmlEndTag, "returns"));
                            break;
                        }
                    }
                }
            }

            return template.ToString();
        }

        /// <summary>
        /// Reports whether a node declares something and may move node, through the ref parameter,
        /// to the declaring node. Type header statements move to their block, and a
        /// ModifiedIdentifier inside a Parameter moves to that Parameter. Any other
        /// ModifiedIdentifier is accepted when its parent is a declaration kind, such as a
        /// VariableDeclarator.
        /// </summary>
        protected override bool IsDeclarationNode(ref SyntaxNode node)
        {
#pragma warning disable IDE0010
            switch (node.Kind())
            {
                case SyntaxKind.NamespaceBlock:
                case SyntaxKind.StructureBlock:
                case SyntaxKind.InterfaceBlock:
                case SyntaxKind.ClassBlock:
                case SyntaxKind.EnumBlock:
                case SyntaxKind.EnumMemberDeclaration:
                case SyntaxKind.SubBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.ConstructorBlock:
                case SyntaxKind.PropertyBlock:
                case SyntaxKind.EventBlock:
                case SyntaxKind.DelegateSubStatement:
                case SyntaxKind.DelegateFunctionStatement:
                case SyntaxKind.EventStatement:
                case SyntaxKind.PropertyStatement:
                case SyntaxKind.VariableDeclarator:
                    return true;

                case SyntaxKind.SubStatement:
                case SyntaxKind.FunctionStatement:
                case SyntaxKind.SubNewStatement:
                case SyntaxKind.Parameter:
                    return true;

                case SyntaxKind.StructureStatement:
                case SyntaxKind.InterfaceStatement:
                case SyntaxKind.ClassStatement:
                case SyntaxKind.EnumStatement:
                    // Example: a ClassStatement moves to its ClassBlock, which matches the first
                    // group, so the caller receives the block and true.
                    if (node.Parent is not null)
                    {
                        node = node.Parent;
                        return IsDeclarationNode(ref node);
                    }

                    return false;

                case SyntaxKind.ModifiedIdentifier:
                    if (node.Parent is not null)
                    {
                        if (node.Parent.IsKind(SyntaxKind.Parameter))
                        {
                            node = node.Parent;
                            return true;
                        }
                        else
                        {
                            var parent = node.Parent;
                            return IsDeclarationNode(ref parent);
                        }
                    }

                    return false;
            }

#pragma warning restore IDE0010
            return false;
        }

        /// <summary>
        /// Uses the declared name token when FindNameToken finds one. Otherwise it falls back to
        /// the node's full text, trimmed.
        /// </summary>
        protected override string GetNodeName(SyntaxNode node)
        {
            var token = default(SyntaxToken);
            if (FindNameToken(node, ref token))
            {
                return token.Text;
            }

            // When it's not possible to get the name we return the node text
            return node.ToString().Trim();
        }

        /// <summary>
        /// Snippet members are reported for every language argument.
        /// </summary>
        protected override bool HasSnippetMembers(string language) => true;

        /// <summary>
        /// Completion is withheld inside comments, region directives and string literals.
        /// </summary>
        protected override bool CanProvideCodeCompletion(SyntaxNode root, int position) =>
            !IsCommentArea(root, position) && !IsStringArea(root, position);

        /// <summary>
        /// When the node is the Name part of a member access, the method recurses on the access
        /// itself. That node is not a kind FindNameToken knows, so its full text becomes the name;
        /// for a.b.c with the caret on c the result is "a.b.c".
        /// </summary>
        protected override string GetQuickInfoName(SyntaxNode node)
        {
            // For members the returned node is the name of the member, we use the complete
            // qualified member name in this cases
            if (node.Parent is MemberAccessExpressionSyntax acc && acc.Name == node)
            {
                return GetQuickInfoName(acc);
            }

            return GetNodeName(node);
        }

        /// <summary>
        /// Broader than IsBlockNode in some ways: it adds Module, Operator, SyncLock and With
        /// blocks. It leaves out ElseIf blocks, the If header statement, Case blocks and
        /// DoUntilLoopBlock, and neither list includes Using blocks.
        /// </summary>
        protected override bool IsSyntaxBlockNode(SyntaxNode node)
        {
            var kind = node.Kind();
#pragma warning disable IDE0010
            switch (kind)
            {
                case SyntaxKind.NamespaceBlock:
                case SyntaxKind.ClassBlock:
                case SyntaxKind.ModuleBlock:
                case SyntaxKind.StructureBlock:
                case SyntaxKind.InterfaceBlock:
                case SyntaxKind.EnumBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.SubBlock:
                case SyntaxKind.ConstructorBlock:
                case SyntaxKind.OperatorBlock:

                case SyntaxKind.GetAccessorBlock:
                case SyntaxKind.SetAccessorBlock:
                case SyntaxKind.PropertyBlock:
                case SyntaxKind.EventBlock:
                case SyntaxKind.WhileBlock:
                case SyntaxKind.MultiLineIfBlock:
                case SyntaxKind.SelectBlock:
                case SyntaxKind.TryBlock:
                case SyntaxKind.SyncLockBlock:
                case SyntaxKind.WithBlock:
                case SyntaxKind.SimpleDoLoopBlock:
                case SyntaxKind.DoWhileLoopBlock:
                case SyntaxKind.DoLoopWhileBlock:
                case SyntaxKind.DoLoopUntilBlock:
                case SyntaxKind.ForBlock:
                case SyntaxKind.ForEachBlock:
                    return true;
            }
#pragma warning restore IDE0010
            return false;
        }

        /// <summary>
        /// A suggestion-mode item takes priority over any selected index. Otherwise a negative
        /// index means nothing is focused, and any other index focuses the selection.
        /// </summary>
        protected override ItemFocusMode CodeCompletionFocusMode(CompletionList data, int selectedIndex)
        {
            if (data.SuggestionModeItem is not null)
            {
                return ItemFocusMode.Suggestion;
            }

            if (selectedIndex < 0)
            {
                return ItemFocusMode.DontFocus;
            }

            return ItemFocusMode.Selection;
        }

        /// <summary>
        /// Breakpoint span lookup is handed entirely to VBStatements.TryGetBreakpointSpan with the
        /// same arguments.
        /// </summary>
        protected override bool TryGetBreakpointSpan(
            SyntaxTree tree,
            int position,
            CancellationToken cancellationToken,
            out TextSpan breakpointSpan) =>
            VBStatements.TryGetBreakpointSpan(tree, position, cancellationToken, out breakpointSpan);

        /// <summary>
        /// Takes the first line of the comment, appends " ..." to show that it continues, and
        /// passes the result through LimitCommentText. For example, "' Load data" followed by more
        /// lines gives "' Load data ...".
        /// </summary>
        private string GetFirstLineComment(SyntaxTrivia trivia)
        {
            var lines = trivia.ToFullString().Split(new char[] { '\r', '\n' });
            return lines.Length == 0 ? "..." : LimitCommentText(lines[0] + " ...");
        }

        /// <summary>
        /// Returns "..." when summary display is off. Otherwise it uses the first non-blank line
        /// after the line containing &lt;summary&gt;, trimmed, with TrimStart applied for the '''
        /// and closing-summary strings, placed after "''' &lt;summary&gt; " and shortened by
        /// LimitCommentText.
        /// </summary>
        private string GetCommentSummary(SyntaxTrivia trivia)
        {
            if (!SyntaxConsts.DisplaySummaryForCommentOutline)
            {
                return "...";
            }

            // Splitting on CR and LF separately leaves empty entries between each pair, and the
            // whitespace check below skips them.
            var lines = trivia.ToFullString().Split(new char[] { '\r', '\n' });
            var found = false;
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                if (found)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        var result = string.Format(
                            "''' <summary> {0}",
                            line.Trim().TrimStart("'''").Trim().TrimStart("</summary>"));

                        return LimitCommentText(result);
                    }
                }
                else
                {
                    if (line.Contains("<summary>"))
                    {
                        found = true;
                    }
                }
            }

            return "...";
        }

        /// <summary>
        /// Example with a limit of 10: "Loads the data file" is cut to "Loads the ", trimmed to
        /// "Loads the", and becomes "Loads the...".
        /// </summary>
        private string LimitCommentText(string comment)
        {
            var ctext = comment.Trim();
            return ctext.Length > SyntaxConsts.MaxTriviaCommentLength ?
                ctext.Substring(0, SyntaxConsts.MaxTriviaCommentLength).Trim() + "..." : ctext;
        }

        /// <summary>
        /// Returns true when the position lies directly in comment, documentation or
        /// region-directive trivia. Otherwise it scans the leading trivia of the owning token that
        /// starts before the found trivia. A comment sets the flag and a line break clears it, so
        /// the result reflects a comment earlier on the same line. Colon and line-continuation
        /// trivia leave the flag as it is.
        /// </summary>
        private bool IsCommentArea(SyntaxNode root, int position)
        {
            var trivia = root.FindTrivia(position);
            var kind = trivia.Kind();
            switch (kind)
            {
                case SyntaxKind.CommentTrivia:
                case SyntaxKind.DocumentationCommentTrivia:
                case SyntaxKind.EndRegionDirectiveTrivia:
                case SyntaxKind.RegionDirectiveTrivia:
                    return true;
            }

            // We ensure that if we are in a line with a comment or region directive
            // directly in the start of the line there are no tokens, this is to only
            // detect comment or region when they start the line.
            var comment = false;
            // Example: leading trivia of a comment, an end of line, then whitespace holding the
            // position gives true and then false, so the result is false.
            foreach (var t in trivia.Token.LeadingTrivia.Where(t => t.SpanStart < trivia.SpanStart))
            {
                var tkind = t.Kind();
                switch (tkind)
                {
                    case SyntaxKind.EndOfLineTrivia:
                        comment = false;
                        break;

                    case SyntaxKind.XmlTextLiteralToken:
                    case SyntaxKind.DocumentationCommentTrivia:
                    case SyntaxKind.CommentTrivia:
                    case SyntaxKind.DocumentationCommentExteriorTrivia:
                        comment = true;
                        break;

                    case SyntaxKind.ColonTrivia:
                    case SyntaxKind.LineContinuationTrivia:
                        break;
                }
            }

            return comment;
        }

        /// <summary>
        /// FindToken returns the token whose span or trivia covers the position, so only a position
        /// inside a string literal token counts as string area.
        /// </summary>
        private bool IsStringArea(SyntaxNode root, int position)
        {
            if (root.FindToken(position).IsKind(SyntaxKind.StringLiteralToken))
            {
                return true;
            }

            return false;
        }

        private bool IsXmlCommentArea(SyntaxTrivia trivia)
        {
            if (trivia.IsKind(SyntaxKind.DocumentationCommentTrivia))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Block kinds descend into their header statement. Header statements, ModifiedIdentifier
        /// and the declarator kinds then take their first identifier token, while Sub New yields
        /// its New keyword. For example, the declarator of "Dim total As Integer" reaches the
        /// ModifiedIdentifier and returns "total". Unlisted kinds return false, and GetNodeName
        /// then falls back to the node's text.
        /// </summary>
        private bool FindNameToken(SyntaxNode node, ref SyntaxToken token)
        {
            var result = false;
            var kind = node.Kind();
#pragma warning disable IDE0010
            switch (kind)
            {
                case SyntaxKind.ClassBlock:
                    foreach (var n in node.ChildNodes())
                    {
                        if (n.IsKind(SyntaxKind.ClassStatement))
                        {
                            result = FindNameToken(n, ref token);
                            break;
                        }
                    }

                    break;

                case SyntaxKind.StructureBlock:
                    foreach (var n in node.ChildNodes())
                    {
                        if (n.IsKind(SyntaxKind.StructureStatement))
                        {
                            result = FindNameToken(n, ref token);
                            break;
                        }
                    }

                    break;

                case SyntaxKind.InterfaceBlock:
                    foreach (var n in node.ChildNodes())
                    {
                        if (n.IsKind(SyntaxKind.InterfaceStatement))
                        {
                            result = FindNameToken(n, ref token);
                            break;
                        }
                    }

                    break;

                case SyntaxKind.EnumBlock:
                    foreach (var n in node.ChildNodes())
                    {
                        if (n.IsKind(SyntaxKind.EnumStatement))
                        {
                            result = FindNameToken(n, ref token);
                            break;
                        }
                    }

                    break;

                case SyntaxKind.PropertyBlock:
                    foreach (var n in node.ChildNodes())
                    {
                        if (n.IsKind(SyntaxKind.PropertyStatement))
                        {
                            result = FindNameToken(n, ref token);
                            break;
                        }
                    }

                    break;

                case SyntaxKind.SubBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.ConstructorBlock:
                    // This loop has no break, but a method block holds one header statement, so at
                    // most one match sets the result.
                    foreach (var n in node.ChildNodes())
                    {
                        var kd = n.Kind();
                        if (kd == SyntaxKind.SubStatement || kd == SyntaxKind.FunctionStatement ||
                            kd == SyntaxKind.SubNewStatement)
                        {
                            result = FindNameToken(n, ref token);
                        }
                    }

                    break;

                case SyntaxKind.VariableDeclarator:
                case SyntaxKind.Parameter:
                    foreach (var n in node.ChildNodes())
                    {
                        if (n.IsKind(SyntaxKind.ModifiedIdentifier))
                        {
                            result = FindNameToken(n, ref token);
                            break;
                        }
                    }

                    break;

                case SyntaxKind.StructureStatement:
                case SyntaxKind.InterfaceStatement:
                case SyntaxKind.ClassStatement:
                case SyntaxKind.EnumStatement:
                case SyntaxKind.SubStatement:
                case SyntaxKind.FunctionStatement:
                case SyntaxKind.DelegateSubStatement:
                case SyntaxKind.DelegateFunctionStatement:
                case SyntaxKind.EventStatement:
                case SyntaxKind.PropertyStatement:
                case SyntaxKind.ModifiedIdentifier:
                    foreach (var n in node.ChildTokens())
                    {
                        if (n.RawKind == (int)SyntaxKind.IdentifierToken)
                        {
                            result = true;
                            token = n;
                            break;
                        }
                    }

                    break;

                case SyntaxKind.SubNewStatement:
                    foreach (var n in node.ChildTokens())
                    {
                        if (n.RawKind == (int)SyntaxKind.NewKeyword)
                        {
                            result = true;
                            token = n;
                            break;
                        }
                    }

                    break;
            }

#pragma warning restore IDE0010
            return result;
        }

        /// <summary>
        /// ContainsDiagnostics covers the whole subtree. Climbing from the node at the caret
        /// therefore stops at the first ancestor that holds any diagnostic, which may lie outside
        /// the caret's own statement. The result is null when nothing up to the root has one.
        /// </summary>
        private SyntaxNode GetIncompleteNode(Point position)
        {
            for (var node = GetNodeAt(position); node is not null; node = node.Parent)
            {
                if (node.ContainsDiagnostics)
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a Visual Basic compiler diagnostic ID to the closing statement to insert. The text
        /// is preceded by two line breaks, so a blank line sits between the caret and the closing
        /// line. Unknown IDs leave the code empty and return false.
        /// </summary>
        private bool GetCode(Diagnostic diagnostic, out string code)
        {
            code = string.Empty;
            switch (diagnostic.Id)
            {
                case "BC30026":
                    code += "End Sub";
                    break;

                case "BC30027":
                    code += "End Function";
                    break;

                case "BC30081":
                    // The diagnostic's source text is lowercased and searched for "then". Without
                    // it, " Then" is appended to the current line, followed by a blank line and
                    // End If, and the method returns without the leading line breaks. For "If x >
                    // 0" the result is " Then", an empty line, and "End If".
                    if (!diagnostic.Location.SourceTree.GetText().
                        GetSubText(diagnostic.Location.SourceSpan).ToString().ToLower().Contains("then"))
                    {
                        code += " Then\r\n\r\nEnd If";
                        return true;
                    }

                    code += "End If";
                    break;

                case "BC30082":
                    code += "End While";
                    break;

                case "BC30083":
                    code += "Loop";
                    break;

                case "BC30084":
                    code += "Next";
                    break;

                case "BC30095":
                    code += "End Select";
                    break;

                case "BC30185":
                    code += "End Enum";
                    break;

                case "BC30624": // Structure '<name>' is missing an 'End Structure' statement.
                case "BC30195":
                    code += "End Structure";
                    break;

                case "BC30253": // Interface '<name>' is missing an 'End Interface' statement.
                    code += "End Interface";
                    break;

                case "BC30384":
                    code += "End Try";
                    break;

                case "BC30481":
                    code += "End Class";
                    break;

                case "BC30626":
                    code += "End Namespace";
                    break;

                case "BC30631":
                    code += "End Get";
                    break;

                case "BC30633":
                    code += "End Set";
                    break;

                case "BC36008":
                    code += "End Using";
                    break;
            }

            // Example: "End Sub" becomes two CRLFs followed by "End Sub". An empty code stays
            // empty, which makes the return value false.
            code = code != string.Empty ? "\r\n\r\n" + code : code;
            return code != string.Empty;
        }

        /// <summary>
        /// Encapsulates all the logic necessary to correct the identifier and keywords case.
        /// </summary>
        public class CaseCorrection : VisualBasicSyntaxRewriter
        {
            /// <summary>
            /// The span limits which tokens are corrected, and the model resolves identifier
            /// symbols. Both are fixed for the lifetime of the instance.
            /// </summary>
            private TextSpan span;
            private SemanticModel model;

            /// <summary>
            /// base(false) turns off visiting into structured trivia such as documentation comments
            /// and directives when this is used as a full rewriter.
            /// </summary>
            public CaseCorrection(SemanticModel model, TextSpan span)
                : base(false)
            {
                this.model = model;
                this.span = span;
            }

            /// <summary>
            /// Only tokens whose span intersects the correction span are changed, and a token that
            /// merely touches either end of the span still counts. Keywords and contextual keywords
            /// get the canonical spelling, identifiers get their symbol's casing, and every other
            /// token goes to the base visitor.
            /// </summary>
            public override SyntaxToken VisitToken(SyntaxToken token)
            {
                if (token.Span.IntersectsWith(span))
                {
                    if (SyntaxFacts.IsKeywordKind(token.Kind()) ||
                        SyntaxFacts.IsContextualKeyword(token.Kind()))
                    {
                        return VisitKeyword(token);
                    }

                    if (token.IsKind(SyntaxKind.IdentifierToken))
                    {
                        return VisitIdentifier(token);
                    }
                }

                return base.VisitToken(token);
            }

            /// <summary>
            /// Resolves the symbol of the token's parent node. The token is respelled only when the
            /// symbol name equals its text ignoring case but differs in case, and its trivia is
            /// kept. For example, a variable declared MyValue and written myvalue becomes MyValue.
            /// </summary>
            private SyntaxToken VisitIdentifier(SyntaxToken token)
            {
                if (!VbRepository.CorrectIdentifiersCase)
                {
                    return token;
                }

                if (token.IsMissing)
                {
                    return token;
                }

                // SymbolInfo is a struct, so info is null only when there is no model.
                var info = model?.GetSymbolInfo(token.Parent);
                if (info is null)
                {
                    return token;
                }

                // Unresolved identifiers have no symbol, so name is null and the token is returned
                // unchanged. An escaped identifier such as [Foo] keeps its brackets in ToString,
                // never equals the symbol name, and is left as written.
                var name = info?.Symbol?.Name;
                if (!string.IsNullOrWhiteSpace(name))
                {
                    var identifier = token.ToString();
                    if (name != identifier)
                    {
                        if (name.Equals(identifier, StringComparison.OrdinalIgnoreCase))
                        {
                            return SyntaxFactory.Identifier(token.LeadingTrivia, name, token.TrailingTrivia);
                        }
                    }
                }

                return token;
            }

            /// <summary>
            /// SyntaxFacts.GetText supplies the canonical spelling for the keyword kind, so "dim"
            /// becomes "Dim" with its trivia kept. Missing tokens and kinds without fixed text are
            /// returned unchanged.
            /// </summary>
            private SyntaxToken VisitKeyword(SyntaxToken token)
            {
                if (!VbRepository.CorrectKeywordsCase)
                {
                    return token;
                }

                if (token.IsMissing)
                {
                    return token;
                }

                var original = token.ToString();
                var name = SyntaxFacts.GetText(token.Kind());
                if (!string.IsNullOrWhiteSpace(name))
                {
                    if (original != name)
                    {
                        return SyntaxFactory.Token(
                            token.LeadingTrivia,
                            token.Kind(),
                            token.TrailingTrivia,
                            name);
                    }
                }

                return token;
            }
        }
    }
}
