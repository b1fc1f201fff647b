// Stand-in for the DevExpress.Xpf.Charts axes, axis labels, ranges and scale options: compile-only.
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace DevExpress.Xpf.Charts
{
    /// <summary>
    /// All settings are plain stored values. Unlike DevExpress, changing them rescales and redraws
    /// nothing, because no chart is drawn.
    /// </summary>
    public abstract class Axis2D
    {
        public AxisTitle Title { get; set; }
        public AxisLabel Label { get; set; }
        public bool GridLinesVisible { get; set; }
        public bool GridLinesMinorVisible { get; set; }
        public bool TickmarksVisible { get; set; } = true;
        public bool TickmarksMinorVisible { get; set; }
        public int MinorCount { get; set; } = 2;
        public Brush GridLinesBrush { get; set; }
        public Brush GridLinesMinorBrush { get; set; }
        public bool Logarithmic { get; set; }
        public double LogarithmicBase { get; set; } = 10;
        public Range WholeRange { get; set; }

        /// <summary>Attached setting of the real control; the stand-in keeps nothing.</summary>
        public static void SetResolveOverlappingOptions(AxisLabel element, AxisLabelResolveOverlappingOptions value) { }
    }

    public class AxisX2D : Axis2D
    {
        public CrosshairAxisLabelOptions CrosshairAxisLabelOptions { get; set; }
        public QualitativeScaleOptions QualitativeScaleOptions { get; set; }
        public DateTimeScaleOptions DateTimeScaleOptions { get; set; }
    }

    public class AxisY2D : Axis2D
    {
        public NumericScaleOptionsBase NumericScaleOptions { get; set; }
    }

    public class SecondaryAxisY2D : AxisY2D { }

    public class SecondaryAxisY2DCollection : ObservableCollection<SecondaryAxisY2D> { }

    public class AxisTitle : TitleBase { }

    public class AxisLabel
    {
        public string TextPattern { get; set; }
        public double Angle { get; set; }
    }

    public class AxisLabelResolveOverlappingOptions
    {
        public bool AllowRotate { get; set; }
        public bool AllowStagger { get; set; }
        public bool AllowHide { get; set; }
        public int MinIndent { get; set; }
    }

    public class CrosshairAxisLabelOptions
    {
        public string Pattern { get; set; }
    }

    public class QualitativeScaleOptions
    {
        public bool AutoGrid { get; set; } = true;
        public int GridSpacing { get; set; } = 1;
    }

    public abstract class NumericScaleOptionsBase
    {
        public bool AutoGrid { get; set; } = true;
        public double GridSpacing { get; set; } = 1;
    }

    public class ContinuousNumericScaleOptions : NumericScaleOptionsBase { }

    public abstract class DateTimeScaleOptions { }

    public class ContinuousDateTimeScaleOptions : DateTimeScaleOptions { }

    /// <summary>
    /// MinValue and MaxValue are only stored. DevExpress limits the axis to them, which nothing
    /// does here.
    /// </summary>
    public class Range
    {
        public SideMarginSizeUnit SideMarginSizeUnit { get; set; }
        public double StartSideMargin { get; set; }
        public double EndSideMargin { get; set; }
        public object MinValue { get; set; }
        public object MaxValue { get; set; }
    }

    public enum SideMarginSizeUnit
    {
        AxisUnits,
        AxisRangePercentage
    }
}
