// Stand-in for DevExpress.Xpf.Docking (DevExpress WPF docking) as the result view uses it: layout items with
// caption and Allow* options, layout groups holding items with a selected tab, the document group and the
// SelectedItemChanged event. Keeps state only; it does not draw or dock.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Docking.Base;

namespace DevExpress.Xpf.Docking
{
    [ContentProperty(nameof(LayoutRoot))]
    public partial class DockLayoutManager
    {
        public LayoutGroup LayoutRoot { get; set; }
    }

    public partial class BaseLayoutItem
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(object), typeof(BaseLayoutItem), new PropertyMetadata(null));

        public static readonly DependencyProperty CaptionTemplateProperty =
            DependencyProperty.Register(nameof(CaptionTemplate), typeof(DataTemplate), typeof(BaseLayoutItem), new PropertyMetadata(null));

        public object Caption
        {
            get => GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public DataTemplate CaptionTemplate
        {
            get => (DataTemplate)GetValue(CaptionTemplateProperty);
            set => SetValue(CaptionTemplateProperty, value);
        }

        public ImageSource CaptionImage { get; set; }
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

    public partial class BaseLayoutItemCollection : ObservableCollection<BaseLayoutItem>
    {
        private readonly LayoutGroup _owner;

        public BaseLayoutItemCollection(LayoutGroup owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, BaseLayoutItem item)
        {
            if (item != null) item.OwnerGroup = _owner;
            base.InsertItem(index, item);
            if (_owner.SelectedItem == null && item != null) _owner.SelectedItem = item;
        }

        protected override void RemoveItem(int index)
        {
            BaseLayoutItem item = this[index];
            base.RemoveItem(index);
            if (item != null) item.OwnerGroup = null;
            if (_owner.SelectedItem == item)
            {
                _owner.SelectedItem = Count == 0 ? null : this[Math.Min(index, Count - 1)];
            }
        }

        protected override void ClearItems()
        {
            foreach (BaseLayoutItem item in this)
            {
                if (item != null) item.OwnerGroup = null;
            }
            base.ClearItems();
            _owner.SelectedItem = null;
        }
    }

    [ContentProperty(nameof(Items))]
    public partial class LayoutGroup
    {
        private BaseLayoutItem _selectedItem;

        public LayoutGroup()
        {
            Items = new BaseLayoutItemCollection(this);
        }

        public BaseLayoutItemCollection Items { get; }
        public Orientation Orientation { get; set; }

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
