/*
 * Exports a chart data container to a CSV file. It creates the file at the given path and passes
 * the stream, options, progress and cancellation token to CsvWriter; the async variant runs the
 * same export on the thread pool.
 */
using lanvaRix.Data;
using lanvaRix.Engine.Import;

namespace lanvaRix.Engine;

/// <summary>Exportiert einen <see cref="ChartDataContainer"/> als CSV-Datei.</summary>
public static class CsvDataExporter {
    public static void Export(
        ChartDataContainer container,
        string             filePath,
        CsvImportOptions   options,
        IProgress<int>?    progress = null,
        CancellationToken  ct       = default) {
        using FileStream stream = File.Create(filePath);
        // File.Create overwrites any existing file. The stream is disposed when Write returns or
        // throws.
        lanvaRix.Engine.Import.CsvWriter.Write(container, stream, options, progress, ct);
    }

    /// <summary>
    /// The token also goes to Task.Run, so if it is cancelled before the task starts, the task is
    /// cancelled and the file is never created.
    /// </summary>
    public static Task ExportAsync(
        ChartDataContainer container,
        string             filePath,
        CsvImportOptions   options,
        IProgress<int>?    progress = null,
        CancellationToken  ct       = default) =>
        Task.Run(() => Export(container, filePath, options, progress, ct), ct);
}
