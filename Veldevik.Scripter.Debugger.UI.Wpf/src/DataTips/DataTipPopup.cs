/*
 * Evaluates an expression through the debugger and shows the results in a popup placed relative to
 * the owner edit control; it can also open a nested popup of the same type for an item's children.
 * The constructor merges the painter's resources, builds the content control and starts
 * evaluation. When evaluation completes, the popup opens only if it has rows and the confirm
 * callback agrees. While open, a global input listener closes the tip on a key press or when the
 * mouse leaves the chain of popups. Each popup tracks at most one expanded child, and a child
 * links back through Parameters.OwnerDataTip so that closing it clears the parent's expanded row.
 */
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using static Veldevik.Common.InputSpy;
using DrawingPoint = System.Drawing.Point;

namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips;

internal class DataTipPopup
    : System.Windows.Controls.Primitives.Popup,
    IDataTipInternal, IDataTip, INotifyPropertyChanged
{
    /// <summary>
    /// How far, in device-independent units, the mouse may move beyond a popup's bounds before the
    /// tip closes on mouse move.
    /// </summary>
    private const int CloseOnMouseLeaveRegionPadding = 30;

    /// <summary>
    /// Cancelled by Close while evaluation is pending; Evaluate then skips showing the popup.
    /// </summary>
    private readonly CancellationTokenSource
        evaluationCancellationTokenSource = new();

    private XamlTheme currentTheme = new();
    /// <summary>
    /// False until Evaluate finishes, whether it succeeded or was cancelled; State reads it.
    /// </summary>
    private bool evaluated;
    private MouseHookListener? hookListener;
    /// <summary>
    /// The single nested popup for an expanded item, or null; it is replaced when another item
    /// expands.
    /// </summary>
    private DataTipPopup? expandedItemPopup;
    private System.Windows.Controls.ContextMenu? contextMenu;

    public DataTipPopup(DataTipShowParameters parameters)
    {
        Parameters = parameters;
        Resources.MergedDictionaries.Add(Painter.Resources);
        Child = new DataTipPopupContentControl();
        InitContextMenu();
        // The content needs this back-reference before its template is applied; its
        // OnApplyTemplate throws when it is missing.
        Content.DataTip = this;
        SystemMenuDropAlignmentFixer.Fix();
        StaysOpen = true;
        Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
        // The offsets set in ShowPopup are measured from this control's top-left corner.
        PlacementTarget = parameters.OwnerEditControl;
        // Evaluation starts immediately; the popup stays closed until results arrive.
        Evaluate();
    }

    /// <summary>
    /// Occurs when AddWatchRequested event is triggered.
    /// </summary>
    public event EventHandler<AddToWatchClickEventArgs>? AddWatchRequested;

    /// <summary>
    /// Occurs when CurrentTheme is changed.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    public DataTipShowParameters Parameters { get; private set; } = null!;

    public DataTipState State
    {
        get
        {
            // Evaluating covers the whole time until Evaluate completes, including after a
            // cancellation.
            if (!evaluated)
                return DataTipState.Evaluating;
            return IsOpen ? DataTipState.Visible : DataTipState.Hidden;
        }
    }

    /// <summary>
    /// A child that is still evaluating does not count as expanded.
    /// </summary>
    public bool HasExpandedItem
        => expandedItemPopup is not null && expandedItemPopup.State == DataTipState.Visible;

    public Painting.DataTipPainter Painter
        => Parameters.CustomPainter ?? DataTip.DefaultPainter;

    /// <summary>
    /// Owner origin converted from pixels, plus the placement offsets, sized by the content.
    /// Example: owner at pixel X 300 with scale 1.5 and HorizontalOffset 20 gives a left edge of
    /// 220.
    /// </summary>
    public System.Windows.Rect ScreenBounds
    {
        get
        {
            var ownerLocation = PlacementTarget.PointToScreen(default);
            return new Rect(
                (ownerLocation.X / DisplayScaling.DpiScale) + HorizontalOffset,
                (ownerLocation.Y / DisplayScaling.DpiScale) + VerticalOffset,
                Content.ActualWidth,
                Content.ActualHeight);
        }
    }

    public XamlTheme CurrentTheme
    {
        get => currentTheme;

        set
        {
            if (currentTheme == value)
                return;

            currentTheme = value;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentTheme)));
        }
    }

    internal DataTipPopupContentControl Content => (DataTipPopupContentControl)Child;

    /// <summary>
    /// Raise RequestAddWatch event.
    /// </summary>
    /// <param name="expression">Expression.</param>
    public virtual void RequestAddWatch(string expression)
    {
        var args = new AddToWatchClickEventArgs();
        args.Expression = expression;

        if (AddWatchRequested is not null)
            AddWatchRequested.Invoke(this, args);
    }

    /// <summary>
    /// Closes any current child first, so only one child exists. The new child evaluates the item's
    /// children and is anchored at the arrow rectangle's left and bottom, converted back to pixels
    /// and then into the owner's client coordinates.
    /// </summary>
    void IDataTipInternal.ExpandItem(
        ExpressionEvaluation.EvaluationResult item,
        System.Windows.Rect itemScreenBounds,
        Func<bool> confirmPopupDisplayCallback)
    {
        if (expandedItemPopup is not null)
        {
            ((IDataTipInternal)this).CollapseExpandedItem();
        }

        expandedItemPopup = (DataTipPopup)DataTip.Show(new DataTipShowParameters(
            Parameters.OwnerEditControl,
            Parameters.Debugger,
            item.Expression,
            Parameters.OwnerEditControl.PointFromScreen(new System.Windows.Point(
                itemScreenBounds.Left * DisplayScaling.DpiScale,
                itemScreenBounds.Bottom * DisplayScaling.DpiScale)),
            DataTipEvaluationMode.Children,
            this,
            Parameters.CustomPainter,
            () =>
            {
                // Runs only when the child actually opens, so the row is marked expanded only once
                // its child is visible.
                SetExpandedItem(item);
            },
            confirmPopupDisplayCallback));
        // The child starts with this tip's theme.
        expandedItemPopup.CurrentTheme = CurrentTheme;
    }

    bool IDataTipInternal.IsItemExpanded(ExpressionEvaluation.EvaluationResult item)
    {
        if (expandedItemPopup is null)
            return false;
        // Items are matched by expression text, not by reference.
        return expandedItemPopup.Parameters.Expression == item.Expression
            && expandedItemPopup.State == DataTipState.Visible;
    }

    bool IDataTipInternal.IsItemExpanding(ExpressionEvaluation.EvaluationResult item)
    {
        if (expandedItemPopup is null)
            return false;
        return expandedItemPopup.Parameters.Expression == item.Expression
            && expandedItemPopup.State == DataTipState.Evaluating;
    }

    /// <summary>
    /// Requires a child popup; the null-forgiving dereference fails otherwise. When the child was
    /// open, its OnClosed also calls back into OnExpandedItemPopupClosed here.
    /// </summary>
    void IDataTipInternal.CollapseExpandedItem()
    {
        ((IDataTip)expandedItemPopup!).Close();
        expandedItemPopup = null;
        SetExpandedItem(null);
    }

    void IDataTip.Close()
    {
        // While evaluating, closing only cancels; Evaluate then sees the cancellation and never
        // opens the popup.
        if (State == DataTipState.Evaluating) // We don't know is it actually started to evaluate.
        {
            evaluationCancellationTokenSource.Cancel();
        }
        else
        {
            IsOpen = false;
        }
    }

    public bool CanScroll(bool up)
    {
        return Content.CanScroll(up);
    }

    void IDataTipInternal.Scroll(bool up)
    {
        Content.Scroll(up);
    }

    protected override void OnClosed(EventArgs e)
    {
        // Closing cascades down through the chain of child popups.
        if (expandedItemPopup is not null)
            ((IDataTipInternal)this).CollapseExpandedItem();
        // Removes the global input listener registered in ShowPopup.
        InputSpy.UnregisterListener(hookListener!);
        // A nested tip tells its parent to drop the reference and unmark the expanded row; a
        // top-level tip has no owner, and the null-conditional call is skipped.
        var ownerPopup = (DataTipPopup)Parameters.OwnerDataTip!;
        ownerPopup?.OnExpandedItemPopupClosed();
        base.OnClosed(e);
    }

    /// <summary>
    /// Creates new instance of <see cref="DataTipPopupContextMenu"/>.
    /// </summary>
    /// <returns>Context menu.</returns>
    protected virtual System.Windows.Controls.ContextMenu CreateContextMenu()
    {
        return new DataTipPopupContextMenu(this);
    }

    /// <summary>
    /// Inits context menu.
    /// </summary>
    protected virtual void InitContextMenu()
    {
        contextMenu = CreateContextMenu();
        // When the content is a Control, the menu is attached to it so that right-clicks inside
        // the content open it.
        if (Child is System.Windows.Controls.Control c)
        {
            c.ContextMenu = contextMenu;
        }
        else
        {
            ContextMenu = contextMenu;
        }
    }

    private void SetExpandedItem(ExpressionEvaluation.EvaluationResult? expandedItem)
    {
        Content.SetExpandedItem(expandedItem);

        InvalidateVisual();
    }

    private async void Evaluate()
    {
        evaluated = false;

        try
        {
            // On cancellation, Results keeps its earlier value (null on the first run) and the
            // content is not updated.
            Results = await GetEvaluationResultsAsync();
            Content.SetEvaluationResults(Results, Parameters.EvaluationMode);
        }
        catch (OperationCanceledException)
        {
            // Ignore.
        }

        evaluated = true;

        // Nothing is shown without results, or when a top-level tip received only errors. Because
        // && binds tighter than ||, the all-errors test applies only to tips that have no owner,
        // so nested tips still show error rows.
        if (Results is null || Parameters.OwnerDataTip is null && Results.All(
            x => x is ErrorEvaluationResult))
        {
            return;
        }

        // A Close during evaluation keeps the popup hidden.
        if (!evaluationCancellationTokenSource.IsCancellationRequested)
        {
            // With no callback the popup shows; for a child, the callback checks that the mouse
            // still rests on the parent's arrow.
            if (Parameters.ConfirmPopupDisplayCallback?.Invoke() ?? true)
                ShowPopup();
        }
    }

    private void ShowPopup()
    {
        // ItemsCount excludes dropped error rows, so a tip whose every row was dropped stays
        // closed.
        if (Content.ItemsCount == 0)
        {
            return;
        }

        // Registered only on show; OnClosed removes it.
        InputSpy.RegisterListener(hookListener = new MouseHookListener(this));

        // These offsets are relative to the owner edit control, with Relative placement.
        HorizontalOffset = Parameters.PopupClientPosition.X;
        VerticalOffset = Parameters.PopupClientPosition.Y;
        IsOpen = true;
        Parameters.PopupShownCallback?.Invoke();
    }

    private bool IsPointInBounds(Point point, Thickness padding)
    {
        return ScreenBounds.InflatedWithPadding(padding).Contains(point);
    }

    /// <summary>
    /// Recurses through child popups, so the mouse can move into any open nested tip without
    /// closing the chain.
    /// </summary>
    private bool IsPointInBoundsOfThisOrAnyChildPopup(Point point, Thickness padding)
    {
        if (IsPointInBounds(point, padding))
            return true;

        if (expandedItemPopup is null)
            return false;

        return expandedItemPopup.IsPointInBoundsOfThisOrAnyChildPopup(point, padding);
    }

    private bool IsContextMenuOpenInAnyParentOrChildPopup()
    {
        var root = this;
        // Walks up the owners to the root, then searches the whole chain downward, so a menu open
        // in any related tip keeps the tips open.
        while (root.Parameters.OwnerDataTip is DataTipPopup ownerPopup)
            root = ownerPopup;
        return root.IsContextMenuOpenInAnyChildPopup();
    }

    private bool IsContextMenuOpenInAnyChildPopup()
    {
        if (contextMenu is not null && contextMenu.IsOpen)
            return true;
        if (expandedItemPopup is null)
            return false;
        return expandedItemPopup.IsContextMenuOpenInAnyChildPopup();
    }

    private bool IsPointInBoundsOfThisOrAnyChildPopup(Point point)
    {
        // Mouse moves use the 30-unit margin, while mouse-down and wheel checks use none.
        return IsPointInBoundsOfThisOrAnyChildPopup(
            point,
            new(CloseOnMouseLeaveRegionPadding));
    }

    private void OnExpandedItemPopupClosed()
    {
        expandedItemPopup = null;
        SetExpandedItem(null);
    }

    private void Close()
    {
        IsOpen = false;
    }

    /// <summary>
    /// Value mode wraps the single evaluated result in a one-element array; Children mode returns
    /// the expression's children. Both pass the cancellation token.
    /// </summary>
    private async Task<IEnumerable<EvaluationResult>> GetEvaluationResultsAsync()
    {
        switch (Parameters.EvaluationMode)
        {
            case DataTipEvaluationMode.Value:
                var result = await Parameters.Debugger!.ExpressionEvaluator.EvaluateExpressionAsync(
                    Parameters.Expression,
                    evaluationCancellationTokenSource.Token);
                return new[] { result };
            case DataTipEvaluationMode.Children:
                return await Parameters.Debugger!.ExpressionEvaluator.EvaluateChildrenAsync(
                    Parameters.Expression,
                    evaluationCancellationTokenSource.Token);
            default:
                throw Check.GetEnumValueNotSupportedException(Parameters.EvaluationMode);
        }
    }

    /// <summary>
    /// Hook locations are in pixels and are converted to device-independent units for comparison
    /// with ScreenBounds.
    /// </summary>
    private Point PixelsToPoints(DrawingPoint p)
    {
        return new Point(
            p.X / DisplayScaling.DpiScale,
            p.Y / DisplayScaling.DpiScale);
    }

    internal IEnumerable<EvaluationResult>? Results { get; private set; }

    /// <summary>
    /// Receives global keyboard and mouse input while the popup is shown, and closes the tip
    /// according to each handler's rule.
    /// </summary>
    private class MouseHookListener : IInputSpyListener, IInputSpyMouseListener,
        IInputSpyKeyboardListener
    {
        private readonly DataTipPopup popup;

        public MouseHookListener(DataTipPopup popup)
        {
            this.popup = popup;
        }

        public bool OnInputSpyKeyDown(InputSpyKeyEventArgs e)
        {
            // Any key press closes this tip.
            popup.Close();
            return false;
        }

        public bool OnInputSpyKeyUp(InputSpyKeyEventArgs e)
        {
            return false;
        }

        public bool OnInputSpyMouseDown(InputSpyMouseEventArgs e)
        {
            var point = popup.PixelsToPoints(e.Location);
            // A click outside this tip and all its children closes it, unless a context menu is
            // open anywhere in the chain.
            if (!popup.IsPointInBoundsOfThisOrAnyChildPopup(point, default))
            {
                if (popup.IsContextMenuOpenInAnyParentOrChildPopup())
                    return false;
                popup.Close();
            }

            return true;
        }

        public bool OnInputSpyMouseMove(InputSpyMouseEventArgs e)
        {
            var point = popup.PixelsToPoints(e.Location);
            if (!popup.IsPointInBoundsOfThisOrAnyChildPopup(point))
            {
                if (popup.IsContextMenuOpenInAnyParentOrChildPopup())
                    return false;
                popup.Close();
            }

            return false;
        }

        public bool OnInputSpyMouseUp(InputSpyMouseEventArgs e)
        {
            return false;
        }

        public bool OnInputSpyMouseWheel(InputSpyMouseEventArgs e)
        {
            var point = popup.PixelsToPoints(e.Location);
            // A wheel over this tip with no open child is left to its own list.
            if (popup.IsPointInBounds(point, default) && !popup.HasExpandedItem)
                return false;

            // A wheel outside the whole chain closes the tip; a wheel over a child leaves it open.
            if (!popup.IsPointInBoundsOfThisOrAnyChildPopup(point, default))
            {
                popup.Close();
            }

            return false;
        }
    }
}
