/*
 * Keeps an ordered list of named data series for a chart and finds each one by name with a linear,
 * case-sensitive scan. Only AddSeries keeps the names unique, and every lookup returns the first
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace lanvaRix.Data
{
    public class ChartDataContainer
    {
        private readonly List<IDataSeries> _series = new();

        public int SeriesCount => _series.Count;

        /// <summary>
        /// Series may differ in length, so the row count is that of the longest one: series of 3
        /// and 5 values give 5, and no series at all gives 0.
        /// </summary>
        public int RowCount =>
            _series.Count == 0 ? 0 :
            _series.Max(s => s.Count);

        public IReadOnlyList<string> SeriesNames =>
            _series.Select(s => s.Name).ToList();

        public void AddSeries(IDataSeries series)
        {
            if (_series.Any(s => s.Name == series.Name))
                throw new ArgumentException(
                    $"Eine Serie mit dem Namen '{series.Name}' existiert bereits.");

            _series.Add(series);
        }

        public bool ContainsSeries(string name) =>
            _series.Any(s => s.Name == name);

        public IDataSeries GetSeries(string name) =>
            _series.FirstOrDefault(s => s.Name == name)
                ?? throw new KeyNotFoundException($"Serie '{name}' nicht gefunden.");

        /// <summary>
        /// An unknown name throws KeyNotFoundException from the untyped lookup, while a stored
        /// series of another element type throws InvalidCastException.
        /// </summary>
        public DataSeries<T> GetSeries<T>(string name) =>
            GetSeries(name) as DataSeries<T>
                ?? throw new InvalidCastException(
                    $"Serie '{name}' ist nicht vom Typ DataSeries<{typeof(T).Name}>.");

        public bool TryGetSeries(string name, out IDataSeries? series)
        {
            series = _series.FirstOrDefault(s => s.Name == name);
            return series is not null;
        }

        public bool RemoveSeries(string name)
        {
            var series = _series.FirstOrDefault(s => s.Name == name);
            // An unknown name returns false and leaves the list unchanged.
            return series is not null && _series.Remove(series);
        }

        public IReadOnlyList<IDataSeries> GetAllSeries() =>
            _series.AsReadOnly();

        public void Clear() => _series.Clear();
    }
}
