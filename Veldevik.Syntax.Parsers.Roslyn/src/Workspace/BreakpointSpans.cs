/*
 * Maps a text position to the span a breakpoint set there covers, for C# and for Visual Basic
 * syntax trees. Both languages first take the token at the position through
 * BreakpointToken.TryFind. They then walk that token's ancestors from the innermost outward and
 * stop at the first node whose kind their switch handles, so a statement wins over the statements
 * around it. A walk that reaches a declaration with no breakpoint of its own, or runs out of
 * ancestors, gives false and a default span.
 */
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Cs = Microsoft.CodeAnalysis.CSharp.Syntax;
using Vb = Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>The token at a position of a syntax tree, where the position lies inside it.</summary>
    internal static class BreakpointToken
    {
        public static bool TryFind(SyntaxTree tree, int position, CancellationToken cancellationToken, out SyntaxToken token)
        {
            token = default;
            if (tree == null)
                return false;
            var root = tree.GetRoot(cancellationToken);
            // Gives false for a null tree or for a position outside 0 through the root's full-span
            // end. The end itself is accepted.
            if (position < 0 || position > root.FullSpan.End)
                return false;
            // FindToken works on full spans, so a position in white space or a comment yields the
            // token that owns that trivia.
            token = root.FindToken(position);
            return true;
        }
    }

    /// <summary>Where a breakpoint set at a position of C# code stops: the statement there.</summary>
    public static class CsStatements
    {
        public static bool TryGetBreakpointSpan(SyntaxTree tree, int position, CancellationToken cancellationToken, out TextSpan breakpointSpan)
        {
            breakpointSpan = default;
            if (!BreakpointToken.TryFind(tree, position, cancellationToken, out var token))
                return false;
            // Ancestors come innermost first. For a position on "x" in "if (a) { x++; }", the
            // statement "x++;" is met before the block and the if, so it gives the span.
            foreach (var node in token.Parent?.AncestorsAndSelf() ?? Enumerable.Empty<SyntaxNode>())
            {
                switch (node)
                {
                    // BlockSyntax is itself a StatementSyntax, so this case must come before the
                    // StatementSyntax case. A token inside the block that isn't one of its braces
                    // passes the block by and keeps walking outward.
                    case Cs.BlockSyntax:
                        // A brace of a block stops on the brace itself.
                        if (token == ((Cs.BlockSyntax)node).OpenBraceToken || token == ((Cs.BlockSyntax)node).CloseBraceToken)
                        {
                            breakpointSpan = token.Span;
                            return true;
                        }

                        continue;
                    // Compound statements stop on their header only, from keyword to closing
                    // parenthesis, e.g. "while (i < n)" without the body. A token in the body has
                    // already matched its own statement deeper in the walk, and a token such as
                    // "else" climbs to the if and gets its header.
                    case Cs.IfStatementSyntax s:
                        breakpointSpan = TextSpan.FromBounds(s.IfKeyword.SpanStart, s.CloseParenToken.Span.End);
                        return true;
                    case Cs.WhileStatementSyntax s:
                        breakpointSpan = TextSpan.FromBounds(s.WhileKeyword.SpanStart, s.CloseParenToken.Span.End);
                        return true;
                    case Cs.ForStatementSyntax s:
                        breakpointSpan = TextSpan.FromBounds(s.ForKeyword.SpanStart, s.CloseParenToken.Span.End);
                        return true;
                    // CommonForEachStatementSyntax covers both foreach forms, plain and
                    // deconstructing.
                    case Cs.CommonForEachStatementSyntax s:
                        breakpointSpan = TextSpan.FromBounds(s.ForEachKeyword.SpanStart, s.CloseParenToken.Span.End);
                        return true;
                    case Cs.UsingStatementSyntax s:
                        breakpointSpan = TextSpan.FromBounds(s.UsingKeyword.SpanStart, s.CloseParenToken.Span.End);
                        return true;
                    case Cs.LockStatementSyntax s:
                        breakpointSpan = TextSpan.FromBounds(s.LockKeyword.SpanStart, s.CloseParenToken.Span.End);
                        return true;
                    case Cs.SwitchStatementSyntax s:
                        breakpointSpan = TextSpan.FromBounds(s.SwitchKeyword.SpanStart, s.CloseParenToken.Span.End);
                        return true;
                    // A try or a label has no span of its own, so the walk goes on to the nodes
                    // around it.
                    case Cs.TryStatementSyntax:
                    case Cs.LabeledStatementSyntax:
                        continue;
                    // Any other statement stops on its whole span, e.g. "return x;" or a local
                    // declaration. For kinds not listed above, such as do-while, the body is
                    // included.
                    case Cs.StatementSyntax s:
                        breakpointSpan = s.Span;
                        return true;
                    // A field with an initializer stops on its declarator: in "int a = 1, b;" a
                    // position on "a" gives "a = 1". "b" has no initializer, so it falls through
                    // to the field declaration, which returns false.
                    case Cs.VariableDeclaratorSyntax s when s.Initializer != null && s.Parent?.Parent is Cs.FieldDeclarationSyntax:
                        breakpointSpan = s.Span;
                        return true;
                    // Expression bodies stop on the expression alone: "int F() => a + b;" gives "a
                    // + b".
                    case Cs.ArrowExpressionClauseSyntax s:
                        breakpointSpan = s.Expression.Span;
                        return true;
                    // Auto accessors such as "get;" stop on the whole accessor. An accessor with a
                    // body falls through to its property, which ends the walk with false, unless a
                    // statement inside the body matched first.
                    case Cs.AccessorDeclarationSyntax s when s.Body == null && s.ExpressionBody == null:
                        breakpointSpan = s.Span;
                        return true;
                    // Reaching any member declaration ends the walk, so a position on a method's
                    // name or parameters gets no span.
                    case Cs.MemberDeclarationSyntax:
                        return false;
                }
            }

            return false;
        }
    }

    /// <summary>Where a breakpoint set at a position of Visual Basic code stops: the statement line there.</summary>
    public static class VBStatements
    {
        public static bool TryGetBreakpointSpan(SyntaxTree tree, int position, CancellationToken cancellationToken, out TextSpan breakpointSpan)
        {
            breakpointSpan = default;
            if (!BreakpointToken.TryFind(tree, position, cancellationToken, out var token))
                return false;
            // Visual Basic goes line by line: the first fitting StatementSyntax gives the span, so
            // "If x Then" and "End If" each stop on their own line.
            foreach (var node in token.Parent?.AncestorsAndSelf() ?? Enumerable.Empty<SyntaxNode>())
            {
                switch (node)
                {
                    // These lines run no code: Imports, Option, type head lines, Namespace lines
                    // and the End lines of types and namespaces all give false. They come before
                    // the StatementSyntax case, which would otherwise take them.
                    case Vb.ImportsStatementSyntax:
                    case Vb.OptionStatementSyntax:
                    case Vb.TypeStatementSyntax:
                    case Vb.NamespaceStatementSyntax:
                    case Vb.EndBlockStatementSyntax e when e.Parent is Vb.TypeBlockSyntax || e.Parent is Vb.NamespaceBlockSyntax:
                        return false;
                    // A field stops only when it runs something. "Dim a As Integer" gives false.
                    // "Dim a As Integer = 1" or "Dim l As New List(Of Integer)" falls to the next
                    // case and stops on the whole field line.
                    case Vb.FieldDeclarationSyntax f when f.Declarators.All(d => d.Initializer == null && d.AsClause is not Vb.AsNewClauseSyntax):
                        return false;
                    // Method, type and namespace blocks fail this pattern, so the walk passes them
                    // by. Their head and end lines, such as "Sub Main()" and "End Sub", are
                    // statements of their own and get spans.
                    case Vb.StatementSyntax s when s is not Vb.MethodBlockBaseSyntax && s is not Vb.TypeBlockSyntax && s is not Vb.NamespaceBlockSyntax:
                        // The statement lines of a block are met earlier in the walk, so reaching
                        // the block itself only sends the walk further out.
                        if (IsBlock(s))
                            continue;
                        breakpointSpan = s.Span;
                        return true;
                }
            }

            return false;
        }

        // Blocks such as "If ... End If" stop on their own statement lines, not on the whole block.
        private static bool IsBlock(Vb.StatementSyntax node)
        {
            // Property and event blocks are in the list too, so a walk that reaches one goes on
            // past it toward the type block, which gives no span.
            return node is Vb.MultiLineIfBlockSyntax || node is Vb.ElseIfBlockSyntax || node is Vb.ElseBlockSyntax
                || node is Vb.WhileBlockSyntax || node is Vb.ForOrForEachBlockSyntax || node is Vb.DoLoopBlockSyntax
                || node is Vb.SelectBlockSyntax || node is Vb.CaseBlockSyntax || node is Vb.TryBlockSyntax
                || node is Vb.CatchBlockSyntax || node is Vb.FinallyBlockSyntax || node is Vb.UsingBlockSyntax
                || node is Vb.SyncLockBlockSyntax || node is Vb.WithBlockSyntax || node is Vb.PropertyBlockSyntax
                || node is Vb.EventBlockSyntax;
        }
    }
}
