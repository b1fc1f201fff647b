/*
 * Hosts a data tip's results list and its up and down scroll buttons, all taken from the control
 * template. Results that arrive before the template is applied are held and passed to the list
 * once the parts exist. Item, size and scroll changes in the list all refresh the buttons.
 * ItemsCount is counted here, apart from the list, so the popup can decide whether to open at all.
 */
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips;

internal class DataTipPopupContentControl : Control
{
    /// <summary>
    /// Identifies the <see cref="HasExpandedItem"/> property.
    /// </summary>
    public static readonly DependencyProperty HasExpandedItemProperty =
        DependencyProperty.Register(nameof(HasExpandedItem), typeof(bool),
            typeof(DataTipPopupContentControl), new PropertyMetadata(false));

    private DataTipListBox? resultsListBox;
    private DataTipScrollButton? upScrollButton;
    private DataTipScrollButton? downScrollButton;
    /// <summary>
    /// Results waiting for the template; cleared once the list receives them.
    /// </summary>
    private Tuple<IEnumerable<EvaluationResult>, DataTipEvaluationMode>? resultsPendingToDisplay;

    public bool HasExpandedItem
    {
        get => (bool)GetValue(HasExpandedItemProperty);
        set => SetValue(HasExpandedItemProperty, value);
    }

    public IDataTipInternal DataTip { get; set; } = null!;

    public int ItemsCount { get; set; }

    /// <summary>
    /// Valid only after the template has been applied.
    /// </summary>
    internal int SelectedIndex
        => resultsListBox!.SelectedIndex;

    /// <inheritdoc/>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // The owning tip must be set before the template is applied, since it is passed on to the
        // list and the buttons.
        if (DataTip is null)
            throw new Exception();

        // The template must provide PART_ResultsListBox, PART_UpScrollButton and
        // PART_DownScrollButton of these types.
        resultsListBox = (DataTipListBox)GetTemplateChild("PART_ResultsListBox");
        resultsListBox.ItemsChanged += (o, e) =>
        {
            UpdateScrollButtons();
        };
        resultsListBox.SizeChanged += (o, e) =>
        {
            UpdateScrollButtons();
        };
        resultsListBox.ScrollChanged += (o, e) =>
        {
            UpdateScrollButtons();
        };
        resultsListBox.DataTip = DataTip;

        upScrollButton = (DataTipScrollButton)GetTemplateChild("PART_UpScrollButton");
        downScrollButton = (DataTipScrollButton)GetTemplateChild("PART_DownScrollButton");
        upScrollButton.DataTip = downScrollButton.DataTip = DataTip;

        // Hands over results that arrived before the template existed.
        if (resultsPendingToDisplay is not null)
        {
            resultsListBox.SetItems(resultsPendingToDisplay.Item1, resultsPendingToDisplay.Item2);
            resultsPendingToDisplay = null;
        }
    }

    /// <summary>
    /// Sets expanded item.
    /// </summary>
    /// <param name="item">Item.</param>
    public void SetExpandedItem(EvaluationResult? item)
    {
        resultsListBox!.SetExpandedItem(item);
        // Exposes whether any row is expanded so the template can react.
        HasExpandedItem = item is not null;
    }

    /// <summary>
    /// Sets evaluation results.
    /// </summary>
    /// <param name="items">Items.</param>
    /// <param name="evaluationMode">Evaluation mode.</param>
    public void SetEvaluationResults(
        IEnumerable<EvaluationResult> items,
        DataTipEvaluationMode evaluationMode)
    {
        if (resultsListBox is not null)
        {
            resultsListBox.SetItems(items, evaluationMode);
        }
        else
        {
            resultsPendingToDisplay = Tuple.Create(items, evaluationMode);
        }

        // Counts the results the list will show: every result except errors with the exact message
        // that SetItems drops. Example: a value, a group and that error give 2.
        ItemsCount = 0;
        foreach (var item in items)
        {
            if (item is ErrorEvaluationResult error)
            {
                if (string.Compare(
                    "Unable to evaluate expression.",
                    error.ErrorMessage) != 0)
                {
                    ItemsCount++;
                }
            }
            else
            {
                ItemsCount++;
            }
        }
    }

    /// <summary>
    /// Determines whether this instance can scroll the specified up.
    /// </summary>
    /// <param name="up">if set to <c>true</c> [up].</param>
    /// <returns><see langword="true"/> if can scroll, <see langword="false"/> otherwise.</returns>
    public bool CanScroll(bool up)
    {
        return resultsListBox!.CanScroll(up);
    }

    internal void Scroll(bool up)
    {
        resultsListBox!.Scroll(up);
    }

    private void UpdateScrollButtons()
    {
        // Until the template is applied there is nothing to update.
        if (resultsListBox is null || upScrollButton is null || downScrollButton is null)
            return;

        var canScrollUp = resultsListBox.CanScroll(true);
        var canScrollDown = resultsListBox.CanScroll(false);
        // Both buttons show together if either direction can scroll, and each is enabled only for
        // its own direction. Example: at the top of a scrollable list, the up button is visible
        // but disabled.
        upScrollButton.Visibility = downScrollButton.Visibility = (canScrollUp || canScrollDown)
            ? Visibility.Visible
            : Visibility.Collapsed;
        upScrollButton.IsEnabled = canScrollUp;
        downScrollButton.IsEnabled = canScrollDown;
    }
}
