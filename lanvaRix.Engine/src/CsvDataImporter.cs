using System.Globalization;
using System.Text;
using lanvaRix.Data;
using lanvaRix.Engine.Import;

namespace lanvaRix.Engine;

/// <summary>
/// Reads CSV files into a <see cref="ChartDataContainer"/>, turning every column into a typed
/// <see cref="IDataSeries"/>. Reading is streaming (<see cref="CsvReader"/>); only the bounded
/// preview and type-detection passes may grow memory (≤ <see cref="MaxDetectionRows"/> rows).
/// </summary>
public static class CsvDataImporter
{
    /// <summary>
    /// Caps both the detection pass and the memory it may use; a column that is still undecided
    /// after this many rows keeps whatever type the detector has settled on so far.
    /// </summary>
    private const int MaxDetectionRows = 10_000;

    /// <summary>
    /// Dates are always parsed with InvariantCulture against exactly these patterns, whatever
    /// options.Culture says. A value matching none of them becomes default(DateTime) instead of
    /// failing the import.
    /// </summary>
    private static readonly string[] DateFormats =
    [
        "dd.MM.yyyy",
        "dd.MM.yyyy HH:mm:ss",
        "dd.MM.yyyy HH:mm",
        "yyyy-MM-dd",
        "yyyy-MM-ddTHH:mm:ss",
        "M/d/yyyy",
        "M/d/yyyy h:mm:ss tt",
    ];

    /// <summary>
    /// Reads the header (when <paramref name="options"/>.HasHeaderRow) and the first
    /// <paramref name="maxRows"/> data rows as raw strings. Column names are deduplicated.
    /// When there is no header row, generic names (<c>Spalte {i}</c>) are returned for as many
    /// columns as the first data row has.
    /// </summary>
    public static (string[] ColumnNames, string[][] Rows) ReadPreview(string filePath, CsvImportOptions options, int maxRows = 20)
    {
        using var reader = OpenReader(filePath, options);

        string[]? columnNames = null;
        if (options.HasHeaderRow)
        {
            var header = reader.ReadHeader();
            if (header is not null)
            {
                columnNames = DeduplicateHeaders(header);
            }
        }

        var rows = new List<string[]>();
        // Both the EndOfStream check and the null check are needed: the reader can still return
        // null at the end even when EndOfStream was false.
        for (var i = 0; i < maxRows && !reader.EndOfStream; i++)
        {
            var row = reader.ReadNextRow();
            if (row is null)
            {
                break;
            }

            // With no header, or an empty header file, names come from the first data row's width.
            // Later rows that are wider or narrower do not change the column count.
            if (columnNames is null)
            {
                columnNames = Enumerable.Range(1, row.Length).Select(j => $"Spalte {j}").ToArray();
            }

            // The reader hands back a shared row buffer, so each preview row is copied.
            rows.Add((string[])row.Clone());
        }

        // Empty file: the result is zero names and zero rows, never null.
        columnNames ??= [];
        return (columnNames, [.. rows]);
    }

    /// <summary>
    /// Reads up to 10,000 data rows with a <see cref="ColumnTypeDetector"/> and returns the
    /// column names plus the detected type per column.
    /// </summary>
    public static (string[] ColumnNames, SeriesDataType[] ColumnTypes) DetectTypes(string filePath, CsvImportOptions options)
    {
        using var reader = OpenReader(filePath, options);

        string[] columnNames;
        ColumnTypeDetector detector;

        if (options.HasHeaderRow)
        {
            var header = reader.ReadHeader();
            if (header is null || header.Count == 0)
            {
                return ([], []);
            }

            columnNames = DeduplicateHeaders(header);
            detector = new ColumnTypeDetector(columnNames.Length, options.Culture);
        }
        else
        {
            // Without a header the first row is both the source of the column count and a data
            // sample, so it is fed to the detector before the loop.
            var firstRow = reader.ReadNextRow();
            if (firstRow is null)
            {
                return ([], []);
            }

            columnNames = Enumerable.Range(1, firstRow.Length).Select(i => $"Spalte {i}").ToArray();
            detector = new ColumnTypeDetector(columnNames.Length, options.Culture);
            detector.Feed(firstRow);
        }

        // Stops early once every column has a settled type. The first row fed above is not
        // counted, so up to MaxDetectionRows + 1 rows can be sampled.
        for (var i = 0; !reader.EndOfStream && i < MaxDetectionRows && !detector.IsAllFinished; i++)
        {
            var row = reader.ReadNextRow();
            if (row is null)
            {
                break;
            }

            detector.Feed(row);
        }

        var types = new SeriesDataType[columnNames.Length];
        for (var i = 0; i < columnNames.Length; i++)
        {
            types[i] = detector.GetDetectedType(i);
        }

        return (columnNames, types);
    }

    /// <summary>
    /// Streams the whole file and builds a <see cref="ChartDataContainer"/>. This method only reads
    /// <paramref name="filePath"/>.
    /// </summary>
    public static ChartDataContainer Import(string filePath, CsvImportOptions options, string[] columnNames, SeriesDataType[] columnTypes)
        => ImportCore(filePath, options, columnNames, columnTypes, progress: null, ct: CancellationToken.None);

    /// <summary>
    /// Same as <see cref="Import"/> but runs on a background thread. Reports progress from 0 to 100
    /// and stops with <see cref="OperationCanceledException"/> when <paramref name="ct"/> is cancelled.
    /// </summary>
    public static Task<ChartDataContainer> ImportAsync(string filePath, CsvImportOptions options, string[] columnNames,
        SeriesDataType[] columnTypes, IProgress<int>? progress = null, CancellationToken ct = default)
        => Task.Run(() => ImportCore(filePath, options, columnNames, columnTypes, progress, ct), ct);

    private static ChartDataContainer ImportCore(string filePath, CsvImportOptions options, string[] columnNames,
        SeriesDataType[] columnTypes, IProgress<int>? progress, CancellationToken ct)
    {
        using var reader = OpenReader(filePath, options);

        if (options.HasHeaderRow)
        {
            // The header is read and discarded so it never becomes data. This only stays right if
            // options.HasHeaderRow is the same value that was used for DetectTypes.
            reader.ReadHeader(); // Skip/consume header; columnNames already provided by the caller.
        }

        // If the name and type arrays differ in length, the extra entries are ignored. For
        // example, 5 names and 4 types give 4 series.
        var count = Math.Min(columnNames.Length, columnTypes.Length);
        var series = new IDataSeries[count];
        for (var i = 0; i < count; i++)
            series[i] = CreateSeries(columnNames[i], columnTypes[i]);

        // The length is clamped to at least 1 so an empty stream cannot cause a divide by zero in
        // the percent calculation.
        var streamLength = Math.Max(reader.StreamLength, 1L);
        var lastReportedPercent = -1;

        while (!reader.EndOfStream)
        {
            // Cancellation is checked once per row, so a very long row delays the stop until it
            // has been read.
            ct.ThrowIfCancellationRequested();

            var row = reader.ReadNextRow();
            if (row is null)
            {
                break;
            }

            for (var i = 0; i < count; i++)
            {
                // Short rows yield null for the missing cells. Each series therefore still gets
                // exactly one value per row, and all series stay the same length.
                var raw = i < row.Length ? row[i] : null;
                AppendValue(series[i], columnTypes[i], raw, options.Culture);
            }

            // Progress is based on bytes, not rows. For example, position 512 of 2048 gives 25.
            // The report fires only when the integer percent changes, which means at most about
            // 101 calls.
            var percent = (int)(reader.StreamPosition * 100L / streamLength);
            if (percent != lastReportedPercent)
            {
                progress?.Report(percent);
                lastReportedPercent = percent;
            }
        }

        // A final 100 is always reported, even if the byte-based percent never reached it, for
        // example after a break on a null row.
        progress?.Report(100);

        var container = new ChartDataContainer();
        foreach (var series1 in series)
        {
            container.AddSeries(series1);
        }
        return container;
    }

    private static CsvReader OpenReader(string filePath, CsvImportOptions options)
        => new(filePath, options.Delimiter, options.Encoding, options.TextQualifier);

    /// <summary>
    /// Makes all header names non-empty and unique (appends <c>_2</c>, <c>_3</c>, ... as needed).
    /// </summary>
    private static string[] DeduplicateHeaders(IReadOnlyList<string> raw)
    {
        var result = new string[raw.Count];
        var seen = new HashSet<string>(StringComparer.Ordinal);

        for (var i = 0; i < raw.Count; i++)
        {
            // Blank names become "COL" before deduplication, so several blank headers come out as
            // COL, COL_2, COL_3.
            var basename = string.IsNullOrWhiteSpace(raw[i]) ? "COL" : raw[i];

            if (seen.Add(basename))
            {
                result[i] = basename;
                continue;
            }

            // The suffix keeps counting until it finds a free name. For example, headers "A",
            // "A_2", "A" give A, A_2, A_3, because A_2 is already taken.
            var suffix = 2;
            string candidate;
            do {
                candidate = $"{basename}_{suffix++}";
            } while (!seen.Add(candidate));

            result[i] = candidate;
        }

        return result;
    }

    /// <summary>
    /// Any type not listed here, including String, falls back to a string series. AppendValue's
    /// default branch must match this choice or its cast fails.
    /// </summary>
    private static IDataSeries CreateSeries(string name, SeriesDataType type) => type switch
    {
        SeriesDataType.DateTime => new DataSeries<DateTime>(name),
        SeriesDataType.Int or SeriesDataType.Long => new DataSeries<long>(name),
        SeriesDataType.Decimal => new DataSeries<decimal>(name),
        _ => new DataSeries<string>(name),
    };

    /// <summary>
    /// Parses <paramref name="raw"/> per the series type and appends it.
    /// - Date: <see cref="DateFormats"/> via InvariantCulture, else <c>default(DateTime)</c>.
    /// - Int: <c>long.TryParse(..., NumberStyles.Integer, culture)</c>, else 0.
    /// - Decimal: <c>decimal.TryParse(..., NumberStyles.Number, culture)</c>, else 0.
    /// - String: verbatim.
    /// </summary>
    private static void AppendValue(IDataSeries series, SeriesDataType type, string? raw, CultureInfo culture)
    {
        switch (type)
        {
            case SeriesDataType.DateTime:
                // An unparseable or blank cell becomes DateTime.MinValue (default) rather than
                // being skipped, so row alignment across series is preserved.
                DateTime parsedDate = string.IsNullOrWhiteSpace(raw)
                    || !DateTime.TryParseExact(raw, DateFormats, CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out var dateValue)
                    ? default
                    : dateValue;
                var dateSeries = (DataSeries<DateTime>)series;
                dateSeries.Add(parsedDate);
                break;

            case SeriesDataType.Int:
            case SeriesDataType.Long:
                // Int and Decimal cells that are blank or fail to parse become 0, which cannot be
                // told apart from a real zero.
                long intValue = !string.IsNullOrWhiteSpace(raw)
                    && long.TryParse(raw, NumberStyles.Integer, culture, out var parsedInt)
                    ? parsedInt
                    : 0L;
                var intSeries = (DataSeries<long>)series;
                intSeries.Add(intValue);
                break;

            case SeriesDataType.Decimal:
                decimal decValue = !string.IsNullOrWhiteSpace(raw)
                    && decimal.TryParse(raw, NumberStyles.Number, culture, out var parsedDec)
                    ? parsedDec
                    : 0m;
                var decSeries = (DataSeries<decimal>)series;
                decSeries.Add(decValue);
                break;

            default: // SeriesDataType.String
                var stringSeries = (DataSeries<string>)series;
                // raw may be null for cells missing from a short row; the null is stored as is.
                stringSeries.Add(raw);
                break;
        }
    }
}
