// Stand-in for DevExpress.Xpf.Grid (DevExpress WPF tree list): members the layout store view of 011
// (TableLayoutStoreView) uses: record drag events, root nodes of the view, best fit, hit info, selected items,
// a node made for an item. Compile-only; nothing draws like the real tree list.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid.TreeList;

namespace DevExpress.Xpf.Grid
{
    public partial class DataViewBase
    {
        public event EventHandler<StartRecordDragEventArgs> StartRecordDrag;

        public event EventHandler<CompleteRecordDragDropEventArgs> CompleteRecordDragDrop;
    }

    public partial class DataControlBase
    {
        public IList SelectedItems { get; } = new ObservableCollection<object>();
    }

    public partial class TreeListView
    {
        /// <summary>
        /// The top-level nodes (built from the control's items).
        /// </summary>
        public List<TreeListNode> Nodes => (DataControl as TreeListControl)?.BuildNodes().Where(n => n.ParentNode == null).ToList() ?? new List<TreeListNode>();

        public void BestFitColumns() { }

        /// <summary>
        /// What lies at the point; the stand-in draws no rows, so a current item counts as the row hit.
        /// </summary>
        public TreeListViewHitInfo CalcHitInfo(Point point)
        {
            return new TreeListViewHitInfo(DataControl?.CurrentItem != null ? TreeListViewHitTest.Row : TreeListViewHitTest.None);
        }
    }

    public partial class TreeListNode
    {
        public TreeListNode(object content) : this(content, -1, null, null) { }
    }

    public partial class TreeListViewHitInfo
    {
        public TreeListViewHitTest HitTest { get; }

        public TreeListViewHitInfo(TreeListViewHitTest hitTest)
        {
            HitTest = hitTest;
        }
    }
}

namespace DevExpress.Xpf.Grid.TreeList
{
    public enum TreeListViewHitTest
    {
        None,
        Row,
        RowIndicator,
        ColumnHeader,
        ColumnHeaderPanel,
        ExpandButton,
        NodeImage
    }
}
