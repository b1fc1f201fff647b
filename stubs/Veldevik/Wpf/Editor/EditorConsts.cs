// Stand-in for the Veldevik editor core constants, enums and small helpers (Veldevik.Editor.Wpf, Veldevik.Common;
// not in this commit): called members only. Default values are plain placeholders.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// The flag enums use one bit per option, so options combine with bitwise OR; EditConsts draws
    /// its colours from SystemColors and its option defaults from the None members, while
    /// IsEmptyColor, ToWpfColor, both hash combiners and EnumerateParents throw from
    /// StandIn.NotAvailable.
    /// </summary>
    public enum SelectionState
    {
        None,
        Select,
        SelectWord,
        SelectLine,
        Drag,
    }

    [Flags]
    public enum SelectionOptions
    {
        None = 0,
        SelectLineOnDblClick = 1,
        SelectWordOnCtrlClick = 2,
        SelectLineOnTripleClick = 4,
        NoSelectOnDblClick = 8,
        NoDragDrop = 16,
        NoDeselectOnClick = 32,
        DeselectOnDblClick = 64,
    }

    [Flags]
    public enum NavigateOptions
    {
        None = 0,
        MoveOnRightButton = 1,
        BeyondEof = 2,
    }

    public enum HitTest
    {
        None,
        Minimap,
        Gutter,
        GutterImage,
        OutlineImage,
        OutlineButton,
        LineNumber,
        BookMark,
    }

    [Flags]
    public enum StringState
    {
        None = 0,
        FilteredOutCollapsed = 1,
    }

    public static class EditConsts
    {
        public static readonly System.Drawing.Color DefaultBorderColor = System.Drawing.SystemColors.ControlDark;
        public static readonly System.Drawing.Color DefaultContextMenuBorderColor = System.Drawing.SystemColors.ControlDark;
        public static readonly System.Drawing.Color DefaultContextMenuBackgroundColor = System.Drawing.SystemColors.Menu;
        public static readonly System.Drawing.Color DefaultPopupBackColor = System.Drawing.SystemColors.Info;
        public static readonly System.Drawing.Color DefaultArrowBackColor = System.Drawing.SystemColors.ControlText;
        public const int MaxDropDownCount = 8;
        public const int DefaultMinimapHintLines = 10;
        public const int DefaultMinimapHintChars = 60;
        public const int DefaultRulerHitWidth = 3;
        public const int DefaultCodeActionImageIndex = 0;
        public const int DefaultMinimapMinWidth = 100;
        public const string DefaultAutoCorrectDelimiters = " \t.,;:()[]{}";
        public const string DefaultCodeCompletionChars = ".";
        public const SearchOptions DefaultSearchOptions = SearchOptions.None;
        public const MinimapOptions DefaultMinimapOptions = MinimapOptions.None;

        public static bool IsEmptyColor(System.Windows.Media.Color color) => throw StandIn.NotAvailable();
    }
}

namespace Veldevik.Common
{
    public static class ColorExtensions
    {
        public static System.Windows.Media.Color ToWpfColor(this System.Drawing.Color color) => throw StandIn.NotAvailable();
    }

    public static class HashCodeHelper
    {
        public static int CombineHashCodes(IEnumerable<int> hashCodes) => throw StandIn.NotAvailable();

        public static int CombineHashCodesForObjects(IEnumerable<object> objects) => throw StandIn.NotAvailable();
    }
}

namespace Veldevik.Common.Wpf
{
    public static class VisualTreeUtility
    {
        public static IEnumerable<DependencyObject> EnumerateParents(DependencyObject element) => throw StandIn.NotAvailable();
    }
}
