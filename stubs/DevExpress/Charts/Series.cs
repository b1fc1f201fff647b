// Stand-in for the DevExpress.Xpf.Charts series classes: compile-only. The class tree follows
// DevExpress (e.g. full-stacked series derive from their stacked base, NestedDonutSeries2D from
// PieSeries2D), because callers tell series apart by their exact type and by "is" checks.
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.Charts
{
    public enum ScaleType
    {
        Qualitative,
        Numerical,
        DateTime,
        Auto
    }

    public enum ResolveOverlappingMode
    {
        None,
        Default,
        HideOverlapped
    }

    public class SeriesLabel : Control
    {
        public string TextPattern { get; set; }
        public ResolveOverlappingMode ResolveOverlappingMode { get; set; } = ResolveOverlappingMode.Default;
    }

    public abstract class Series : Control
    {
        public string DisplayName { get; set; }
        public bool ShowInLegend { get; set; } = true;
        public bool LabelsVisibility { get; set; }
        public ScaleType ArgumentScaleType { get; set; } = ScaleType.Auto;
        public SeriesLabel Label { get; set; }
        /// <summary>
        /// DataSource and the DataMember names are only stored. Unlike DevExpress, no series points
        /// are created from the data, so nothing is bound or drawn.
        /// </summary>
        public object DataSource { get; set; }
        public string ArgumentDataMember { get; set; }
        public string ValueDataMember { get; set; }
        public string LegendTextPattern { get; set; }
        public bool DataSourceSorted { get; set; }
    }

    public interface ISupportMarker2D
    {
        Marker2DModel MarkerModel { get; set; }
        int MarkerSize { get; set; }
    }

    public abstract class XYSeries : Series { }

    public abstract class XYSeries2D : XYSeries
    {
        public Brush Brush { get; set; }
        public AxisY2D AxisY { get; set; }
        /// <summary>
        /// Stored only; this stub never resamples points, as no points exist.
        /// </summary>
        public bool AllowResample { get; set; }
    }

    // Bars
    public abstract class BarSeries2D : XYSeries2D
    {
        public Bar2DModel Model { get; set; }
    }

    public class BarSideBySideSeries2D : BarSeries2D { }

    public class BarSideBySideStackedSeries2D : BarSeries2D { }

    public class BarSideBySideFullStackedSeries2D : BarSideBySideStackedSeries2D { }

    public class WaterfallSeries2D : BarSeries2D { }

    // Points and lines
    public abstract class MarkerSeries2D : XYSeries2D, ISupportMarker2D
    {
        public Marker2DModel MarkerModel { get; set; }
        public int MarkerSize { get; set; } = 10;
    }

    public class PointSeries2D : MarkerSeries2D { }

    public class LineStyle
    {
        public LineStyle() { }
        public LineStyle(int thickness) => Thickness = thickness;
        public int Thickness { get; set; } = 2;
    }

    public class LineSeries2D : MarkerSeries2D
    {
        public bool MarkerVisible { get; set; }
        public LineStyle LineStyle { get; set; }
        public bool ShowIsolatedPoints { get; set; }
    }

    public class SplineSeries2D : LineSeries2D { }

    public class LineStepSeries2D : LineSeries2D { }

    public class LineScatterSeries2D : LineSeries2D { }

    public class LineStackedSeries2D : LineSeries2D { }

    public class LineFullStackedSeries2D : LineStackedSeries2D { }

    // Areas
    public abstract class AreaSeries2DBase : XYSeries2D { }

    public class AreaSeries2D : AreaSeries2DBase { }

    public class SplineAreaSeries2D : AreaSeries2D { }

    public class AreaStepSeries2D : AreaSeries2D { }

    public class AreaStackedSeries2D : AreaSeries2DBase { }

    public class SplineAreaStackedSeries2D : AreaStackedSeries2D { }

    public class AreaStepStackedSeries2D : AreaStackedSeries2D { }

    public class AreaFullStackedSeries2D : AreaStackedSeries2D { }

    public class SplineAreaFullStackedSeries2D : AreaFullStackedSeries2D { }

    public class AreaStepFullStackedSeries2D : AreaFullStackedSeries2D { }

    // Ranges, bubbles, financial, box plot (several values per point)
    public class RangeAreaSeries2D : XYSeries2D
    {
        public string Value2DataMember { get; set; }
    }

    public abstract class RangeBarSeries2D : XYSeries2D
    {
        public string Value2DataMember { get; set; }
    }

    public class RangeBarSideBySideSeries2D : RangeBarSeries2D { }

    public class RangeBarOverlappedSeries2D : RangeBarSeries2D { }

    public class BubbleSeries2D : MarkerSeries2D
    {
        public string WeightDataMember { get; set; }
    }

    public abstract class FinancialSeries2D : XYSeries2D
    {
        public string OpenValueDataMember { get; set; }
        public string HighValueDataMember { get; set; }
        public string LowValueDataMember { get; set; }
        public string CloseValueDataMember { get; set; }
    }

    public class StockSeries2D : FinancialSeries2D { }

    public class CandleStickSeries2D : FinancialSeries2D { }

    public class BoxPlotSeries2D : XYSeries2D { }

    // Pie, donut, funnel
    public abstract class PieSeries : Series { }

    public class PieSeries2D : PieSeries
    {
        public double HoleRadiusPercent { get; set; } = 60;
        public Pie2DModel Model { get; set; }
    }

    public class NestedDonutSeries2D : PieSeries2D { }

    public class FunnelSeries2D : Series { }
}
