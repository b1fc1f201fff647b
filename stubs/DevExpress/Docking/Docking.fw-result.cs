// Stand-in for DevExpress.Xpf.Docking (DevExpress WPF docking) as the result view uses it: Allow* options and
// the selected tab of layout items, the selected item of layout groups, the document group and the
// SelectedItemChanged event. Keeps state only; it does not draw or dock.
using System.Windows;
using DevExpress.Xpf.Docking.Base;

namespace DevExpress.Xpf.Docking
{
    public partial class BaseLayoutItem
    {
        public bool AllowClose { get; set; } = true;
        public bool AllowFloat { get; set; } = true;
        public bool AllowDrag { get; set; } = true;
        public bool AllowHide { get; set; } = true;
        public bool AllowContextMenu { get; set; } = true;

        public bool IsSelectedItem { get; set; }
    }

    public partial class LayoutGroup
    {
        public event SelectedItemChangedEventHandler SelectedItemChanged;

        public BaseLayoutItem SelectedItem { get; set; }

        public int SelectedTabIndex { get; set; }
    }

    public partial class TabbedGroup : LayoutGroup { }

    public partial class DocumentGroup : TabbedGroup { }
}

namespace DevExpress.Xpf.Docking.Base
{
    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs ea);

    public partial class SelectedItemChangedEventArgs : RoutedEventArgs
    {
        public SelectedItemChangedEventArgs(BaseLayoutItem item, BaseLayoutItem oldItem)
        {
            Item = item;
            OldItem = oldItem;
        }

        public BaseLayoutItem Item { get; }
        public BaseLayoutItem OldItem { get; }
    }
}
