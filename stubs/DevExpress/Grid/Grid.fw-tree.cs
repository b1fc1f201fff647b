// Stand-in for DevExpress.Xpf.Grid (DevExpress WPF tree list): the members of TreeListControl, TreeListView,
// TreeListColumn and TreeListNode that the project tree (011 Framework.GUI.TreeView) and its XAML use beyond those
// of Grid.fw-dialogs.cs / Grid.fw-result.cs, plus RowHandle, EditGridCellData and CurrentItemChangedEventArgs, and
// the CurrentItem of DataControlBase with its CurrentItemChanged event. Plain: the rows are the flattened tree of
// ItemsSource (children read from TreeListView.ChildNodesPath); nothing draws.
using System.Collections;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// The handle of a row as the tree list hands it out (the row index of the flattened tree).
    /// </summary>
    public partial class RowHandle
    {
        public int Value { get; }

        public RowHandle(int value)
        {
            Value = value;
        }

        public static implicit operator int(RowHandle handle) => handle?.Value ?? DataControlBase_InvalidRowHandle;

        internal const int DataControlBase_InvalidRowHandle = int.MinValue + 1;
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

    public partial class CurrentItemChangedEventArgs : EventArgs
    {
        public object OldItem { get; }

        public object NewItem { get; }

        public CurrentItemChangedEventArgs(object oldItem, object newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }
    }

    public partial class DataControlBase
    {
        public static readonly DependencyProperty CurrentItemProperty =
            DependencyProperty.Register(nameof(CurrentItem), typeof(object), typeof(DataControlBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((DataControlBase)d).CurrentItemChanged?.Invoke(d, new CurrentItemChangedEventArgs(e.OldValue, e.NewValue))));

        public event EventHandler<CurrentItemChangedEventArgs> CurrentItemChanged;

        /// <summary>
        /// The focused row's item; a change raises CurrentItemChanged.
        /// </summary>
        public object CurrentItem
        {
            get => GetValue(CurrentItemProperty);
            set => SetValue(CurrentItemProperty, value);
        }
    }

    public partial class TreeListControl
    {
        public const int InvalidRowHandle = RowHandle.DataControlBase_InvalidRowHandle;

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(TreeListControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// The rows in display order: every item of ItemsSource followed by its children.
        /// </summary>
        internal List<TreeListNode> BuildNodes()
        {
            var nodes = new List<TreeListNode>();
            if (ItemsSource is IEnumerable roots)
            {
                foreach (var item in roots)
                {
                    AddNode(nodes, item, null);
                }
            }
            return nodes;
        }

        private void AddNode(List<TreeListNode> nodes, object item, TreeListNode parent)
        {
            var node = new TreeListNode(item, nodes.Count, parent, View?.ExpandStateFieldName);
            parent?.Nodes.Add(node);
            nodes.Add(node);

            var path = View?.ChildNodesPath;
            if (item == null || string.IsNullOrEmpty(path))
            {
                return;
            }
            if (item.GetType().GetProperty(path, BindingFlags.Public | BindingFlags.Instance)?.GetValue(item) is IEnumerable children)
            {
                foreach (var child in children)
                {
                    AddNode(nodes, child, node);
                }
            }
        }

        public int FindRow(object item)
        {
            var node = BuildNodes().FirstOrDefault(n => ReferenceEquals(n.Content, item));
            return node?.RowHandle ?? InvalidRowHandle;
        }

        public new object GetRow(int rowHandle)
        {
            var nodes = BuildNodes();
            return rowHandle >= 0 && rowHandle < nodes.Count ? nodes[rowHandle].Content : null;
        }

        public TreeListNode GetNodeByRowHandle(RowHandle rowHandle)
        {
            var nodes = BuildNodes();
            int index = rowHandle;
            return index >= 0 && index < nodes.Count ? nodes[index] : null;
        }

        /// <summary>
        /// The row a (menu or mouse) event belongs to: the row whose item is the data context of the
        /// element that raised it; null when there is none.
        /// </summary>
        public RowHandle GetRowHandleByMouseEventArgs(RoutedEventArgs e)
        {
            var item = (e?.OriginalSource as FrameworkElement)?.DataContext ?? (e?.Source as FrameworkElement)?.DataContext;
            if (item == null)
            {
                return null;
            }
            int row = FindRow(item);
            return row == InvalidRowHandle ? null : new RowHandle(row);
        }

        public void RefreshRow(int rowHandle)
        {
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

        public TreeListNode GetNodeByContent(object content)
        {
            return (DataControl as TreeListControl)?.BuildNodes().FirstOrDefault(n => ReferenceEquals(n.Content, content));
        }

        /// <summary>
        /// Removes the row's item from the child collection of its parent (or from ItemsSource).
        /// </summary>
        public void DeleteNode(int rowHandle, bool updateFocusedRow)
        {
            var control = DataControl as TreeListControl;
            var node = control?.GetNodeByRowHandle(new RowHandle(rowHandle));
            if (node == null)
            {
                return;
            }
            IList owner = node.ParentNode == null
                ? control.ItemsSource as IList
                : node.ParentNode.Content?.GetType().GetProperty(ChildNodesPath ?? string.Empty)?.GetValue(node.ParentNode.Content) as IList;
            if (owner != null && !owner.IsReadOnly && owner.Contains(node.Content))
            {
                owner.Remove(node.Content);
            }
            if (updateFocusedRow && ReferenceEquals(control.CurrentItem, node.Content))
            {
                control.CurrentItem = node.ParentNode?.Content;
            }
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
        public object Content { get; }

        public int RowHandle { get; }

        public TreeListNode ParentNode { get; }

        public List<TreeListNode> Nodes { get; } = new List<TreeListNode>();

        private bool _isExpanded;

        private readonly string _expandStateFieldName;

        /// <summary>
        /// Kept in the item's ExpandStateFieldName property when the view names one (the rows are
        /// rebuilt from the items).
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                var property = ExpandStateProperty();
                return property != null ? property.GetValue(Content) is true : _isExpanded;
            }
            set
            {
                _isExpanded = value;
                ExpandStateProperty()?.SetValue(Content, value);
            }
        }

        private PropertyInfo ExpandStateProperty()
        {
            if (Content == null || string.IsNullOrEmpty(_expandStateFieldName))
            {
                return null;
            }
            var property = Content.GetType().GetProperty(_expandStateFieldName, BindingFlags.Public | BindingFlags.Instance);
            return property != null && property.PropertyType == typeof(bool) && property.CanWrite ? property : null;
        }

        internal TreeListNode(object content, int rowHandle, TreeListNode parent, string expandStateFieldName)
        {
            Content = content;
            RowHandle = rowHandle;
            ParentNode = parent;
            _expandStateFieldName = expandStateFieldName;
        }
    }
}
