// Stand-in for DevExpress.Xpf.Grid (DevExpress WPF tree list): the members of TreeListControl, TreeListView,
// TreeListColumn and TreeListNode that the project tree (011 Framework.GUI.TreeView) and its XAML use beyond those
// of Grid.fw-dialogs.cs / Grid.fw-result.cs, plus RowHandle, EditGridCellData and CurrentItemChangedEventArgs, and
// the CurrentItem of DataControlBase with its CurrentItemChanged event, FindRow and RefreshRow. Compile-only: it
// finds no rows and nothing draws.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// The handle of a row as the tree list hands it out.
    /// </summary>
    public partial class RowHandle
    {
        public int Value { get; }

        public RowHandle(int value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The data a cell template gets: the row and the cell value.
    /// </summary>
    public partial class EditGridCellData : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(object), typeof(EditGridCellData));

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public object Row { get; set; }
    }

    public delegate void CurrentItemChangedEventHandler(object sender, CurrentItemChangedEventArgs e);

    public partial class CurrentItemChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// It has no setter, so it is always null here; DevExpress passes the item that became
        /// current.
        /// </summary>
        public object NewItem { get; }
    }

    public partial class DataControlBase
    {
        public static readonly DependencyProperty CurrentItemProperty =
            DependencyProperty.Register(nameof(CurrentItem), typeof(object), typeof(DataControlBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public event CurrentItemChangedEventHandler CurrentItemChanged;

        public object CurrentItem
        {
            get => GetValue(CurrentItemProperty);
            set => SetValue(CurrentItemProperty, value);
        }

        public int FindRow(object value)
        {
            // Returns the same fixed handle for every value here; DevExpress searches the rows and
            // returns the handle of the row that holds the value.
            return int.MinValue + 1;
        }

        public void RefreshRow(int rowHandle)
        {
        }
    }

    public partial class TreeListControl
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(TreeListControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public TreeListNode GetNodeByRowHandle(RowHandle rowHandle)
        {
            // Always null here; DevExpress returns the node at that row handle.
            return null;
        }

        public RowHandle GetRowHandleByMouseEventArgs(RoutedEventArgs e)
        {
            return null;
        }
    }

    public partial class TreeListView
    {
        public static readonly DependencyProperty ChildNodesPathProperty =
            DependencyProperty.Register(nameof(ChildNodesPath), typeof(string), typeof(TreeListView));

        public static readonly DependencyProperty AllowEditingProperty =
            DependencyProperty.Register(nameof(AllowEditing), typeof(bool), typeof(TreeListView), new PropertyMetadata(true));

        public static readonly DependencyProperty AllowDragDropProperty =
            DependencyProperty.Register(nameof(AllowDragDrop), typeof(bool), typeof(TreeListView));

        public static readonly DependencyProperty ExpandStateFieldNameProperty =
            DependencyProperty.Register(nameof(ExpandStateFieldName), typeof(string), typeof(TreeListView));

        /// <summary>
        /// Name of the row item's property that holds its child items.
        /// </summary>
        public string ChildNodesPath
        {
            get => (string)GetValue(ChildNodesPathProperty);
            set => SetValue(ChildNodesPathProperty, value);
        }

        public bool AllowEditing
        {
            get => (bool)GetValue(AllowEditingProperty);
            set => SetValue(AllowEditingProperty, value);
        }

        public bool AllowDragDrop
        {
            get => (bool)GetValue(AllowDragDropProperty);
            set => SetValue(AllowDragDropProperty, value);
        }

        /// <summary>
        /// Name of the row item's bool property that holds the expansion state.
        /// </summary>
        public string ExpandStateFieldName
        {
            get => (string)GetValue(ExpandStateFieldNameProperty);
            set => SetValue(ExpandStateFieldNameProperty, value);
        }

        public event EventHandler<DevExpress.Xpf.Core.DragRecordOverEventArgs> DragRecordOver;

        public event EventHandler<DevExpress.Xpf.Core.DropRecordEventArgs> DropRecord;

        /// <summary>
        /// Always null here; DevExpress returns the node whose content is the given item.
        /// </summary>
        public TreeListNode GetNodeByContent(object content)
        {
            return null;
        }

        public void DeleteNode(int rowHandle, bool deleteChildren)
        {
        }

        public void ScrollIntoView(object item)
        {
        }
    }

    public partial class TreeListColumn
    {
        public static readonly DependencyProperty AllowEditingProperty =
            DependencyProperty.Register(nameof(AllowEditing), typeof(bool), typeof(TreeListColumn), new PropertyMetadata(true));

        public static readonly DependencyProperty CellTemplateSelectorProperty =
            DependencyProperty.Register(nameof(CellTemplateSelector), typeof(DataTemplateSelector), typeof(TreeListColumn));

        public bool AllowEditing
        {
            get => (bool)GetValue(AllowEditingProperty);
            set => SetValue(AllowEditingProperty, value);
        }

        public DataTemplateSelector CellTemplateSelector
        {
            get => (DataTemplateSelector)GetValue(CellTemplateSelectorProperty);
            set => SetValue(CellTemplateSelectorProperty, value);
        }
    }

    public partial class TreeListNode
    {
        /// <summary>
        /// None of these members has a setter and nothing fills them, so here they stay null, zero
        /// and empty; DevExpress sets them from the tree's data.
        /// </summary>
        public object Content { get; }

        public int RowHandle { get; }

        public TreeListNode ParentNode { get; }

        public List<TreeListNode> Nodes { get; } = new List<TreeListNode>();

        public bool IsExpanded { get; set; }
    }
}
