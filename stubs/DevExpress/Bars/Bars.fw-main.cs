// Stand-in for DevExpress.Xpf.Bars and DevExpress.Xpf.Ribbon (DevExpress WPF bars and ribbon): the members the main
// window (ribbon, popups, MyRibbonPagesItemsPanel) uses. Compile-only: nothing draws like the real controls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Bars;

namespace DevExpress.Xpf.Bars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public partial class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; }
    }

    public partial class BarItem
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(nameof(Content), typeof(object), typeof(BarItem));

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public static readonly DependencyProperty GlyphProperty =
            DependencyProperty.Register(nameof(Glyph), typeof(ImageSource), typeof(BarItem));

        public ImageSource Glyph
        {
            get => (ImageSource)GetValue(GlyphProperty);
            set => SetValue(GlyphProperty, value);
        }

        public static readonly DependencyProperty LargeGlyphProperty =
            DependencyProperty.Register(nameof(LargeGlyph), typeof(ImageSource), typeof(BarItem));

        public ImageSource LargeGlyph
        {
            get => (ImageSource)GetValue(LargeGlyphProperty);
            set => SetValue(LargeGlyphProperty, value);
        }

        /// <summary>
        /// Declared but never raised in this stub, unlike DevExpress, where a click on the item
        /// raises ItemClick.
        /// </summary>
        public event ItemClickEventHandler ItemClick;
    }

    public partial class BarCheckItem
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(nameof(IsChecked), typeof(bool?), typeof(BarCheckItem), new PropertyMetadata(false));

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
    }

    public partial class BarSplitButtonItem
    {
        /// <summary>
        /// The popup opened by the arrow part (e.g. a PopupMenu).
        /// </summary>
        public IPopupControl PopupControl { get; set; }

        /// <summary>
        /// The face and the arrow act as one: a click on the face opens the PopupControl, too.
        /// </summary>
        public bool ActAsDropDown { get; set; }
    }

    [ContentProperty(nameof(Items))]
    public partial class BarSubItem
    {
        public Collection<object> Items { get; } = new Collection<object>();

        /// <summary>
        /// Raised when the sub menu opens.
        /// </summary>
        public event System.EventHandler Popup;
    }

    [ContentProperty(nameof(Items))]
    public partial class PopupMenu
    {
        public CommonBarItemCollection Items { get; } = new CommonBarItemCollection();
    }

    /// <summary>
    /// The bar items of a menu.
    /// </summary>
    public partial class CommonBarItemCollection : ObservableCollection<BarItem> { }
}

namespace DevExpress.Xpf.Ribbon
{
    public delegate void RibbonPropertyChangedEventHandler(object sender, RibbonPropertyChangedEventArgs e);

    public partial class RibbonPropertyChangedEventArgs : System.EventArgs
    {
        public RibbonPropertyChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    [ContentProperty(nameof(Pages))]
    public partial class RibbonControl
    {
        public static readonly DependencyProperty SelectedPageProperty =
            DependencyProperty.Register(nameof(SelectedPage), typeof(RibbonPage), typeof(RibbonControl));

        public ObservableCollection<RibbonPage> Pages { get; } = new ObservableCollection<RibbonPage>();

        public RibbonPage SelectedPage
        {
            get => (RibbonPage)GetValue(SelectedPageProperty);
            set => SetValue(SelectedPageProperty, value);
        }

        /// <summary>
        /// Never raised in this stub, unlike DevExpress, which raises it when the ribbon's selected
        /// page changes. Setting SelectedPage here only stores the value.
        /// </summary>
        public event RibbonPropertyChangedEventHandler SelectedPageChanged;
    }

    [ContentProperty(nameof(Groups))]
    public partial class RibbonPage
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(object), typeof(RibbonPage));
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(RibbonPage));

        public object Caption
        {
            get => GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public ObservableCollection<RibbonPageGroup> Groups { get; } = new ObservableCollection<RibbonPageGroup>();
    }

    [ContentProperty(nameof(Items))]
    public partial class RibbonPageGroup : FrameworkContentElement
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(object), typeof(RibbonPageGroup));
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register(nameof(IsVisible), typeof(bool), typeof(RibbonPageGroup), new PropertyMetadata(true));

        public object Caption
        {
            get => GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public ObservableCollection<BarItem> Items { get; } = new ObservableCollection<BarItem>();
    }

    /// <summary>
    /// The control showing the groups of one page.
    /// </summary>
    public partial class RibbonPageGroupsControl : ItemsControl
    {
        public RibbonPage Page { get; set; }
    }

    /// <summary>
    /// The panel holding the RibbonPageGroupsControls of the pages.
    /// </summary>
    public partial class RibbonPagesItemsPanel : Panel
    {
    }
}
