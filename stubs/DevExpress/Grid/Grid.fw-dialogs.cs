// Stand-in for DevExpress.Xpf.Grid (DevExpress WPF tree list): members the dialogs of 011 set in XAML and code
// (TreeListControl View/Columns, TreeListView display options, column FieldName/Header/Width/
// ReadOnly/EditSettings/CellTemplate). Compile-only; nothing draws like the real tree list.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    [ContentProperty(nameof(Columns))]
    public partial class TreeListControl
    {
        public TreeListView View { get; set; }

        public ObservableCollection<TreeListColumn> Columns { get; } = new ObservableCollection<TreeListColumn>();
    }

    public partial class TreeListView
    {
        public bool AutoWidth { get; set; }

        public bool ShowNodeImages { get; set; }

        public string ImageFieldName { get; set; }
    }

    public partial class ColumnBase
    {
        public string FieldName { get; set; }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(ColumnBase));

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public double Width { get; set; } = double.NaN;

        public bool ReadOnly { get; set; }

        public BaseEditSettings EditSettings { get; set; }

        public DataTemplate CellTemplate { get; set; }
    }
}
