using System.Text.Json;
using System.Windows;
using lanvaRix.Data;
using lanvaRix.Template;

namespace lanvaRix.Engine;

/// <summary>
/// Process-level seam for chart rendering so the renderer engine can be swapped
/// without touching the settings UI or the storage format.
/// </summary>
public interface IChartRenderer
{
    /// <summary>
    /// Display name of the renderer for settings/about UI (e.g. "DevExpress").
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// Creates a fresh chart control.
    /// </summary>
    FrameworkElement CreateChartControl();

    /// <summary>
    /// Renders <paramref name="template"/> with <paramref name="data"/> into an existing
    /// control.
    /// </summary>
    void Render(FrameworkElement chartControl, ChartTemplate template, ChartDataContainer data,
        bool strictDataMatching = false);

    /// <summary>
    /// Deserializes <paramref name="templateJson"/> and <paramref name="dataJson"/> and calls
    /// <see cref="Render(FrameworkElement, ChartTemplate, ChartDataContainer, bool)"/>.
    /// </summary>
    void Render(FrameworkElement chartControl, string templateJson, string dataJson,
        bool strictDataMatching = false)
    {
        // Reads the engine's wrapped template format as well as plain template JSON. A JSON literal
        // null is reported as InvalidDataException, malformed JSON as JsonException.
        var template = ChartTemplateSerializer.Deserialize(templateJson);
        var data = ChartDataSerializer.Deserialize(dataJson);
        Render(chartControl, template, data, strictDataMatching);
    }

    /// <summary>
    /// Deserializes from stream and then calls
    /// <see cref="Render(FrameworkElement, ChartTemplate, ChartDataContainer, bool)"/>. Template
    /// and data each come from their own <see cref="Stream"/>.
    /// </summary>
    void Render(FrameworkElement chartControl, Stream templateStream, Stream dataStream,
        bool strictDataMatching = false)
    {
        // Both streams are read from their current position and are left open, so disposing them
        // is up to the caller.
        var template = ChartTemplateSerializer.Deserialize(templateStream);
        var data = ChartDataSerializer.Deserialize(dataStream);
        Render(chartControl, template, data, strictDataMatching);
    }

    /// <summary>
    /// Exports the current chart as PNG at <paramref name="width"/> x
    /// <paramref name="height"/> pixels.
    /// </summary>
    void ExportToPng(FrameworkElement chartControl, string filePath, int width, int height);

    /// <summary>
    /// Render error channel callers can subscribe to.
    /// </summary>
    event EventHandler<Exception>? RenderFailed;

    /// <summary>
    /// Extracts a <see cref="ChartContainerFile"/> from <paramref name="chartControl"/>.
    /// Renderers that do not support this throw <see cref="NotSupportedException"/>.
    /// </summary>
    ChartContainerFile ExtractContainerFile(FrameworkElement chartControl)
        => throw new NotSupportedException(
            $"Renderer '{DisplayName}' unterstützt keine ContainerFile-Extraktion.");
}
