namespace lanvaRix.Template;

/// <summary>Enthält mehrere Chart-Vorlagen.</summary>
public class ChartTemplateCollection
{
    /// <summary>Liste aller Vorlagen.</summary>
    public List<ChartTemplate> Templates { get; set; } = [];
}
