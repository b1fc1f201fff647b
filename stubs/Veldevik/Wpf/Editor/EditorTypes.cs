// Stand-in for the Veldevik WPF editor core (Veldevik.Editor.Wpf; not in this commit): plain compile-only
// declarations of the types and members the editor libraries call. No text model, rendering or search engine.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Veldevik.Editor.Wpf
{
    public interface IVisualTheme
    {
        VisualThemeImagesColor ImagesColor { get; }

        VisualThemeColor this[string name] { get; }
    }

    public class TextSource : ITextSource
    {    }

    public class TextStrings : List<string>, ITextStrings
    {
        public string Text { get; set; }
    }

    public class EditHyperText : IEditHyperText
    {
        public EditHyperText(System.Windows.Controls.Control owner)
        {
        }
    }

    public class EditSpelling : IEditSpelling
    {
        public EditSpelling(System.Windows.Controls.Control owner)
        {
        }
    }

    public class Selection : ISelection
    {
        public Selection(System.Windows.Controls.Control owner)
        {
        }
    }

    public class WhiteSpace : IWhiteSpace
    {
        public WhiteSpace(System.Windows.Controls.Control owner)
        {
        }
    }

    public class SyntaxPaint : ISyntaxPaint
    {
        public SyntaxPaint(System.Windows.Controls.Control owner)
        {
        }
    }

    public class Scrolling : IScrolling
    {
        public Scrolling(System.Windows.Controls.Control owner)
        {
        }
    }

    public class PrintingWpf : IPrintingWpf
    {
        public PrintingWpf(System.Windows.Controls.Control owner)
        {
        }
    }

    public class Margin : IMargin
    {
        public Margin(System.Windows.Controls.Control owner)
        {
        }
    }

    public class HitTestInfo : IHitTestInfo
    {
        public int GutterImage { get; set; }

        public HitTest HitTest { get; set; }

        public int OutlineIndex { get; set; }
    }

    public class SearchDialog : ISearchDialog
    {
        public static void Done(ISearch search) => throw StandIn.NotAvailable();
    }

    public class PopupPanelSearchDialog : ISearchDialog
    {    }

    public class DisplayStrings : IDisplayStrings
    {
        public DisplayStrings(System.Windows.Controls.Control owner, ITextStrings lines)
        {
        }
    }

    public class PopupPanelSearchDialogWindow : System.Windows.Controls.Primitives.Popup
    {
    }

    public interface IStringItem
    {
        StringState State { get => throw StandIn.NotAvailable(); }

        string String { get => throw StandIn.NotAvailable(); }
    }

    public interface IBookMark
    {
        string Url { get => throw StandIn.NotAvailable(); }
    }

    public interface IBookMarks
    {
        IBookMark FindBookMark(int imageIndex, int line) => throw StandIn.NotAvailable();

        void OnClick(IBookMark bookMark) => throw StandIn.NotAvailable();

        void OnDoubleClick(IBookMark bookMark) => throw StandIn.NotAvailable();
    }

    public interface ICategorizedCodeCompletionProvider : Veldevik.Syntax.CodeCompletion.ICodeCompletionProvider
    {
        IEnumerable<Veldevik.Syntax.CodeCompletion.CodeCompletionCategory> GetAvailableCategories() => throw StandIn.NotAvailable();

        Veldevik.Syntax.CodeCompletion.CodeCompletionCategory GetCategory(int index) => throw StandIn.NotAvailable();
    }

    public interface INotifier
    {
    }

    public interface ISearch
    {
        bool CanFindNextSelected() => throw StandIn.NotAvailable();

        bool CanFindPreviousSelected() => throw StandIn.NotAvailable();

        bool CanSearchSelection(out string selectedText) => throw StandIn.NotAvailable();

        bool CycledSearch(string text, SearchOptions options, System.Text.RegularExpressions.Regex expression, bool silent) => throw StandIn.NotAvailable();

        void FinishIncrementalSearch() => throw StandIn.NotAvailable();

        string GetTextToSearchAtCursor() => throw StandIn.NotAvailable();

        IGotoLineDialog GotoLineDialog { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        bool InIncrementalSearch { get => throw StandIn.NotAvailable(); }

        bool IncrementalSearch(string key, bool deleteLast) => throw StandIn.NotAvailable();

        string IncrementalSearchString { get => throw StandIn.NotAvailable(); }

        int MarkAll(string text, SearchOptions options, System.Text.RegularExpressions.Regex expression, bool clearPrevious) => throw StandIn.NotAvailable();

        bool ReplaceCurrent(string replaceWith, SearchOptions options, System.Text.RegularExpressions.Match match) => throw StandIn.NotAvailable();

        ISearchDialog SearchDialog { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        int SearchLen { get => throw StandIn.NotAvailable(); }

        SearchOptions SearchOptions { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        System.Drawing.Point SearchPos { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        void StartIncrementalSearch() => throw StandIn.NotAvailable();

        void StartIncrementalSearch(bool backwardSearch) => throw StandIn.NotAvailable();

        bool Find(string text, SearchOptions options, System.Text.RegularExpressions.Regex expression, ref System.Drawing.Point position, out int len, out System.Text.RegularExpressions.Match match, bool reverse) => throw StandIn.NotAvailable();

        bool Find(string text, SearchOptions options, System.Text.RegularExpressions.Regex expression) => throw StandIn.NotAvailable();

        bool Find(string text, SearchOptions options, System.Text.RegularExpressions.Regex expression, bool firstSearch, bool silent) => throw StandIn.NotAvailable();

        bool Find(string text, SearchOptions options, System.Text.RegularExpressions.Regex expression, IList<Veldevik.Common.IRange> ranges) => throw StandIn.NotAvailable();

        bool Replace(string text, string replaceWith) => throw StandIn.NotAvailable();

        bool Replace(string text, string replaceWith, SearchOptions options) => throw StandIn.NotAvailable();

        bool Replace(string text, string replaceWith, SearchOptions options, System.Text.RegularExpressions.Regex expression) => throw StandIn.NotAvailable();

        bool NeedReplaceCurrent(out System.Text.RegularExpressions.Match match) => throw StandIn.NotAvailable();

        void ReplaceAll(string text, string replaceWith, SearchOptions options, System.Text.RegularExpressions.Regex expression, out int count, out bool abort) => throw StandIn.NotAvailable();
    }

    public interface ITextSearch
    {
    }

    public interface IAutoCorrect
    {
    }

    public interface ITextSource
    {
        INotifier ActiveEdit { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        void AddNotifier(INotifier notifier) => throw StandIn.NotAvailable();

        int BeginUpdate() => throw StandIn.NotAvailable();

        int BeginUpdate(UpdateReason reason) => throw StandIn.NotAvailable();

        IBookMarks BookMarks { get => throw StandIn.NotAvailable(); }

        bool CanRedo() => throw StandIn.NotAvailable();

        bool CanUndo() => throw StandIn.NotAvailable();

        IList<INotifier> Edits { get => throw StandIn.NotAvailable(); }

        int EndUpdate() => throw StandIn.NotAvailable();

        string FileName { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        bool HighlightMatchingBlocks { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        bool HighlightReferences { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        bool LineIsReadonly(int line) => throw StandIn.NotAvailable();

        ITextStrings Lines { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        bool NeedCodeCompletion() => throw StandIn.NotAvailable();

        bool NeedOutlineText() => throw StandIn.NotAvailable();

        bool ReadOnly { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        void RemoveNotifier(INotifier notifier) => throw StandIn.NotAvailable();

        bool SingleLineMode { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        NotifyState State { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        Veldevik.Common.IRange SymbolReference { get => throw StandIn.NotAvailable(); }

        void LoadFile(string fileName) => throw StandIn.NotAvailable();

        bool Modified { get => throw StandIn.NotAvailable(); }

        bool Overwrite { get => throw StandIn.NotAvailable(); }

        void Redo() => throw StandIn.NotAvailable();

        void SaveFile(string fileName) => throw StandIn.NotAvailable();

        void Undo(bool joinUndo) => throw StandIn.NotAvailable();

        ILineStyles LineStyles { get => throw StandIn.NotAvailable(); }
    }

    public interface ITextStrings : Veldevik.Common.IStringList
    {
        int BeginUpdate() => throw StandIn.NotAvailable();

        void Changed(int first, int last) => throw StandIn.NotAvailable();

        int EndUpdate() => throw StandIn.NotAvailable();

        IStringItem GetItem(int index) => throw StandIn.NotAvailable();

        string LineTerminator { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        void LoadFile(string fileName) => throw StandIn.NotAvailable();

        bool Find(string text, SearchOptions options, System.Text.RegularExpressions.Regex expression, ref System.Drawing.Point position, out int len, out System.Text.RegularExpressions.Match match, bool reverse) => throw StandIn.NotAvailable();

        bool UseSpaces { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }
    }

    public interface IDisplayStrings
    {
        bool AllowHiddenLines { get => throw StandIn.NotAvailable(); }

        void BlockDeleting(System.Drawing.Rectangle rect) => throw StandIn.NotAvailable();

        int Count { get => throw StandIn.NotAvailable(); }

        int DisableUpdate() => throw StandIn.NotAvailable();

        int DisplayCount { get => throw StandIn.NotAvailable(); }

        System.Drawing.Point DisplayPointToPoint(System.Drawing.Point point) => throw StandIn.NotAvailable();

        System.Drawing.Point DisplayPointToPoint(int x, int y) => throw StandIn.NotAvailable();

        int EnableUpdate() => throw StandIn.NotAvailable();

        bool LineEnd { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        ITextStrings Lines { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        System.Drawing.Point PointToDisplayPoint(int x, int y, bool lineEnd) => throw StandIn.NotAvailable();

        void PositionChanged(UpdateReason reason, int x, int y, int deltaX, int deltaY) => throw StandIn.NotAvailable();
    }

    public interface ISelection
    {
        void ApplyTextChanges(IEnumerable<object> operations, bool select) => throw StandIn.NotAvailable();

        int BeginUpdate() => throw StandIn.NotAvailable();

        bool CanCopy() => throw StandIn.NotAvailable();

        bool CanCut() => throw StandIn.NotAvailable();

        bool CanDelete() => throw StandIn.NotAvailable();

        bool CanPaste() => throw StandIn.NotAvailable();

        void Clear() => throw StandIn.NotAvailable();

        void EndSelection() => throw StandIn.NotAvailable();

        int EndUpdate() => throw StandIn.NotAvailable();

        bool IsEmpty { get => throw StandIn.NotAvailable(); }

        bool IsPosInSelection(System.Drawing.Point position) => throw StandIn.NotAvailable();

        bool IsValidSelectionPoint(System.Drawing.Point position) => throw StandIn.NotAvailable();

        void Modified() => throw StandIn.NotAvailable();

        void OnSelect(object sender, EventArgs e) => throw StandIn.NotAvailable();

        SelectionOptions Options { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        void PositionChanged(int x, int y, int deltaX, int deltaY) => throw StandIn.NotAvailable();

        void SelectLine() => throw StandIn.NotAvailable();

        void SelectLineOnTrippleClick() => throw StandIn.NotAvailable();

        void SelectWord() => throw StandIn.NotAvailable();

        string SelectedText { get => throw StandIn.NotAvailable(); }

        event EventHandler SelectionChanged { add { } remove { } }

        SelectionState SelectionState { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        void StartSelection() => throw StandIn.NotAvailable();

        void UpdateSelRange(System.Drawing.Point start, System.Drawing.Point end) => throw StandIn.NotAvailable();

        void UpdateSelStart(bool extend) => throw StandIn.NotAvailable();

        void SelectAll() => throw StandIn.NotAvailable();

        int SelectionLength { get => throw StandIn.NotAvailable(); }
    }

    public interface IScrolling
    {
        event EventHandler HorizontalScroll { add { } remove { } }

        void UpdateScroll() => throw StandIn.NotAvailable();

        event EventHandler VerticalScroll { add { } remove { } }

        double WindowOriginY { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        ScrollBarAnnotations Annotations { get => throw StandIn.NotAvailable(); }
    }

    public interface IOutlining
    {
        bool AllowOutlining { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        void Collapse(int index) => throw StandIn.NotAvailable();

        void Expand(int index) => throw StandIn.NotAvailable();

        bool IsExpanded(int index) => throw StandIn.NotAvailable();

        void UnOutline() => throw StandIn.NotAvailable();
    }

    public interface ISyntaxPaint
    {
    }

    public interface IMargin
    {
    }

    public interface IWhiteSpace
    {
    }

    public interface IKeyList
    {
    }

    public interface IEditLineStyles
    {
        EditLineStyle this[int index] { get; }

        int Add(EditLineStyle style);
    }

    public interface IEditBraceMatching
    {
    }

    public interface ILineSeparator
    {
    }

    public interface IEditHyperText
    {
        event HyperTextEvent HyperText { add { } remove { } }

        event UrlJumpEvent JumpToUrl { add { } remove { } }

        void UrlJump(string url) => throw StandIn.NotAvailable();

        bool IsUrlAtPoint(double x, double y, out string url) => throw StandIn.NotAvailable();

        bool IsUrlAtPoint(double x, double y) => throw StandIn.NotAvailable();
    }

    public interface IEditSpelling
    {
    }

    public interface IPrintingWpf
    {
        void ExecutePrintPreviewDialog(DependencyObject owner) => throw StandIn.NotAvailable();

        void Print() => throw StandIn.NotAvailable();
    }

    public interface IMinimap
    {
        bool AllowDrag { get; set; }

        void CancelDragging();

        void CancelScrolling();

        bool ContainsBorder(double x, double y);

        System.Drawing.Point GetDisplayPoint(int y);

        bool IsDragging { get; set; }

        bool IsScrolling { get; set; }

        void OnClick(System.Drawing.Point pos);
    }

    public interface IHitTestInfo
    {
        HitTest HitTest { get; set; }
    }

    public interface ISearchSettings
    {
        SearchOptions SearchOptions { get; set; }
    }

    public interface ISearchDialog
    {
        void Close() => throw StandIn.NotAvailable();

        bool IsFocused { get => throw StandIn.NotAvailable(); }

        ISearchSettings SearchSettings { get => throw StandIn.NotAvailable(); }

        bool Visible { get => throw StandIn.NotAvailable(); }
    }

    public interface IGotoLineDialog
    {
        bool Execute(System.Windows.Controls.Control owner, int lineCount, ref int line) => throw StandIn.NotAvailable();
    }

    public interface ICodeCompletionWindow
    {
        FontStyle FontStyle { get; set; }

        FontFamily FontFamily { get; set; }

        double FontSize { get; set; }

        FontStretch FontStretch { get; set; }

        FontWeight FontWeight { get; set; }

        bool IsFocused { get; }

        bool IsVisible { get; }
    }

    public interface ICategorizedCodeCompletionBox : ICodeCompletionWindow
    {
    }

    public interface ICodeCompletionButton
    {
        void Close(bool accepted) => throw StandIn.NotAvailable();
    }

    public interface ICompletionButton
    {
    }

    public enum CodeCompletionMode
    {
        None,
        Categorized,
    }

    public enum CompletionListFilterOptions
    {
        None,
        HighlightMatchedText,
        LookForAbbreviations,
    }

    public enum ScrollBarStyleKind
    {
        None,
    }

    [Flags]
    public enum NotifyState
    {
        None = 0,
        CountChanged = 1,
        FirstSearchChanged = 2,
    }

    public enum UpdateReason
    {
        None,
        Insert,
        Other,
    }

    [Flags]
    public enum SearchOptions
    {
        None = 0,
        AllDocuments = 1,
        BackwardSearch = 2,
        CurrentProject = 4,
        CycledSearch = 8,
        EntireScope = 16,
        EntireSolution = 32,
        PromptOnReplace = 64,
        SilentSearch = 128,
    }

    [Flags]
    public enum CodeCompletionOptions
    {
        None = 0,
        KeyPressInterval = 1,
        IgnoreChars = 2,
    }

    [Flags]
    public enum MinimapOptions
    {
        None = 0,
        DrawBorder = 1,
        DrawCurrentFrame = 2,
        DrawCurrentFrameOnMouseHover = 4,
    }

    public class CodeCompletionImageCache
    {
        public void Clear() => throw StandIn.NotAvailable();

        public ImageSource GetImage(Veldevik.Common.AlphaImageList images, int index) => throw StandIn.NotAvailable();

        public ImageSource GetImage(System.Windows.Forms.ImageList images, int index) => throw StandIn.NotAvailable();

        public ImageSource GetImage(System.Drawing.Image image) => throw StandIn.NotAvailable();
    }

    public class TextFragmentData
    {
    }

    public enum SearchDialogAppearance
    {
        SeparateWindow,
        PopupPanel,
    }

    public class NotifyEventArgs : EventArgs
    {
        public int FirstChanged { get; set; }

        public int LastChanged { get; set; }

        public NotifyState State { get; set; }

        public bool Update { get; set; }
    }

    public class AutoCorrectEventArgs : EventArgs
    {
    }

    public class PromptOnReplaceEventArgs : EventArgs
    {
    }

    public class CodeSnippetEventArgs : EventArgs
    {
    }

    public class UrlJumpEventArgs : EventArgs
    {
    }

    public class HyperTextEventArgs : EventArgs
    {
    }

    public class InitSearchEventArgs : EventArgs
    {
        public InitSearchEventArgs(ISearch search, IList<string> searchList, SearchOptions options, string filter)
        {
            Search = search;
        }

        public ISearch Search { get; set; }
    }

    public class GetSearchEventArgs : EventArgs
    {
        public GetSearchEventArgs(string fileName)
        {
        }

        public ISearch Search { get; set; }
    }

    public class TextFoundEventArgs : EventArgs
    {
        public TextFoundEventArgs(ISearch search)
        {
            Search = search;
        }

        public TextFoundEventArgs(string fileName, string text, SearchOptions options, System.Text.RegularExpressions.Regex expression,
            System.Text.RegularExpressions.Match match, System.Drawing.Point position, int len, bool multiLine)
        {
        }

        public ISearch Search { get; set; }
    }

    public class SearchChangedEventArgs : EventArgs
    {
        public SearchChangedEventArgs(ISearch oldSearch, ISearch newSearch)
        {
        }
    }

    public class SearchResultsEventArgs : EventArgs
    {
        public SearchResultsEventArgs(IList<Veldevik.Common.IFileRange> ranges)
        {
        }
    }

    public class GutterMouseButtonEventArgs : EventArgs
    {
        public GutterMouseButtonEventArgs(System.Windows.Input.MouseButtonEventArgs mouseArgs, int line, Rect itemRect, Point position)
        {
        }
    }

    public class QueryCustomGutterItemEventArgs : EventArgs
    {
        public QueryCustomGutterItemEventArgs(int line)
        {
        }

        public bool ItemRequired { get; set; }
    }

    public class RenderCustomGutterItemEventArgs : EventArgs
    {
        public RenderCustomGutterItemEventArgs(int line, DrawingContext drawingContext, Rect itemBounds)
        {
        }
    }

    public class UserMarginTextEventArgs : EventArgs
    {
    }

    public class TextFragmentRenderingArgs : EventArgs
    {
    }

    public delegate void NotifyEvent(object sender, NotifyEventArgs e);

    public delegate void PromptOnReplaceEvent(object sender, PromptOnReplaceEventArgs e);

    public delegate void CodeCompletionEvent(object sender, Veldevik.Syntax.CodeCompletion.CodeCompletionArgs e);

    public delegate void CodeSnippetEvent(object sender, CodeSnippetEventArgs e);

    public delegate void UrlJumpEvent(object sender, UrlJumpEventArgs e);

    public delegate void HyperTextEvent(object sender, HyperTextEventArgs e);

    public delegate void InitSearchEvent(object sender, InitSearchEventArgs e);

    public delegate void GetSearchEvent(object sender, GetSearchEventArgs e);

    public delegate void TextFoundEvent(object sender, TextFoundEventArgs e);
}

namespace Veldevik.Syntax
{
    public class XmlParser : Veldevik.Syntax.Lexer.ILexer
    {
        public Veldevik.Syntax.Lexer.LexScheme Scheme => throw StandIn.NotAvailable();
    }

    public static class LexSchemeExtensions
    {
        /// <summary>Whether the lexer style with this index marks plain text (no code completion on it).</summary>
        public static bool IsPlainText(this Veldevik.Syntax.Lexer.LexScheme scheme, byte style) => throw StandIn.NotAvailable();
    }
}

namespace Veldevik.Syntax.CodeCompletion
{
    public interface ICodeCompletionProviderItem
    {
    }

    public interface ICodeCompletionProviderNamedItem : ICodeCompletionProviderItem
    {
        IList<ICodeCompletionProviderItem> ChildItems { get => throw StandIn.NotAvailable(); }

        string Description { get => throw StandIn.NotAvailable(); }
    }

    public interface ICodeSnippets
    {
    }

    public interface ICodeSnippet
    {
    }

    public class CompletionListItemComparer : IComparer<string>
    {
        public CompletionListItemComparer(string filter)
        {
        }

        public int Compare(string x, string y) => throw StandIn.NotAvailable();
    }
}
