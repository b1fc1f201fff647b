using System.ComponentModel;
using System.Text.RegularExpressions;

namespace lanvaRix.Template.Settings;

/// <summary>Standardbenennung und -nummerierung von Datenserien.</summary>
public static class SeriesNaming
{
    /// <summary>Basisbezeichnung einer nicht benannten Serie / eines Segments / eines Rings.</summary>
    public const string BaseLabel = "Serie";

    /// <summary>Regulärer Ausdruck der Standardnamen (Basisbezeichnung oder "segment" / "ring" gefolgt von einer Zahl).</summary>
    private static readonly Regex DefaultNamePattern =
        new(@"^(" + Regex.Escape(BaseLabel) + "|segment|ring)\\s*\\d+$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>Liefert den Standardnamen für einen nullbasierten Index (Index 0 => "Serie 1").</summary>
    public static string BaseName(int zeroBasedIndex) => $"{BaseLabel} {zeroBasedIndex + 1}";

    /// <summary>Prüft ob ein Anzeigename ein Standardname ist (leer oder dem Muster einer nachnummerierten Serie entspricht).</summary>
    public static bool IsDefaultName(string displayName) =>
        string.IsNullOrWhiteSpace(displayName) || DefaultNamePattern.IsMatch(displayName.Trim());

    /// <summary>Gibt den Datenschlüssel zurück: bei referenzierten Serien den referenzierten Namen, sonst den Standard- oder Anzeigenamen.</summary>
    public static string EffectiveDataKey(SeriesTemplate series, int zeroBasedIndex)
    {
        // A referenced data series name wins even over a display name; otherwise a blank display
        // name yields the numbered default, e.g. index 2 => "Serie 3".
        return string.IsNullOrEmpty(series.DataSeriesName)
            ? string.IsNullOrWhiteSpace(series.DisplayName) ? BaseName(zeroBasedIndex) : series.DisplayName
            : series.DataSeriesName;
    }
}

/// <summary>Vorlage für eine Datenserie im Chart.</summary>
public class SeriesTemplate
{
    /// <summary>
    /// Never null: the DisplayName setter stores string.Empty for null or whitespace-only input.
    /// </summary>
    private string _displayName = string.Empty;

    /// <summary>
    /// Optional: Name der referenzierten Datenserie. Leer = eigenständige Serie.
    /// </summary>
    [Category("Daten")]
    [DisplayName("Datenserienname")]
    [Description("Name der referenzierten Datenserie im ChartDataContainer – leer lassen für eigenständige Serie")]
    public string? DataSeriesName { get; set; }

    /// <summary>
    /// Anzeigename der Serie in Legende und Tooltip. Leer = Standardbenennung ("Serie 1", "Serie 2", …).
    /// </summary>
    [Category("Allgemein")]
    [DisplayName("Anzeigename")]
    [Description("Optionaler Anzeigename der Serie in Legende und Tooltip; leer = Standardname (z. B. \"Serie 1\")")]
    public string DisplayName
    {
        // Returns the stored value unchanged, so surrounding spaces of a non-blank name are kept;
        // IsDefaultName trims before matching.
        get => _displayName;
        // Null, "" and "   " all collapse to string.Empty, so callers only need one emptiness
        // check and EffectiveDataKey falls back to the numbered default name.
        set => _displayName = string.IsNullOrWhiteSpace(value) ? string.Empty : value;
    }

    /// <summary>Serienfarbe inkl. Alpha-Kanal für Transparenz (z.B. Color.FromArgb(a, r, g, b)).</summary>
    [Category("Darstellung")]
    [DisplayName("Farbe")]
    [Description("Füll- und Linienfarbe der Serie (Alpha-Kanal für Transparenz nutzbar)")]
    public ChartColor Color { get; set; } = ChartColor.Default;

    /// <summary>Sichtbarkeit in der Legende.</summary>
    [Category("Legende")]
    [DisplayName("In Legende anzeigen")]
    public bool ShowInLegend { get; set; } = true;

    /// <summary>
    /// Overrides the chart type for this series (AxisChartTemplate only).
    /// <see cref="SeriesChartType.UseChartDefault"/> inherits the chart's DefaultSeriesType.
    /// </summary>
    [Category("Darstellung")]
    [DisplayName("Diagrammtyp")]
    [Description("Überschreibt den Diagrammtyp für diese Serie (nur für Achsen-Charts; UseChartDefault = Typ des Diagramms übernehmen)")]
    public SeriesChartType ChartType { get; set; } = SeriesChartType.UseChartDefault;

    /// <summary>
    /// Ausgeblendet – Serie wird nicht gezeichnet.
    /// </summary>
    [Category("Allgemein")]
    [DisplayName("Ausgeblendet")]
    [Description("Serie komplett aus dem Chart ausblenden")]
    public bool Hidden { get; set; }

    /// <summary>Seriennamen in der Legende um die Punktanzahl erweitern.</summary>
    [Category("Legende")]
    [DisplayName("Anzahl Punkte anzeigen")]
    [Description("Hängt die tatsächlich dargestellte Punktanzahl an den Seriennamen in der Legende an")]
    public bool ShowPointCount { get; set; }

    /// <summary>Achsenbezeichnungen an den Datenpunkten anzeigen.</summary>
    [Category("Beschriftungen")]
    [DisplayName("Punktbeschriftungen")]
    [Description("Achsenbezeichnung an jedem Datenpunkt anzeigen")]
    public bool ShowPointLabels { get; set; }

    /// <summary>Numerischen Datenpunktwert anzeigen.</summary>
    [Category("Beschriftungen")]
    [DisplayName("Datenpunktwerte")]
    [Description("Numerischen Wert an jedem Datenpunkt anzeigen")]
    public bool ShowDataPointValues { get; set; }

    /// <summary>Linienbreite in Pixel. Gilt nur für Linien- und XY-Linien-Serien.</summary>
    [Category("Darstellung")]
    [DisplayName("Linienbreite (px)")]
    [Description("Breite der Linie in Pixel. Gilt nur für Linien-Serien.")]
    public int LineWidth { get; set; } = 2;


    /// <summary>Form der Datenpunkt-Marker. Gilt nur für ScatterLine- und Point-Serien.</summary>
    [Category("Darstellung")]
    [DisplayName("Marker-Form")]
    [Description("Form der Datenpunkt-Marker (gilt nur für Scatter-Line- und Point-Serien)")]
    public SeriesMarkerKind MarkerKind { get; set; } = SeriesMarkerKind.Circle;

    /// <summary>Markergröße in Pixel. Gilt nur für Scatter- und Point-Serien.</summary>
    [Category("Darstellung")]
    [DisplayName("Markergröße (px)")]
    [Description("Größe der Datenpunkt-Marker in Pixel. Gilt nur für ScatterLine- und Point-Serien.")]
    public int MarkerSize { get; set; } = 10;

    /// <summary>ID einer zusätzlichen Y-Achse aus <see cref="AxisChartTemplate.AdditionalYAxes"/>. Leer = primäre Y-Achse.</summary>
    [Category("Y-Achse")]
    [DisplayName("Y-Achsen-ID")]
    [Description("ID einer zusätzlichen Y-Achse aus 'Zusätzliche Y-Achsen' – leer lässt die Serie auf der Standard-Y-Achse")]
    public string? YAxisId { get; set; }
}
