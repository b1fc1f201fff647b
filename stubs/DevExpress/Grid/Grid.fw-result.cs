// Stand-in for DevExpress.Xpf.Grid (DevExpress WPF grid) as the result view uses it: the data control and view
// bases (ItemsSource, rows, ShowIndicator, ShowGridMenu), GridControl with its columns, TableView with cell selection,
// the column's Visible, GridColumn, GridCell, LightweightCellEditor and GridColumnWidth, HeaderContentControl.
// Compile-only in spirit: it keeps the values set on it and answers from them, it does not draw.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Utils;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    public enum MultiSelectMode
    {
        None,
        Row,
        MultipleRow,
        Cell
    }

    public enum ClipboardCopyMode
    {
        None,
        Default,
        IncludeHeader,
        ExcludeHeader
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

        /// <summary>The row of an IList source (a row source such as InfiniteAsyncSource holds no rows here).</summary>
        public object GetRow(int rowHandle)
        {
            return ItemsSource is IList rows && rowHandle >= 0 && rowHandle < rows.Count ? rows[rowHandle] : null;
        }

        public void RefreshData()
        {
            InvalidateVisual();
        }

        public void UnselectAll()
        {
            if (this is GridControl grid && grid.View is TableView view)
            {
                view.ClearSelectedCells();
            }
        }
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
        private DataViewBase _view;

        public GridControl()
        {
            Columns = new GridColumnCollection();
            Columns.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                {
                    foreach (GridColumn col in e.NewItems) col.View = _view;
                }
            };
        }

        public GridColumnCollection Columns { get; }

        public DataViewBase View
        {
            get => _view;
            set
            {
                _view = value;
                if (_view != null) _view.DataControl = this;
                foreach (GridColumn col in Columns) col.View = _view;
            }
        }

        /// <summary>Value of one cell: the row's property named by the column's FieldName.</summary>
        public object GetCellValue(int rowHandle, GridColumn column)
        {
            object row = GetRow(rowHandle);
            if (row == null || column == null) return null;
            PropertyDescriptorCollection props = ItemsSource is ITypedList typed
                ? typed.GetItemProperties(null)
                : TypeDescriptor.GetProperties(row);
            PropertyDescriptor prop = props.Find(column.FieldName, false);
            return prop?.GetValue(row);
        }
    }

    public partial class DataViewBase
    {
        public DataControlBase DataControl { get; internal set; }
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
        private readonly List<GridCell> _selectedCells = new();

        public GridControl Grid => DataControl as GridControl;
        public bool AllowMoveColumnToDropArea { get; set; } = true;
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowHorizontalLines { get; set; } = true;
        public double RowMinHeight { get; set; }

        /// <summary>Selected cells in the order they were selected.</summary>
        public IList<GridCell> GetSelectedCells() => _selectedCells.ToList();

        public void SelectCell(int rowHandle, GridColumn column)
        {
            if (column == null) return;
            _selectedCells.RemoveAll(c => c.RowHandle == rowHandle && c.Column == column);
            _selectedCells.Add(new GridCell(rowHandle, column, Grid));
        }

        internal void ClearSelectedCells() => _selectedCells.Clear();
    }

    /// <summary>One selected cell; value and row are read from the grid when the cell is taken.</summary>
    public partial class GridCell
    {
        public GridCell(int rowHandle, GridColumn column)
        {
            RowHandle = rowHandle;
            Column = column;
        }

        internal GridCell(int rowHandle, GridColumn column, GridControl grid) : this(rowHandle, column)
        {
            Row = grid?.GetRow(rowHandle);
            Value = grid?.GetCellValue(rowHandle, column);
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

        public DataViewBase View { get; internal set; }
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
