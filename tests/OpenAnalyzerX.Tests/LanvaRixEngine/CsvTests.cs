/*
 * Checks the CSV reader and writer against a small semicolon-separated file in German format. The
 * tests cover preview reading with and without a header, type detection followed by import into
 * typed series with progress and cancellation, and export back to text. Each test writes its input
 * into its own TempDir, which is deleted when the test ends. The import test hands the names and
 * types from DetectTypes unchanged to ImportAsync, so it checks both steps together.
 */
using System.Globalization;
using lanvaRix.Data;
using lanvaRix.Engine;
using Xunit;

namespace OpenAnalyzerX.Tests.LanvaRixEngine;

public class CsvTests
{
    /// <summary>
    /// With German culture, ',' is the decimal sign and '.' groups thousands, so '1.250,50' is
    /// expected to read as 1250.50, and dates come as dd.MM.yyyy.
    /// </summary>
    private static readonly CsvImportOptions German = new() { Culture = CultureInfo.GetCultureInfo("de-DE") };

    /// <summary>
    /// Three data rows under a header: the last field of the second row is quoted because it holds
    /// the separator, 29.02.2024 is a leap day, and the amounts mix grouping, a minus sign and a
    /// plain integer.
    /// </summary>
    private const string Bookings =
        "Datum;Beleg;Betrag;Text\n" +
        "31.01.2024;1001;1.250,50;Miete\n" +
        "29.02.2024;1002;-80,25;\"Porto; Briefe\"\n" +
        "15.03.2024;1003;99;Bank\n";

    [Fact]
    public void ReadPreview_KeepsEachRow()
    {
        using var dir = new TempDir();
        var file = dir.Write("buchungen.csv", Bookings);

        // maxRows: 2 counts data rows only, so the header is read and rows holds the 1001 and 1002
        // lines.
        var (names, rows) = CsvDataImporter.ReadPreview(file, German, maxRows: 2);

        Assert.Equal(new[] { "Datum", "Beleg", "Betrag", "Text" }, names);
        Assert.Equal(2, rows.Length);
        Assert.Equal("1001", rows[0][1]);
        // The quotes are removed and the semicolon inside them stays in the field instead of
        // splitting it.
        Assert.Equal("Porto; Briefe", rows[1][3]);
    }

    [Fact]
    public void ReadPreview_WithoutHeader_NamesColumns()
    {
        using var dir = new TempDir();
        var file = dir.Write("ohne.csv", "a;1\nb;2\n");

        // With HasHeaderRow false, both lines are data, so the columns get generated numbered
        // names.
        var (names, rows) = CsvDataImporter.ReadPreview(file, new CsvImportOptions { HasHeaderRow = false });

        Assert.Equal(new[] { "Spalte 1", "Spalte 2" }, names);
        Assert.Equal(new[] { "a", "b" }, rows.Select(r => r[0]));
    }

    [Fact]
    public async Task Import_DetectedTypes()
    {
        using var dir = new TempDir();
        var file = dir.Write("buchungen.csv", Bookings);
        var (names, types) = CsvDataImporter.DetectTypes(file, German);
        var progress = new List<int>();

        // SyncProgress adds each report on the reporting thread, whereas Progress<T> posts to a
        // captured context, so the list is complete when the await returns.
        var data = await CsvDataImporter.ImportAsync(file, German, names, types, new SyncProgress(progress));

        Assert.Equal(3, data.RowCount);
        Assert.Equal(new DateTime(2024, 2, 29), data.GetSeries<DateTime>("Datum").Values[1]);
        Assert.Equal(new[] { 1001L, 1002L, 1003L }, data.GetSeries<long>("Beleg").Values);
        Assert.Equal(new[] { 1250.50m, -80.25m, 99m }, data.GetSeries<decimal>("Betrag").Values);
        Assert.Equal("Porto; Briefe", data.GetSeries<string>("Text").Values[1]);
        // Only the last report is checked; it must reach 100 whatever came before.
        Assert.Equal(100, progress[^1]);
    }

    [Fact]
    public void Import_CancelledStops()
    {
        using var dir = new TempDir();
        var file = dir.Write("buchungen.csv", Bookings);

        // The token is already cancelled; ThrowsAny also accepts TaskCanceledException, which
        // derives from OperationCanceledException, and GetResult rethrows it synchronously.
        Assert.ThrowsAny<OperationCanceledException>(() => CsvDataImporter.ImportAsync(file, German,
            ["Datum"], [SeriesDataType.DateTime], ct: new CancellationToken(true)).GetAwaiter().GetResult());
    }

    [Fact]
    public void Export_WritesHeaderRowsAndQuotes()
    {
        using var dir = new TempDir();
        var file = dir.File("export.csv");
        var data = new ChartDataContainer();
        data.AddSeries(new DataSeries<DateTime>("Datum", [new DateTime(2024, 1, 31, 8, 30, 0)]));
        data.AddSeries(new DataSeries<long>("Beleg", [1001L]));
        data.AddSeries(new DataSeries<decimal>("Betrag", [1250.5m]));
        data.AddSeries(new DataSeries<string>("Text", ["Porto; Briefe"]));

        CsvDataExporter.Export(data, file, German);

        // The date is written with its time in German form, the decimal with a comma and no
        // grouping, and the text is quoted because it contains ';'.
        Assert.Equal(new[] { "Datum;Beleg;Betrag;Text", "31.01.2024 08:30:00;1001;1250,5;\"Porto; Briefe\"" },
            File.ReadAllLines(file));
    }

    /// <summary>
    /// Records every reported value in order, directly in the caller's list.
    /// </summary>
    private sealed class SyncProgress(List<int> values) : IProgress<int>
    {
        public void Report(int value) => values.Add(value);
    }
}
