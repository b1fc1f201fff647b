namespace lanvaRix.Template;

/// <summary>Typ des Diagramms.</summary>
public enum ChartTemplateType
{
    /// <summary>Gruppiertes Säulen-Diagramm.</summary>
    Axis,
    /// <summary>100% gestapeltes Säulen-Diagramm.</summary>
    FullStackedAxis,
    /// <summary>Gruppiertes Balken-Diagramm (horizontal).</summary>
    HorizontalAxis,
    /// <summary>100% gestapeltes Balken-Diagramm (horizontal).</summary>
    HorizontalFullStackedAxis,
    /// <summary>Kuchen-Diagramm.</summary>
    Pie,
    /// <summary>Donut-Diagramm.</summary>
    Donut,
    /// <summary>Trichter-Diagramm.</summary>
    Funnel,
    /// <summary>Verschachtelter Donut.</summary>
    NestedDonut
}
