namespace lanvaRix.Template;

/// <summary>Statische Standard-Farbpalette für Datenserien.</summary>
public static class SeriesColorPalette
{
    /// <summary>Gibt die Standard-Farbe für den Serien-Index zurück (modulo Palettenlänge).</summary>
    public static ChartColor GetColor(int seriesIndex) => Colors[seriesIndex % Colors.Count];

    /// <summary>Definierte Standard-Farben (ARGB).</summary>
    public static readonly IReadOnlyList<ChartColor> Colors =
    [
        ChartColor.FromArgb(255, 30, 136, 229),   // Blau
        ChartColor.FromArgb(255, 229, 57, 53),    // Rot
        ChartColor.FromArgb(255, 67, 160, 71),    // Grün
        ChartColor.FromArgb(255, 251, 140, 0),    // Orange
        ChartColor.FromArgb(255, 142, 36, 170),   // Lila
        ChartColor.FromArgb(255, 0, 137, 123),    // Teal
        ChartColor.FromArgb(255, 244, 81, 30),    // Tieforange
        ChartColor.FromArgb(255, 57, 73, 171),    // Indigo
        ChartColor.FromArgb(255, 3, 155, 229),    // Hellblau
        ChartColor.FromArgb(255, 175, 180, 43),   // Ocker
        ChartColor.FromArgb(255, 216, 27, 96),    // Pink
        ChartColor.FromArgb(255, 0, 172, 193),    // Cyan
        ChartColor.FromArgb(255, 249, 168, 37),   // Amber
        ChartColor.FromArgb(255, 109, 76, 65),    // Dunkelbraun
        ChartColor.FromArgb(255, 84, 110, 122),   // Blaugrau
        ChartColor.FromArgb(255, 94, 53, 177),    // Dunkellila
        ChartColor.FromArgb(255, 100, 181, 246),  // Helles Blau
        ChartColor.FromArgb(255, 229, 115, 115),  // Helles Rot
        ChartColor.FromArgb(255, 129, 199, 132),  // Helles Grün
        ChartColor.FromArgb(255, 255, 183, 77),   // Helles Orange
        ChartColor.FromArgb(255, 186, 104, 200),  // Helles Lila
        ChartColor.FromArgb(255, 77, 182, 172),   // Helles Teal
        ChartColor.FromArgb(255, 255, 138, 101),  // Helles Tieforange
        ChartColor.FromArgb(255, 121, 134, 203),  // Helles Indigo
        ChartColor.FromArgb(255, 79, 195, 247),   // Helles Cyan
        ChartColor.FromArgb(255, 212, 225, 87),   // Helles Ocker
        ChartColor.FromArgb(255, 244, 143, 177),  // Helles Pink
        ChartColor.FromArgb(255, 77, 208, 225),   // Helles Teal 2
        ChartColor.FromArgb(255, 255, 213, 79),   // Helles Amber
        ChartColor.FromArgb(255, 161, 136, 127),  // Helles Dunkelbraun
        ChartColor.FromArgb(255, 144, 164, 174),  // Helles Blaugrau
        ChartColor.FromArgb(255, 149, 117, 205),  // Helles Dunkellila
    ];
}
