using System.ComponentModel;
using lanvaRix.Template.Settings;
using System.Text.Json.Serialization;

namespace lanvaRix.Template;

/// <summary>Discriminator-Polymorphismus für korrekte Deserialisierung der Basisklassen-Collections.</summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(AxisChartTemplate), "axis")]
[JsonDerivedType(typeof(RadialChartTemplate), "radial")]
public abstract class ChartTemplate
{
    /// <summary>Anzeigename der Vorlage.</summary>
    [Category("Allgemein")]
    [DisplayName("Name")]
    [Description("Anzeigename der Vorlage")]
    public string Name { get; set; } = string.Empty;

    /// <summary>Optionale Beschreibung der Vorlage.</summary>
    [Category("Allgemein")]
    [DisplayName("Beschreibung")]
    [Description("Optionale Beschreibung der Vorlage")]
    public string Description { get; set; } = string.Empty;

    /// <summary>Diagrammtyp.</summary>
    [Category("Allgemein")]
    [DisplayName("Chart-Typ")]
    [Description("Art des Diagramms")]
    [ReadOnly(true)]
    public ChartTemplateType ChartType { get; set; }

    /// <summary>Chart-Titel (Überschrift).</summary>
    [Category("Darstellung")]
    [DisplayName("Titel")]
    [Description("Überschrift des Charts")]
    public string Title { get; set; } = string.Empty;

    /// <summary>Horizontale Ausrichtung der Titelüberschrift.</summary>
    [Category("Darstellung")]
    [DisplayName("Titel-Ausrichtung")]
    [Description("Horizontale Ausrichtung der Chart-Überschrift")]
    public ChartTitleAlignment TitleAlignment { get; set; } = ChartTitleAlignment.Center;

    /// <summary>Name einer Serie, deren Namen als X-Achsenbeschriftung bzw. Segmentbezeichnungen verwendet werden (leer = Zeilenindex wird angezeigt).</summary>
    [Category("Daten")]
    [DisplayName("Argument-Datenserie")]
    [Description("Name der Datenserie, die die Beschriftung pro Datenpunkt liefert (X-Achse bei XY-Charts, Segmentbezeichnungen bei Pie/Donut/Funnel) – leer lassen für Zeilenindex")]
    public string? ArgumentDataSeriesName { get; set; }

    /// <summary>Datenpunkt-Limit aktiviert (Performance-Schutz).</summary>
    [Category("Performance")]
    [DisplayName("Datenpunkt-Limit aktiv")]
    [Description("Aktiviert die Begrenzung der angezeigten Datenpunkte")]
    public bool PreviewLimitEnabled { get; set; } = true;

    /// <summary>Maximale Anzahl anzuzeigender Datenpunkte.</summary>
    [Category("Performance")]
    [DisplayName("Datenpunkt-Limit")]
    [Description("Maximale Anzahl anzuzeigender Datenpunkte")]
    public int PreviewLimit { get; set; } = 1000;

    /// <summary>Deduplizierung aktiviert – reduziert große Datensätze pixel-basiert.</summary>
    [Category("Performance")]
    [DisplayName("Deduplizierung aktiv")]
    [Description("Reduziert bei > 10.000 Punkten die Datenpunktanzahl pixel-basiert. Deaktivieren um alle Originalpunkte darzustellen.")]
    public bool DeduplicationEnabled { get; set; } = true;

    /// <summary>Farbpalette für Datenserien.</summary>
    [Browsable(false)]
    public ChartColorPalette ColorPalette { get; set; } = new();

    /// <summary>Legendeneinstellungen.</summary>
    [Browsable(false)]
    public LegendSettings Legend { get; set; } = new();

    /// <summary>Serienvorlagen.</summary>
    [Browsable(false)]
    public List<SeriesTemplate> Series { get; set; } = [];

    /// <summary>Textannotationen auf dem Chart.</summary>
    [Browsable(false)]
    public List<ChartAnnotation> Annotations { get; set; } = [];
}
