/*
 * Supplies the C#-specific behaviour of a Roslyn-backed editor repository. It decides which syntax
 * nodes and comment runs fold and what outline text they show, where block structure guides are
 * drawn, and when a new line after a header token needs extra indentation. It also provides
 * several code-completion helpers. CodeCompletionAsync sends comment, special-key and member-list
 * requests to CompleteComment, CompleteBrace and CompleteSpecialListMembers, and falls back to the
 * base implementation when none of them handles the request. The event-handler path runs
 * IsEventAssignment, FindUniqueSymbolNameAndPos and GetMethodTemplateForEvent in turn, and leaves
 * the final insert to SpecialMembers_ClosePopup once the popup closes with an accepted item.
 * Editor positions arrive as Point values and are turned into text offsets through helpers such as
 * GetPosFromPosition and FindTokenAt.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Veldevik.Syntax.CodeCompletion;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

using static Veldevik.Common.StringConsts;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents C# repository.
    /// </summary>

    public class CsRepository : RoslynRepository
    {
        /// <summary>
        /// Holds the solution given to the constructor, which passes the same instance on to the
        /// base class as well.
        /// </summary>
        private readonly IRoslynSolution roslynSolution;

        /// <summary>
        /// Initializes a new instance of the <see cref="CsRepository"/> class.
        /// </summary>
        /// <param name="owner">The syntax parser.</param>
        /// <param name="roslynSolution">The Roslyn solution.</param>
        /// <param name="caseSensitive">
        /// <b>True</b> if parser is case sensitive.
        /// </param>
        public CsRepository(
            ISyntaxParser owner, IRoslynSolution roslynSolution, bool caseSensitive) : base(owner, roslynSolution, caseSensitive)
        {
            this.roslynSolution = roslynSolution;
        }

        /// <inheritdoc/>
        public override bool IsCollapsible(
            SyntaxNode node,
            out string outlineText,
            out TextSpan span,
            bool checkStatements)
        {
            // For nodes the outline text is always "...". The span starts as the whole node and is
            // narrowed at the end, so that the header stays visible when the node is folded.
            outlineText = "...";
            span = node.Span;
            bool bOk = false;
            // Span of the header part that must stay visible. A default value (start 0, length 0)
            // is read by the trimming step at the end as "no header", and the full node span is
            // kept.
            TextSpan intSpan = new TextSpan();

            if (node is ClassDeclarationSyntax)
            {
                var n = (BaseTypeDeclarationSyntax)node;
                intSpan = n.Identifier.Span;
                if (n.BaseList != null)
                    intSpan = n.BaseList.Span;
                bOk = true;
            }

            // Each case picks the header whose end becomes the start of the fold. Declarations
            // always fold. Control statements fold only when checkStatements is true. Any other
            // kind leaves bOk false and returns the unchanged full node span.
            switch (node.Kind())
            {
            case SyntaxKind.ClassDeclaration:
            case SyntaxKind.EnumDeclaration:
            case SyntaxKind.InterfaceDeclaration:
            case SyntaxKind.StructDeclaration:
                if (node is BaseListSyntax btl)
                {
                    intSpan = btl.Types.Span;
                    bOk = true;
                    break;
                }

                // The header ends at the base list if there is one, otherwise at the type name. So
                // "class Foo : Bar" folds from just after "Bar", and "enum Color" from just after
                // "Color".
                var bt = (BaseTypeDeclarationSyntax)node;
                intSpan = bt.Identifier.Span;
                if (bt.BaseList != null)
                    intSpan = bt.BaseList.Span;

                bOk = true;

                break;
            case SyntaxKind.DoStatement:
                intSpan = ((DoStatementSyntax)node).DoKeyword.Span;
                bOk = checkStatements;
                break;
            case SyntaxKind.ForStatement:
                intSpan = ((ForStatementSyntax)node).ForKeyword.Span;
                bOk = checkStatements;
                break;
            case SyntaxKind.ForEachStatement:
                intSpan = ((ForEachStatementSyntax)node).ForEachKeyword.Span;
                bOk = checkStatements;
                break;
            case SyntaxKind.LockStatement:
                intSpan = ((LockStatementSyntax)node).LockKeyword.Span;
                bOk = checkStatements;
                break;
            case SyntaxKind.UsingStatement:
                intSpan = ((UsingStatementSyntax)node).UsingKeyword.Span;
                bOk = checkStatements;
                break;
            case SyntaxKind.SwitchStatement:
                intSpan = ((SwitchStatementSyntax)node).SwitchKeyword.Span;
                bOk = checkStatements;
                break;
            case SyntaxKind.TryStatement:
                intSpan = ((TryStatementSyntax)node).TryKeyword.Span;
                bOk = checkStatements;
                break;
            case SyntaxKind.WhileStatement:
                intSpan = ((WhileStatementSyntax)node).WhileKeyword.Span;
                bOk = checkStatements;
                break;
            // For if, the header is the closing parenthesis of the condition, or the if keyword
            // while that parenthesis is still missing during typing.
            case SyntaxKind.IfStatement:
                var statement = (IfStatementSyntax)node;
                {
                    if (!statement.CloseParenToken.IsMissing)
                        intSpan = statement.CloseParenToken.Span;
                    else
                        intSpan = statement.IfKeyword.Span;
                }

                // When an else follows, the fold is cut off at the end of the then-statement, so
                // the else clause folds on its own through the ElseClause case. Example: an if
                // spanning 100..200 whose statement ends at 150 gets a span starting at 100 with
                // length 50.
                if (statement.Else != null
                    && !statement.Statement.IsMissing)
                {
                    span = new TextSpan(
                        span.Start,
                        statement.Statement.Span.End - span.Start);
                }

                bOk = checkStatements;
                break;
            case SyntaxKind.ElseClause:
                var elseStatement = (ElseClauseSyntax)node;

                // Don't put any adornment point on else clause,
                // when the child of the else clause is if statment.
                if (elseStatement.Statement.Kind() == SyntaxKind.IfStatement)
                {
                    return false;
                }

                // A plain else keeps its keyword visible. An else-if was already rejected above,
                // so the nested if supplies that fold instead.
                intSpan = elseStatement.ElseKeyword.Span;
                bOk = checkStatements;
                break;
            case SyntaxKind.NamespaceDeclaration:
                intSpan = ((NamespaceDeclarationSyntax)node).Name.Span;
                bOk = true;
                break;
            // A base list on its own never folds; the type declaration case already keeps it
            // inside the visible header.
            case SyntaxKind.BaseList:
                intSpan = ((BaseListSyntax)node).Types.Span;
                bOk = false;
                break;
            // Methods, constructors and destructors fold after their parameter list, so "void
            // Run(int x)" stays visible.
            case SyntaxKind.ConstructorDeclaration:
            case SyntaxKind.DestructorDeclaration:
            case SyntaxKind.MethodDeclaration:
                intSpan = ((BaseMethodDeclarationSyntax)node).ParameterList.Span;
                bOk = true;
                break;
            case SyntaxKind.LocalFunctionStatement:
                intSpan = ((LocalFunctionStatementSyntax)node).ParameterList.Span;
                bOk = true;
                break;
            case SyntaxKind.PropertyDeclaration:
                intSpan = ((PropertyDeclarationSyntax)node).Identifier.Span;
                bOk = true;
                break;
            // Indexers fold after the "[...]" parameter list, or after "this" when there is no
            // parameter list node.
            case SyntaxKind.IndexerDeclaration:
                var indexeDeclSyntax = (IndexerDeclarationSyntax)node;
                intSpan = indexeDeclSyntax.ThisKeyword.Span;
                if (indexeDeclSyntax.ParameterList != null)
                    intSpan = indexeDeclSyntax.ParameterList.Span;
                bOk = true;
                break;
            case SyntaxKind.EventDeclaration:
                intSpan = ((EventDeclarationSyntax)node).Identifier.Span;
                bOk = true;
                break;
            // Accessors fold after their get, set, add or remove keyword.
            case SyntaxKind.AddAccessorDeclaration:
            case SyntaxKind.GetAccessorDeclaration:
            case SyntaxKind.RemoveAccessorDeclaration:
            case SyntaxKind.SetAccessorDeclaration:
                if (node is ParameterListSyntax p)
                    intSpan = p.Span;
                else
                    intSpan = ((AccessorDeclarationSyntax)node).Keyword.Span;
                bOk = true;
                break;
            }

            if (bOk)
            {
                // Trimming step: the new start is the header end, and the new length is the old
                // length minus (header end − node start), so the end stays at the node end.
                // Example: a node at 100..150 (length 50) with its identifier at 106, length 5,
                // gives header end 111 and a span of 111 with length 39, still ending at 150.
                if (intSpan.Start != 0 || intSpan.Length != 0)
                {
                    span = new TextSpan(
                        intSpan.Start + intSpan.Length,
                        span.Length - ((intSpan.Start + intSpan.Length) - span.Start));
                }
            }

            return bOk;
        }

        /// <inheritdoc/>
        public override bool IsCollapsible(
            IEnumerable<SyntaxTrivia> triviaList,
            out string outlineText,
            out TextSpan span)
        {
            outlineText = "...";
            bool bOk = false;
            span = new TextSpan(0, 0);

            int intMin = -1;
            int intMax = -1;

            // The outline text is overwritten for each match, so the last matching trivia in the
            // list decides it, while the span grows to cover every match.
            foreach (var trivia in triviaList)
            {
                var kind = trivia.Kind();
                if (kind == SyntaxKind.MultiLineCommentTrivia
                    || kind == SyntaxKind.MultiLineDocumentationCommentTrivia
                    || kind == SyntaxKind.SingleLineDocumentationCommentTrivia)
                {
                    outlineText = trivia.IsKind(SyntaxKind.MultiLineCommentTrivia)
                    ? GetFirstLineComment(trivia)
                    : GetCommentSummary(trivia);

                    bOk = true;
                    // -1 marks a bound that has not been set yet. Each match widens the bounds
                    // through Math.Min and Math.Max on its FullSpan, so the order of the list does
                    // not affect the span.
                    intMin = intMin == -1
                        ? trivia.FullSpan.Start
                        : Math.Min(intMin, trivia.FullSpan.Start);
                    intMax = intMax == -1
                        ? trivia.FullSpan.End
                        : Math.Max(intMax, trivia.FullSpan.End);
                }
            }

            if (bOk)
            {
                // The span runs from the earliest start to the latest end and so includes any
                // whitespace or line breaks between the matches. Example: comments at 10..40 and
                // 50..70 give start 10, length 60.
                span = new TextSpan(intMin, intMax - intMin);
            }

            // An empty list, or one with no matching kinds, returns false with span (0,0) and
            // "...".
            return bOk;
        }

        /// <inheritdoc/>
        public override bool IsStructureGuideNode(
            SyntaxNode node, out TextSpan span)
        {
            // The span starts as the whole node; only the do and try cases narrow it. Every case
            // returns true only when both braces of the relevant body are present, so no guide is
            // drawn for a block that is still half-typed.
            span = node.Span;

            switch (node.Kind())
            {
            case SyntaxKind.ClassDeclaration:
            {
                // Declaration guides depend on ParserConsts.DeclarationGuideLines, and statement
                // guides (do through if) depend on ParserConsts.StatementsGuideLines. When the
                // matching switch is off, the node gets no guide whatever its braces.
                if (!ParserConsts.DeclarationGuideLines)
                    return false;

                if (node is ClassDeclarationSyntax c)
                {
                    if (!c.OpenBraceToken.IsMissing)
                        return !c.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.StructDeclaration:
            {
                if (!ParserConsts.DeclarationGuideLines)
                    return false;

                if (node is StructDeclarationSyntax c)
                {
                    if (!c.OpenBraceToken.IsMissing)
                        return !c.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.InterfaceDeclaration:
            {
                if (!ParserConsts.DeclarationGuideLines)
                    return false;

                if (node is InterfaceDeclarationSyntax c)
                {
                    if (!c.OpenBraceToken.IsMissing)
                        return !c.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            // Local functions are checked against neither switch. An expression-bodied local
            // function has no Body and gets no guide.
            case SyntaxKind.LocalFunctionStatement:
            {
                var b = (node as LocalFunctionStatementSyntax)?.Body;
                if (b != null && !b.IsMissing)
                {
                    if (!b.OpenBraceToken.IsMissing)
                        return !b.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.EnumDeclaration:
            {
                if (!ParserConsts.DeclarationGuideLines)
                    return false;

                if (node is EnumDeclarationSyntax c)
                {
                    if (!c.OpenBraceToken.IsMissing)
                        return !c.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.NamespaceDeclaration:
            {
                if (!ParserConsts.DeclarationGuideLines)
                    return false;

                if (node is NamespaceDeclarationSyntax c)
                {
                    if (!c.OpenBraceToken.IsMissing)
                        return !c.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.ConstructorDeclaration:
            case SyntaxKind.DestructorDeclaration:
            case SyntaxKind.MethodDeclaration:
            {
                if (!ParserConsts.DeclarationGuideLines)
                    return false;

                // Abstract, extern, interface and expression-bodied methods have a null Body and
                // therefore get no guide.
                if (node is BaseMethodDeclarationSyntax m && m.Body != null)
                {
                    if (!m.Body.OpenBraceToken.IsMissing)
                        return !m.Body.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.PropertyDeclaration:
            case SyntaxKind.EventDeclaration:
            case SyntaxKind.IndexerDeclaration:
            {
                if (!ParserConsts.DeclarationGuideLines)
                    return false;

                // Expression-bodied properties and indexers have no accessor list and get no
                // guide. Auto-properties with "{ get; set; }" do get one, because their accessor
                // list has both braces.
                if (node is BasePropertyDeclarationSyntax m
                    && m.AccessorList != null)
                {
                    if (!m.AccessorList.OpenBraceToken.IsMissing)
                        return !m.AccessorList.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.GetAccessorDeclaration:
            case SyntaxKind.SetAccessorDeclaration:
            case SyntaxKind.AddAccessorDeclaration:
            case SyntaxKind.RemoveAccessorDeclaration:
            {
                if (!ParserConsts.DeclarationGuideLines)
                    return false;

                // Accessors without a block body, such as "get;" or "get => x;", have a null Body
                // and get no guide.
                if (node is AccessorDeclarationSyntax a && a.Body != null)
                {
                    if (!a.Body.OpenBraceToken.IsMissing)
                        return !a.Body.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.DoStatement:
            {
                if (!ParserConsts.StatementsGuideLines)
                    return false;

                // Only a braced body counts. The span runs from "do" to the block's closing brace,
                // which leaves the trailing "while (...)" condition out of the guide.
                var statement = (node as DoStatementSyntax)?.Statement as BlockSyntax;
                if (statement is object)
                {
                    span = new TextSpan(
                        span.Start,
                        statement.Span.End - span.Start);
                }

                if (statement is object)
                {
                    if (!statement.OpenBraceToken.IsMissing)
                        return !statement.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.ForStatement:
            {
                if (!ParserConsts.StatementsGuideLines)
                    return false;

                // For, foreach and while loops whose body is a single statement without braces are
                // not BlockSyntax and get no guide.
                if ((node as ForStatementSyntax)?.Statement is BlockSyntax statement)
                {
                    if (!statement.OpenBraceToken.IsMissing)
                        return !statement.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.ForEachStatement:
            {
                if (!ParserConsts.StatementsGuideLines)
                    return false;

                if ((node as ForEachStatementSyntax)?.Statement is BlockSyntax statement)
                {
                    if (!statement.OpenBraceToken.IsMissing)
                        return !statement.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.SwitchStatement:
            {
                if (!ParserConsts.StatementsGuideLines)
                    return false;

                if (node is SwitchStatementSyntax s)
                {
                    if (!s.OpenBraceToken.IsMissing)
                        return !s.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.TryStatement:
            {
                if (!ParserConsts.StatementsGuideLines)
                    return false;

                if (node is TryStatementSyntax t)
                {
                    // The guide covers only the try block; catch and finally clauses return their
                    // own guides through the cases below.
                    span = t.Block.Span;
                }

                if (node is TryStatementSyntax statement && statement.Block != null)
                {
                    if (!statement.Block.OpenBraceToken.IsMissing)
                        return !statement.Block.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.CatchClause:
            {
                if (!ParserConsts.StatementsGuideLines)
                    return false;

                if (node is CatchClauseSyntax statement && statement.Block != null)
                {
                    if (!statement.Block.OpenBraceToken.IsMissing)
                        return !statement.Block.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.FinallyClause:
            {
                if (!ParserConsts.StatementsGuideLines)
                    return false;

                if (node is FinallyClauseSyntax statement && statement.Block != null)
                {
                    if (!statement.Block.OpenBraceToken.IsMissing)
                        return !statement.Block.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.WhileStatement:
            {
                if (!ParserConsts.StatementsGuideLines)
                    return false;

                if ((node as WhileStatementSyntax)?.Statement is BlockSyntax statement)
                {
                    if (!statement.OpenBraceToken.IsMissing)
                        return !statement.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }

            case SyntaxKind.IfStatement:
            {
                if (!ParserConsts.StatementsGuideLines)
                    return false;

                // An if that is the direct statement of an else clause ("else if") gets no guide
                // of its own.
                if (node.Parent is ElseClauseSyntax)
                {
                    return false;
                }

                if ((node as IfStatementSyntax)?.Statement is BlockSyntax statement)
                {
                    if (!statement.OpenBraceToken.IsMissing)
                        return !statement.CloseBraceToken.IsMissing;
                    else
                        return false;
                }

                return false;
            }
            }

            return false;
        }

        /// <inheritdoc/>
        public override string GetXmlComment()
        {
            // CompleteComment uses this string both as the prefix of every template line and, by
            // its length of 3, to move the start back over the slashes the user typed.
            return "///";
        }

        /// <inheritdoc/>
        public override bool ProcessSnippetBody(string text, Point position, out string code)
        {
            // Two snippet fields are handled: "classname" and empty text. Any other text returns
            // false with empty code.
            code = string.Empty;
            if (text == "classname")
            {
                // For "classname", the token at the caret is taken and the name of the nearest
                // enclosing class, struct or interface is returned. When none is found, control
                // falls through to the empty-text check, which fails for "classname", so the
                // result is false.
                if (!GetModel(out var model, out var syntaxTree))
                    return false;

                if (FindTokenAt(syntaxTree, position, out var token, out var pos))
                {
                    var nd = token.Parent;

                    var declaration = FindContainingDeclaration(nd);
                    if (declaration is object)
                    {
                        string res = declaration is TypeDeclarationSyntax c ? c.Identifier.Text : null;
                        if (res is object)
                        {
                            code = res;
                            return true;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(text))
            {
                if (!GetModel(out var model, out var syntaxTree))
                    return false;

                // The node one column left of the caret (X−1, clamped at 0) is resolved. Only a
                // local variable whose node is a direct child of a switch statement, which makes
                // it the switched expression, leads to generated cases.
                if (FindNodeAt(
                    syntaxTree,
                    new Point(Math.Max(position.X - 1, 0), position.Y),
                    out var node, out var pos))
                {
                    var symbol = FindDeclaration(model, node) as ILocalSymbol;
                    if (symbol != null)
                    {
                        if (node.Parent.IsKind(SyntaxKind.SwitchStatement))
                        {
                            var type = symbol.Type as INamedTypeSymbol;
                            if (type != null)
                            {
                                // The type name is shortened to fit the usings and scope at pos,
                                // so an imported type appears without its namespace.
                                var typeName = type.ToMinimalDisplayString(model, pos);
                                foreach (var name in type.MemberNames)
                                {
                                    // Member names beginning with ".", such as ".ctor", and names
                                    // ending in "_" produce no case label.
                                    if (name.StartsWith(".") || name.EndsWith("_"))
                                        continue;

                                    // Example: a local of type Color with members Red and Green
                                    // yields "case Color.Red: \r\nbreak;\r\ncase Color.Green:
                                    // \r\nbreak;\r\n" before the default label is added.
                                    code += string.Format("case {0}.{1}: \r\nbreak;\r\n", typeName, name);
                                }

                                // The default label is added only after at least one case. The
                                // method returns true even when no case was produced and code is
                                // still empty.
                                if (code != string.Empty)
                                    code += "default:\r\nbreak;";

                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <inheritdoc/>
        public override async Task CodeCompletionAsync(
            Point position,
            CodeCompletionArgs e,
            CancellationToken ct)
        {
            // Each specialised handler returns true when it filled in e. Only then does the method
            // return early; otherwise the request goes on to the base implementation.
            switch (e.CompletionType)
            {
            case CodeCompletionType.Comment:
                if (CompleteComment(position, e))
                    return;
                break;
            case CodeCompletionType.SpecialKey:
                if (CompleteBrace(position, e))
                    return;
                break;
            case CodeCompletionType.LoadListMembers:
                if (CompleteSpecialListMembers(position, e))
                    return;
                break;
            }

            await base.CodeCompletionAsync(position, e, ct);
        }

        /// <inheritdoc/>
        protected override bool IsValidReferenceToken(SyntaxToken token)
        {
            // Keywords are not reference targets, except predefined type keywords such as "int" or
            // "string". Identifiers and all other non-keyword tokens are accepted.
            return !SyntaxFacts.IsKeywordKind(token.Kind()) || (SyntaxFacts.IsPredefinedType(token.Kind()));
        }

        /// <inheritdoc/>
        protected override SyntaxNode GetDeclarationNode(SyntaxNode node, int pos)
        {
            // For "new Foo()", the type name node is replaced by the whole creation expression.
            // Every other node is returned unchanged.
            if (node.Parent is ObjectCreationExpressionSyntax syn && syn.Type == node)
                return syn;

            return node;
        }

        /// <summary>
        /// Complete insert braces action.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="e">The <see cref="CodeCompletionArgs"/> instance containing the event data.</param>
        /// <returns>
        /// <b>True</b> if auto complete braces action completed successfully.
        /// </returns>
        protected virtual bool CompleteBrace(Point position, CodeCompletionArgs e)
        {
            // True when the token's trailing trivia contains a CR or LF, which means the token
            // ends its line.
            bool HasLineBreak(SyntaxToken token)
            {
                if (token.HasTrailingTrivia)
                {
                    var trStr = token.TrailingTrivia.ToString();
                    return trStr.Contains("\r") || trStr.Contains("\n");
                }

                return false;
            }

            if (!GetDocumentTextAndTree(out var doc, out var sourceText, out var tree))
                return false;

            // pos is the offset of the character before the caret (X−1, clamped at 0), and the
            // opener or quote is looked for at that offset.
            int pos = GetPosFromPosition(
                sourceText, new Point(Math.Max(position.X - 1, 0), position.Y));

            var token = tree.GetRoot().FindToken(pos);

            string res = string.Empty;

            // No closer is added for "{" inside an interpolated string. Otherwise "}" is added
            // unless the next token is already "}" on the same line. Example: typing "{" right
            // before an existing "}" adds nothing, but when the "{" ends its line a new "}" is
            // still inserted.
            if (token.IsKind(SyntaxKind.OpenBraceToken))
            {
                if (!token.Parent.IsKind(SyntaxKind.Interpolation))
                {
                    if (!token.GetNextToken().IsKind(SyntaxKind.CloseBraceToken) || HasLineBreak(token))
                    {
                        res = " " + SyntaxConsts.DefaultCaretAndSelectSymbol + "}";
                    }
                }
            }
            else if (token.IsKind(SyntaxKind.OpenBracketToken))
            {
                // Brackets and parentheses follow the same rule as braces, but their closer is
                // inserted without a leading space.
                if (!token.GetNextToken().IsKind(SyntaxKind.CloseBracketToken) || HasLineBreak(token))
                {
                    res = SyntaxConsts.DefaultCaretAndSelectSymbol + "]";
                }
            }
            else if (token.IsKind(SyntaxKind.OpenParenToken))
            {
                if (!token.GetNextToken().IsKind(SyntaxKind.CloseParenToken) || HasLineBreak(token))
                {
                    res = SyntaxConsts.DefaultCaretAndSelectSymbol + ")";
                }
            }
            else if (token.IsKind(SyntaxKind.StringLiteralToken))
            {
                // The check passes only when pos sits on the opening quote. For a verbatim @"..."
                // literal the quote is one character past the start, so pos == SpanStart + 1 also
                // counts. A quote typed inside an existing literal puts pos past these points and
                // adds nothing.
                if (pos <= token.SpanStart ||
                    (token.IsVerbatimStringLiteral() && pos == token.SpanStart + 1))
                {
                    res = SyntaxConsts.DefaultCaretAndSelectSymbol + "\"";
                }
            }
            else if (token.IsKind(SyntaxKind.CharacterLiteralToken))
            {
                // A character literal gets a closing apostrophe only when pos is at or before the
                // literal's start.
                if (pos <= token.SpanStart)
                {
                    res = SyntaxConsts.DefaultCaretAndSelectSymbol + "'";
                }
            }

            if (!string.IsNullOrEmpty(res))
            {
                // Equal start and end positions make this a pure insertion that replaces nothing.
                // Smart indentation is requested only when the trigger key was '{'.
                e.EndPosition = position;
                e.StartPosition = position;
                e.Provider = new BraceInfo
                {
                    Brace = res,
                };
                e.SelIndex = 0;
                e.Interval = 0;
                e.NeedShow = true;
                e.NeedSmartIndent = e.KeyChar == '{';

                return true;
            }

            return false;
        }

        /// <summary>
        /// Complete C# xml comment.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="e">The <see cref="CodeCompletionArgs"/> instance containing the event data.</param>
        /// <returns>
        ///   <b>true</b> if insertion of xml comment template
        /// was done; otherwise, <b>false</b>.
        /// </returns>
        protected virtual bool CompleteComment(Point position, CodeCompletionArgs e)
        {
            if (!GetDocumentTextAndTree(out var doc, out var sourceText, out var tree))
                return false;

            // Unlike the other handlers, this one uses the caret position itself and not the
            // character to its left.
            int pos = GetPosFromPosition(sourceText, position);

            var root = tree.GetRoot();

            var comment = GetXmlComment();

            var trivia = root.FindTrivia(pos);

            // A template is considered only when the caret offset equals the start of a
            // single-line or multi-line documentation comment trivia. A non-empty prefix from
            // GetXmlComment is also required.
            if (comment != string.Empty
                && pos >= 0
                && pos == trivia.SpanStart
                && IsXmlCommentArea(trivia))
            {
                // FindToken at an offset inside leading trivia returns the token that owns that
                // trivia. Its parent must be a member declaration: "public void Run()" matches
                // through the "public" modifier, while "void Run()" starts with a token whose
                // parent is PredefinedTypeSyntax and gets no template.
                var token = root.FindToken(pos);
                if (token.Parent is MemberDeclarationSyntax syntax)
                {
                    var cnode = syntax;
                    var template = GetCommentTemplateForNode(cnode, comment);
                    if (template != string.Empty)
                    {
                        e.EndPosition = position;
                        // The start moves left by the prefix length so the template replaces the
                        // typed slashes. Example: caret at X 11 with "///" gives a start at X 8,
                        // clamped at 0.
                        e.StartPosition = new Point(
                            Math.Max(0, position.X - comment.Length),
                            position.Y);
                        e.Provider = new CommentInfo
                        {
                            Text = template,
                        };
                        e.SelIndex = 0;
                    }
                }

                // This returns true whenever the caret meets the documentation-comment condition,
                // even when no template was set. That stops CodeCompletionAsync from falling back
                // to base completion there.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether is event assignment the specified model.
        /// </summary>
        /// <param name="tree">The syntax tree.</param>
        /// <param name="position">The position.</param>
        /// <returns>
        ///   <b>true</b> if [is event assignment] [the specified tree]; otherwise, <b>false</b>.
        /// </returns>
        protected virtual bool IsEventAssignment(SyntaxTree tree, Point position)
        {
            // Looks one column left of the caret. After "button.Click +=" that token is "+=",
            // whose parent is an AddAssignmentExpression.
            if (FindTokenAt(
                tree, new Point(Math.Max(position.X - 1, 0), position.Y),
                out var token, out var pos))
            {
                if (token.Parent is AssignmentExpressionSyntax syntax
                    && syntax.Kind() == SyntaxKind.AddAssignmentExpression)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Completes the special list members like events and delegates.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="e">The <see cref="CodeCompletionArgs"/> instance containing the event data.</param>
        /// <returns><b>True</b> if insert delegate or other special value completed successfully.</returns>
        protected virtual bool CompleteSpecialListMembers(Point position, CodeCompletionArgs e)
        {
            // A semantic model is needed to resolve the event symbol on the left of "+=", so
            // without one nothing is offered.
            if (!GetModel(out var model, out var syntaxTree))
                return false;

            if (!IsEventAssignment(syntaxTree, position))
                return false;

            // The token is found again here because IsEventAssignment returns only a bool; this
            // lookup supplies the assignment node itself.
            if (FindTokenAt(
                syntaxTree, new Point(Math.Max(position.X - 1, 0), position.Y),
                out var token, out var pos))
            {
                if (token.Parent is AssignmentExpressionSyntax syntax &&
                    syntax.Kind() == SyntaxKind.AddAssignmentExpression)
                {
                    var node = syntax.Left;

                    var symbol = FindDeclaration(
                        model, node);

                    // The handler name and its insert point are both based on the nearest
                    // enclosing class, struct or interface, not on the object that owns the event.
                    var parent = FindContainingDeclaration(node) as TypeDeclarationSyntax;

                    if (symbol is IEventSymbol && parent != null)
                    {
                        RoslynListMembers list = new RoslynListMembers();
                        RoslynSpecialListMember sp = new RoslynSpecialListMember(null);

                        string symbolName = symbol.Name;
                        int symbolPos = node.Span.End;
                        bool symbolIsStatic = false;

                        // Example: event Click assigned inside class Form1 gives "Form1_Click".
                        symbolName = string.Format(
                            "{0}_{1}",
                            parent.Identifier.Text,
                            symbolName);

                        sp.Description = PressTabToInsertDelegate;

                        // When this succeeds, the name may have gained a numeric suffix,
                        // symbolIsStatic follows the enclosing member, and symbolPos is the end of
                        // that member.
                        if (FindUniqueSymbolNameAndPos(model, node, ref symbolName, ref symbolIsStatic, ref symbolPos))
                        {
                            sp.InsertText =
                                GetMethodTemplateForEvent(model, symbol, symbolName, symbolPos, symbolIsStatic);

                            var newText = node.SyntaxTree.GetText();

                            var curPosition = GetPositionFromPos(newText, symbolPos);
                            curPosition.X = 0;
                            curPosition.Y += 1;

                            sp.InsertPosition = curPosition;

                            // The close handler is attached only when an insert point was found.
                            // Without it, only the name text below is offered.
                            list.ClosePopup += SpecialMembers_ClosePopup;
                        }

                        // The list entry's name is what appears at the caret, e.g. "Form1_Click;".
                        sp.Name = symbolName + ";";

                        list.Add(sp);

                        list.SelIndex = 0;

                        list.UseHtmlFormatting = false;

                        e.Provider = list;
                        e.ToolTip = true;

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the unique symbol name in the code.
        /// </summary>
        /// <param name="model">The semantic model.</param>
        /// <param name="node">The node.</param>
        /// <param name="symbolName">Name of the symbol.</param>
        /// <param name="isStatic">If true, then the symbol is processed as static.</param>
        /// <param name="position">The position.</param>
        /// <returns>
        ///   <b>True</b> if find unique symbol name and position.
        /// </returns>
        protected bool FindUniqueSymbolNameAndPos(
            SemanticModel model,
            SyntaxNode node,
            ref string symbolName,
            ref bool isStatic,
            ref int position)
        {
            // The unsuffixed name is kept so that each retry appends a fresh number to the same
            // base and does not stack suffixes.
            var newSymbolName = symbolName;

            TextSpan span = node.Span;

            SyntaxNode methodOrPropertyNode = null;
            SyntaxNode typeNode = null;

            // Walks up from the event node to the first class, struct or interface.
            // methodOrPropertyNode is overwritten on each match, so it ends as the outermost
            // method, constructor, destructor, property or indexer below the type. span ends as
            // the span of the type's direct child that holds the node.
            while (node != null)
            {
                if (node.IsKind(SyntaxKind.ClassDeclaration) ||
                    node.IsKind(SyntaxKind.StructDeclaration) ||
                    node.IsKind(SyntaxKind.InterfaceDeclaration))
                {
                    typeNode = node;
                    break;
                }

                switch (node.Kind())
                {
                case SyntaxKind.ConstructorDeclaration:
                case SyntaxKind.DestructorDeclaration:
                case SyntaxKind.MethodDeclaration:
                case SyntaxKind.PropertyDeclaration:
                case SyntaxKind.IndexerDeclaration:
                    methodOrPropertyNode = node;
                    break;
                }

                span = node.Span;
                node = node.Parent;
            }

            // Without an enclosing class, struct or interface the walk ends at null and false is
            // returned. The caller then offers the name without a handler body.
            if (node == null)
                return false;

            // The handler is made static only when the enclosing member's symbol is static, so a
            // static method gets a static handler.
            if (methodOrPropertyNode != null)
            {
                var decl = FindDeclaration(model, methodOrPropertyNode);
                if (decl != null)
                    isStatic = decl.IsStatic;
            }

            var typeSymbol = FindDeclaration(model, typeNode) as ITypeSymbol;
            if (typeSymbol != null)
            {
                var i = 1;
                // GetMembers looks only at members declared in this type. The loop tries
                // "Form1_Click", then "Form1_Click1", "Form1_Click2" and so on until no member of
                // that name exists.
                while (typeSymbol.GetMembers(symbolName).Any())
                {
                    symbolName = newSymbolName + i.ToString();
                    i++;
                }
            }

            // The returned position is the end of the enclosing member. Example: a method spanning
            // 200..400 gives 400.
            position = span.End;
            return true;
        }

        /// <summary>
        /// Finds the containing declaration.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        ///   The node with containing declaration.
        /// </returns>
        protected SyntaxNode FindContainingDeclaration(SyntaxNode node)
        {
            // The node itself is tested first, so a type declaration returns itself. Records and
            // enums are other kinds and are walked past. Reaching the root without a match gives
            // null.
            while (node != null)
            {
                if (node.IsKind(SyntaxKind.ClassDeclaration) ||
                    node.IsKind(SyntaxKind.StructDeclaration) ||
                    node.IsKind(SyntaxKind.InterfaceDeclaration))
                {
                    return node;
                }

                node = node.Parent;
            }

            return null;
        }

        /// <inheritdoc/>
        protected override bool IsDeclarationNode(ref SyntaxNode node)
        {
            // The node passed by reference is never replaced here; only its kind decides the
            // result. Variable declarators and parameters count as declarations along with types
            // and members.
            switch (node.Kind())
            {
            case SyntaxKind.NamespaceDeclaration:
            case SyntaxKind.ClassDeclaration:
            case SyntaxKind.InterfaceDeclaration:
            case SyntaxKind.StructDeclaration:
            case SyntaxKind.EnumDeclaration:
            case SyntaxKind.DelegateDeclaration:
            case SyntaxKind.EnumMemberDeclaration:

            case SyntaxKind.MethodDeclaration:
            case SyntaxKind.ConstructorDeclaration:
            case SyntaxKind.DestructorDeclaration:

            case SyntaxKind.PropertyDeclaration:
            case SyntaxKind.IndexerDeclaration:
            case SyntaxKind.EventDeclaration:

            case SyntaxKind.VariableDeclarator:
            case SyntaxKind.Parameter:

            return true;
            }

            return false;
        }

        /// <inheritdoc/>
        protected override bool IsSyntaxBlockNode(
            SyntaxNode node)
        {
            // Kinds listed here are treated as syntax blocks: type and namespace declarations,
            // members with bodies or accessor lists, the four accessor kinds, and the do, for,
            // foreach, if, switch, try and while statements.
            switch (node.Kind())
            {
            case SyntaxKind.ClassDeclaration:
            case SyntaxKind.DoStatement:
            case SyntaxKind.ForStatement:
            case SyntaxKind.ForEachStatement:
            case SyntaxKind.IfStatement:

            case SyntaxKind.InterfaceDeclaration:

            case SyntaxKind.NamespaceDeclaration:
            case SyntaxKind.StructDeclaration:

            case SyntaxKind.SwitchStatement:
            case SyntaxKind.TryStatement:
            case SyntaxKind.EnumDeclaration:
            case SyntaxKind.PropertyDeclaration:
            case SyntaxKind.MethodDeclaration:
            case SyntaxKind.ConstructorDeclaration:
            case SyntaxKind.DestructorDeclaration:

            case SyntaxKind.IndexerDeclaration:
            case SyntaxKind.EventDeclaration:
            case SyntaxKind.GetAccessorDeclaration:
            case SyntaxKind.SetAccessorDeclaration:
            case SyntaxKind.AddAccessorDeclaration:
            case SyntaxKind.RemoveAccessorDeclaration:
            case SyntaxKind.WhileStatement:
            return true;
            }

            return false;
        }

        /// <inheritdoc/>
        protected override string GetNodeName(SyntaxNode node)
        {
            // Example for namespaces: the Name node is passed back in, so "namespace A" gives "A",
            // while a qualified "A.B" falls to the default case and gives its trimmed text "A.B".
            var kind = node.Kind();
            switch (kind)
            {
            case SyntaxKind.NamespaceDeclaration:
                return GetNodeName(((NamespaceDeclarationSyntax)node).Name);
            case SyntaxKind.EnumDeclaration:
            case SyntaxKind.StructDeclaration:
            case SyntaxKind.InterfaceDeclaration:
            case SyntaxKind.PropertyDeclaration:
            case SyntaxKind.MethodDeclaration:
            case SyntaxKind.ClassDeclaration:
            case SyntaxKind.DelegateDeclaration:
            case SyntaxKind.IdentifierName:
            case SyntaxKind.VariableDeclarator:
            case SyntaxKind.Parameter:
                // Returns the first identifier token among the node's direct child tokens, such as
                // the name after "class", a declarator's name or a parameter's name. The type of a
                // method or property is a child node, not a child token, so it is skipped.
                foreach (var child in node.ChildTokens())
                {
                    if (child.RawKind == (int)SyntaxKind.IdentifierToken)
                        return child.Text;
                }

                break;
            default:
                // Any kind not listed returns its whole source text trimmed, e.g. a member access
                // "x.y.b" gives "x.y.b".
                return node.ToString().Trim();
            }

            // Reached only when a listed kind has no identifier token among its direct children.
            return base.GetNodeName(node);
        }

        /// <inheritdoc/>
        protected override bool CanProvideCodeCompletion(SyntaxNode root, int position)
        {
            // Completion is withheld inside comments, #region lines and string literal tokens.
            return !IsCommentArea(root, position) && !IsStringArea(root, position);
        }

        /// <summary>
        /// Gets the comment template for the C# node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="comment">The comment.</param>
        /// <returns>
        /// The xml comment template for the C#node.
        /// </returns>
        protected virtual string GetCommentTemplateForNode(CSharpSyntaxNode node, string comment)
        {
            // Every line starts with the prefix and a space and lines are joined by "\r\n", with
            // no line break after the last one. The summary body holds the caret marker, so the
            // caret lands there after insertion.
            var sb = new System.Text.StringBuilder();
            sb.Append($"{comment} {string.Format(ParserConsts.XmlTag, "summary")}");
            sb.Append("\r\n");
            sb.Append($"{comment} {SyntaxConsts.DefaultCaretSymbol}");
            sb.Append("\r\n");
            sb.Append($"{comment} {string.Format(ParserConsts.XmlEndTag, "summary".ToLower())}");

            // One param tag is added per parameter, in declaration order, named after the
            // parameter's identifier.
            if (node is BaseMethodDeclarationSyntax syn)
            {
                var prm = syn.ParameterList;
                if (prm is not null)
                {
                    var parameters = prm.Parameters;
                    foreach (var p in parameters)
                    {
                        sb.Append("\r\n");
                        sb.Append($"{comment} {string.Format(ParserConsts.XmlComplexTag, "param", "name", p.Identifier)}");
                    }
                }

                // A returns tag is added only for ordinary methods whose return type is not void.
                // Constructors and destructors get param tags but no returns tag, and other
                // members get only the summary.
                if (node is MethodDeclarationSyntax met)
                {
                    var retType = met.ReturnType;
                    if (retType is not null && !IsVoidType(retType))
                    {
                        sb.Append("\r\n");
                        sb.Append($"{comment} {string.Format(ParserConsts.XmlTag, "returns")}");
                        sb.Append(string.Format(ParserConsts.XmlEndTag, "returns"));
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the method template for Event.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="symbol">The symbol.</param>
        /// <param name="symbolName">Name of the symbol.</param>
        /// <param name="symbolPos">The symbol position.</param>
        /// <param name="isStatic">If true then symbol is static.</param>
        /// <returns>The method template for event.</returns>
        protected virtual string GetMethodTemplateForEvent(
            SemanticModel model,
            ISymbol symbol,
            string symbolName,
            int symbolPos,
            bool isStatic)
        {
            // The event's add accessor takes the handler as its first parameter, whose type gives
            // the delegate signature to copy.
            var method = (symbol as IEventSymbol)?.AddMethod;

            if (method != null)
            {
                var sb = new System.Text.StringBuilder();

                sb.AppendLine();

                // When that parameter type has no delegate Invoke method, the add accessor's own
                // signature is used instead.
                var invoke = (method.Parameters.FirstOrDefault().Type as INamedTypeSymbol)?.DelegateInvokeMethod;
                invoke = invoke ?? method;

                // Types are shortened at symbolPos. Example: an EventHandler event with usings for
                // System gives "private void Form1_Click(object sender, EventArgs e)".
                sb.Append("private " + (isStatic ? "static " : string.Empty) + invoke.ReturnType.ToMinimalDisplayString(model, symbolPos) + " ");

                sb.Append(symbolName);
                sb.Append("(");

                for (int i = 0; i < invoke.Parameters.Length; i++)
                {
                    if (i != 0) sb.Append(", ");
                    var param = invoke.Parameters[i];
                    sb.Append(param.Type.ToMinimalDisplayString(model, symbolPos) + " " + param.Name);
                }

                sb.Append(")");

                // After the signature come separate lines for "{" and "}" and a final line break.
                // The text also begins with an empty line, which separates it from the preceding
                // member.
                sb.AppendLine();
                sb.Append("{");
                sb.AppendLine();
                sb.Append("}");
                sb.AppendLine();

                return sb.ToString();
            }

            return string.Empty;
        }

        /// <inheritdoc/>
        protected override bool IsBlockSyntax(SyntaxNode node)
        {
            return node is BlockSyntax;
        }

        /// <inheritdoc/>
        protected override bool IsIndentToken(SyntaxToken token, int pos)
        {
            // These tokens end a header that may be followed by a body on the next line. A true
            // result means the new line should be indented because no braced block follows.
            if (token.IsKind(SyntaxKind.CloseParenToken) ||
                token.IsKind(SyntaxKind.ElseKeyword) ||
                token.IsKind(SyntaxKind.TryKeyword) ||
                token.IsKind(SyntaxKind.CatchKeyword) ||
                token.IsKind(SyntaxKind.FinallyKeyword) ||
                token.IsKind(SyntaxKind.CheckedKeyword) ||
                token.IsKind(SyntaxKind.UncheckedKeyword) ||
                token.IsKind(SyntaxKind.FixedKeyword) ||
                token.IsKind(SyntaxKind.ColonToken))
            {
                var trivia = token.TrailingTrivia;
                // Only a "\r\n" pair in the trailing trivia counts as a line break here; a lone
                // "\n" does not pass this check.
                if (trivia.ToString().Contains("\r\n"))
                {
                    // pos must fall inside the trailing trivia, after its start and up to its end.
                    // Example: trivia "\r\n" at 51..53 accepts pos 52 or 53 but not 51.
                    if (trivia.Span.Start < pos && trivia.Span.End >= pos)
                    {
                        var parent = token.Parent;
                        BlockSyntax statement;
                        if (token.IsKind(SyntaxKind.CloseParenToken))
                        {
                            // For ")", the owning statement decides. Using, checked, unchecked,
                            // unsafe and else parents never indent. The loop, if, lock, fixed and
                            // catch cases indent unless their body is a block with an open brace.
                            switch (parent.Kind())
                            {
                            case SyntaxKind.UsingStatement:
                            case SyntaxKind.CheckedStatement:
                            case SyntaxKind.UncheckedStatement:
                            case SyntaxKind.UnsafeStatement:
                            case SyntaxKind.ElseClause:
                                return false;

                            case SyntaxKind.IfStatement:
                                statement = (parent as IfStatementSyntax)?.Statement as BlockSyntax;
                                {
                                    if (statement is object)
                                        return statement.OpenBraceToken.IsMissing;
                                    else
                                        return true;
                                }

                            case SyntaxKind.ForStatement:
                                statement = (parent as ForStatementSyntax)?.Statement as BlockSyntax;
                                {
                                    if (statement is object)
                                        return statement.OpenBraceToken.IsMissing;
                                    else
                                        return true;
                                }

                            case SyntaxKind.ForEachStatement:
                            {
                                statement = (parent as ForEachStatementSyntax)?.Statement as BlockSyntax;
                                if (statement is object)
                                    return statement.OpenBraceToken.IsMissing;
                                else
                                    return true;
                            }

                            case SyntaxKind.WhileStatement:
                                statement = (parent as WhileStatementSyntax)?.Statement as BlockSyntax;
                                {
                                    if (statement is object)
                                        return statement.OpenBraceToken.IsMissing;
                                    else
                                        return true;
                                }

                            case SyntaxKind.DoStatement:
                                statement = (parent as DoStatementSyntax)?.Statement as BlockSyntax;
                                {
                                    if (statement is object)
                                        return statement.OpenBraceToken.IsMissing;
                                    else
                                        return true;
                                }

                            // A switch header indents only while its own open brace is still
                            // missing.
                            case SyntaxKind.SwitchStatement:
                                if (parent is SwitchStatementSyntax syn)
                                {
                                    return syn.OpenBraceToken.IsMissing;
                                }

                                return false;
                            case SyntaxKind.CatchDeclaration:
                                // The ")" of "catch (Exception)" belongs to the catch declaration,
                                // so the block is taken from the catch clause one level up.
                                statement = ((parent as CatchDeclarationSyntax)?.Parent as CatchClauseSyntax)?.Block;
                                {
                                    if (statement is object)
                                        return statement.OpenBraceToken.IsMissing;
                                    else
                                        return true;
                                }

                            case SyntaxKind.LockStatement:
                                statement = (parent as LockStatementSyntax)?.Statement as BlockSyntax;
                                {
                                    if (statement is object)
                                        return statement.OpenBraceToken.IsMissing;
                                    else
                                        return true;
                                }

                            case SyntaxKind.FixedStatement:
                                statement = (parent as FixedStatementSyntax)?.Statement as BlockSyntax;
                                {
                                    if (statement is object)
                                        return statement.OpenBraceToken.IsMissing;
                                    else
                                        return true;
                                }

                            default:
                                return false;
                            }
                        }
                        else if (token.IsKind(SyntaxKind.ElseKeyword) && parent.IsKind(SyntaxKind.ElseClause))
                        {
                            statement = (parent as ElseClauseSyntax)?.Statement as BlockSyntax;
                            {
                                if (statement is object)
                                    return statement.OpenBraceToken.IsMissing;
                                else
                                    return true;
                            }
                        }
                        else if (token.IsKind(SyntaxKind.TryKeyword) && parent.IsKind(SyntaxKind.TryStatement))
                        {
                            statement = (parent as TryStatementSyntax)?.Block;
                            {
                                if (statement is object)
                                    return statement.OpenBraceToken.IsMissing;
                                else
                                    return true;
                            }
                        }
                        else if (token.IsKind(SyntaxKind.CatchKeyword) && parent.IsKind(SyntaxKind.CatchClause))
                        {
                            statement = (parent as CatchClauseSyntax)?.Block;
                            {
                                if (statement is object)
                                    return statement.OpenBraceToken.IsMissing;
                                else
                                    return true;
                            }
                        }
                        else if (token.IsKind(SyntaxKind.FinallyKeyword) && parent.IsKind(SyntaxKind.FinallyClause))
                        {
                            statement = (parent as FinallyClauseSyntax)?.Block;
                            {
                                if (statement is object)
                                    return statement.OpenBraceToken.IsMissing;
                                else
                                    return true;
                            }
                        }
                        else if (token.IsKind(SyntaxKind.CheckedKeyword) && parent.IsKind(SyntaxKind.CheckedStatement))
                        {
                            statement = (parent as CheckedStatementSyntax)?.Block;
                            {
                                if (statement is object)
                                    return statement.OpenBraceToken.IsMissing;
                                else
                                    return true;
                            }
                        }
                        else if (token.IsKind(SyntaxKind.UncheckedKeyword) && parent.IsKind(SyntaxKind.UncheckedStatement))
                        {
                            // Roslyn uses CheckedStatementSyntax for unchecked statements as well,
                            // so this cast covers the unchecked keyword.
                            statement = (parent as CheckedStatementSyntax)?.Block;
                            {
                                if (statement is object)
                                    return statement.OpenBraceToken.IsMissing;
                                else
                                    return true;
                            }
                        }
                        else if (token.IsKind(SyntaxKind.FixedKeyword) && parent.IsKind(SyntaxKind.FixedStatement))
                        {
                            statement = (parent as FixedStatementSyntax)?.Statement as BlockSyntax;
                            {
                                if (statement is object)
                                    return statement.OpenBraceToken.IsMissing;
                                else
                                    return true;
                            }
                        }
                        else if (token.IsKind(SyntaxKind.ColonToken) && parent.IsKind(SyntaxKind.CaseSwitchLabel))
                        {
                            // After "case X:" or "default:" the following line is indented
                            // whenever the colon is present.
                            if (parent is CaseSwitchLabelSyntax cs)
                            {
                                return !cs.ColonToken.IsMissing;
                            }

                            return false;
                        }
                        else if (token.IsKind(SyntaxKind.ColonToken) && parent.IsKind(SyntaxKind.DefaultSwitchLabel))
                        {
                            if (parent is DefaultSwitchLabelSyntax cs)
                            {
                                return !cs.ColonToken.IsMissing;
                            }

                            return false;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified node is block.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="pos">The position.</param>
        /// <returns>
        ///   <b>true</b> if the specified node is block; otherwise, <b>false</b>.
        /// </returns>
        protected override bool IsBlockNode(SyntaxNode node, int pos)
        {
            // Each listed kind counts as an open block once its opening brace exists. Property and
            // event declarations count only when they have an accessor list with a brace, and
            // kinds not listed give false.
            if (node is BlockSyntax)
                return !((BlockSyntax)node).OpenBraceToken.IsMissing;
            if (node is ClassDeclarationSyntax)
                return !((ClassDeclarationSyntax)node).OpenBraceToken.IsMissing;
            if (node is InterfaceDeclarationSyntax)
                return !((InterfaceDeclarationSyntax)node).OpenBraceToken.IsMissing;
            if (node is NamespaceDeclarationSyntax)
                return !((NamespaceDeclarationSyntax)node).OpenBraceToken.IsMissing;

            if (node is PropertyDeclarationSyntax)
            {
                var n = node as PropertyDeclarationSyntax;

                if (n.AccessorList == null)
                    return false;

                return !n.AccessorList.OpenBraceToken.IsMissing;
            }

            if (node is EventDeclarationSyntax)
            {
                var n = node as EventDeclarationSyntax;

                if (n.AccessorList == null)
                    return false;

                return !n.AccessorList.OpenBraceToken.IsMissing;
            }

            if (node is SwitchStatementSyntax)
            {
                var openBrace = ((SwitchStatementSyntax)node).OpenBraceToken;
                // A switch statement counts as a block only when its open brace exists and starts
                // at or before pos. A caret still in the switch header therefore does not count.
                return !openBrace.IsMissing && !(openBrace.SpanStart > pos);
            }

            return false;
        }

        /// <inheritdoc/>
        protected override bool TryGetBreakpointSpan(SyntaxTree tree, int position, CancellationToken cancellationToken, out TextSpan breakpointSpan)
        {
            // Breakpoint placement is handed to CsStatements unchanged.
            return CsStatements.TryGetBreakpointSpan(tree, position, cancellationToken, out breakpointSpan);
        }

        /// <inheritdoc/>
        protected override bool IsCloseToken(SyntaxToken token, int pos)
        {
            // True only when the token starts exactly at pos and is a "}".
            return token.Span.Start == pos && token.ValueText == "}";
        }

        /// <inheritdoc/>
        protected override string GetQuickInfoName(SyntaxNode node)
        {
            // When the node is the right-hand name of "a.b", the whole member access is named. Its
            // parent check then fails and GetNodeName gives the full text, e.g. "x.y.b".
            var member = node.Parent as MemberAccessExpressionSyntax;
            if (member != null && member.Name == node)
            {
                return GetQuickInfoName(member);
            }

            return GetNodeName(node);
        }

        private string LimitCommentText(string comment)
        {
            // The text is trimmed first. Anything longer than SyntaxConsts.MaxTriviaCommentLength
            // is cut to that length, trimmed again and given "..." at the end.
            var r = comment.Trim();

            if (r.Length > SyntaxConsts.MaxTriviaCommentLength)
                return r.Substring(0, SyntaxConsts.MaxTriviaCommentLength).Trim() + "...";

            return r;
        }

        /// <summary>
        /// Gets the outline text for the first line comment.
        /// </summary>
        /// <param name="trivia">The trivia.</param>
        /// <returns>The text for first line of comment.</returns>
        private string GetFirstLineComment(SyntaxTrivia trivia)
        {
            string[] commentLines = trivia.ToFullString()
                .Split(new[] { '\r', '\n' });

            if (commentLines.Length > 0)
            {
                return LimitCommentText(commentLines[0] + " ...");
            }

            return "...";
        }

        /// <summary>
        /// Gets the outline text for the summary outline text.
        /// </summary>
        /// <param name="trivia">The trivia.</param>
        /// <returns>The text for summary comment.</returns>
        private string GetCommentSummary(SyntaxTrivia trivia)
        {
            // When summary outlines are turned off, every documentation comment shows "...".
            if (!SyntaxConsts.DisplaySummaryForCommentOutline)
                return "...";

            // Splitting on CR and LF separately yields an empty entry between the two characters
            // of each "\r\n"; the blank-line check below skips those entries.
            string[] commentLines = trivia.ToFullString()
                .Split(new[] { '\r', '\n' });

            bool isSummaryComment = false;

            for (int i = 0; i < commentLines.Length; i++)
            {
                string line = commentLines[i];
                // Uses the first non-blank line after the line containing <summary>. The "///"
                // prefix and any "</summary>" are stripped from it. Text on the same line as
                // <summary> is not used.
                if (isSummaryComment)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        // Example: lines "/// <summary>", "", "/// Adds two numbers." give an
                        // outline of "/// <summary> " followed by the stripped second line, then
                        // shortened by LimitCommentText.
                        string result = $"/// <summary> {Veldevik.Common.StringExtensions.TrimStart(Veldevik.Common.StringExtensions.TrimStart(line.Trim(), "///").Trim(), "</summary>")}";
                        return LimitCommentText(result);
                    }
                }
                else
                {
                    if (line.Contains("<summary>"))
                    {
                        isSummaryComment = true;
                    }
                }
            }

            // "..." is returned when no <summary> line exists or no non-blank line follows it.
            return "...";
        }

        /// <summary>
        /// Determines whether the specified root is comment area.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="position">The position.</param>
        /// <returns>
        ///   <b>true</b> if the specified root is comment area; otherwise, <b>false</b>.
        /// </returns>
        private bool IsCommentArea(SyntaxNode root, int position)
        {
            var trivia = root.FindTrivia(position);
            var kind = trivia.Kind();
            if (kind == SyntaxKind.SingleLineCommentTrivia ||
                kind == SyntaxKind.MultiLineCommentTrivia ||
                kind == SyntaxKind.SingleLineDocumentationCommentTrivia ||
                kind == SyntaxKind.MultiLineDocumentationCommentTrivia ||
                kind == SyntaxKind.RegionDirectiveTrivia)
            {
                return true;
            }
            else
            {
                bool isCommentArea = false;

                // Otherwise only the owning token's leading trivia before the found trivia are
                // scanned. A // comment or documentation exterior sets the flag and each end of
                // line clears it, so the latest of these decides. Example: comment, end of line,
                // whitespace gives false.
                var leadingTrivia = trivia.Token.LeadingTrivia.Where(t => t.SpanStart < trivia.SpanStart);
                foreach (var l in leadingTrivia)
                {
                    switch (l.Kind())
                    {
                    case SyntaxKind.EndOfLineTrivia:
                        isCommentArea = false;
                        break;
                    case SyntaxKind.DocumentationCommentExteriorTrivia:
                    case SyntaxKind.SingleLineCommentTrivia:
                        isCommentArea = true;
                        break;
                    }
                }

                return isCommentArea;
            }
        }

        /// <summary>
        /// Specials the members close popup.
        /// </summary>
        /// <param name="sender">The code completion provider.</param>
        /// <param name="e">The <see cref="ClosingEventArgs"/> instance containing the event data.</param>
        private void SpecialMembers_ClosePopup(object sender, ClosingEventArgs e)
        {
            // Nothing changes unless the popup closed by accepting an item. This handler is
            // attached only when a handler body was built, and it asks the editor to insert that
            // body at the stored position and reformat it.
            if (!e.Accepted || e.Provider is null || e.Provider.SelectedItem is null)
                return;

            var item = e.Provider.SelectedItem as RoslynSpecialListMember;

            e.UseTextAndInsertText = !string.IsNullOrEmpty(item.InsertText);
            e.InsertPosition = item.InsertPosition;
            e.NeedSmartFormat = true;
        }

        /// <summary>
        /// Determines whether the specified root is string area.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="position">The position.</param>
        /// <returns>
        ///   <b>true</b> if the specified root is string area; otherwise, <b>false</b>.
        /// </returns>
        private bool IsStringArea(SyntaxNode root, int position)
        {
            // Only the token found at the position is checked. Interpolated string text and
            // character literals are other token kinds and do not count as a string area.
            var kind = root.FindToken(position).Kind();
            return kind == SyntaxKind.StringLiteralToken;
        }

        /// <summary>
        /// Determines whether is XML comment area.
        /// </summary>
        /// <param name="trivia">The trivia.</param>
        /// <returns>
        /// Returns<b>true</b> if the node is a XML comment area.
        /// </returns>
        private bool IsXmlCommentArea(SyntaxTrivia trivia)
        {
            // Both single-line and multi-line documentation comments qualify; plain comments do
            // not.
            if (trivia.IsKind(SyntaxKind.MultiLineDocumentationCommentTrivia))
            {
                return true;
            }

            if (trivia.IsKind(SyntaxKind.SingleLineDocumentationCommentTrivia))
            {
                return true;
            }

            return false;
        }

        private bool IsVoidType(TypeSyntax syntax)
        {
            // A void return type shows up as a direct child token with the void keyword.
            foreach (var child in syntax.ChildTokens())
            {
                if (child.IsKind(SyntaxKind.VoidKeyword))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
