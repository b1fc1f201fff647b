// Stand-in for the DevExpress.Xpf.Charts title and legend elements (TitleBase, Title, LegendTitle,
// Legend and their position enums): compile-only.
using System.Windows.Controls;

namespace DevExpress.Xpf.Charts
{
    public abstract class TitleBase : ContentControl { }

    public class Title : TitleBase { }

    public class LegendTitle : TitleBase { }

    public class Legend : Control
    {
        public bool? Visible { get; set; }
        public LegendTitle Title { get; set; }
        public HorizontalPosition HorizontalPosition { get; set; } = HorizontalPosition.RightOutside;
        public VerticalPosition VerticalPosition { get; set; } = VerticalPosition.Top;
        public Orientation Orientation { get; set; } = Orientation.Vertical;
    }

    public enum HorizontalPosition
    {
        LeftOutside,
        Left,
        Center,
        Right,
        RightOutside
    }

    public enum VerticalPosition
    {
        TopOutside,
        Top,
        Center,
        Bottom,
        BottomOutside
    }
}
