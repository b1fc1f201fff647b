// Stand-in for DevExpress.Xpf.PropertyGrid (DevExpress WPF property grid): the members the property view of
// 011 (PropertyEditor) uses: definitions with their menu customizations, the selected object, read-only
// flag, the selected row path and the MenuOpening / CellValueChanged events. Compile-only; it shows no rows.
using System.Collections.ObjectModel;
using System.Windows;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.PropertyGrid
{
    public partial class PropertyGridControl
    {
        public ObservableCollection<PropertyDefinitionBase> PropertyDefinitions { get; } = new ObservableCollection<PropertyDefinitionBase>();

        public static readonly DependencyProperty ReadOnlyProperty =
            DependencyProperty.Register(nameof(ReadOnly), typeof(bool), typeof(PropertyGridControl));

        public bool ReadOnly
        {
            get => (bool)GetValue(ReadOnlyProperty);
            set => SetValue(ReadOnlyProperty, value);
        }

        public static readonly DependencyProperty SelectedPropertyPathProperty =
            DependencyProperty.Register(nameof(SelectedPropertyPath), typeof(string), typeof(PropertyGridControl));

        public string SelectedPropertyPath
        {
            get => (string)GetValue(SelectedPropertyPathProperty);
            set => SetValue(SelectedPropertyPathProperty, value);
        }

        public event PropertyGridMenuEventHandler MenuOpening;

        public event CellValueChangedEventHandler CellValueChanged;
    }

    public partial class PropertyDefinitionBase
    {
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register(nameof(Path), typeof(string), typeof(PropertyDefinitionBase));

        public string Path
        {
            get => (string)GetValue(PathProperty);
            set => SetValue(PathProperty, value);
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(PropertyDefinitionBase));

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }
    }

    public partial class PropertyDefinition
    {
        public BaseEditSettings EditSettings { get; set; }

        public DataTemplate CellTemplate { get; set; }

        /// <summary>
        /// Bar items (BarButtonItem, BarItemSeparator) added to the row's context menu.
        /// </summary>
        public ObservableCollection<object> MenuCustomizations { get; } = new ObservableCollection<object>();
    }

    /// <summary>
    /// The data of one row of the property grid.
    /// </summary>
    public partial class RowData
    {
        public string FullPath { get; set; }

        public object Value { get; set; }
    }

    public delegate void PropertyGridMenuEventHandler(object sender, PropertyGridMenuEventArgs e);

    public partial class PropertyGridMenuEventArgs : RoutedEventArgs
    {
        public RowData Row { get; set; }

        public object Value => Row?.Value;
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public partial class CellValueChangedEventArgs : RoutedEventArgs
    {
        public RowData Row { get; set; }

        public object NewValue { get; set; }

        public object OldValue { get; set; }
    }
}
