namespace lanvaRix.Template;

/// <summary>Vorlage für nicht-achsenbasierte Charts (Kreis, Donut, Trichter, Verschachtelter Donut).</summary>
public class RadialChartTemplate : ChartTemplate
{
}
