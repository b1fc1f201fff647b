using System;
using System.Windows;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DataObjects;
using ApplicationLogic.Helper;
using DevExpress.Xpf.Grid;

namespace Framework.GUI.ViewComponents
{
    /// <summary>
    /// Width change of a result grid column (new width in pixels).
    /// </summary>
    public class ColumnWidthChangedEventArgs : EventArgs
    {
        public ColumnWidthChangedEventArgs(GridColumn column, double newWidth)
        {
            Column = column;
            NewWidth = newWidth;
        }

        public GridColumn Column { get; }
        public double NewWidth { get; }
    }

    /// <summary>
    /// Grid column of a table result: knows its column layout and the type's default format and
    /// reports width changes made after it was added to a view.
    /// </summary>
    public class GridColumnEx : GridColumn
    {
        /// <summary>
        /// Format of the column's data type (BaseColumn.GetDefaultFormatString).
        /// </summary>
        public string DefaultDataFormat { get; set; }

        /// <summary>
        /// Effective layout of the column (display name, format, colours, conditional formats).
        /// </summary>
        public ColumnLayoutDataObject ColumnLayout { get; set; }

        /// <summary>
        /// The user's format when set and applicable to the column type, else the default format.
        /// </summary>
        public string EffectiveDataFormat
        {
            get
            {
                string format = ColumnLayout?.DataFormat;
                if (!string.IsNullOrWhiteSpace(format) && DisplayFormatHelper.IsApplicable(format, (Tag as BaseColumn)?.GetDataType()))
                {
                    return format;
                }
                return DefaultDataFormat;
            }
        }

        public event EventHandler<ColumnWidthChangedEventArgs> OnColumnWidthChanged;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Values set while the column is built (before it belongs to a view) are not user changes.
            if (View == null)
            {
                return;
            }
            if (e.Property == WidthProperty)
            {
                OnColumnWidthChanged?.Invoke(this, new ColumnWidthChangedEventArgs(this, ((GridColumnWidth)e.NewValue).Value));
            }
            else if (e.Property == VisibleIndexProperty && View is TableViewEx view)
            {
                view.RaiseColumnMove(this, (int)e.OldValue, (int)e.NewValue);
            }
        }
    }
}
