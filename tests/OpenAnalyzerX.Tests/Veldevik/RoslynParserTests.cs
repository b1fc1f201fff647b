/*
 * Tests that drive a Roslyn-backed C# script parser and a Visual Basic parser through error
 * reporting, outlining, code completion, declaration and reference lookup, smart formatting and
 * structure guide lines. ScriptGlobals is handed to the script solution, so its properties resolve
 * as bare identifiers inside scripts. Each parser has its options set, then is prepared with text
 * and forced to reparse before any query runs. Positions are Points with X as column and Y as
 * line, both zero-based.
 */
using System.Drawing;
using Microsoft.CodeAnalysis;
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Roslyn;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using Xunit;

namespace OpenAnalyzerX.Tests.Veldevik
{
    /// <summary>The object a script runs against; its members are globals of the script.</summary>
    public class ScriptGlobals
    {
        public int RowCount { get; set; }

        public string TableName { get; set; }
    }

    public class RoslynParserTests
    {
        private static CsParser ParseScript(string code)
        {
            // The globals type makes RowCount and TableName visible to the script code without
            // qualification.
            var parser = new CsParser(new CsSolution(SourceCodeKind.Script, typeof(ScriptGlobals)));
            // The flags are OR'd in, so whatever options the parser already had stay on.
            parser.Options |= SyntaxOptions.Errors | SyntaxOptions.OutliningNodes;
            parser.Prepare("script.csx", new StringList(code), null, false);
            // Forces a parse now, so the queries in each test run against up-to-date results.
            parser.ForceReparseText();
            return parser;
        }

        private static List<ISyntaxError> Errors(SyntaxParser parser)
        {
            // The collected list may hold more than errors, which is why the tests filter on
            // ErrorType.
            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            return errors;
        }

        [Fact]
        public void MissingSemicolonInScriptIsReportedAtItsPlace()
        {
            var parser = ParseScript("int a = 1\nint b = a + RowCount;");

            var error = Assert.Single(Errors(parser), e => e.ErrorType == SyntaxErrorType.Error);
            Assert.Equal("CS1002", error.ErrorCode);
            Assert.Equal(new Point(9, 0), error.Position);
        }

        [Fact]
        public void RegionIsFoundByOutlining()
        {
            var parser = ParseScript("int a = 1;\n#region Helpers\nint b = 2;\n#endregion\nint c = 3;");

            var ranges = new List<IRange>();
            parser.Outline(ranges);

            var region = Assert.Single(ranges.OfType<OutlineRange>(), r => r.Text == "Helpers");
            Assert.Equal(new Point(0, 1), region.StartPoint);
            Assert.Equal(new Point(10, 3), region.EndPoint);
        }

        [Fact]
        public void CompletionOffersLinqAndGlobalsMembers()
        {
            var parser = ParseScript("using System.Linq;\nvar xs = new[] { 1, 2 };\nvar n = Tab;\nxs.Wh");

            string[] Complete(Point position)
            {
                // NeedReparse asks for a fresh parse first, so the completion sees the current
                // text.
                var e = new CodeCompletionArgs { CompletionType = CodeCompletionType.ShowCompletionList, NeedReparse = true };
                parser.CodeCompletion(null, null, position, e);
                var members = Assert.IsAssignableFrom<IListMembers>(e.Provider);
                return Enumerable.Range(0, members.Count).Select(i => members[i].Name).ToArray();
            }

            Assert.Contains("Where<>", Complete(new Point(5, 3)));
            var globals = Complete(new Point(11, 2));
            Assert.Contains("TableName", globals);
            Assert.Contains("RowCount", globals);
        }

        [Fact]
        public void DeclarationAndReferencesOfALocalAreFound()
        {
            var parser = ParseScript("int total = 1;\ntotal = total + 2;\nSystem.Console.WriteLine(total);");

            // "System.Console.WriteLine(" is 25 characters, so column 26 lands inside "total".
            var declaration = parser.FindDeclaration(new Point(26, 2));
            Assert.Equal(0, declaration.Line);
            Assert.Equal(4, declaration.Column);

            var references = new RangeList();
            parser.FindReferences(new Point(1, 1), references);
            Assert.Equal(
                new[] { new Point(4, 0), new Point(0, 1), new Point(8, 1), new Point(25, 2) },
                references.Select(r => r.StartPoint));
        }

        [Fact]
        public void SmartFormatIndentsABadlyIndentedBlock()
        {
            var code = "if (RowCount > 0)\n{\nint a = 1;\n        int b = 2;\n}";
            var parser = ParseScript(code);

            var start = new Point(0, 0);
            // X = 1, Y = 4 is the end of the closing brace, so the whole snippet is formatted.
            var end = new Point(1, 4);
            var operations = new TextUndoList();
            Assert.True(parser.SmartFormat(ref start, ref end, true, 4, false, operations));

            var lines = new StringList(code);
            // Applying the edits from last to first keeps the positions of the earlier edits
            // valid, as long as they come in document order.
            foreach (var op in Enumerable.Reverse(operations))
            {
                var s = op.StartPoint;
                var e = op.EndPoint;
                // Each edit replaces its range with its text. Lines strictly after the start line,
                // up to the end line, are dropped.
                var text = lines[s.Y].Substring(0, s.X) + op.Text + lines[e.Y].Substring(e.X);
                for (int y = e.Y; y > s.Y; y--)
                    lines.RemoveAt(y);
                lines[s.Y] = text;
            }

            // The line endings are normalized, so the check holds whichever separator the list or
            // the edits use.
            Assert.Equal("if (RowCount > 0)\r\n{\r\n    int a = 1;\r\n    int b = 2;\r\n}", lines.Text.Replace("\n", "\r\n").Replace("\r\r\n", "\r\n"));
        }

        [Fact]
        public void VisualBasicParseErrorIsReportedWithItsPosition()
        {
            var parser = new VbParser(new VbSolution());
            parser.Options |= SyntaxOptions.Errors;
            parser.Prepare("Module1.vb", new StringList("Module M\n    Sub Main()\n        Dim x As Integer =\n    End Sub\nEnd Module"), null, false);
            parser.ForceReparseText();

            var error = Assert.Single(Errors(parser), e => e.ErrorType == SyntaxErrorType.Error);
            Assert.Equal("BC30201", error.ErrorCode);
            Assert.Equal(2, error.Position.Y);
        }

        [Fact]
        public void NestedVisualBasicLoopsClosedByOneNextGetGuideLines()
        {
            var parser = new VbParser(new VbSolution());
            // Guide lines are produced only when this option is set before the text is prepared.
            parser.Options |= SyntaxOptions.StructureGuideLines;
            parser.Prepare("Module1.vb", new StringList("Module M\n    Sub Main()\n        For i As Integer = 1 To 2\n            For j As Integer = 1 To 2\n            Next j, i\n    End Sub\nEnd Module"), null, false);
            parser.ForceReparseText();

            var lines = new List<IRange>();
            parser.GetStructureGuideLines(lines);
            Assert.Contains(lines, r => r.StartPoint.Y == 1);          // Sub Main
            Assert.Contains(lines, r => r.StartPoint.Y == 3);          // the inner For, which holds the Next
            Assert.DoesNotContain(lines, r => r.StartPoint.Y == 2);    // the outer For has no Next of its own
        }
    }
}
