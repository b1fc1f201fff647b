// Stand-in for DevExpress.Xpf.Grid (DevExpress WPF grid) as the result view uses it: the data control and view
// bases (ItemsSource, rows, ShowIndicator, ShowGridMenu), GridControl with its columns, TableView with cell selection,
// the column's Visible, GridColumn, GridCell, LightweightCellEditor and GridColumnWidth, HeaderContentControl.
// Compile-only: it holds no rows or selection and does not draw.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Utils;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    public enum MultiSelectMode
    {
        Cell
    }

    public enum ClipboardCopyMode
    {
        IncludeHeader
    }

    public partial class DataControlBase
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(DataControlBase), new PropertyMetadata(null));

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ColumnBase CurrentColumn { get; set; }
        public MultiSelectMode SelectionMode { get; set; }
        public ClipboardCopyMode ClipboardCopyMode { get; set; }
        public bool ShowLoadingPanel { get; set; }

        public void BeginDataUpdate() { }

        public void EndDataUpdate() { }

        public object GetRow(int rowHandle)
        {
            // Always null here, whatever the handle; DevExpress returns the data item of the row
            // with that handle.
            return null;
        }

        public void RefreshData() { }

        public void UnselectAll() { }
    }

    public partial class ColumnBase
    {
        public static readonly DependencyProperty VisibleProperty =
            DependencyProperty.Register(nameof(Visible), typeof(bool), typeof(ColumnBase), new PropertyMetadata(true));

        public bool Visible
        {
            get => (bool)GetValue(VisibleProperty);
            set => SetValue(VisibleProperty, value);
        }
    }

    public partial class GridColumnCollection : ObservableCollection<GridColumn>
    {
        public void BeginUpdate() { }
        public void EndUpdate() { }
    }

    public partial class GridControl
    {
        public GridColumnCollection Columns { get; } = new GridColumnCollection();

        public DataViewBase View { get; set; }

        public object GetCellValue(int rowHandle, GridColumn column)
        {
            // Always null here; DevExpress returns the value that the given column holds in that
            // row.
            return null;
        }
    }

    public partial class DataViewBase
    {
        /// <summary>
        /// It has no setter and nothing assigns it, so it stays null here and TableView.Grid is
        /// null as well; DevExpress gives the grid that owns the view.
        /// </summary>
        public DataControlBase DataControl { get; }
        public event GridMenuEventHandler ShowGridMenu;

        public static readonly DependencyProperty ShowIndicatorProperty =
            DependencyProperty.Register(nameof(ShowIndicator), typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));

        public bool ShowIndicator
        {
            get => (bool)GetValue(ShowIndicatorProperty);
            set => SetValue(ShowIndicatorProperty, value);
        }

        public void ScrollIntoView(int rowHandle) { }
    }

    public partial class TableView
    {
        public GridControl Grid => DataControl as GridControl;
        public bool AllowMoveColumnToDropArea { get; set; } = true;
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowHorizontalLines { get; set; } = true;
        public double RowMinHeight { get; set; }

        /// <summary>
        /// Always a new empty list here, so callers see no selected cells; DevExpress returns the
        /// cells that are selected.
        /// </summary>
        public IList<GridCell> GetSelectedCells() => new List<GridCell>();

        /// <summary>
        /// Does nothing here; DevExpress adds the cell to the selection.
        /// </summary>
        public void SelectCell(int rowHandle, GridColumn column) { }
    }

    public partial class GridCell
    {
        public GridCell(int rowHandle, GridColumn column)
        {
            RowHandle = rowHandle;
            Column = column;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object Row { get; }
        public object Value { get; }
    }

    public partial class GridColumn
    {
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register(nameof(Width), typeof(GridColumnWidth), typeof(GridColumn), new PropertyMetadata(GridColumnWidth.Auto));

        public static readonly DependencyProperty VisibleIndexProperty =
            DependencyProperty.Register(nameof(VisibleIndex), typeof(int), typeof(GridColumn), new PropertyMetadata(-1));

        public DataViewBase View { get; }
        public object HeaderToolTip { get; set; }
        public ImageSource Image { get; set; }
        public System.Drawing.StringAlignment ImageAlignment { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public DefaultBoolean AllowEditing { get; set; }
        public DefaultBoolean AllowColumnFiltering { get; set; }
        public DefaultBoolean AllowGrouping { get; set; }
        public DefaultBoolean AllowSorting { get; set; }
        public DefaultBoolean AllowSearchPanel { get; set; }
        public Style CellStyle { get; set; }

        public int VisibleIndex
        {
            get => (int)GetValue(VisibleIndexProperty);
            set => SetValue(VisibleIndexProperty, value);
        }

        /// <summary>Column width as the grid uses it (hides the plain double width of ColumnBase).</summary>
        public new GridColumnWidth Width
        {
            get => (GridColumnWidth)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }
    }

    /// <summary>A column width: a pixel value, or Auto (NaN).</summary>
    public readonly struct GridColumnWidth
    {
        public static readonly GridColumnWidth Auto = new(double.NaN);

        public GridColumnWidth(double value)
        {
            Value = value;
        }

        public double Value { get; }

        public static implicit operator GridColumnWidth(double value) => new(value);
    }

    /// <summary>Hosts a column header: shows the header content through the column's HeaderTemplate; its
    /// DataContext is the column.</summary>
    public partial class HeaderContentControl : ContentControl { }

    /// <summary>Light cell editor that shows a cell's display text.</summary>
    public partial class LightweightCellEditor : Control { }

    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);

    public partial class GridMenuEventArgs : RoutedEventArgs { }
}
