using System.ComponentModel;

namespace lanvaRix.Template.Settings;

/// <summary>Position der Legende relativ zum Chart-Plot-Bereich.</summary>
public enum LegendPosition
{
    /// <summary>Außen oben.</summary>
    TopOutside,

    /// <summary>Außen unten.</summary>
    BottomOutside,

    /// <summary>Außen links.</summary>
    LeftOutside,

    /// <summary>Außen rechts.</summary>
    RightOutside,

    /// <summary>Innen links oben.</summary>
    LeftTop,

    /// <summary>Innen links unten.</summary>
    LeftBottom,

    /// <summary>Innen rechts oben.</summary>
    RightTop,

    /// <summary>Innen rechts unten.</summary>
    RightBottom
}

/// <summary>Einstellungen für die Legende.</summary>
public class LegendSettings
{
    /// <summary>Legende sichtbar.</summary>
    [Category("Allgemein")]
    [DisplayName("Sichtbar")]
    [Description("Legende ein- oder ausblenden")]
    public bool Visible { get; set; } = true;

    /// <summary>Titel der Legende.</summary>
    [Category("Allgemein")]
    [DisplayName("Titel")]
    [Description("Überschrift der Legende")]
    public string Title { get; set; } = string.Empty;

    /// <summary>Position der Legende.</summary>
    [Category("Allgemein")]
    [DisplayName("Position")]
    [Description("Platzierung der Legende im Chart")]
    public LegendPosition Position { get; set; } = LegendPosition.RightTop;
}
