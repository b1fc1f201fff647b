// Stand-in for the DevExpress.Xpf.Charts annotations (Annotation, anchor points, shape positions and
// their alignment enums): compile-only.
using System.Windows.Controls;

namespace DevExpress.Xpf.Charts
{
    /// <summary>
    /// Only holds its anchor and position; unlike DevExpress, nothing places or draws the
    /// annotation on a chart.
    /// </summary>
    public class Annotation : ContentControl
    {
        public AnnotationAnchorPoint AnchorPoint { get; set; }
        public AnnotationShapePosition ShapePosition { get; set; }
    }

    public abstract class AnnotationAnchorPoint { }

    public class ChartAnchorPoint : AnnotationAnchorPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public abstract class AnnotationShapePosition { }

    public class FreePosition : AnnotationShapePosition
    {
        public IDockTarget DockTarget { get; set; }
        public AnnotationHorizontalAlignment HorizontalAlignment { get; set; }
        public AnnotationVerticalAlignment VerticalAlignment { get; set; }
    }

    public enum AnnotationHorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum AnnotationVerticalAlignment
    {
        Top,
        Center,
        Bottom
    }
}
