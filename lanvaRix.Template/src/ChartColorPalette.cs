using System.ComponentModel;
using lanvaRix.Template.Settings;

namespace lanvaRix.Template;

/// <summary>Farbpalette für Datenserien. Ist <see cref="Colors"/> leer, wird die statische <see cref="SeriesColorPalette"/> verwendet.</summary>
public class ChartColorPalette
{
    /// <summary>Definierte Farben. Leer = statische Standard-Palette nutzen.</summary>
    [Browsable(false)]
    public List<PaletteColor> Colors { get; set; } = [];

    /// <summary>Gibt die Farbe für den Serien-Index zurück (modulo Länge).</summary>
    public ChartColor GetColor(int seriesIndex)
    {
        // An empty list falls back to the static default palette, so the modulo below never
        // divides by zero.
        if (Colors.Count == 0)
            return SeriesColorPalette.GetColor(seriesIndex);

        // A negative index gives a negative remainder and would throw here.
        return Colors[seriesIndex % Colors.Count].Color;
    }
}
