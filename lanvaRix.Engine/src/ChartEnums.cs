namespace lanvaRix.Engine;

/// <summary>Preset export image sizes.</summary>
public enum ChartExportSize
{
    /// <summary>640 × 400.</summary>
    Small_640x400,
    /// <summary>1280 × 800.</summary>
    Medium_1280x800,
    /// <summary>1920 × 1200.</summary>
    Large_1920x1200,
    /// <summary>2560 × 1600.</summary>
    ExtraLarge_2560x1600,
    /// <summary>Custom dimensions.</summary>
    Custom
}

/// <summary>Role of a series in a chart: argument (X) or value (Y).</summary>
public enum ChartSeriesRole
{
    Argument,
    Value
}
