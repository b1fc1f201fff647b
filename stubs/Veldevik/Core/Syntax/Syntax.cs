// Stand-in for the Veldevik editor core (Veldevik.Syntax): the syntax parser base and the data it hands out.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax
{
    /// <summary>Holds the parse results of a text for the editor; parsers that keep their own tree use none.</summary>
    public interface ISyntaxTree
    {
    }

    public enum SyntaxErrorType
    {
        Error,
        Warning,
        Message,
        Hidden,
    }

    public interface ISyntaxError
    {
        IRange Range { get; }

        Point Position { get; }

        string Description { get; set; }

        string ToolTip { get; set; }

        string ErrorCode { get; set; }

        SyntaxErrorType ErrorType { get; set; }

        object UserData { get; set; }
    }

    public interface ISyntaxErrors : IList<ISyntaxError>
    {
    }

    /// <summary>An error or warning at a range of the text.</summary>
    public class SyntaxError : ISyntaxError
    {
        public SyntaxError(Point position, string description, string toolTip, string errorCode)
        {
            Range = new Veldevik.Common.Range(position, position);
            Description = description;
            ToolTip = toolTip;
            ErrorCode = errorCode;
        }

        public IRange Range { get; }

        public Point Position => Range.StartPoint;

        public string Description { get; set; }

        public string ToolTip { get; set; }

        public string ErrorCode { get; set; }

        public SyntaxErrorType ErrorType { get; set; } = SyntaxErrorType.Error;

        public object UserData { get; set; }

        public override string ToString() => $"{ErrorCode} ({Position.Y},{Position.X}): {Description}";
    }

    public class SyntaxErrors : List<ISyntaxError>, ISyntaxErrors
    {
    }

    /// <summary>Why a parser is prepared.</summary>
    public enum PrepareReason
    {
        Prepare,
        Load,
        VisibleRangeChanged,
        TreeNeeded,
        ExecuteCodeCompletion,
    }

    /// <summary>What a parser does; the editor reads them to switch features on and off.</summary>
    [Flags]
    public enum SyntaxOptions
    {
        None = 0,
        Outline = 0x1,
        OutliningNodes = Outline,
        Errors = 0x2,
        CodeCompletion = 0x4,
        SmartFormat = 0x8,
        SignatureHelp = 0x10,
        Semantics = 0x20,
        QuoteEscape = 0x40,
        Comments = 0x80,
        Regions = 0x100,
        KeywordHighlight = 0x200,
        LineNumbers = 0x400,
        AllowLocks = 0x800,
        DoWhile = 0x1000,
        Foreach = 0x2000,
        RoslynSyntaxTree = 0x4000,
        Debug = 0x8000,
        DebugSemanticMap = 0x10000,
        StructureGuideLines = 0x20000,
        PostProcessing = 0x40000,
        ExtendedCodeCompletion = 0x80000,
        AugmentedOutlineMode = 0x100000,
        CaseCorrection = 0x200000,
    }

    /// <summary>The options only Visual Basic parsers read, as <see cref="SyntaxOptions"/> values.</summary>
    public static class VbSyntaxOptions
    {
        public const SyntaxOptions ExtendedCodeCompletion = SyntaxOptions.ExtendedCodeCompletion;
    }

    /// <summary>Parser options as <see cref="SyntaxOptions"/> values.</summary>
    public static class SyntaxParserOptions
    {
        public const SyntaxOptions CaseCorrection = SyntaxOptions.CaseCorrection;
    }

    /// <summary>Colour data of one character of a line: Data is the lexer style + 1, 0 for none.</summary>
    public struct StringItemInfo
    {
        public byte Data;

        public byte TextStyle;
    }

    /// <summary>Where a symbol is declared.</summary>
    public class SymbolLocation
    {
        public object Symbol { get; set; }

        public string FileName { get; set; }

        public int Line { get; set; }

        public int Column { get; set; }

        // Added for the WPF debugger controller (005): only a declaration in a source file has a file name.
        public bool InSource => !string.IsNullOrEmpty(FileName);
    }

    /// <summary>A foldable range of the text with its level and the text shown when folded.</summary>
    public class OutlineRange : Veldevik.Common.Range
    {
        public OutlineRange(Point startPoint, Point endPoint, int level, string text)
            : base(startPoint, endPoint)
        {
            Level = level;
            Text = text;
        }

        public int Level { get; set; }

        public string Text { get; set; }

        public override string ToString() => base.ToString() + " " + Text;
    }

    /// <summary>The parser finished (part of) its work; the editor repaints the given lines.</summary>
    public class SyntaxParserEventArgs : EventArgs
    {
        public SyntaxParserEventArgs(bool semantic, bool syntax, int first, int last)
        {
            Syntax = syntax;
            First = first;
            Last = last;
        }

        public bool Syntax { get; }

        public int First { get; }

        public int Last { get; }
    }

    /// <summary>References of the symbol at a position, to be highlighted.</summary>
    public class HighlightReferencesEventArgs : EventArgs
    {
        public HighlightReferencesEventArgs(IList<IRange> references, Point position)
        {
            References = references;
            Position = position;
        }

        public IList<IRange> References { get; }

        public Point Position { get; }
    }

    /// <summary>Code fixes and/or refactorings exist at a position.</summary>
    public class CodeActionEventArgs : EventArgs
    {
        public CodeActionEventArgs(Point position, Point startPos, Point endPos, ISyntaxError error, bool hasFixes, bool hasRefactors)
        {
            Position = position;
            StartPosition = startPos;
            EndPosition = endPos;
            Error = error;
        }

        public Point Position { get; }

        public Point StartPosition { get; }

        public Point EndPosition { get; }

        public ISyntaxError Error { get; }
    }

    /// <summary>Thrown to leave a parse that was stopped.</summary>
    public class StopParseException : Exception
    {
    }

    public interface ICodeFix
    {
        string Description { get; set; }

        Func<CancellationToken, Task<ITextUndoList>> GetTextChangesAsync { get; set; }
    }

    public interface ICodeRefactor
    {
        string Name { get; set; }

        string Description { get; set; }

        string ActionName { get; set; }

        string ActionDescription { get; set; }

        Func<CancellationToken, Task<ITextUndoList>> GetTextChangesAsync { get; set; }

        IList<ICodeRefactor> Children { get; }
    }

    /// <summary>A code fix; its text changes are computed when asked for.</summary>
    public class CodeFix : ICodeFix
    {
        public string Description { get; set; }

        public Func<CancellationToken, Task<ITextUndoList>> GetTextChangesAsync { get; set; }
    }

    /// <summary>A refactoring; nested refactorings are its children.</summary>
    public class CodeRefactor : ICodeRefactor
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string ActionName { get; set; }

        public string ActionDescription { get; set; }

        public Func<CancellationToken, Task<ITextUndoList>> GetTextChangesAsync { get; set; }

        public IList<ICodeRefactor> Children { get; } = new List<ICodeRefactor>();
    }

    /// <summary>Constants of the parsers.</summary>
    public static class SyntaxConsts
    {
        public const int DefaultCompletionDelay = 300;
        public const string DefaultBrTag = "<br>";
        public const string DefaultBoldTag = "<b>";
        public const string DefaultBoldEndTag = "</b>";
        public const string DefaultItalicTag = "<i>";
        public const string DefaultItalicEndTag = "</i>";
        public const string DefaultCaretSymbol = "|";
        public const string DefaultCaretAndSelectSymbol = "||";
        public const int MaxTriviaCommentLength = 80;
        public const string ReturnsDescription = "Returns";
        public static bool DisplaySummaryForCommentOutline = true;
    }
}
