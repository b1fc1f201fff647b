using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ApplicationLogic.DataTypes.DataObjects;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using auditAnalyzer.Views;
using DevExpress.Xpf.Grid;
using ColorConverter = GUIToolbox.Converter.ColorContainerConverter;

namespace Framework.GUI.ViewComponents
{
    /// <summary>
    /// Base of the cell converters of a result grid. The bound values are row handle, column and
    /// cell value (ResultView.MultiBindingAddCellBindings); the cell's layout comes from the
    /// column's layout (conditional formats, search markup) through the view's cell layout cache.
    /// </summary>
    public abstract class CellLayoutConverterBase : IMultiValueConverter
    {
        protected CellLayoutConverterBase(ResultView view)
        {
            View = view;
        }

        public ResultView View { get; }

        /// <summary>
        /// Grid whose cells this converter serves.
        /// </summary>
        public GridControl Grid { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 3 || !(values[0] is int rowHandle) || !(values[1] is GridColumnEx column))
            {
                return DependencyProperty.UnsetValue;
            }
            TableCellLayout cellLayout = View.GetTableCellLayout(Grid, rowHandle, column, values[2]);
            return Convert(cellLayout, column);
        }

        protected abstract object Convert(TableCellLayout cellLayout, GridColumnEx column);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();

        protected static Brush ToBrush(ColorContainer color)
        {
            var brush = new SolidColorBrush(new ColorConverter().ColorFromContainer(color));
            brush.Freeze();
            return brush;
        }
    }

    /// <summary>
    /// Cell background: the matching conditional format's colour, else the column's background.
    /// </summary>
    public class CellBackgroundColourConverter : CellLayoutConverterBase
    {
        public CellBackgroundColourConverter(ResultView view) : base(view) { }

        protected override object Convert(TableCellLayout cellLayout, GridColumnEx column)
        {
            if (cellLayout != null && cellLayout.BackgroundType == TableCellLayoutBackground.SetColor)
            {
                return ToBrush(cellLayout.BackgroundColor);
            }
            if (column.ColumnLayout != null)
            {
                return ToBrush(column.ColumnLayout.BackgroundColorVisible);
            }
            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Cell text colour of the matching conditional format.
    /// </summary>
    public class CellForegroundColourConverter : CellLayoutConverterBase
    {
        public CellForegroundColourConverter(ResultView view) : base(view) { }

        protected override object Convert(TableCellLayout cellLayout, GridColumnEx column) =>
            cellLayout != null ? ToBrush(cellLayout.ForegroundColor) : DependencyProperty.UnsetValue;
    }

    /// <summary>
    /// Bold cell text when the matching conditional format says so.
    /// </summary>
    public class CellFontWeightConverter : CellLayoutConverterBase
    {
        public CellFontWeightConverter(ResultView view) : base(view) { }

        protected override object Convert(TableCellLayout cellLayout, GridColumnEx column) =>
            cellLayout != null && cellLayout.IsBoldFont ? FontWeights.Bold : FontWeights.Normal;
    }

    /// <summary>
    /// Italic cell text when the matching conditional format says so.
    /// </summary>
    public class CellFontStyleConverter : CellLayoutConverterBase
    {
        public CellFontStyleConverter(ResultView view) : base(view) { }

        protected override object Convert(TableCellLayout cellLayout, GridColumnEx column) =>
            cellLayout != null && cellLayout.IsItalicFont ? FontStyles.Italic : FontStyles.Normal;
    }
}
