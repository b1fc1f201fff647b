using System.ComponentModel;
using lanvaRix.Template.Settings;

namespace lanvaRix.Template;

/// <summary>Vorlage für Achsen-basierte Charts (Säule, Balken, Linie, Fläche, Streuung, XY-Linie, Mixed).</summary>
public class AxisChartTemplate : ChartTemplate, IHasAxes
{
    /// <summary>Darstellungstyp für neue Serien; Serien mit UseChartDefault erben diesen Typ.</summary>
    [Category("Darstellung")]
    [DisplayName("Standard-Serientyp")]
    [Description("Darstellungstyp für neue Serien (Serien mit UseChartDefault erben diesen Typ)")]
    public SeriesChartType DefaultSeriesType { get; set; } = SeriesChartType.Bar;

    /// <summary>Parameter für die X-Achsenwerte der Vorschau-Testdaten.</summary>
    [Browsable(false)]
    public PreviewXSeriesSetup PreviewXSeries { get; set; } = new();

    /// <summary>X-Achsen-Einstellungen.</summary>
    [Browsable(false)]
    public AxisSettings XAxis { get; set; } = new();

    /// <summary>Y-Achsen-Einstellungen (Standard).</summary>
    [Browsable(false)]
    public AxisSettings YAxis { get; set; } = new();

    /// <summary>Zusätzliche Y-Achsen (z.B. rechte Y-Achse). Datenserien werden über <see cref="SeriesTemplate.YAxisId"/> zugeordnet.</summary>
    [Browsable(false)]
    public List<AdditionalAxisSettings> AdditionalYAxes { get; set; } = [];
}
