using System;
using System.Windows;
using Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;
namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips
{
    /// <summary>
    /// Specifies functionality that's common to a data tip popup window that's shown while debugging.
    /// </summary>
    public interface IDataTip
    {
        /// <summary>
        /// Occurs when the user requests to add an item to the watch list.
        /// </summary>
        event EventHandler<AddToWatchClickEventArgs> AddWatchRequested;

        /// <summary>
        /// Gets the current state of the data tip: whether it's evaluating an expression, whether it's visible, or
        /// whether it's hidden.
        /// </summary>
        DataTipState State { get; }

        /// <summary>
        /// Gets the parameters with which the data tip was shown to the user.
        /// </summary>
        DataTipShowParameters Parameters { get; }

        /// <summary>
        /// Gets or sets the current display theme.
        /// </summary>
        XamlTheme CurrentTheme { get; set; }

        /// <summary>
        /// Gets the screen bounds of the data tip
        /// </summary>
        Rect ScreenBounds { get; }

        /// <summary>
        /// Gets a value indicating whether the data tip has an expanded item. Returns true if an item has
        /// been expanded; otherwise false.
        /// </summary>
        bool HasExpandedItem { get; }

        /// <summary>
        /// Hides and closes the data tip.
        /// </summary>
        void Close();
    }

    /// <summary>
    /// Specifies how a data tip value should be evaluated when it is displayed.
    /// </summary>
    public enum DataTipEvaluationMode
    {
        /// <summary>
        /// Specifies that a data tip value should be evaluated with all of its values.
        /// </summary>
        Value,

        /// <summary>
        /// Specifies that a data tip value should be evaluated lazily, with nested values evaluated as the items
        /// are expanded.
        /// </summary>
        Children
    }

    /// <summary>
    /// Specifies the current state of a data tip window.
    /// </summary>
    public enum DataTipState
    {
        /// <summary>
        /// Indicates that an expression is currently being evaluated.
        /// </summary>
        Evaluating,

        /// <summary>
        /// Indicates that the data tip is visible.
        /// </summary>
        Visible,

        /// <summary>
        /// Indicates that the data tip is hidden from view.
        /// </summary>
        Hidden
    }

    /// <summary>
    /// Members here are visible only inside this assembly, so callers outside see just IDataTip;
    /// the painter, expansion and scrolling stay internal to the data tip implementation.
    /// </summary>
    internal interface IDataTipInternal : IDataTip
    {
        /// <summary>
        /// Gets the painter used to paint this data tip.
        /// </summary>
        DataTipPainter Painter { get; }

        /// <summary>
        /// Expands the specified item within the data tip window.
        /// </summary>
        /// <param name="item">
        /// The item to expand.
        /// </param>
        /// <param name="itemScreenBounds">
        /// The screen bounds of the item to expand.
        /// </param>
        /// <param name="confirmPopupDisplayCallback">
        /// A delegate that confirms whether or not the expanded item should be displayed to the user.
        /// </param>
        void ExpandItem(EvaluationResult item, Rect itemScreenBounds,
            Func<bool> confirmPopupDisplayCallback);

        /// <summary>
        /// Collapses any item that has been expanded in this data tip.
        /// </summary>
        void CollapseExpandedItem();

        /// <summary>
        /// Gets a value indicating whether the given item within this data tip has been expanded.
        /// </summary>
        /// <param name="item">
        /// The item to check.
        /// </param>
        /// <returns>
        ///   <c>true</c> if the item is expanded; otherwise, <c>false</c>.
        /// </returns>
        bool IsItemExpanded(EvaluationResult item);

        /// <summary>
        /// Gets a value indicating whether the specified item is currently being "expanded".
        /// </summary>
        /// <param name="item">
        /// The item to check.
        /// </param>
        /// <returns>
        ///   <c>true</c> if the item is expanding; otherwise, <c>false</c>.
        /// </returns>
        bool IsItemExpanding(EvaluationResult item);

        /// <summary>
        /// Gets a value indicating whether the data tip is allowed to scroll the specified direction.
        /// </summary>
        /// <param name="up">If true we are asking if we can scroll up; false if we are asking if we can scroll down.</param>
        /// <returns>
        ///   <c>true</c> if we can perform the scroll; otherwise, <c>false</c>.
        /// </returns>
        bool CanScroll(bool up);

        /// <summary>
        /// Scrolls the data tip in the specified direction.
        /// </summary>
        /// <param name="up">If true we are indicating that the data tip is trying to scroll up; false if scrolling down.</param>
        void Scroll(bool up);

        /// <summary>
        /// Requests that the given expression be added to the watch list.
        /// </summary>
        /// <param name="expression">The expression to add as a watch item.</param>
        void RequestAddWatch(string expression);
    }
}
