// Stand-in for DevExpress.Xpf.Charts.ChartControl (DevExpress WPF Charts): compile-only, holds the chart
// elements the callers set and read back; it does not draw, so a hit test finds no series point.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Charts
{
    public class ChartControl : Control
    {
        public bool AutoLayout { get; set; } = true;
        public TitleCollection Titles { get; } = new();
        public LegendCollection Legends { get; } = new();
        public AnnotationCollection Annotations { get; } = new();
        public Diagram Diagram { get; set; }
        public PaletteBase Palette { get; set; }
        public CrosshairOptions CrosshairOptions { get; set; }

        public ChartHitInfo CalcHitInfo(Point point) => new ChartHitInfo();
    }

    public class ChartHitInfo
    {
        public SeriesPoint SeriesPoint { get; }
    }

    public class SeriesPoint
    {
        public object Tag { get; set; }
    }

    public class TitleCollection : ObservableCollection<Title> { }

    public class LegendCollection : ObservableCollection<Legend> { }

    public class AnnotationCollection : ObservableCollection<Annotation> { }

    public class CrosshairOptions
    {
        public string GroupHeaderPattern { get; set; }
    }
}
