// Stand-in for DevExpress.Xpf.Docking (DevExpress WPF docking) as the result view uses it: Allow* options and
// the selected tab of layout items, the selected item of layout groups, the document group and the
// SelectedItemChanged event. Keeps state only; it does not draw or dock.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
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

        /// <summary>The group whose Items hold this item.</summary>
        internal LayoutGroup OwnerGroup { get; set; }

        /// <summary>True while the item is its group's selected tab; setting it true selects the tab.</summary>
        public bool IsSelectedItem
        {
            get => OwnerGroup != null && OwnerGroup.SelectedItem == this;
            set
            {
                if (value && OwnerGroup != null) OwnerGroup.SelectedItem = this;
            }
        }
    }

    public partial class LayoutGroup
    {
        private BaseLayoutItem _selectedItem;

        public LayoutGroup()
        {
            Items.CollectionChanged += Items_CollectionChanged;
        }

        /// <summary>Added items belong to this group (the first one is selected); removing the selected
        /// item selects its neighbour.</summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (BaseLayoutItem item in e.OldItems)
                {
                    if (item != null && item.OwnerGroup == this) item.OwnerGroup = null;
                }
                if (_selectedItem != null && e.OldItems.Contains(_selectedItem))
                {
                    SelectedItem = Items.Count == 0 ? null : Items[Math.Min(Math.Max(e.OldStartingIndex, 0), Items.Count - 1)];
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                SelectedItem = null;
            }
            if (e.NewItems != null)
            {
                foreach (BaseLayoutItem item in e.NewItems)
                {
                    if (item != null) item.OwnerGroup = this;
                }
                if (_selectedItem == null && Items.Count > 0) SelectedItem = Items[0];
            }
        }

        public event SelectedItemChangedEventHandler SelectedItemChanged;

        public BaseLayoutItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (ReferenceEquals(_selectedItem, value)) return;
                BaseLayoutItem old = _selectedItem;
                _selectedItem = value;
                SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(value, old));
            }
        }

        public int SelectedTabIndex
        {
            get => _selectedItem == null ? -1 : Items.IndexOf(_selectedItem);
            set => SelectedItem = value >= 0 && value < Items.Count ? Items[value] : null;
        }
    }

    public partial class TabbedGroup : LayoutGroup { }

    public partial class DocumentGroup : TabbedGroup { }
}

namespace DevExpress.Xpf.Docking.Base
{
    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs ea);

    public partial class SelectedItemChangedEventArgs : EventArgs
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
