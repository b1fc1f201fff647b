/*
 * Provides C# parsing on top of the Roslyn-based parser. It binds to a Roslyn solution, which is
 * the default solution unless one is passed in, and creates completion repositories tied to that
 * solution. It supplies the C# default trigger characters from ParserConsts and decides what kind
 * of completion a typed character starts. It also turns #region/#endregion pairs found in a syntax
 * node's trivia into outline ranges. Each Reset method restores a default string as a char array,
 * and the matching ShouldSerialize method compares the current array with that same string, so a
 * character set is saved only when it differs from its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.CodeRefactorings;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Text;

using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Implements a Roslyn-based C# parser.
    /// </summary>
    [ToolboxItem(true)]
    [DesignerCategory("Code")]
    public class CsParser : RoslynParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CsParser"/> class. 
        /// </summary>
        public CsParser() : this(CsSolution.DefaultSolution)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsParser"/> class using
        /// the specified Roslyn solution object as the parameter.
        /// </summary>
        /// <param name="roslynSolution">The Roslyn solution.</param>
        public CsParser(IRoslynSolution roslynSolution) : base(roslynSolution)
        {
            // The solution is also stored on this instance, because CreateRepository hands
            // RoslynSolution to every repository it builds.
            RoslynSolution = roslynSolution;
        }

        /// <inheritdoc/>
        public override ICodeCompletionRepository CreateRepository()
        {
            // Each call builds a new repository bound to this parser and its solution, and gives
            // it the parser's ProjectName at the time of the call.
            return new CsRepository(this, RoslynSolution, true)
            {
                ProjectName = ProjectName
            };
        }

        /// <inheritdoc/>
        public override void ResetSmartFormatChars()
        {
            // By default typing '}' or ';' triggers smart formatting.
            SmartFormatChars = ParserConsts.DefaultCsSmartFormatChars.ToCharArray();
        }

        /// <inheritdoc/>
        public override void ResetCodeCompletionChars()
        {
            // The extended set is used: beyond the normal set it also holds '{', '[', '"' and
            // '\'', which are the characters GetCompletionType handles differently when
            // ExtendedCodeCompletion is on.
            CodeCompletionChars = ParserConsts.DefaultCsExtendedCodeCompletionChars.ToCharArray();
        }

        /// <inheritdoc/>
        public override void ResetAutoIndentChars()
        {
            AutoIndentChars = ParserConsts.DefaultCsAutoIndentChars.ToCharArray();
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeSmartFormatChars()
        {
            // The arrays are compared by string content, so the same characters in another order
            // count as a change and are serialized.
            return new string(SmartFormatChars) != ParserConsts.DefaultCsSmartFormatChars;
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeCodeCompletionChars()
        {
            return new string(CodeCompletionChars) !=
                ParserConsts.DefaultCsExtendedCodeCompletionChars;
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeAutoIndentChars()
        {
            return new string(AutoIndentChars) != ParserConsts.DefaultCsAutoIndentChars;
        }

        /// <inheritdoc/>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            // For example, '(' gives ExtendedParamList when ExtendedCodeCompletion is set and
            // ParamList when it is not. A character not listed here, such as '.' or a letter,
            // falls through to the base class.
            switch (ch)
            {
                case '>':
                    return CodeCompletionType.AfterType;

                case '"':
                case '\'':
                case '{':
                    // With the extended option off, quotes and '{' still map to Auto instead of
                    // being ignored.
                    if ((Options & SyntaxOptions.ExtendedCodeCompletion) != 0)
                        return CodeCompletionType.Any;
                    return CodeCompletionType.Auto;

                case '(':
                case '[':
                    if ((Options & SyntaxOptions.ExtendedCodeCompletion) != 0)
                        return CodeCompletionType.ExtendedParamList;
                    return CodeCompletionType.ParamList;

                case ' ':
                case '=':
                    return CodeCompletionType.Ident;

                case '/':
                    return CodeCompletionType.Comment;

                case '<':
                    return CodeCompletionType.XmlDoc;
            }

            // Characters the switch does not handle are left to the base parser's rules.
            return base.GetCompletionType(ch);
        }

        /// <inheritdoc/>
        public override string GetSingleLineComment()
        {
            return "//";
        }

        /// <inheritdoc/>
        protected override void InitLanguage()
        {
            // Marks the scheme's file type as C# when the language is set up.
            Scheme.FileType = "c#";
        }

        /// <inheritdoc/>
        protected override void OutlineRegions(IList<Common.IRange> ranges, SpanResolver resolver, SyntaxNode node, int level)
        {
            // Trivias.
            System.Collections.Generic.IList<TextSpan> BlockSpan
                = new System.Collections.Generic.List<TextSpan>();
            System.Collections.Generic.IList<string> BlockText
                = new System.Collections.Generic.List<string>();
            // BlockSpan and BlockText act as a stack of open regions, and ind is the index of the
            // innermost one. A value of -1 means no region is open.
            int ind = -1;
            string text = "...";
            // Regions.
            foreach (SyntaxTrivia trivia in node.DescendantTrivia())
            {
                // Each #region pushes its directive span and its label text and increases the
                // nesting depth.
                if (trivia.IsKind(SyntaxKind.RegionDirectiveTrivia))
                {
                    ind++;
                    level++;
                    BlockSpan.Add(trivia.Span);
                    text = GetOutlineText(trivia);
                    BlockText.Add(text);
                }

                // An #endregion with no open region is skipped. A #region that is never closed
                // produces no range.
                if (trivia.IsKind(SyntaxKind.EndRegionDirectiveTrivia) &&
                    (ind >= 0 && ind < BlockSpan.Count))
                {
                    // The range runs from the start of the #region directive to the end of the
                    // #endregion. For example, a start of 10 and an end of 90 give a span of
                    // length 80.
                    TextSpan ts = new TextSpan(BlockSpan[ind].Start,
                        trivia.Span.End - BlockSpan[ind].Start);
                    text = BlockText[ind];
                    BlockSpan.RemoveAt(ind);
                    BlockText.RemoveAt(ind);
                    // Because level is decreased before the range is added, a range carries the
                    // depth at which its region opened. A top-level region at level 0 gets level
                    // 0, and a region nested inside it gets level 1.
                    ind--; level--;
                    // The span is converted to line and character positions. Each Point holds the
                    // character as X and the line as Y.
                    FileLinePositionSpan ls = resolver.GetLineSpan(ts);
                    ranges.Add(new OutlineRange(
                        new System.Drawing.Point(ls.StartLinePosition.Character, ls.StartLinePosition.Line),
                        new System.Drawing.Point(ls.EndLinePosition.Character, ls.EndLinePosition.Line),
                        level,
                        text
                        ));
                }
            }
        }

        private string GetOutlineText(SyntaxTrivia trivia)
        {
            // The label is the directive text without "#region", trimmed, so "#region Helpers"
            // becomes "Helpers". A bare directive falls back to "#region".
            string s = trivia.ToString().Replace("#region", string.Empty).Trim();
            if (s == string.Empty)
                return "#region";
            return s;
        }

        /// <summary>
        /// C#-specific Roslyn-based tokenizer class.
        /// </summary>
        public class CsTokenizer : Tokenizer
        {
            /// <summary>
            /// Creates a new tokenizer.
            /// </summary>
            /// <param name="parser">A parser that creates the tokenizer.</param>
            public CsTokenizer(RoslynParser parser) : base(parser)
            {
            }
        }
    }
}
