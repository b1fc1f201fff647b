/*
 * Converts chart templates to and from JSON text. Serialize wraps the template's JSON in an
 * envelope object with a "$type" marker and a "template" property. Deserialize unwraps that
 * envelope when the marker matches, and otherwise treats the whole text as a bare template. The
 * stream overload reads all the text and hands it to the string overload.
 */
using lanvaRix.Template;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace lanvaRix.Engine;

internal static class ChartTemplateSerializer {
    private static readonly JsonSerializerOptions WriteOpts = new() { WriteIndented = true };
    private      const  string                    TypeMarker = "dorvitecChartTemplate";

    /// <summary>Unterstützt sowohl das neue Marker-Format als auch das alte rohe JSON.</summary>
    internal static ChartTemplate Deserialize(string json) {
        using JsonDocument doc = JsonDocument.Parse(json);

        // Only a "$type" equal to the marker selects the envelope. A missing "$type", or one with
        // any other value, falls back to deserializing the whole input.
        string innerJson = doc.RootElement.TryGetProperty("$type", out JsonElement typeEl)
                           && typeEl.GetString() == TypeMarker
            ? doc.RootElement.GetProperty("template").GetRawText()   // neues Format
            :  json;                                                 // altes Format

        return JsonSerializer.Deserialize<ChartTemplate>(innerJson)
               ?? throw new InvalidDataException("ChartTemplate konnte nicht deserialisiert werden.");
    }

    internal static ChartTemplate Deserialize(Stream stream) {
        // Because BOM detection is on, a byte order mark overrides UTF-8. leaveOpen keeps the
        // caller's stream open after reading.
        using var reader = new StreamReader(stream, Encoding.UTF8, true, leaveOpen: true);
        return Deserialize(reader.ReadToEnd());
    }

    internal static string Serialize(ChartTemplate template) {
        JsonNode tmplNode = JsonSerializer.SerializeToNode(template, WriteOpts)!;
        var      root     = new JsonObject { ["$type"] = TypeMarker, ["template"] = tmplNode };
        return root.ToJsonString(WriteOpts);
    }
}
