/*
 * Rows are read through a column connector that is asked, in the constructor, for exactly the
 * visible column names in layout order. Index i of each row, of the type array and of the header
 * array therefore refers to the same entry of _columnLayouts. Unless native values are wanted,
 * formatted columns are turned into text, and GetColumnDataTypes reports string for them to match.
 * Reading starts in the constructor and ends in Dispose.
 */
using System.Globalization;
using ApplicationLogic.DatabaseWrapper.TableUtility;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Helper;
using ApplicationLogic.Tree;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Reads a table result as it is shown: only the visible columns of its effective layout, in layout order,
    /// headed by their display names. Records come one after the other from GetNextRecord.
    /// </summary>
    public sealed class LayoutedTableReader : IDisposable
    {
        private readonly ColumnConnector _connector;
        private readonly List<ColumnLayoutDataObject> _columnLayouts;
        private readonly bool _nativeValues;
        private readonly int _rowCount;
        private bool _disposed;

        /// <param name="node">node holding the result</param>
        /// <param name="tblRes">table result</param>
        /// <param name="nativeValues">true: values as stored; false: dates and numbers of columns with a data format are
        /// given as text in that format</param>
        public LayoutedTableReader(AppNodeHandler node, TableReferenceResult tblRes, bool nativeValues = false)
        {
            _nativeValues = nativeValues;
            TableLayoutDataObject layout = LayoutHelper.GetEffectiveTableLayout(node, tblRes);
            // Hidden columns are dropped here, so they are neither read from the table nor counted
            // by ColumnCount.
            _columnLayouts = layout.ColumnLayouts.Where(c => !c.Hidden).ToList();

            Project project = tblRes.Project ?? node?.Project;
            Table table = project.Database.GetTable(tblRes.TableName);
            // Row count of the whole table, taken once here and not updated while reading.
            _rowCount = table.GetRowCount();
            _connector = table.GetColumnConnector(_columnLayouts.Select(c => c.ColumnName).ToList());
            _connector.StartReading();
        }

        public int ColumnCount()
        {
            return _columnLayouts.Count;
        }

        public int RowCount()
        {
            return _rowCount;
        }

        public string[] GetHeaders()
        {
            return _columnLayouts.Select(c => c.ColumnDisplayName).ToArray();
        }

        public Type[] GetColumnDataTypes()
        {
            if (_nativeValues)
            {
                return _connector.GetColumnDataTypes();
            }
            // Only columns whose values GetNextRecord turns into text are reported as string, so
            // callers see the type the values will really have.
            Type[] types = _connector.GetColumnDataTypes();
            for (int i = 0; i < types.Length; i++)
            {
                if (HasFormat(i, types[i]))
                {
                    types[i] = typeof(string);
                }
            }
            return types;
        }

        public object[] GetNextRecord()
        {
            object[] row = _connector.GetNextRow();
            if (!_nativeValues && row != null)
            {
                for (int i = 0; i < row.Length && i < _columnLayouts.Count; i++)
                {
                    string format = _columnLayouts[i].DataFormat;
                    if (string.IsNullOrWhiteSpace(format))
                    {
                        continue;
                    }
                    // Nulls and strings are left as they are; for example, a decimal 1234.5 with
                    // format "N2" under culture en-US becomes "1,234.50".
                    if (row[i] is IFormattable formattable && row[i] is not string)
                    {
                        row[i] = formattable.ToString(format, CultureInfo.CurrentCulture);
                    }
                }
            }
            return row;
        }

        private bool HasFormat(int index, Type type)
        {
            // Nullable types are unwrapped, so a column of int? with a data format also reports
            // string.
            return index < _columnLayouts.Count && !string.IsNullOrWhiteSpace(_columnLayouts[index].DataFormat)
                && type != typeof(string) && typeof(IFormattable).IsAssignableFrom(Nullable.GetUnderlyingType(type) ?? type);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            // The flag is set before FinishReading, so a second Dispose returns at once.
            _disposed = true;
            _connector.FinishReading();
        }
    }
}
