using System.ComponentModel;

namespace lanvaRix.Template.Settings;

/// <summary>Ein Farbeintrag in der Serienfarbpalette.</summary>
public class PaletteColor
{
    /// <summary>Serienfarbe inkl. Alpha-Kanal für Transparenz.</summary>
    [Category("Palette")]
    [DisplayName("Farbe")]
    [Description("Farbe dieses Palette-Eintrags (Alpha-Kanal für Transparenz nutzbar)")]
    public ChartColor Color { get; set; } = ChartColor.Default;
}
