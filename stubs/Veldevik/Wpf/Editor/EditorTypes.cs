// Stand-in for the Veldevik WPF editor core (Veldevik.Editor.Wpf; not in this commit): plain compile-only
// declarations of the types and members the editor libraries call. No text model, rendering or search engine.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Veldevik.Editor.Wpf
{
    public interface ICategorizedCodeCompletionProvider : Veldevik.Syntax.CodeCompletion.ICodeCompletionProvider
    {
    }

    public interface INotifier
    {
    }

    public interface ISearch
    {
    }

    public interface ITextSearch
    {
    }

    public interface IAutoCorrect
    {
    }

    public interface ITextSource
    {
    }

    public interface ITextStrings
    {
    }

    public interface IDisplayStrings
    {
    }

    public interface ISelection
    {
    }

    public interface IScrolling
    {
    }

    public interface IOutlining
    {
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
    }

    public interface IEditSpelling
    {
    }

    public interface IPrintingWpf
    {
    }

    public interface IMinimap
    {
    }

    public interface IHitTestInfo
    {
    }

    public interface ISearchDialog
    {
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
    }

    public interface ICompletionButton
    {
    }

    public enum CodeCompletionMode
    {
        None,
    }

    public enum CompletionListFilterOptions
    {
        None,
    }

    public enum ScrollBarStyleKind
    {
        None,
    }

    public enum NotifyState
    {
        None,
    }

    public enum UpdateReason
    {
        None,
    }

    [Flags]
    public enum SearchOptions
    {
        None = 0,
    }

    public class CodeCompletionOptions
    {
    }

    public class MinimapOptions
    {
    }

    public class CodeCompletionImageCache
    {
    }

    public class TextFragmentData
    {
    }

    public enum SearchDialogAppearance
    {
        PopupPanel,
    }

    public class NotifyEventArgs : EventArgs
    {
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
    }

    public class GetSearchEventArgs : EventArgs
    {
    }

    public class TextFoundEventArgs : EventArgs
    {
    }

    public class SearchChangedEventArgs : EventArgs
    {
    }

    public class SearchResultsEventArgs : EventArgs
    {
    }

    public class GutterMouseButtonEventArgs : EventArgs
    {
    }

    public class QueryCustomGutterItemEventArgs : EventArgs
    {
    }

    public class RenderCustomGutterItemEventArgs : EventArgs
    {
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
    }
}
