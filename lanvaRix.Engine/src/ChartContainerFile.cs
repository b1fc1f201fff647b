/*
 * Packs a chart template, its data and a small manifest into one ZIP archive, and reads such
 * archives back into an immutable object. Create stamps the current UTC time, and Save writes
 * manifest.json, then template.hfpctp, then data.json through SaveToZip, each as UTF-8 text. Load
 * parses the manifest for the renderer name and timestamp. It then picks template.hfpctp, or
 * template.json when that entry is absent, and hands the template and data entry streams to
 * ChartTemplateSerializer and ChartDataSerializer. Both Save and Load leave a caller-supplied
 * stream open; only the FileStream opened for a path is closed here.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using lanvaRix.Data;
using lanvaRix.Template;
using ICSharpCode.SharpZipLib.Zip;

namespace lanvaRix.Engine;

/// <summary>
/// Versioniertes ZIP-Archiv, das Template + Daten logisch trennt, aber als
/// eine Datei bereitstellt. Ziel: Daten austauschbar lassen.
///
/// Enthaltene Einträge:
///   manifest.json   – Formatversion, Renderer, Timestamps
///   template.hfpctp – veränderliches binäres Template (neues Format, v2)
///   template.json   – Legacy-JSON-Template (nur noch lesend für Archiv-Kompatibilität)
///   data.json       – Datencontainer
/// </summary>
public sealed class ChartContainerFile
{
    private const string EntryManifest = "manifest.json";
    private const string EntryTemplate = "template.hfpctp"; // Format v2
    private const string EntryTemplateLegacy = "template.json"; // Archiv-Kompatibilität (v1)
    private const string EntryData = "data.json";
    /// <summary>
    /// Written into every manifest but not read by LoadFromZip, so an archive is accepted whatever
    /// version it carries.
    /// </summary>
    private const string FormatVersion = "1.0";

    public ChartTemplate Template { get; }
    public ChartDataContainer Data { get; }
    public string RendererName { get; }
    public DateTime CreatedAt { get; }

    private ChartContainerFile(
        ChartTemplate template,
        ChartDataContainer data,
        string rendererName,
        DateTime createdAt)
    {
        Template = template;
        Data = data;
        RendererName = rendererName;
        CreatedAt = createdAt;
    }

    public static ChartContainerFile Create(
        ChartTemplate template,
        ChartDataContainer data,
        string rendererName)
    {
        ArgumentNullException.ThrowIfNull(template);
        ArgumentNullException.ThrowIfNull(data);
        ArgumentException.ThrowIfNullOrWhiteSpace(rendererName);

        // Stamped in UTC, so the round-trip "o" format in the manifest ends with Z and Load
        // restores a UTC kind.
        return new ChartContainerFile(template, data, rendererName, DateTime.UtcNow);
    }

    public void Save(string filePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        using var fs = new FileStream(filePath,
            FileMode.Create, FileAccess.Write);
        // IsStreamOwner = false keeps the ZIP writer from closing fs; the using on fs closes the
        // file after the writer is disposed.
        using var zip = new ZipOutputStream(fs) { IsStreamOwner = false };
        SaveToZip(zip);
    }

    public void Save(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        using var zip = new ZipOutputStream(stream) { IsStreamOwner = false };
        SaveToZip(zip);
    }

    private void SaveToZip(ZipOutputStream zip)
    {
        zip.SetLevel(9); // maximale Kompression

        WriteEntry(zip, EntryManifest, BuildManifestJson());
        // Neues Format: kanonisches JSON in .hfpctp unter template.hfpctp (Format v2).
        WriteEntry(zip, EntryTemplate, ChartTemplateSerializer.Serialize(Template));
        WriteEntry(zip, EntryData, SerializeData(Data));

        // Finish writes the ZIP central directory while leaving the underlying stream open.
        zip.Finish();
    }

    public static ChartContainerFile Load(string filePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        // FileShare.ReadWrite lets other handles keep the file open for reading or writing while
        // it is loaded.
        using var fs = new FileStream(filePath,
            FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var zf = new ZipFile(fs) { IsStreamOwner = false };
        return LoadFromZip(zf);
    }

    public static ChartContainerFile Load(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        // ZipFile locates entries through the central directory at the end of the archive, so the
        // stream must support seeking.
        using var zf = new ZipFile(stream) { IsStreamOwner = false };
        return LoadFromZip(zf);
    }

    private static ChartContainerFile LoadFromZip(ZipFile zf)
    {
        // Manifest
        using var manifestDoc = JsonDocument.Parse(ReadEntry(zf, EntryManifest));
        var root = manifestDoc.RootElement;
        // A missing property makes GetProperty throw KeyNotFoundException; only an explicit JSON
        // null reaches the InvalidDataException below.
        var rendererName = root.GetProperty("rendererName").GetString()
            ?? throw new InvalidDataException("manifest.json: 'rendererName' fehlt.");
        // createdAt is optional; without it CreatedAt becomes DateTime.MinValue instead of failing
        // the load.
        var createdAt = root.TryGetProperty("createdAt", out var ca)
            ? DateTime.Parse(ca.GetString()!, CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind)
            : DateTime.MinValue;

        // Template: bevorzugt .hfpctp (Format v2), Fallback auf Legacy-JSON (Format v1).
        var templateEntryName = zf.GetEntry(EntryTemplate) is not null
            ? EntryTemplate
            : EntryTemplateLegacy;
        // If neither template entry exists, OpenEntry throws naming template.json, the fallback
        // name.
        ChartTemplate template;
        using (var tStream = OpenEntry(zf, templateEntryName))
            template = ChartTemplateSerializer.Deserialize(tStream);

        // Daten
        ChartDataContainer data;
        using (var dStream = OpenEntry(zf, EntryData))
            data = ChartDataSerializer.Deserialize(dStream);

        return new ChartContainerFile(template, data, rendererName, createdAt);
    }

    private static void WriteEntry(ZipOutputStream zip, string name, string content)
    {
        var bytes = Encoding.UTF8.GetBytes(content);
        // Size is the UTF-8 byte count, not the char count: "ä" is one char but two bytes, so
        // content.Length would misstate the entry size.
        var entry = new ZipEntry(ZipEntry.CleanName(name)) { Size = bytes.Length };
        zip.PutNextEntry(entry);
        zip.Write(bytes, 0, bytes.Length);
        zip.CloseEntry();
    }

    private static string ReadEntry(ZipFile zf, string name)
    {
        using var stream = OpenEntry(zf, name);
        // Decoded as UTF-8 to match the encoding WriteEntry uses.
        using var sr = new StreamReader(stream, Encoding.UTF8);
        return sr.ReadToEnd();
    }

    private static Stream OpenEntry(ZipFile zf, string name)
    {
        // A missing entry is reported as InvalidDataException, the same type ChartDataSerializer
        // uses for unreadable series data.
        var entry = zf.GetEntry(name)
            ?? throw new InvalidDataException(
                $"Container-Archiv enthält keinen Eintrag '{name}'.");
        return zf.GetInputStream(entry);
    }

    /// <summary>
    /// createdAt uses the "o" round-trip format, which the RoundtripKind parse in LoadFromZip reads
    /// back with its DateTimeKind intact.
    /// </summary>
    private string BuildManifestJson() => JsonSerializer.Serialize(
        new
        {
            formatVersion = FormatVersion,
            rendererName = RendererName,
            createdAt = CreatedAt.ToString("o"),
        },
        new JsonSerializerOptions { WriteIndented = true });

    // ------------------------------------------------------------------
    // Datenvertrag – implementiert in ChartDataSerializer.cs
    // ------------------------------------------------------------------

    private static string SerializeData(ChartDataContainer data)
        => ChartDataSerializer.Serialize(data);
}
