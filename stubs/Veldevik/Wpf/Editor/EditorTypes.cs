// Stand-in for the Veldevik WPF editor core (Veldevik.Editor.Wpf; not in this commit): plain compile-only
// declarations of the types and members the editor libraries call. No text model, rendering or search engine.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Veldevik.Editor.Wpf
{
    public class TextSource : ITextSource
    {    }

    public class TextStrings : ITextStrings
    {    }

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
        dynamic State { get; set; }

        dynamic String { get; set; }
}

    public interface IBookMark
    {
    }

    public interface ICategorizedCodeCompletionProvider : Veldevik.Syntax.CodeCompletion.ICodeCompletionProvider
    {
        dynamic GetAvailableCategories(params object[] args);

        dynamic GetCategory(params object[] args);
}

    public interface INotifier
    {
    }

    public interface ISearch
    {
        dynamic CanFindNextSelected(params object[] args);

        dynamic CanFindPreviousSelected(params object[] args);

        dynamic CanSearchSelection(params object[] args);

        dynamic CycledSearch(params object[] args);

        dynamic Find(params object[] args);

        dynamic FinishIncrementalSearch(params object[] args);

        dynamic GetTextToSearchAtCursor(params object[] args);

        dynamic GotoLineDialog { get; set; }

        dynamic InIncrementalSearch { get; set; }

        dynamic IncrementalSearch(params object[] args);

        dynamic IncrementalSearchString { get; set; }

        dynamic MarkAll(params object[] args);

        dynamic NeedReplaceCurrent(params object[] args);

        dynamic ReplaceAll(params object[] args);

        dynamic ReplaceCurrent(params object[] args);

        dynamic SearchDialog { get; set; }

        dynamic SearchLen { get; set; }

        dynamic SearchOptions { get; set; }

        dynamic SearchPos { get; set; }

        dynamic StartIncrementalSearch(params object[] args);
}

    public interface ITextSearch
    {
    }

    public interface IAutoCorrect
    {
    }

    public interface ITextSource
    {
        dynamic ActiveEdit { get; set; }

        dynamic AddNotifier(params object[] args);

        dynamic BeginUpdate(params object[] args);

        dynamic BookMarks { get; set; }

        dynamic CanRedo(params object[] args);

        dynamic CanUndo(params object[] args);

        dynamic Edits { get; set; }

        dynamic EndUpdate(params object[] args);

        dynamic FileName { get; set; }

        dynamic HighlightMatchingBlocks { get; set; }

        dynamic HighlightReferences { get; set; }

        dynamic LineIsReadonly(params object[] args);

        dynamic Lines { get; set; }

        dynamic NeedCodeCompletion(params object[] args);

        dynamic NeedOutlineText(params object[] args);

        dynamic ReadOnly { get; set; }

        dynamic RemoveNotifier(params object[] args);

        dynamic SingleLineMode { get; set; }

        dynamic State { get; set; }

        dynamic SymbolReference { get; set; }
}

    public interface ITextStrings
    {
        dynamic Add(params object[] args);

        dynamic BeginUpdate(params object[] args);

        dynamic Changed(params object[] args);

        dynamic Clear(params object[] args);

        dynamic Count { get; set; }

        dynamic EndUpdate(params object[] args);

        dynamic Find(params object[] args);

        dynamic GetItem(params object[] args);

        dynamic LineTerminator { get; set; }

        dynamic LoadFile(params object[] args);
}

    public interface IDisplayStrings
    {
        dynamic AllowHiddenLines { get; set; }

        dynamic BlockDeleting(params object[] args);

        dynamic Count { get; set; }

        dynamic DisableUpdate(params object[] args);

        dynamic DisplayCount { get; set; }

        dynamic DisplayPointToPoint(params object[] args);

        dynamic EnableUpdate(params object[] args);

        dynamic LineEnd { get; set; }

        dynamic Lines { get; set; }

        dynamic PointToDisplayPoint(params object[] args);

        dynamic PositionChanged(params object[] args);
}

    public interface ISelection
    {
        dynamic ApplyTextChanges(params object[] args);

        dynamic BeginUpdate(params object[] args);

        dynamic CanCopy(params object[] args);

        dynamic CanCut(params object[] args);

        dynamic CanDelete(params object[] args);

        dynamic CanPaste(params object[] args);

        dynamic Clear(params object[] args);

        dynamic EndSelection(params object[] args);

        dynamic EndUpdate(params object[] args);

        dynamic IsEmpty { get; set; }

        dynamic IsPosInSelection(params object[] args);

        dynamic IsValidSelectionPoint(params object[] args);

        dynamic Modified(params object[] args);

        dynamic OnSelect(params object[] args);

        dynamic Options { get; set; }

        dynamic PositionChanged(params object[] args);

        dynamic SelectLine(params object[] args);

        dynamic SelectLineOnTrippleClick(params object[] args);

        dynamic SelectWord(params object[] args);

        dynamic SelectedText { get; set; }

        event EventHandler SelectionChanged;

        dynamic SelectionState { get; set; }

        dynamic StartSelection(params object[] args);

        dynamic UpdateSelRange(params object[] args);

        dynamic UpdateSelStart(params object[] args);
}

    public interface IScrolling
    {
        dynamic HorizontalScroll { get; set; }

        dynamic UpdateScroll(params object[] args);

        dynamic VerticalScroll { get; set; }

        dynamic WindowOriginY { get; set; }
}

    public interface IOutlining
    {
        dynamic AllowOutlining { get; set; }

        dynamic Collapse(params object[] args);

        dynamic Expand(params object[] args);

        dynamic IsExpanded(params object[] args);

        dynamic UnOutline(params object[] args);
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
    }

    public interface IEditBraceMatching
    {
    }

    public interface ILineSeparator
    {
    }

    public interface IEditHyperText
    {
        dynamic HyperText { get; set; }

        dynamic IsUrlAtPoint(params object[] args);

        dynamic JumpToUrl { get; set; }

        dynamic UrlJump(params object[] args);
}

    public interface IEditSpelling
    {
    }

    public interface IPrintingWpf
    {
    }

    public interface IMinimap
    {
        dynamic AllowDrag { get; set; }

        dynamic CancelDragging(params object[] args);

        dynamic CancelScrolling(params object[] args);

        dynamic ContainsBorder(params object[] args);

        dynamic IsDragging { get; set; }

        dynamic IsScrolling { get; set; }

        dynamic OnClick(params object[] args);
}

    public interface IHitTestInfo
    {
        dynamic HitTest { get; set; }
}

    public interface ISearchDialog
    {
        dynamic Close(params object[] args);

        dynamic IsFocused { get; set; }

        dynamic SearchSettings { get; set; }

        dynamic Visible { get; set; }
}

    public interface IGotoLineDialog
    {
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
        dynamic Close(params object[] args);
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
        AllDocuments,
        BackwardSearch,
        CurrentProject,
        CycledSearch,
        EntireScope,
        EntireSolution,
        PromptOnReplace,
        SilentSearch,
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

namespace Veldevik.Syntax.CodeCompletion
{
    public interface ICodeCompletionProviderItem
    {
    }

    public interface ICodeCompletionProviderNamedItem : ICodeCompletionProviderItem
    {
        dynamic ChildItems { get; set; }

        dynamic Description { get; set; }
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
