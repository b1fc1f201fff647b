using System.Collections.Generic;
using System.Linq;

namespace ApplicationLogic.IOWrapper.Reader
{
    /// <summary>
    /// One data row of the JSON table file. Exposes its values both by index and by column name,
    /// with optional type conversion via <see cref="Get{T}(int)"/>.
    /// </summary>
    public sealed class JSONTableRow
    {
        private readonly object[] _values;
        private readonly IReadOnlyList<ColumnDefinition> _columns;
        private readonly Dictionary<string, int> _columnIndex;

        /// <summary>
        /// The values array is held, not copied; ToArray hands out a clone so callers cannot change
        /// this row.
        /// </summary>
        internal JSONTableRow(object[] values, IReadOnlyList<ColumnDefinition> columns, Dictionary<string, int> columnIndex)
        {
            _values = values;
            _columns = columns;
            _columnIndex = columnIndex;
        }

        /// <summary>Returns the value at the given column index (0-based).</summary>
        public object this[int index] => _values[index];

        /// <summary>Returns the value of the column identified by name.</summary>
        public object this[string columnName] => _values[ColumnIndexOf(columnName)];

        /// <summary>Number of columns in this row.</summary>
        public int ColumnCount => _values.Length;

        /// <summary>Returns the value at the given column index, cast to <typeparamref name="T"/>.</summary>
        public T Get<T>(int index) => ConvertValue<T>(_values[index]);

        /// <summary>Returns the value of the column identified by name, cast to <typeparamref name="T"/>.</summary>
        public T Get<T>(string columnName) => ConvertValue<T>(_values[ColumnIndexOf(columnName)]);

        /// <summary>Column definitions (for type resolution).</summary>
        public IReadOnlyList<ColumnDefinition> Columns => _columns;

        /// <summary>Returns a copy of the row values as an array (in column order).</summary>
        public object[] ToArray() => (object[])_values.Clone();

        /// <summary>
        /// Null yields default(T), so a null converted to a non-nullable value type returns its
        /// default, e.g. 0 for int, rather than throwing.
        /// </summary>
        private static T ConvertValue<T>(object value)
        {
            if (value == null) return default;
            if (value is T typed) return typed;
            try
            {
                // Convert.ChangeType cannot target Nullable<T>, so int? converts to int and then
                // boxes back into the nullable.
                var targetType = System.Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)System.Convert.ChangeType(value, targetType);
            }
            catch (System.Exception ex) when (ex is System.InvalidCastException or System.FormatException or System.OverflowException)
            {
                // Only conversion failures are rewrapped, keeping the original exception as inner;
                // other exceptions pass through unchanged.
                throw new System.InvalidCastException($"Cannot convert value '{value}' of type '{value.GetType().Name}' to '{typeof(T).Name}'.", ex);
            }
        }

        private int ColumnIndexOf(string name)
        {
            // Lookup follows the comparer of the supplied dictionary; an unknown name throws
            // instead of returning null.
            if (!_columnIndex.TryGetValue(name, out var index))
                throw new KeyNotFoundException($"Column '{name}' not found.");
            return index;
        }

        /// <inheritdoc />
        public override string ToString() => string.Join(" | ",
            _values.Take(_columns.Count).Select((v, i) => $"{_columns[i].Name}={v}"));
    }
}
