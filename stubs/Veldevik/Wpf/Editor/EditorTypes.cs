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
        public dynamic GutterImage { get; set; }

        public dynamic HitTest { get; set; }

        public dynamic OutlineIndex { get; set; }
    }

    public class SearchDialog : ISearchDialog
    {
        public static dynamic Done(params object[] args) => throw StandIn.NotAvailable();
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
        dynamic State { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic String { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }
    }

    public interface IBookMark
    {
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
        dynamic CanFindNextSelected(params object[] args) => throw StandIn.NotAvailable();

        dynamic CanFindPreviousSelected(params object[] args) => throw StandIn.NotAvailable();

        bool CanSearchSelection(out string selectedText) => throw StandIn.NotAvailable();

        dynamic CycledSearch(params object[] args) => throw StandIn.NotAvailable();


        dynamic FinishIncrementalSearch(params object[] args) => throw StandIn.NotAvailable();

        dynamic GetTextToSearchAtCursor(params object[] args) => throw StandIn.NotAvailable();

        dynamic GotoLineDialog { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic InIncrementalSearch { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic IncrementalSearch(params object[] args) => throw StandIn.NotAvailable();

        dynamic IncrementalSearchString { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic MarkAll(params object[] args) => throw StandIn.NotAvailable();



        dynamic ReplaceCurrent(params object[] args) => throw StandIn.NotAvailable();

        dynamic SearchDialog { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic SearchLen { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic SearchOptions { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic SearchPos { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic StartIncrementalSearch(params object[] args) => throw StandIn.NotAvailable();

        bool Find(string text, SearchOptions options, System.Text.RegularExpressions.Regex expression, ref System.Drawing.Point position, out int len, out System.Text.RegularExpressions.Match match, bool reverse) => throw StandIn.NotAvailable();

        dynamic Find(params object[] args) => throw StandIn.NotAvailable();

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
        dynamic ActiveEdit { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic AddNotifier(params object[] args) => throw StandIn.NotAvailable();

        dynamic BeginUpdate(params object[] args) => throw StandIn.NotAvailable();

        dynamic BookMarks { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic CanRedo(params object[] args) => throw StandIn.NotAvailable();

        dynamic CanUndo(params object[] args) => throw StandIn.NotAvailable();

        dynamic Edits { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic EndUpdate(params object[] args) => throw StandIn.NotAvailable();

        string FileName { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic HighlightMatchingBlocks { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic HighlightReferences { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic LineIsReadonly(params object[] args) => throw StandIn.NotAvailable();

        dynamic Lines { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic NeedCodeCompletion(params object[] args) => throw StandIn.NotAvailable();

        dynamic NeedOutlineText(params object[] args) => throw StandIn.NotAvailable();

        dynamic ReadOnly { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic RemoveNotifier(params object[] args) => throw StandIn.NotAvailable();

        dynamic SingleLineMode { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic State { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic SymbolReference { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic LoadFile(params object[] args) => throw StandIn.NotAvailable();

        dynamic Modified { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic Overwrite { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic Redo(params object[] args) => throw StandIn.NotAvailable();

        dynamic SaveFile(params object[] args) => throw StandIn.NotAvailable();

        dynamic Undo(params object[] args) => throw StandIn.NotAvailable();

        ILineStyles LineStyles { get => throw StandIn.NotAvailable(); }
    }

    public interface ITextStrings : Veldevik.Common.IStringList
    {
        dynamic Add(params object[] args) => throw StandIn.NotAvailable();

        dynamic BeginUpdate(params object[] args) => throw StandIn.NotAvailable();

        dynamic Changed(params object[] args) => throw StandIn.NotAvailable();

        dynamic Clear(params object[] args) => throw StandIn.NotAvailable();

        dynamic Count { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic EndUpdate(params object[] args) => throw StandIn.NotAvailable();


        dynamic GetItem(params object[] args) => throw StandIn.NotAvailable();

        dynamic LineTerminator { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic LoadFile(params object[] args) => throw StandIn.NotAvailable();

        bool Find(string text, SearchOptions options, System.Text.RegularExpressions.Regex expression, ref System.Drawing.Point position, out int len, out System.Text.RegularExpressions.Match match, bool reverse) => throw StandIn.NotAvailable();

        dynamic UseSpaces { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }
    }

    public interface IDisplayStrings
    {
        dynamic AllowHiddenLines { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic BlockDeleting(params object[] args) => throw StandIn.NotAvailable();

        dynamic Count { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic DisableUpdate(params object[] args) => throw StandIn.NotAvailable();

        dynamic DisplayCount { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic DisplayPointToPoint(params object[] args) => throw StandIn.NotAvailable();

        dynamic EnableUpdate(params object[] args) => throw StandIn.NotAvailable();

        dynamic LineEnd { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic Lines { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic PointToDisplayPoint(params object[] args) => throw StandIn.NotAvailable();

        dynamic PositionChanged(params object[] args) => throw StandIn.NotAvailable();
    }

    public interface ISelection
    {
        dynamic ApplyTextChanges(params object[] args) => throw StandIn.NotAvailable();

        dynamic BeginUpdate(params object[] args) => throw StandIn.NotAvailable();

        dynamic CanCopy(params object[] args) => throw StandIn.NotAvailable();

        dynamic CanCut(params object[] args) => throw StandIn.NotAvailable();

        dynamic CanDelete(params object[] args) => throw StandIn.NotAvailable();

        dynamic CanPaste(params object[] args) => throw StandIn.NotAvailable();

        dynamic Clear(params object[] args) => throw StandIn.NotAvailable();

        dynamic EndSelection(params object[] args) => throw StandIn.NotAvailable();

        dynamic EndUpdate(params object[] args) => throw StandIn.NotAvailable();

        dynamic IsEmpty { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic IsPosInSelection(params object[] args) => throw StandIn.NotAvailable();

        dynamic IsValidSelectionPoint(params object[] args) => throw StandIn.NotAvailable();

        dynamic Modified(params object[] args) => throw StandIn.NotAvailable();

        dynamic OnSelect(params object[] args) => throw StandIn.NotAvailable();

        dynamic Options { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic PositionChanged(params object[] args) => throw StandIn.NotAvailable();

        dynamic SelectLine(params object[] args) => throw StandIn.NotAvailable();

        dynamic SelectLineOnTrippleClick(params object[] args) => throw StandIn.NotAvailable();

        dynamic SelectWord(params object[] args) => throw StandIn.NotAvailable();

        dynamic SelectedText { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        event EventHandler SelectionChanged { add { } remove { } }

        dynamic SelectionState { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic StartSelection(params object[] args) => throw StandIn.NotAvailable();

        dynamic UpdateSelRange(params object[] args) => throw StandIn.NotAvailable();

        dynamic UpdateSelStart(params object[] args) => throw StandIn.NotAvailable();

        dynamic SelectAll(params object[] args) => throw StandIn.NotAvailable();

        int SelectionLength { get => throw StandIn.NotAvailable(); }
    }

    public interface IScrolling
    {
        dynamic HorizontalScroll { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic UpdateScroll(params object[] args) => throw StandIn.NotAvailable();

        dynamic VerticalScroll { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic WindowOriginY { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        ScrollBarAnnotations Annotations { get => throw StandIn.NotAvailable(); }
    }

    public interface IOutlining
    {
        dynamic AllowOutlining { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic Collapse(params object[] args) => throw StandIn.NotAvailable();

        dynamic Expand(params object[] args) => throw StandIn.NotAvailable();

        dynamic IsExpanded(params object[] args) => throw StandIn.NotAvailable();

        dynamic UnOutline(params object[] args) => throw StandIn.NotAvailable();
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
        dynamic HyperText { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }


        dynamic JumpToUrl { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic UrlJump(params object[] args) => throw StandIn.NotAvailable();

        bool IsUrlAtPoint(double x, double y, out string url) => throw StandIn.NotAvailable();

        bool IsUrlAtPoint(double x, double y) => throw StandIn.NotAvailable();
    }

    public interface IEditSpelling
    {
    }

    public interface IPrintingWpf
    {
        dynamic ExecutePrintPreviewDialog(params object[] args) => throw StandIn.NotAvailable();

        dynamic Print(params object[] args) => throw StandIn.NotAvailable();
    }

    public interface IMinimap
    {
        dynamic AllowDrag { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic CancelDragging(params object[] args) => throw StandIn.NotAvailable();

        dynamic CancelScrolling(params object[] args) => throw StandIn.NotAvailable();

        dynamic ContainsBorder(params object[] args) => throw StandIn.NotAvailable();

        dynamic IsDragging { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic IsScrolling { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic OnClick(params object[] args) => throw StandIn.NotAvailable();
    }

    public interface IHitTestInfo
    {
        dynamic HitTest { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }
    }

    public interface ISearchDialog
    {
        dynamic Close(params object[] args) => throw StandIn.NotAvailable();

        dynamic IsFocused { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic SearchSettings { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic Visible { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }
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
        dynamic Close(params object[] args) => throw StandIn.NotAvailable();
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

    public enum NotifyState
    {
        None,
        CountChanged,
        FirstSearchChanged,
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

    public class CodeCompletionOptions
    {
        public dynamic HasFlag(params object[] args) => throw StandIn.NotAvailable();

        public static dynamic IgnoreChars { get; set; }

        public static dynamic KeyPressInterval { get; set; }
    }

    public class MinimapOptions
    {
        public static dynamic DrawBorder { get; set; }

        public static dynamic DrawCurrentFrame { get; set; }

        public static dynamic DrawCurrentFrameOnMouseHover { get; set; }
    }

    public class CodeCompletionImageCache
    {
        public dynamic Clear(params object[] args) => throw StandIn.NotAvailable();

        public dynamic GetImage(params object[] args) => throw StandIn.NotAvailable();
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
        public dynamic FirstChanged { get; set; }

        public dynamic LastChanged { get; set; }

        public dynamic State { get; set; }

        public dynamic Update { get; set; }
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
        public InitSearchEventArgs(params object[] args)
        {
        }

        public dynamic Search { get; set; }
    }

    public class GetSearchEventArgs : EventArgs
    {
        public GetSearchEventArgs(params object[] args)
        {
        }

        public dynamic Search { get; set; }
    }

    public class TextFoundEventArgs : EventArgs
    {
        public TextFoundEventArgs(params object[] args)
        {
        }

        public dynamic Search { get; set; }
    }

    public class SearchChangedEventArgs : EventArgs
    {
        public SearchChangedEventArgs(params object[] args)
        {
        }
    }

    public class SearchResultsEventArgs : EventArgs
    {
        public SearchResultsEventArgs(params object[] args)
        {
        }
    }

    public class GutterMouseButtonEventArgs : EventArgs
    {
        public GutterMouseButtonEventArgs(params object[] args)
        {
        }
    }

    public class QueryCustomGutterItemEventArgs : EventArgs
    {
        public QueryCustomGutterItemEventArgs(int line)
        {
        }

        public dynamic ItemRequired { get; set; }
    }

    public class RenderCustomGutterItemEventArgs : EventArgs
    {
        public RenderCustomGutterItemEventArgs(params object[] args)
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
    }
}

namespace Veldevik.Syntax.CodeCompletion
{
    public interface ICodeCompletionProviderItem
    {
    }

    public interface ICodeCompletionProviderNamedItem : ICodeCompletionProviderItem
    {
        dynamic ChildItems { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }

        dynamic Description { get => throw StandIn.NotAvailable(); set => throw StandIn.NotAvailable(); }
    }

    public interface ICodeSnippets
    {
    }

    public interface ICodeSnippet
    {
    }

    public class CompletionListItemComparer : IComparer<object>
    {
        public CompletionListItemComparer(string filter)
        {
        }

        public int Compare(object x, object y) => throw StandIn.NotAvailable();
    }
}
