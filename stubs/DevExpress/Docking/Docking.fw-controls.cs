// Stand-in for DevExpress.Xpf.Docking (DevExpress WPF docking): what the user view of 011 (UserView) uses:
// DockLayoutManager with its root group and layout save/restore, LayoutGroup orientation and items, panel
// captions. Compile-only; panels are shown as plain nested content. Save/restore of the layout XML is
// done by the real DockLayoutManager; this stand-in writes and reads no layout.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.Docking
{
    [ContentProperty(nameof(LayoutRoot))]
    public partial class DockLayoutManager
    {
        public static readonly DependencyProperty LayoutRootProperty =
            DependencyProperty.Register(nameof(LayoutRoot), typeof(LayoutGroup), typeof(DockLayoutManager));

        public LayoutGroup LayoutRoot
        {
            get => (LayoutGroup)GetValue(LayoutRootProperty);
            set => SetValue(LayoutRootProperty, value);
        }

        public void SaveLayoutToXml(string path) { }

        public void RestoreLayoutFromXml(string path) { }
    }

    public partial class BaseLayoutItem
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(object), typeof(BaseLayoutItem));

        public object Caption
        {
            get => GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public static readonly DependencyProperty CaptionImageProperty =
            DependencyProperty.Register(nameof(CaptionImage), typeof(ImageSource), typeof(BaseLayoutItem));

        public ImageSource CaptionImage
        {
            get => (ImageSource)GetValue(CaptionImageProperty);
            set => SetValue(CaptionImageProperty, value);
        }

        public static readonly DependencyProperty CaptionTemplateProperty =
            DependencyProperty.Register(nameof(CaptionTemplate), typeof(DataTemplate), typeof(BaseLayoutItem));

        public DataTemplate CaptionTemplate
        {
            get => (DataTemplate)GetValue(CaptionTemplateProperty);
            set => SetValue(CaptionTemplateProperty, value);
        }
    }

    [ContentProperty(nameof(Items))]
    public partial class LayoutGroup
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(LayoutGroup), new PropertyMetadata(Orientation.Horizontal));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public ObservableCollection<BaseLayoutItem> Items { get; } = new ObservableCollection<BaseLayoutItem>();
    }
}
