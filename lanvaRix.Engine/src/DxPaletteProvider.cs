using System.Reflection;
using System.Windows.Media;
using DevExpress.Xpf.Charts;
using lanvaRix.Template;

namespace lanvaRix.Engine;

/// <summary>
/// Supplies the predefined DevExpress palettes for selection in the settings UI.
/// Palettes are discovered once via reflection on <see cref="PaletteBase"/> subclasses
/// (excluding <see cref="CustomPalette"/>).
/// </summary>
public static class DxPaletteProvider
{
    // Lazily initialized, thread-safe cache.
    private static readonly Lazy<IReadOnlyList<(string Name, IReadOnlyList<ChartColor> Colors)>> _palettes = new(LoadPalettes);

    /// <summary>
    /// Returns all predefined palettes as (name, colors) tuples.
    /// The name is the palette's <see cref="PaletteBase.PaletteName"/>;
    /// if that is empty, the type name is used instead. Results are cached.
    /// </summary>
    public static IReadOnlyList<(string Name, IReadOnlyList<ChartColor> Colors)> GetPredefinedPalettes()
        => _palettes.Value;

    /// <summary>
    /// Reflection scans the DevExpress assembly's concrete palette types with a public
    /// parameterless constructor. Indicator palettes and CustomPalette are excluded. Ordering by
    /// type name keeps the list stable between runs.
    /// </summary>
    private static IReadOnlyList<(string Name, IReadOnlyList<ChartColor> Colors)> LoadPalettes()
    {
        var result = new List<(string, IReadOnlyList<ChartColor>)>();
        var paletteBaseType = typeof(PaletteBase);

        var paletteTypes = paletteBaseType.Assembly.GetTypes()
            .Where(t => !t.IsAbstract
                        && paletteBaseType.IsAssignableFrom(t)
                        && t != typeof(CustomPalette)
                        && t.GetConstructor(Type.EmptyTypes) != null
                        && !t.Name.Contains("Indicator"))
            .OrderBy(t => t.Name);

        foreach (var type in paletteTypes)
        {
            // Each palette gets its own try, so one type that fails to construct or index only
            // drops that palette and not the whole list.
            try
            {
                var palette = (PaletteBase)Activator.CreateInstance(type)!;
                var count = palette.Count;
                // Palettes with no colours are left out so the UI never offers an empty scheme.
                if (count == 0)
                {
                    continue;
                }

                var colors = new ChartColor[count];
                for (var i = 0; i < count; i++)
                {
                    var color = palette[i];
                    // Each colour is copied channel by channel into ChartColor, so callers do not
                    // depend on the WPF Color type.
                    colors[i] = ChartColor.FromArgb(color.A, color.R, color.G, color.B);
                }

                var name = !string.IsNullOrEmpty(palette.PaletteName) ? palette.PaletteName : type.Name;
                result.Add((name, colors));
            }
            catch
            {
                // Silently skip palettes that cannot be instantiated or read.
            }
        }

        return result;
    }
}
