/*
 * Shows one data tip's evaluation results as a list of DataTipListBoxItem rows, and opens a child
 * tip when the mouse rests over a row's expand-arrow column. SetItems rebuilds the rows together
 * with a lookup from each EvaluationResult to its row. SetExpandedItem uses that lookup to flag
 * the single expanded row. Each mouse move restarts a short dispatcher timer; when it fires, the
 * row under the mouse is checked and, if it can expand, the owning DataTip is asked to expand it
 * with the row's screen bounds. Scroll state comes from the templated ScrollViewer, and
 * ItemsChanged and ScrollChanged let the host refresh its scroll buttons.
 */
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips;

[ToolboxItem(false)]
[DesignerCategory("Code")]
internal class DataTipListBox : ListBox
{
    /// <summary>
    /// Width in device-independent units of the leftmost column that holds the expand arrow. A
    /// mouse X below this counts as hovering the arrow, and the child tip is placed starting at
    /// this X.
    /// </summary>
    private const double ExpandArrowColumnEndPosition = 17;

    /// <summary>
    /// Maps each shown result to its row so SetExpandedItem can find it; results skipped by
    /// CreateItem get no entry. Dictionary.Add throws if the same result appears twice in one
    /// SetItems call.
    /// </summary>
    private readonly Dictionary<EvaluationResult, DataTipListBoxItem>
        listBoxItems = new();

    /// <summary>
    /// True once any row built by the latest SetItems has a value that is not blank.
    /// </summary>
    private bool valueColumnNonEmpty;
    /// <summary>
    /// The result whose row is currently flagged as expanded, or null; at most one row is expanded
    /// at a time.
    /// </summary>
    private EvaluationResult? expandedItem;
    private ScrollViewer? scrollViewer;
    /// <summary>
    /// Created on the first mouse move and restarted on every move, so it fires only after the
    /// mouse has paused for 20 ms.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer? childItemExpansionTimer;

    /// <summary>
    /// Occurs when items changed.
    /// </summary>
    public event EventHandler? ItemsChanged;

    /// <summary>
    /// Occurs when scroll changed.
    /// </summary>
    public event EventHandler? ScrollChanged;

    /// <summary>
    /// Gets or sets data tip.
    /// </summary>
    public IDataTipInternal DataTip { get; set; } = null!;

    private System.Windows.Rect ClientRectangle => new(0, 0, ActualWidth, ActualHeight);

    /// <summary>
    /// Sets items.
    /// </summary>
    /// <param name="results">Results.</param>
    /// <param name="evaluationMode">Evaluation mode.</param>
    public void SetItems(
        IEnumerable<EvaluationResult> results,
        DataTipEvaluationMode evaluationMode)
    {
        // Paired with EndInit below, so the clear and the re-adds happen inside one initialization
        // pass.
        BeginInit();
        Items.Clear();
        listBoxItems.Clear();
        // Reset so the flag reflects only the new results.
        valueColumnNonEmpty = false;

        // Materialized once so the total count is known when marking the last row.
        var enumerated = results.ToArray();

        for (var i = 0; i < enumerated.Length; i++)
        {
            var evaluationResult = enumerated[i];
            var listBoxItem = CreateItem(evaluationResult, evaluationMode);
            // CreateItem returns null for the error whose message is exactly Unable to evaluate
            // expression.; that result gets no row and no lookup entry.
            if (listBoxItem is null)
                continue;
            listBoxItems.Add(
                evaluationResult,
                listBoxItem);
            if (!valueColumnNonEmpty)
                valueColumnNonEmpty = !string.IsNullOrWhiteSpace(listBoxItem.Value);
            // IsFirst and IsLast use the index in the input, not among the shown rows. Example:
            // for results A, B, C where C is skipped, i reaches 2 only for C, so B is not marked
            // last.
            if (i == 0)
                listBoxItem.IsFirst = true;
            if (i == enumerated.Length - 1)
                listBoxItem.IsLast = true;
            Items.Add(listBoxItem);
        }

        EndInit();
    }

    /// <summary>
    /// Sets expanded item.
    /// </summary>
    /// <param name="item">Item.</param>
    public void SetExpandedItem(EvaluationResult? item)
    {
        // Passing the item that is already expanded does nothing.
        if (expandedItem == item)
            return;

        // Both the old and the new item must have rows in the current lookup, or the indexer
        // throws KeyNotFoundException.
        if (expandedItem is not null)
            listBoxItems[expandedItem].IsExpanded = false;

        expandedItem = item;

        if (expandedItem is not null)
            listBoxItems[expandedItem].IsExpanded = true;
    }

    /// <inheritdoc/>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // The template must provide a ScrollViewer named PART_ScrollViewer; if the part is
        // missing, the subscription below fails on null.
        scrollViewer = (ScrollViewer)GetTemplateChild("PART_ScrollViewer");
        // Forwards the viewer's scroll notifications so the content control can refresh its scroll
        // buttons.
        scrollViewer.ScrollChanged += (o, e) =>
        {
            ScrollChanged?.Invoke(this, EventArgs.Empty);
        };
    }

    /// <summary>
    /// Determines whether this instance instance can scroll the specified up.
    /// </summary>
    /// <param name="up">if set to <c>true</c> [up].</param>
    /// <returns><see langword="true"/> if can scroll, <see langword="false"/> otherwise.</returns>
    public bool CanScroll(bool up)
    {
        // Before the template is applied there is no viewer, so no scrolling is reported in either
        // direction.
        if (scrollViewer is null)
            return false;

        // The content fits, so neither direction can scroll.
        if (scrollViewer.ScrollableHeight <= 0)
            return false;

        if (up)
        {
            return scrollViewer.VerticalOffset > 0;
        }
        else
        {
            // Example: with ScrollableHeight 40 and VerticalOffset 40 the bottom is reached, so
            // down returns false.
            return scrollViewer.VerticalOffset < scrollViewer.ScrollableHeight;
        }
    }

    internal void Scroll(bool up)
    {
        if (scrollViewer is null)
            return;

        // Moves the offset by one unit per call, in the requested direction.
        scrollViewer.ScrollToVerticalOffset(
            scrollViewer.VerticalOffset + (up ? -1 : 1) * 1);
    }

    /// <inheritdoc/>
    protected override void OnItemsChanged(
        System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        base.OnItemsChanged(e);
        // Raised after the base update so listeners see the new item set.
        ItemsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Item from point.
    /// </summary>
    /// <param name="point">Point.</param>
    /// <returns>Item.</returns>
    protected DataTipListBoxItem? ItemFromPoint(Point point)
    {
        // A point outside the list's own area returns null without a hit test.
        if (!ClientRectangle.Contains(point))
            return null;

        return ItemsControlUtility.GetItemAtPoint<ListBoxItem>(this, point) as DataTipListBoxItem;
    }

    /// <inheritdoc/>
    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {
        base.OnMouseMove(e);
        TryExpandChildItem();
    }

    /// <summary>
    /// Gets item image.
    /// </summary>
    /// <param name="itemData">Item data.</param>
    /// <returns>Image.</returns>
    protected DataTipPainter.Image GetItemImage(EvaluationResult itemData)
    {
        // The helper's image name must match a DataTipPainter.Image member exactly; Enum.Parse
        // throws for any other name.
        return (DataTipPainter.Image)Enum.Parse(
            typeof(DataTipPainter.Image),
            EvaluationResultsTreeHelper.GetImageName(itemData));
    }

    /// <summary>
    /// Reads the live mouse position, so it can also be called later from the timer tick or the
    /// child tip's confirm callback.
    /// </summary>
    private DataTipListBoxItem? TryGetItemWithMouseOverExpandArrow()
    {
        var mousePosition = System.Windows.Input.Mouse.GetPosition(this);
        var item = ItemFromPoint(mousePosition);
        if (item is null)
            return null;
        // Example: X = 10 lies inside the 17-wide arrow column and returns the row; X = 17 or more
        // returns null.
        if (mousePosition.X >= ExpandArrowColumnEndPosition)
            return null;
        return item;
    }

    private void TryExpandChildItem()
    {
        if (childItemExpansionTimer == null)
        {
            childItemExpansionTimer = new System.Windows.Threading.DispatcherTimer();
            childItemExpansionTimer.Interval = TimeSpan.FromMilliseconds(20);
            childItemExpansionTimer.Tick += (o, _) =>
            {
                // Stops itself so that it fires once per mouse pause.
                childItemExpansionTimer.Stop();

                var item = TryGetItemWithMouseOverExpandArrow();

                // Expands only a row that is still attached to a presentation source and has
                // children, and whose child tip is neither already shown nor still evaluating.
                if (item is not null
                && PresentationSource.FromVisual(item) is not null
                && item.HasChildren
                && !DataTip.IsItemExpanded(item.Data)
                && !DataTip.IsItemExpanding(item.Data))
                {
                    // A zero-width rectangle at the arrow column's right edge, as tall as the row,
                    // converted to screen units; the child tip is positioned at its left and
                    // bottom.
                    var itemScreenBounds = RectToScreen(item, new System.Windows.Rect(
                        ExpandArrowColumnEndPosition,
                        0,
                        0,
                        System.Windows.Media.VisualTreeHelper.GetDescendantBounds(item).Height));
                    // The child tip runs this callback after its evaluation finishes and opens
                    // only if the mouse is still over this row's arrow.
                    DataTip.ExpandItem(item.Data, itemScreenBounds, () =>
                    {
                        return TryGetItemWithMouseOverExpandArrow() == item;
                    });
                }
            };
        }

        // Stopping and then starting resets the 20 ms countdown.
        childItemExpansionTimer.Stop();
        childItemExpansionTimer.Start();
    }

    private System.Windows.Rect RectToScreen(
        System.Windows.Media.Visual reference,
        System.Windows.Rect r)
    {
        // PointToScreen returns device pixels; dividing by the DPI scale gives device-independent
        // units while the size stays unchanged. Example: pixel X 300 at scale 1.5 becomes 200.
        var p = reference.PointToScreen(r.Location);
        return r.WithLocation(new(
            p.X / DisplayScaling.DpiScale,
            p.Y / DisplayScaling.DpiScale));
    }

    private DataTipListBoxItem? CreateItem(
        EvaluationResult data,
        DataTipEvaluationMode evaluationMode)
    {
        var image = DataTip.Painter.GetImage(GetItemImage(data));
        // In Value mode the row is labelled with the evaluated expression text; in Children mode
        // it is labelled with the result's name.
        var name = evaluationMode == DataTipEvaluationMode.Value ? data.Expression : data.Name;
        if (data is ErrorEvaluationResult error)
        {
            // An error with this exact message gets no row;
            // DataTipPopupContentControl.SetEvaluationResults leaves out the same message when
            // counting, so the two strings must match.
            if (string.Compare("Unable to evaluate expression.", error.ErrorMessage) == 0)
                return null;
            return new DataTipListBoxItem(
                data,
                name,
                error.ErrorMessage,
                image,
                false);
        }

        if (data is ValueEvaluationResult valueEvaluationResult)
        {
            return new DataTipListBoxItem(
                data,
                name,
                valueEvaluationResult.ValueString,
                image,
                valueEvaluationResult.HasChildren);
        }

        // Group rows show no value and are always expandable.
        if (data is GroupEvaluationResult)
        {
            return new DataTipListBoxItem(
                data,
                name,
                string.Empty,
                image,
                true);
        }

        // Any other result type throws.
        throw new Exception();
    }
}
