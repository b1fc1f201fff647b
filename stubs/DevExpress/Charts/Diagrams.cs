// Stand-in for the DevExpress.Xpf.Charts diagrams and panes (Diagram, Diagram2D, SimpleDiagram2D,
// XYDiagram2D, Pane, IDockTarget): compile-only. Diagram and Pane are FrameworkElements, as callers
// use them as annotation dock targets and size references.
using System.Collections.ObjectModel;
using System.Windows;

namespace DevExpress.Xpf.Charts
{
    public interface IDockTarget { }

    public class SeriesCollection : ObservableCollection<Series> { }

    public abstract class Diagram : FrameworkElement, IDockTarget
    {
        public SeriesCollection Series { get; } = new();
    }

    public abstract class Diagram2D : Diagram { }

    public class SimpleDiagram2D : Diagram2D { }

    public class XYDiagram2D : Diagram2D
    {
        public Pane DefaultPane { get; set; }
        public bool Rotated { get; set; }
        public AxisX2D AxisX { get; set; }
        public AxisY2D AxisY { get; set; }
        public SecondaryAxisY2DCollection SecondaryAxesY { get; } = new();
    }

    public class Pane : FrameworkElement, IDockTarget { }
}
