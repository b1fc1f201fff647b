/*
 * Stores a typed, growable column of values and exposes it both typed and, through IDataSeries, as
 * boxed objects. The constructor fixes the type tag from T, the Add overloads append values, and
 * the boxed view wraps the same list, so it shows later additions without copying.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace lanvaRix.Data
{
    public class DataSeries<T> : IDataSeries
    {
        private readonly List<T> _values = new();

        /// <summary>
        /// Only the seven listed exact types are accepted; any other T, including nullable forms
        /// such as int?, throws NotSupportedException.
        /// </summary>
        public DataSeries(string name)
        {
            Name = name;

            var type = typeof(T);
            DataType = type switch
            {
                var t when t == typeof(string)   => SeriesDataType.String,
                var t when t == typeof(int)      => SeriesDataType.Int,
                var t when t == typeof(long)     => SeriesDataType.Long,
                var t when t == typeof(decimal)  => SeriesDataType.Decimal,
                var t when t == typeof(float)    => SeriesDataType.Float,
                var t when t == typeof(DateTime) => SeriesDataType.DateTime,
                var t when t == typeof(bool)     => SeriesDataType.Bool,
                _ => throw new NotSupportedException($"Datentyp {typeof(T).Name} wird nicht unterstützt.")
            };
        }

        public DataSeries(string name, IEnumerable<T> values) : this(name)
        {
            _values.AddRange(values);
        }

        public string Name { get; }

        public SeriesDataType DataType { get; }

        public int Count => _values.Count;

        public IReadOnlyList<T> Values => _values.AsReadOnly();

        // Einziges Memory-Overhead: eine BoxedList-Instanz die IReadOnlyList<object> implementiert
        IReadOnlyList<object> IDataSeries.ValuesAsObjects =>
            _boxedList ??= new BoxedList(_values);

        /// <summary>
        /// Created on the first read of ValuesAsObjects and reused after that.
        /// </summary>
        private BoxedList? _boxedList;

        /// <summary>
        /// Each indexer or enumerator access boxes value-type elements anew.
        /// </summary>
        private sealed class BoxedList : IReadOnlyList<object>
        {
            private readonly List<T> _inner;

            public BoxedList(List<T> inner) => _inner = inner;

            // Indexer direkt auf IReadOnlyList delegieren — kein IEnumerable nötig
            public object this[int i] => _inner[i];
            public int Count => _inner.Count;

            // GetEnumerator wird von foreach genutzt — hier ist IEnumerable<object> korrekt
            public IEnumerator<object> GetEnumerator() =>
                _inner.Cast<object>().GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() =>
                GetEnumerator();
        }
        public string GetValueString(int index)
        {
            // The unsigned cast folds negative indexes into the same check: -1 becomes
            // uint.MaxValue, so any out-of-range index returns an empty string instead of
            // throwing.
            if ((uint)index >= (uint)_values.Count)
                return "";
            T? value = _values[index];
            // A stored null yields null rather than an empty string.
            return value is null ? null! : value.ToString()!;
        }
        public void Add(T value)
        {
            _values.Add(value);
        }

        public void AddNull()
        {
            _values.Add(default!);
        }

        public void Add(object value)
        {
            // Both null and DBNull store default(T), which is null for string but 0 or false for
            // value types, so in an int series a missing value reads back as 0.
            if (value is null or DBNull)
            {
                _values.Add(default!);
                return;
            }

            // No conversion is tried, so a boxed int added to a long series throws
            // ArgumentException.
            if (value is T typed)
            {
                _values.Add(typed);
                return;
            }

            throw new ArgumentException(
                $"Wert vom Typ '{value.GetType().Name}' kann nicht in eine Serie vom Typ '{typeof(T).Name}' eingefügt werden.");
        }

        public void AddRange(IEnumerable<T> values)
        {
            _values.AddRange(values);
        }

        public void Clear()
        {
            _values.Clear();
        }
    }
}
