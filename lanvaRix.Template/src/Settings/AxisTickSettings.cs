using System.ComponentModel;

namespace lanvaRix.Template.Settings;

/// <summary>Einstellungen für Ticks und Gridlines einer Achse.</summary>
public class AxisTickSettings
{
    /// <summary>Interval zwischen Major-Ticks in Achsengrößeneinheiten. null = automatisch.</summary>
    [Category("Major-Ticks")]
    [DisplayName("Interval")]
    [Description("Abstand zwischen Major-Ticks – leer lassen für automatische Berechnung")]
    public double? MajorInterval { get; set; }

    /// <summary>Zeigt Major-Gridlines an.</summary>
    [Category("Major-Grid")]
    [DisplayName("Gridlinien anzeigen")]
    public bool ShowMajorGridLines { get; set; } = false;

    /// <summary>Zeigt Minor-Gridlines an.</summary>
    [Category("Minor-Grid")]
    [DisplayName("Gridlinien anzeigen")]
    public bool ShowMinorGridLines { get; set; } = false;

    /// <summary>Anzahl Minor-Ticks zwischen zwei Major-Ticks.</summary>
    [Category("Minor-Ticks")]
    [DisplayName("Anzahl")]
    [Description("Anzahl Minor-Ticks zwischen zwei Major-Ticks")]
    public int MinorTickCount { get; set; } = 4;

    /// <summary>Zeigt Major-Ticks auf der Achse. Standard: an.</summary>
    [Category("Major-Ticks")]
    [DisplayName("Ticks anzeigen")]
    public bool ShowMajorTicks { get; set; } = true;

    /// <summary>Zeigt Minor-Ticks auf der Achse.</summary>
    [Category("Minor-Ticks")]
    [DisplayName("Ticks anzeigen")]
    public bool ShowMinorTicks { get; set; } = false;

    /// <summary>Farbe der Major-Gridlines (Standard: GridLineMajor).</summary>
    [Category("Major-Grid")]
    [DisplayName("Farbe")]
    [Description("Farbe der Major-Gridlinien (Alpha-Kanal für Transparenz nutzbar)")]
    public ChartColor? MajorGridLineColor { get; set; } = ChartColor.GridLineMajor;

    /// <summary>Farbe der Minor-Gridlines (Standard: GridLineMinor).</summary>
    [Category("Minor-Grid")]
    [DisplayName("Farbe")]
    [Description("Farbe der Minor-Gridlinien (Alpha-Kanal für Transparenz nutzbar)")]
    public ChartColor? MinorGridLineColor { get; set; } = ChartColor.GridLineMinor;
}
