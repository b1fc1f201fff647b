using System.Collections.Generic;

namespace lanvaRix.Data
{
    public enum SeriesDataType
    {
        String,
        Int,
        Long,
        Decimal,
        Float,
        DateTime,
        Bool,

        // Categories for the series a chart template requires (ChartEngine.GetRequiredSeries)
        Any,
        NumberInteger,
        NumberFloatingPoint,
        DateAndTime,
        DateOnly,
        TimeOnly,
        TimeSpan
    }

    /// <summary>
    /// Lets one container hold columns of different element types.
    /// </summary>
    public interface IDataSeries
    {
        string Name { get; }
        SeriesDataType DataType { get; }
        int Count { get; }

        // Nicht-generische Sicht auf die Werte
        IReadOnlyList<object> ValuesAsObjects { get; }

        /// <summary>
        /// DataSeries returns "" for an out-of-range index.
        /// </summary>
        string GetValueString(int index); 
        void Add(object value);
    }
}
