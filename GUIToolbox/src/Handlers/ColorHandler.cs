/*
 * Keeps an observable list of uniquely named color palettes and tracks which one is selected. When
 * the list is empty, it seeds a locked standard palette of eight colors. Callers reach palettes
 * through GetPalettes, GetSelectedPalette or GetPalette. The last two reset the palette's cursor
 * before returning it, so GetNextColor starts again from the first color. SelectedPaletteName is
 * the persisted choice, and the private SelectedPalette caches the palette it resolves to.
 * ColorPalette only clears or adds colors while Editable is true, so fixed palettes are built
 * editable and locked afterwards.
 */
using System.Collections.ObjectModel;
using ApplicationLogic;
using ApplicationLogic.DataTypes.DataObjects;
using ApplicationLogic.Exceptions;

namespace GUIToolbox.Handlers;

[Serializable]
public class ColorHandler
{
    public ObservableCollection<ColorPalette> Palettes { get; set; }
    public string SelectedPaletteName { get; set; }
    private ColorPalette SelectedPalette { get; set; }

    public ColorHandler()
    {
        Palettes = new ObservableCollection<ColorPalette>();
    }

    private void AddDefaultPalette()
    {
        // Built editable so the clear and adds below take effect; CreateNewPalette also appends it
        // to Palettes, and passing addDefaultColor false keeps the extra seed color out.
        var cp = CreateNewPalette(Application.LanguageHandler.AllText.Labels.T_Standard, editable: true, addDefaultColor: false);
        cp.ClearPalette();
        cp.AddColor(new ColorContainer(0, 85, 124));
        cp.AddColor(new ColorContainer(0, 135, 190));
        cp.AddColor(new ColorContainer(1, 190, 220));
        cp.AddColor(new ColorContainer(0, 175, 142));
        cp.AddColor(new ColorContainer(0, 214, 160));
        cp.AddColor(new ColorContainer(0, 152, 153));
        cp.AddColor(new ColorContainer(0, 230, 220));
        cp.AddColor(new ColorContainer(0, 255, 185));
        // Locking after filling makes any later ClearPalette or AddColor on the standard palette
        // do nothing.
        cp.Editable = false;
    }

    /// <summary>
    /// Builds a new palette on every call that is not added to Palettes, so it never takes part in
    /// selection or the name check. Each base color keeps its red, green and blue, and its own
    /// alpha is replaced by the alpha argument.
    /// </summary>
    public ColorPalette GetLinkBadgePalette(byte alpha = 50)
    {
        List<ColorContainer> baseColors = new List<ColorContainer>
        {
            new("#FF0000FF"), // Blue
            new("#FFFFD700"), // Gold
            new("#FFFF0000"), // Red
            new("#FF8B008B"), // Dark Magenta
            new("#FF7FFF00"), // Chartreuse
            new("#FFFF7F50"), // Coral
            new("#FF00FFFF"), // Cyan
            new("#FFDC143C"), // Crimson
            new("#FF40E0D0"), // Turquoise
            new("#FFFF69B4"), // Hot Pink

            new("#FFFFDEAD"), // Navajo White
            new("#FF20B2AA"), // Light Sea Green
            new("#FF00BFFF"), // Deep Sky Blue
            new("#FFFFA500"), // Orange
            new("#FF7FFFD4"), // Aquamarine
            new("#FFEE82EE"), // Violet
        };

        var p = new ColorPalette("LinkBadgeColors", editable: true, addDefaultColor: false);
        p.ClearPalette();
        foreach (var color in baseColors)
        {
            // Only the channels of the parsed base color are used; the alpha argument goes first.
            p.AddColor(new(alpha, color.Red, color.Green, color.Blue));
        }
            
        return p;
    }
        
    /// <summary>
    /// A blank name falls back to the localized standard label, and the first palette whose name
    /// matches exactly wins. If nothing matches, SelectedPaletteName still takes the new name while
    /// SelectedPalette keeps its previous value.
    /// </summary>
    public void SelectPalette(string name)
    {
        SelectedPaletteName = name;
        if (string.IsNullOrWhiteSpace(name)) SelectedPaletteName = Application.LanguageHandler.AllText.Labels.T_Standard;

        foreach (var p in Palettes)
        {
            if (p.PaletteName == SelectedPaletteName)
            {
                SelectedPalette = p;
                return;
            }
        }
    }

    /// <summary>
    /// Seeds the standard palette on first access and returns the live collection, so bindings see
    /// later adds and removals.
    /// </summary>
    public ObservableCollection<ColorPalette> GetPalettes()
    {
        if (Palettes.Count == 0) AddDefaultPalette();

        return Palettes;
    }

    public ColorPalette GetSelectedPalette()
    {
        if (Palettes.Count == 0) AddDefaultPalette();

        // Resolves the cache on first use, or after RemovePalette cleared it, from the stored
        // name.
        if (SelectedPalette == null) SelectPalette(SelectedPaletteName);

        // Resetting the cursor makes a caller cycling with GetNextColor start again from the first
        // color.
        SelectedPalette.Reset();
        return SelectedPalette;
    }

    /// <summary>
    /// Plain case-sensitive linear search that returns null when no name matches; unlike the
    /// getters above, it does not seed the standard palette.
    /// </summary>
    public ColorPalette GetPalette(string name)
    {
        foreach (var p in Palettes)
        {
            if (p.PaletteName == name)
            {
                p.Reset();
                return p;
            }
        }

        return null;
    }

    public ColorPalette CreateNewPalette(string name, bool editable, bool addDefaultColor)
    {
        foreach (var p in Palettes)
        {
            // A duplicate name throws OAException with code 100 before anything is created or
            // added, which keeps names unique.
            if (p.PaletteName == name) throw new OAException(Application.LanguageHandler.AllText.Messages.Informations.T_PaletteNameExists, 100);
        }

        var np = new ColorPalette(name, editable, addDefaultColor);
        Palettes.Add(np);
        return np;
    }

    public void RemovePalette(string name)
    {
        // Walking backwards and returning after the first hit removes at most one palette, the
        // last one with that name.
        for (int i = Palettes.Count - 1; i >= 0; i--)
        {
            if (Palettes[i].PaletteName == name)
            {
                Palettes.RemoveAt(i);
                // A removed selected palette gives way to the standard palette.
                if (SelectedPaletteName == name) { SelectedPaletteName = null; SelectedPalette = null; }
                return;
            }
        }
    }
}

/// <summary>
/// Ordered list of colors with a read cursor for GetNextColor; Editable gates every change to the
/// list made through its methods.
/// </summary>
[Serializable]
public class ColorPalette
{
    public string PaletteName { get; set; }
    public bool Editable { get; set; }
    public List<ColorContainer> Colors { get; set; }

    /// <summary>
    /// Guarantees Colors is never null; the public constructor chains here through this().
    /// </summary>
    protected ColorPalette()
    {
        Colors = new List<ColorContainer>();
    }
    public ColorPalette(string name, bool editable, bool addDefaultColor)
        : this()
    {
        PaletteName = name;
        Editable = editable;
        // Seeds one color so that a palette meant to be used right away is not empty.
        if (addDefaultColor) Colors.Add(new ColorContainer(11, 83, 131));
    }

    /// <summary>
    /// Cursor for GetNextColor; Reset sets it back to 0.
    /// </summary>
    private int _CurrentIndex;

    public void ClearPalette()
    {
        if (Editable) Colors.Clear();
    }

    /// <summary>
    /// Wraps to 0 once past the end, so three colors give indices 0, 1, 2, 0, … . An empty list
    /// throws from the indexer.
    /// </summary>
    public ColorContainer GetNextColor()
    {
        if (_CurrentIndex >= Colors.Count) _CurrentIndex = 0;
        return Colors[_CurrentIndex++];
    }

    public ColorContainer GetColor(int index)
    {
        // Any index at or past Count falls back to the first color instead of wrapping.
        if (index >= Colors.Count) return Colors[0];
        return Colors[index];
    }

    /// <summary>
    /// Only indices at or past Count are mapped: with 8 colors, index 11 gives (8 + 11) % 8 = 3.
    /// Smaller indices, including negative ones, come back unchanged.
    /// </summary>
    private int GetTargetIndex(int index)
    {
        if (index > Colors.Count - 1)
        {
            return (Colors.Count + index) % Colors.Count;
        }
        else return index;
    }

    /// <summary>
    /// Wraps where GetColor does not: with 8 colors, index 11 yields color 3, while GetColor(11)
    /// yields color 0.
    /// </summary>
    public ColorContainer GetRotatingColor(int index)
    {
        return Colors[GetTargetIndex(index)];
    }

    public void Reset()
    {
        _CurrentIndex = 0;
    }

    public void AddColor(ColorContainer color)
    {
        if (Editable) Colors.Add(color);
    }
}
