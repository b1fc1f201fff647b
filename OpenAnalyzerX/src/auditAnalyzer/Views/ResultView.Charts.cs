using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ApplicationLogic;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ChartData;
using ApplicationLogic.DataObjects.ChartData.DataPoints;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tree;
using DevExpress.Xpf.Charts;
using GUIToolbox.Handlers;
using lanvaRix.Engine.Renderer;
using SeriesTypes = ApplicationLogic.DataObjects.ChartData.SeriesAndChartTypeMapper.SeriesTypes;
using ChartTypes = ApplicationLogic.DataObjects.ChartData.SeriesAndChartTypeMapper.ChartTypes;

namespace auditAnalyzer.Views
{
    /// <summary>
    /// Point of a chart series as the chart binds it: argument (the single label value, else the
    /// joined label text), value (the point's group value), the values of two- and four-value
    /// points and the labels (drill-down).
    /// </summary>
    public class ResultChartPoint
    {
        public object Argument { get; set; }
        public double? Value { get; set; }
        public double? Value1 { get; set; }
        public double? Value2 { get; set; }
        public double? Value3 { get; set; }
        public double? Value4 { get; set; }
        public List<object> Labels { get; set; }
    }

    /// <summary>
    /// Chart results: data loading, diagram, series, axes, legend and annotations.
    /// </summary>
    public partial class ResultView : UserControl
    {
        #region ####################### Series types ##############################

        /// <summary>
        /// Point, bar, line and area series (SeriesAndChartTypeMapper) are drawn from all rows and
        /// reduced to what the canvas can show; they cannot be mixed with other series types in one chart.
        /// </summary>
        private static bool NeedsPixelDeduplication(DataSeriesLayoutDataObject layout)
        {
            return layout != null && SeriesAndChartTypeMapper.NeedsPixelDeduplication(layout);
        }

        /// <summary>
        /// Line and area series let the chart resample long series.
        /// </summary>
        private static bool NeedsAllowResample(DataSeriesLayoutDataObject layout)
        {
            return layout != null && (layout.SeriesType == SeriesTypes.Line || layout.SeriesType == SeriesTypes.StepLine
                || layout.SeriesType == SeriesTypes.Area || layout.SeriesType == SeriesTypes.StepArea);
        }

        /// <summary>
        /// Row limit of one series: series that are reduced (NeedsPixelDeduplication) read all rows,
        /// the others the chart's preview limit.
        /// </summary>
        private static int GetEffectivePreviewLimit(DataSeriesLayoutDataObject layout, int chartLimit)
        {
            return NeedsPixelDeduplication(layout) ? int.MaxValue : chartLimit;
        }

        #endregion

        #region ####################### Data ##############################

        /// <summary>
        /// Reads up to <paramref name="limit"/> points of a series from the referenced table.
        /// </summary>
        private static IEnumerable LoadSeriesData(BaseDataSeries series, Project project, PropertyReference reference, int limit, CancellationToken ct)
        {
            return series switch
            {
                SingleValueDataSeries s1 => s1.GetSeriesPoints(project, reference, limit, null, ct).ToList(),
                DoubleValueDataSeries s2 => s2.GetSeriesPoints(project, reference, limit, null, ct).ToList(),
                FourValueDataSeries s4 => s4.GetSeriesPoints(project, reference, limit, null, ct).ToList(),
                _ => new List<BaseDataPoint>()
            };
        }

        /// <summary>
        /// Chart points of loaded data (data points or chart points).
        /// </summary>
        private static List<ResultChartPoint> ToChartPoints(IEnumerable data)
        {
            if (data is List<ResultChartPoint> points)
            {
                return points;
            }
            var result = new List<ResultChartPoint>();
            if (data == null)
            {
                return result;
            }
            foreach (object o in data)
            {
                if (o is BaseDataPoint p)
                {
                    object arg = p.Labels != null && p.Labels.Count == 1 && p.Labels[0] != null && p.Labels[0] != DBNull.Value ? p.Labels[0] : p.LabelText;
                    var point = new ResultChartPoint() { Argument = arg, Value = p.GroupValue, Labels = p.Labels };
                    if (p is DoubleValueDataPoint d)
                    {
                        point.Value1 = d.Value1;
                        point.Value2 = d.Value2;
                    }
                    else if (p is FourValueDataPoint f)
                    {
                        point.Value1 = f.Value1;
                        point.Value2 = f.Value2;
                        point.Value3 = f.Value3;
                        point.Value4 = f.Value4;
                    }
                    result.Add(point);
                }
                else if (o is ResultChartPoint cp)
                {
                    result.Add(cp);
                }
            }
            return result;
        }

        /// <summary>
        /// Reduces a point cloud to what a canvas of the given size can show (lanvaRix pixel
        /// deduplication; series up to its threshold stay whole).
        /// </summary>
        private static List<ResultChartPoint> DeduplicatePoints(IEnumerable data, double canvasW, double canvasH)
        {
            List<ResultChartPoint> points = ToChartPoints(data);
            var map = new Dictionary<ChartDataPoint, ResultChartPoint>(points.Count, ReferenceEqualityComparer.Instance);
            var input = new List<ChartDataPoint>(points.Count);
            foreach (ResultChartPoint p in points)
            {
                // Placed by the first value the series binds (a bubble's value, not its size).
                var dp = new ChartDataPoint() { Arg = p.Argument, Val = p.Value1 ?? p.Value ?? double.NaN };
                map[dp] = p;
                input.Add(dp);
            }
            List<ChartDataPoint> kept = PixelDeduplicator.Deduplicate(input, canvasW, canvasH);
            return kept.Select(k => map[k]).ToList();
        }

        /// <summary>
        /// One argument scale for all series: date/time or numeric when every argument is of that
        /// kind (numeric only when the data object says the x axis is numeric), else qualitative.
        /// </summary>
        private static ScaleType DetermineChartScaleType(ChartDataObject data, IEnumerable[] preloadedData)
        {
            bool allDates = true;
            bool allNumbers = true;
            bool any = false;
            foreach (IEnumerable seriesData in preloadedData)
            {
                foreach (ResultChartPoint p in ToChartPoints(seriesData))
                {
                    if (p.Argument == null)
                    {
                        continue;
                    }
                    any = true;
                    allDates &= p.Argument is DateTime;
                    allNumbers &= p.Argument is decimal || p.Argument is long || p.Argument is int || p.Argument is double;
                    if (!allDates && !allNumbers)
                    {
                        return ScaleType.Qualitative;
                    }
                }
            }
            if (!any)
            {
                return ScaleType.Qualitative;
            }
            if (allDates)
            {
                return ScaleType.DateTime;
            }
            return allNumbers && data != null && data.XAxisIsNumeric ? ScaleType.Numerical : ScaleType.Qualitative;
        }

        #endregion

        #region ####################### Diagram, series, axes ##############################

        /// <summary>
        /// Diagram of the chart type: without axes for pie-like charts, else an XY diagram with the
        /// layout's axis titles and value format.
        /// </summary>
        private Diagram GetDiagram(ChartLayoutDataObject layout)
        {
            if (layout.ChartType == ChartTypes.NoAxisSingleSeriesDiagram2D || layout.ChartType == ChartTypes.NoAxisMultiSeriesDiagram2D)
            {
                return new SimpleDiagram2D();
            }
            var diagram = new XYDiagram2D()
            {
                AxisX = new AxisX2D(),
                AxisY = new AxisY2D() { NumericScaleOptions = new ContinuousNumericScaleOptions() }
            };
            if (!string.IsNullOrWhiteSpace(layout.XAxisTitle))
            {
                diagram.AxisX.Title = new AxisTitle() { Content = layout.XAxisTitle };
            }
            if (!string.IsNullOrWhiteSpace(layout.YAxisTitle))
            {
                diagram.AxisY.Title = new AxisTitle() { Content = layout.YAxisTitle };
            }
            if (!string.IsNullOrWhiteSpace(layout.YAxisFormat))
            {
                diagram.AxisY.Label = new AxisLabel() { TextPattern = "{V:" + layout.YAxisFormat + "}" };
            }
            return diagram;
        }

        /// <summary>
        /// Argument labels of the x axis for the scale type (date, number or text).
        /// </summary>
        private static void ConfigureAxisXLabels(Diagram diagram, ScaleType scaleType)
        {
            if (diagram is not XYDiagram2D xy)
            {
                return;
            }
            xy.AxisX ??= new AxisX2D();
            var label = new AxisLabel();
            switch (scaleType)
            {
                case ScaleType.DateTime:
                    label.TextPattern = "{A:d}";
                    xy.AxisX.DateTimeScaleOptions = new ContinuousDateTimeScaleOptions();
                    break;
                case ScaleType.Numerical:
                    label.TextPattern = "{A:N0}";
                    break;
                default:
                    label.TextPattern = "{A}";
                    xy.AxisX.QualitativeScaleOptions = new QualitativeScaleOptions() { AutoGrid = true };
                    break;
            }
            Axis2D.SetResolveOverlappingOptions(label, new AxisLabelResolveOverlappingOptions() { AllowRotate = true, AllowStagger = true, AllowHide = true });
            xy.AxisX.Label = label;
        }

        /// <summary>
        /// Series of the layout's series type bound to the series' points (loaded here when not
        /// preloaded).
        /// </summary>
        private Series GetSeries(BaseDataSeries dataSeries, Project project, PropertyReference reference, DataSeriesLayoutDataObject layout, int limit, IEnumerable preloaded)
        {
            Series series = layout.SeriesType switch
            {
                SeriesTypes.Pie => new PieSeries2D(),
                SeriesTypes.Donut => new PieSeries2D() { HoleRadiusPercent = 50 },
                SeriesTypes.NestedDonut => new NestedDonutSeries2D(),
                SeriesTypes.Funnel => new FunnelSeries2D(),
                SeriesTypes.Area => new AreaSeries2D(),
                SeriesTypes.StackedArea => new AreaStackedSeries2D(),
                SeriesTypes.FullStackedArea => new AreaFullStackedSeries2D(),
                SeriesTypes.FullStackedSplineArea => new SplineAreaFullStackedSeries2D(),
                SeriesTypes.SplineArea => new SplineAreaSeries2D(),
                SeriesTypes.StackedSplineArea => new SplineAreaStackedSeries2D(),
                SeriesTypes.StepArea => new AreaStepSeries2D(),
                SeriesTypes.StackedStepArea => new AreaStepStackedSeries2D(),
                SeriesTypes.FullStackedStepArea => new AreaStepFullStackedSeries2D(),
                SeriesTypes.SideBySideBar => new BarSideBySideSeries2D(),
                SeriesTypes.SideBySideStackedBar => new BarSideBySideStackedSeries2D(),
                SeriesTypes.SideBySideFullStackedBar => new BarSideBySideFullStackedSeries2D(),
                SeriesTypes.FullStackedBar => new BarSideBySideFullStackedSeries2D(),
                SeriesTypes.Spline => new SplineSeries2D(),
                SeriesTypes.StackedLine => new LineStackedSeries2D(),
                SeriesTypes.FullStackedLine => new LineFullStackedSeries2D(),
                SeriesTypes.StepLine => new LineStepSeries2D(),
                SeriesTypes.ScatterLine => new LineScatterSeries2D(),
                SeriesTypes.Point => new PointSeries2D(),
                SeriesTypes.Waterfall => new WaterfallSeries2D(),
                SeriesTypes.RangeArea => new RangeAreaSeries2D(),
                SeriesTypes.SideBySideRangeBar => new RangeBarSideBySideSeries2D(),
                SeriesTypes.OverlappedRangeBar => new RangeBarOverlappedSeries2D(),
                SeriesTypes.Bubble => new BubbleSeries2D(),
                SeriesTypes.Stock => new StockSeries2D(),
                SeriesTypes.CandleStick => new CandleStickSeries2D(),
                SeriesTypes.Boxplot => new BoxPlotSeries2D(),
                _ => new LineSeries2D()
            };
            series.DisplayName = string.IsNullOrWhiteSpace(layout.SeriesDisplayName) ? dataSeries.Name : layout.SeriesDisplayName;
            series.ShowInLegend = layout.ShowInLegend;
            series.LabelsVisibility = layout.ShowDataPointLabels;
            if (series is XYSeries2D xySeries && !layout.SeriesColor.IsTransparentColor && layout.SeriesColor.Alpha > 0)
            {
                xySeries.Brush = new SolidColorBrush(new GUIToolbox.Converter.ColorContainerConverter().ColorFromContainer(layout.SeriesColor));
            }
            IEnumerable data = preloaded ?? LoadSeriesData(dataSeries, project, reference, limit, CancellationToken.None);
            series.DataSource = ToChartPoints(data);
            series.ArgumentDataMember = nameof(ResultChartPoint.Argument);
            series.ValueDataMember = nameof(ResultChartPoint.Value);
            // Series with several values per point bind them in the order
            // SeriesAndChartTypeMapper.GetSeriesValueNames names them (Boxplot names none).
            switch (series)
            {
                case RangeAreaSeries2D rangeArea:
                    // minimum, maximum
                    rangeArea.ValueDataMember = nameof(ResultChartPoint.Value1);
                    rangeArea.Value2DataMember = nameof(ResultChartPoint.Value2);
                    break;
                case RangeBarSeries2D rangeBar:
                    // minimum, maximum
                    rangeBar.ValueDataMember = nameof(ResultChartPoint.Value1);
                    rangeBar.Value2DataMember = nameof(ResultChartPoint.Value2);
                    break;
                case BubbleSeries2D bubble:
                    // value, bubble size
                    bubble.ValueDataMember = nameof(ResultChartPoint.Value1);
                    bubble.WeightDataMember = nameof(ResultChartPoint.Value2);
                    break;
                case FinancialSeries2D financial:
                    // minimum, maximum, opening price, closing price
                    financial.LowValueDataMember = nameof(ResultChartPoint.Value1);
                    financial.HighValueDataMember = nameof(ResultChartPoint.Value2);
                    financial.OpenValueDataMember = nameof(ResultChartPoint.Value3);
                    financial.CloseValueDataMember = nameof(ResultChartPoint.Value4);
                    break;
            }
            return series;
        }

        /// <summary>
        /// Corner of the "points reduced" banner: top right, unless a shown legend sits in that
        /// corner inside the diagram (then top left).
        /// </summary>
        private static (AnnotationHorizontalAlignment, AnnotationVerticalAlignment) GetAnnotationAlignment(ChartLegendPosition legendPosition, bool showLegend)
        {
            if (showLegend && legendPosition == ChartLegendPosition.RightTop)
            {
                return (AnnotationHorizontalAlignment.Left, AnnotationVerticalAlignment.Top);
            }
            return (AnnotationHorizontalAlignment.Right, AnnotationVerticalAlignment.Top);
        }

        /// <summary>
        /// Banner telling that points were reduced for display (with the total when one series was
        /// reduced).
        /// </summary>
        private static void AddReducedPointsAnnotation(ChartControl chart, int totalReducedPoints, int reducedSeriesCount, AnnotationHorizontalAlignment halign, AnnotationVerticalAlignment valign)
        {
            var labels = ApplicationLogic.Application.LanguageHandler.AllText.Labels;
            string text = reducedSeriesCount == 1
                ? string.Format(labels.T1_ChartAnnotationReducedPoints, totalReducedPoints.ToString("N0"))
                : labels.T1_ChartAnnotationReducedPointsMulti;
            IDockTarget dockTarget = chart.Diagram is XYDiagram2D xy && xy.DefaultPane != null ? xy.DefaultPane : chart.Diagram;
            var annotation = new Annotation()
            {
                Content = text,
                FontFamily = new FontFamily("Tahoma"),
                Background = new SolidColorBrush(Color.FromRgb(255, 250, 205)),
                BorderBrush = Brushes.DimGray,
                BorderThickness = new Thickness(1),
                ShapePosition = new FreePosition() { DockTarget = dockTarget, HorizontalAlignment = halign, VerticalAlignment = valign }
            };
            chart.Annotations.Add(annotation);
        }

        #endregion

        #region ####################### Chart events ##############################

        /// <summary>
        /// Chart context menu: copy the chart as image.
        /// </summary>
        private void Chart_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is not ChartControl chart)
                {
                    return;
                }
                var menu = new ContextMenu();
                var itemCopy = new MenuItem() { Header = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_CopyToClipboard };
                itemCopy.Click += (s, a) =>
                {
                    try
                    {
                        int w = Math.Max(1, (int)chart.ActualWidth);
                        int h = Math.Max(1, (int)chart.ActualHeight);
                        var bitmap = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
                        bitmap.Render(chart);
                        Clipboard.SetImage(bitmap);
                    }
                    catch (Exception ex)
                    {
                        ParentWindow.DisplayException(ex);
                    }
                };
                menu.Items.Add(itemCopy);
                _cMenuOpen = menu;
                menu.PlacementTarget = chart;
                menu.IsOpen = true;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Double click on a chart point calls the result's drill-down function with the point's
        /// labels (its argument when it has none).
        /// </summary>
        private void chart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is ChartControl chart && chart.Tag is Tuple<BaseResult, AppNodeHandler> tuple
                    && !string.IsNullOrEmpty(tuple.Item1.FunctionName) && tuple.Item2 != null
                    && chart.CalcHitInfo(e.GetPosition(chart))?.SeriesPoint?.Tag is ResultChartPoint point)
                {
                    var drilldown = new DrilldownParameterContainer(tuple.Item1.FunctionName,
                        point.Labels != null && point.Labels.Count > 0 ? new List<object>(point.Labels) : new List<object>() { point.Argument });
                    tuple.Item2.RaiseScriptFunctionEvent(new ScriptFunctionEventArgs(tuple.Item2.LocalID, drilldown.FunctionName, drilldown.Parameters));
                }
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        #endregion
    }
}
