/*
 * Holds one data tip row: the result it shows, its label, display value, image and expand state.
 * The row is its own data context, so the item template binds straight to these members.
 * IsExpanded, IsFirst, IsLast and HasChildren are dependency properties that templates can bind
 * and trigger on; the other values are set once in the constructor.
 */
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using System.Windows;
using System.Windows.Media;

namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips;

internal class DataTipListBoxItem : System.Windows.Controls.ListBoxItem
{
    /// <summary>
    /// Identifies the <see cref="IsExpanded"/> property.
    /// </summary>
    public static readonly DependencyProperty IsExpandedProperty =
        DependencyProperty.Register(nameof(IsExpanded), typeof(bool),
            typeof(DataTipListBoxItem), new PropertyMetadata(false));

    /// <summary>
    /// Identifies the <see cref="IsFirst"/> property.
    /// </summary>
    public static readonly DependencyProperty IsFirstProperty =
        DependencyProperty.Register(nameof(IsFirst), typeof(bool),
            typeof(DataTipListBoxItem), new PropertyMetadata(false));

    /// <summary>
    /// Identifies the <see cref="IsLast"/> property.
    /// </summary>
    public static readonly DependencyProperty IsLastProperty =
        DependencyProperty.Register(nameof(IsLast), typeof(bool),
            typeof(DataTipListBoxItem), new PropertyMetadata(false));

    /// <summary>
    /// Identifies the <see cref="HasChildren"/> property.
    /// </summary>
    public static readonly DependencyProperty HasChildrenProperty =
        DependencyProperty.Register(nameof(HasChildren), typeof(bool),
            typeof(DataTipListBoxItem), new PropertyMetadata(false));

    public DataTipListBoxItem(
        EvaluationResult data,
        string name,
        string? value,
        ImageSource image,
        bool hasChildren)
    {
        // Makes the row its own binding source, so templates can reference ItemName, Value and
        // Image directly.
        DataContext = this;
        Data = data;
        ItemName = name;
        // The raw value goes through the user-string conversion first; SetItems tests this
        // converted value for blankness.
        Value = DebuggerEvaluationUtilities.EvalResultToUserString(value);
        Image = image;
        HasChildren = hasChildren;
        // Hovering selects the row, so the selection follows the mouse without a click.
        MouseEnter += (o, e) =>
        {
            IsSelected = true;
        };
    }

    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    public bool IsFirst
    {
        get => (bool)GetValue(IsFirstProperty);
        set => SetValue(IsFirstProperty, value);
    }

    public bool IsLast
    {
        get => (bool)GetValue(IsLastProperty);
        set => SetValue(IsLastProperty, value);
    }

    public EvaluationResult Data { get; private set; }

    public string ItemName { get; private set; }

    public string? Value { get; private set; }

    public ImageSource Image { get; private set; }

    public bool HasChildren
    {
        get => (bool)GetValue(HasChildrenProperty);
        set => SetValue(HasChildrenProperty, value);
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // The label serves as the row's text form.
        return ItemName;
    }
}
