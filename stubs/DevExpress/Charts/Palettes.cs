// Stand-in for the DevExpress.Xpf.Charts palettes (PaletteBase, CustomPalette): compile-only.
// No predefined DevExpress palettes are provided.
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace DevExpress.Xpf.Charts
{
    public abstract class PaletteBase
    {
        public abstract int Count { get; }
        public abstract Color this[int index] { get; }
        public virtual string PaletteName => string.Empty;
    }

    public class ColorCollection : ObservableCollection<Color> { }

    public class CustomPalette : PaletteBase
    {
        public ColorCollection Colors { get; } = new();
        public override int Count => Colors.Count;
        public override Color this[int index] => Colors[index];
    }
}
