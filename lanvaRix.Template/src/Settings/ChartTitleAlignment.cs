namespace lanvaRix.Template.Settings;

/// <summary>Horizontale Ausrichtung der Chart-Überschrift.</summary>
public enum ChartTitleAlignment
{
    /// <summary>
    /// Member order defines the underlying values 0, 1, 2, which matter if these are stored
    /// numerically.
    /// </summary>
    Left,
    Center,
    Right
}
