/*
 * Visual Basic specialization of RoslynParser that chooses a completion kind per typed character
 * and supplies VB default character sets and options, with ShouldSerialize checks that compare
 * against those defaults. CreateRepository builds a VbRepository for the parser's project. Two
 * syntax walks feed editor features: ProcessDividers collects the start lines of content dividers
 * without entering method bodies, and OutlineRegions pairs #Region and #End Region trivia into
 * nested outline ranges labelled with the region text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    [System.ComponentModel.ToolboxItem(true)]
    [System.ComponentModel.DesignerCategory("Code")]
    public class VbParser : RoslynParser
    {
        public VbParser()
            : this(VbSolution.DefaultSolution)
        {
        }

        /// <summary>
        /// Also keeps the solution in RoslynSolution, which CreateRepository passes on to the
        /// repository.
        /// </summary>
        public VbParser(IRoslynSolution roslynSolution)
            : base(roslynSolution)
        {
            RoslynSolution = roslynSolution;
        }

        /// <summary>
        /// Maps a just-typed character to the completion to offer; the quote and the opening
        /// parenthesis depend on the ExtendedCodeCompletion flag, and any other character defers to
        /// the base parser.
        /// </summary>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            switch (ch)
            {
                case ' ':
                case '=':
                    return CodeCompletionType.MemberAndSuggestionMode;

                case ',':
                    return CodeCompletionType.MethodHint;

                case '<':
                    return CodeCompletionType.MemberAndSuggestionMode;

                case '>':
                    return CodeCompletionType.List;

                // An apostrophe starts a VB comment, matching GetSingleLineComment.
                case '\'':
                    return CodeCompletionType.Comment;

                case '"':
                    if ((Options & VbSyntaxOptions.ExtendedCodeCompletion) != 0)
                        return CodeCompletionType.String;
                    else
                        return CodeCompletionType.None;

                // With extended completion an opening parenthesis requests parameter info; without
                // it, it gives the same method hint as a comma.
                case '(':
                    if ((Options & VbSyntaxOptions.ExtendedCodeCompletion) != 0)
                        return CodeCompletionType.Params;
                    else
                        return CodeCompletionType.MethodHint;

                default:
                    return base.GetCompletionType(ch);
            }
        }

        public override void ResetOptions()
        {
            Options = ParserConsts.DefaultVbSyntaxOptions;
        }

        public override ICodeCompletionRepository CreateRepository()
        {
            // The repository receives this parser's ProjectName so its lookups target the same
            // project.
            return new VbRepository(this, RoslynSolution, false)
            {
                ProjectName = ProjectName,
            };
        }

        public override void ResetSmartFormatChars()
        {
            SmartFormatChars = ParserConsts.DefaultVbSmartFormatChars.ToCharArray();
        }

        public override void ResetCodeCompletionChars()
        {
            CodeCompletionChars = ParserConsts.DefaultVbExtendedCodeCompletionChars.ToCharArray();
        }

        public override void ResetAutoIndentChars()
        {
            AutoIndentChars = ParserConsts.DefaultVbAutoIndentChars.ToCharArray();
        }

        /// <summary>
        /// Serializes only when the current set differs from the VB default; the comparison is by
        /// string, so a reordered set counts as changed.
        /// </summary>
        public override bool ShouldSerializeSmartFormatChars() => new string(SmartFormatChars)
            != ParserConsts.DefaultVbSmartFormatChars;

        public override bool ShouldSerializeCodeCompletionChars() => new string(CodeCompletionChars) !=
            ParserConsts.DefaultVbExtendedCodeCompletionChars;

        public override bool ShouldSerializeAutoIndentChars() => new string(AutoIndentChars) !=
            ParserConsts.DefaultVbAutoIndentChars;

        public override bool ShouldSerializeOptions() => Options != ParserConsts.DefaultVbSyntaxOptions;

        public override string GetSingleLineComment() => "'";

        public override bool SupportsContentDividers() => true;

        protected override void InitLanguage() => Scheme.FileType = "vb";

        protected override RoslynParser.Tokenizer CreateTokenizer() => new VbTokenizer(this);

        /// <summary>
        /// Depth-first walk that adds the zero-based start line of each node the repository reports
        /// as a content divider.
        /// </summary>
        protected override void ProcessDividers(IList<int> dividers, SpanResolver resolver, SyntaxNode node)
        {
            if (node == null)
                return;

            if(Repository.IsContentDivider(node, out TextSpan span))
            {
                var pos = resolver.GetLineSpan(span);
                dividers.Add(pos.StartLinePosition.Line);
            }

            // Function and Sub blocks are checked above but not descended into, so nodes inside a
            // method body never add a divider.
            if (node.IsKind(SyntaxKind.FunctionBlock) || node.IsKind(SyntaxKind.SubBlock))
                return;

            foreach (var childNode in node.ChildNodes())
                ProcessDividers(dividers, resolver, childNode);
        }

        protected override void OutlineRegions(IList<IRange> ranges, SpanResolver resolver,
            SyntaxNode node, int level)
        {
            // starts and infos act as parallel stacks of open region spans and labels, with
            // stackLevel indexing the top. level rises on each #Region and falls before the range
            // is added, so starting at 0 with region A containing region B, B gets level 1 and A
            // gets level 0.
            IList<TextSpan> starts = new List<TextSpan>();
            IList<string> infos = new List<string>();
            int stackLevel = -1;
            string infoStr = "...";
            foreach (var trivia in node.DescendantTrivia())
            {
                if(trivia.IsKind(SyntaxKind.RegionDirectiveTrivia))
                {
                    stackLevel++;
                    level++;
                    starts.Add(trivia.Span);
                    infoStr = GetOutlineText(trivia);
                    infos.Add(infoStr);
                }

                // An #End Region with no open region fails the stackLevel check and is ignored,
                // and an unclosed #Region never produces a range.
                if(trivia.IsKind(SyntaxKind.EndRegionDirectiveTrivia) && stackLevel >= 0
                    && stackLevel < starts.Count)
                {
                    // The range runs from the start of the #Region directive to the end of the
                    // #End Region directive; for example, a start of 10 and an end of 85 give a
                    // length of 75.
                    TextSpan span = new TextSpan(starts[stackLevel].Start,
                        trivia.Span.End - starts[stackLevel].Start);
                    infoStr = infos[stackLevel];
                    starts.RemoveAt(stackLevel);
                    infos.RemoveAt(stackLevel);
                    stackLevel--;
                    level--;

                    var pos = resolver.GetLineSpan(span);
                    // Points are built as (character, line), so X is the column and Y is the
                    // zero-based line.
                    ranges.Add(new OutlineRange(new Point(pos.StartLinePosition.Character,
                        pos.StartLinePosition.Line), new Point(pos.EndLinePosition.Character,
                        pos.EndLinePosition.Line), level, infoStr));
                }
            }
        }

        /// <summary>
        /// Strips a leading #region in any letter case, then trims and removes quotes, so #Region
        /// "Helpers" yields Helpers; an empty label falls back to #region.
        /// </summary>
        private string GetOutlineText(SyntaxTrivia trivia)
        {
            string s = trivia.ToString().Trim();
            if (s.StartsWith("#region", StringComparison.OrdinalIgnoreCase))
                s = s.Substring("#region".Length);
            s = s.Trim().Replace("\"", string.Empty);
            if (s == string.Empty)
                return "#region";
            return s;
        }

        /// <summary>
        /// Relies entirely on the base tokenizer; CreateTokenizer returns one bound to this parser.
        /// </summary>
        public class VbTokenizer : RoslynParser.Tokenizer
        {
            public VbTokenizer(RoslynParser parser)
                : base(parser)
            {
            }
        }
    }
}
