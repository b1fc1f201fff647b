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
        public List<TreeListNode> Nodes { get; } = new List<TreeListNode>();

        public void BestFitColumns() { }

        public TreeListViewHitInfo CalcHitInfo(Point point)
        {
            return new TreeListViewHitInfo(TreeListViewHitTest.None);
        }
    }

    public partial class TreeListNode
    {
        public TreeListNode(object content)
        {
            Content = content;
        }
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
        Row
    }
}
