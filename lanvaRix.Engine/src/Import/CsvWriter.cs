/*
 * Serializes a container's series as CSV: a header row of series names, then one row per index up
 * to RowCount, with each cell formatted by its series' data type. Write builds each row and
 * WriteRow joins the cells with the delimiter, while WriteField quotes a cell only when it holds
 * the delimiter, the qualifier or a line break. Series shorter than RowCount yield empty cells
 * past their end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using lanvaRix.Data;

namespace lanvaRix.Engine.Import;

/// <summary>
/// Writes a <see cref="ChartDataContainer"/> to a CSV stream.
/// Column order: series in the order returned by the container.
/// </summary>
internal static class CsvWriter
{
    private const string DateTimeFormat = "dd.MM.yyyy HH:mm:ss";

    public static void Write(ChartDataContainer container, Stream stream, CsvImportOptions options,
                             IProgress<int>? progress = null, CancellationToken ct = default)
    {
        // leaveOpen keeps the caller's stream open after the writer is disposed and flushed, so
        // the caller still owns the stream.
        using var writer = new StreamWriter(stream, options.Encoding, bufferSize: -1, leaveOpen: true);

        var series   = container.GetAllSeries();
        int rowCount = container.RowCount;
        // Clamped to 1 so the percentage formula never divides by zero when the container has no
        // rows.
        int progressDenominator = Math.Max(rowCount, 1);
        int lastReported = -1;

        // Header
        WriteRow(writer, series.Select(s => s.Name), options.Delimiter, options.TextQualifier);

        // Data rows
        for (int row = 0; row < rowCount; row++)
        {
            ct.ThrowIfCancellationRequested();

            int r = row;
            WriteRow(writer,
                     series.Select(s => FormatValue(r < s.ValuesAsObjects.Count
                         ? s.ValuesAsObjects[r] : null, s.DataType, options.Culture)),
                     options.Delimiter, options.TextQualifier);

            // Whole percent after this row; with 3 rows this reports 33, 66 and 100, and the check
            // below skips repeats when rows outnumber percents.
            int pct = (row + 1) * 100 / progressDenominator;
            if (pct != lastReported) { progress?.Report(pct); lastReported = pct; }
        }
    }

    private static void WriteRow(StreamWriter writer,
                                 IEnumerable<string> fields,
                                 char delimiter,
                                 char qualifier)
    {
        bool first = true;
        foreach (string field in fields)
        {
            if (!first) writer.Write(delimiter);
            WriteField(writer, field, delimiter, qualifier);
            first = false;
        }
        writer.WriteLine();
    }

    private static void WriteField(StreamWriter writer,
                                   string value,
                                   char delimiter,
                                   char qualifier)
    {
        // A '\0' qualifier turns quoting off, so a value holding the delimiter is written
        // unquoted.
        bool needsQuoting = qualifier != '\0' &&
                            (value.Contains(delimiter) ||
                             value.Contains(qualifier) ||
                             value.Contains('\n') ||
                             value.Contains('\r'));
        if (needsQuoting)
        {
            writer.Write(qualifier);
            // Doubles embedded qualifiers, so a"b is written as "a""b", the doubled form that
            // CsvReader.Split treats as an escape.
            writer.Write(value.Replace(qualifier.ToString(), new string(qualifier, 2)));
            writer.Write(qualifier);
        }
        else
        {
            writer.Write(value);
        }
    }

    /// <summary>
    /// DateTime uses the same pattern as one of ColumnTypeDetector's formats; Decimal and Float
    /// follow the options culture, so their separators may force quoting.
    /// </summary>
    private static string FormatValue(object? value, SeriesDataType type, CultureInfo culture) =>
        value == null ? "" : type switch
        {
            SeriesDataType.DateTime => ((DateTime)value).ToString(DateTimeFormat, CultureInfo.InvariantCulture),
            SeriesDataType.Long     => ((long)value).ToString(CultureInfo.InvariantCulture),
            SeriesDataType.Int  => ((int)value).ToString(CultureInfo.InvariantCulture),
            SeriesDataType.Decimal  => ((decimal)value).ToString(culture),
            SeriesDataType.Float    => ((float)value).ToString(culture),
            SeriesDataType.Bool  => ((bool)value).ToString(CultureInfo.InvariantCulture),
            _                       => (value.ToString() ?? "")
        };
}
