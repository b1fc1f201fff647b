/*
 * Turns one chart result into a lanvaRix template plus data container and saves both as a chart
 * container file. Write picks a template type from the layout's chart type and copies title,
 * legend and axis texts onto it. It then reads every data series of the chart data through
 * ReadPoints. The point labels go once into a shared argument series, and each value position of a
 * series becomes its own decimal column with a matching series template. A missing layout gives a
 * bar template with default texts, and every series is then visible under its own name.
 */
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ChartData;
using ApplicationLogic.DataObjects.ChartData.DataPoints;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic;
using lanvaRix.Data;
using lanvaRix.Engine;
using lanvaRix.Template;

namespace HeadlessFramework
{
    /// <summary>
    /// The container-file exporter ExportResultWriter_BatchMode takes: turns a chart result (its series read from the
    /// table, its layout) into a lanvaRix template and data container and saves them as a chart container file.
    /// </summary>
    internal static class ChartContainerFileExporter
    {
        /// <summary>
        /// Name of the renderer that shows the file later (the WPF renderer of the main window).
        /// </summary>
        public const string RendererName = "DevExpress WPF Charts";

        /// <summary>
        /// Name of the data series holding the point labels.
        /// </summary>
        public const string ArgumentSeriesName = "Argument";

        public static string Write(ChartResult chartResult, ProjectResultExportSetupChart setup, string targetFile)
        {
            ChartDataObject chartData = (ChartDataObject)chartResult.DataObject;
            ChartLayoutDataObject layout = chartResult.Layout;
            // A missing layout yields an empty dictionary, so the TryGetValue lookups below simply
            // find nothing.
            Dictionary<string, DataSeriesLayoutDataObject> seriesLayouts = layout?.GetSeriesLayouts() ?? new Dictionary<string, DataSeriesLayoutDataObject>();
            ChartEngine engine = new ChartEngine();

            // A null layout switches on null, falls to the default arm and gives a bar template.
            ChartTemplate template = layout?.ChartType switch
            {
                SeriesAndChartTypeMapper.ChartTypes.NoAxisSingleSeriesDiagram2D => engine.CreatePieTemplate(),
                SeriesAndChartTypeMapper.ChartTypes.NoAxisMultiSeriesDiagram2D => engine.CreateNestedDonutTemplate(),
                SeriesAndChartTypeMapper.ChartTypes.XYDiagramRelative2D => engine.CreateFullStackedBarTemplate(),
                _ => engine.CreateBarTemplate()
            };
            // Only the series templates added in the loop below remain in the template.
            template.Series.Clear();
            // Name and Title both receive the layout title. A null, empty or whitespace title,
            // including the case of no layout, falls back to the result's display name, so
            // layout.ChartTitle is only read when layout is not null.
            template.Name = template.Title = string.IsNullOrWhiteSpace(layout?.ChartTitle) ? chartResult.DisplayName : layout.ChartTitle;
            template.Legend.Visible = layout?.ShowLegend ?? true;
            template.Legend.Title = layout?.LegendTitle ?? string.Empty;
            if (template is AxisChartTemplate axisTemplate)
            {
                axisTemplate.XAxis.Title = layout?.XAxisTitle ?? string.Empty;
                axisTemplate.YAxis.Title = layout?.YAxisTitle ?? string.Empty;
                axisTemplate.YAxis.Format = layout?.YAxisFormat ?? string.Empty;
            }

            ChartDataContainer data = engine.CreateDataContainer();
            DataSeries<string> arguments = engine.CreateSeries<string>(ArgumentSeriesName);
            data.AddSeries(arguments);
            // The argument series is the first one in the container, and the template refers to it
            // by name.
            template.ArgumentDataSeriesName = ArgumentSeriesName;

            foreach (BaseDataSeries series in chartData.DataSeries.Values)
            {
                // one row of values per point: single, double or four values
                List<(string Label, double?[] Values)> points = ReadPoints(series, chartData);
                // Labels are filled once, from the first series that yields points. If the first
                // series has no points, the next series fills them. Labels of later series are not
                // compared with these.
                if (arguments.Count == 0)
                {
                    arguments.AddRange(points.Select(p => p.Label));
                }
                seriesLayouts.TryGetValue(series.Name, out DataSeriesLayoutDataObject seriesLayout);
                // A series with no points still gets one column named after the series, holding no
                // values, together with its series template.
                int valueCount = points.Count == 0 ? 1 : points[0].Values.Length;
                for (int v = 0; v < valueCount; v++)
                {
                    // For a four-value series named "Load", this produces columns "Load (1)" to
                    // "Load (4)". A single-value series keeps its plain name.
                    string name = valueCount == 1 ? series.Name : $"{series.Name} ({v + 1})";
                    DataSeries<decimal> values = engine.CreateSeries<decimal>(name);
                    foreach (var point in points)
                    {
                        // A null double stays null through decimal? and the object cast. The
                        // explicit double-to-decimal conversion throws OverflowException for NaN,
                        // infinity or values outside the decimal range.
                        values.Add((object)(decimal?)point.Values[v]);
                    }
                    data.AddSeries(values);

                    // The current count is passed, so the templates are numbered 0, 1, 2… in the
                    // order their columns are added.
                    var seriesTemplate = engine.CreateSeriesTemplate(template.Series.Count);
                    seriesTemplate.DataSeriesName = name;
                    // All columns built from one source series share its display name and hidden
                    // flag.
                    seriesTemplate.DisplayName = string.IsNullOrWhiteSpace(seriesLayout?.SeriesDisplayName) ? name : seriesLayout.SeriesDisplayName;
                    seriesTemplate.Hidden = seriesLayout?.Hidden ?? false;
                    template.Series.Add(seriesTemplate);
                }
            }

            // Returns the same path it was given.
            engine.SaveContainerFile(targetFile, template, data, RendererName);
            return targetFile;
        }

        private static List<(string Label, double?[] Values)> ReadPoints(BaseDataSeries series, ChartDataObject chartData)
        {
            Project project = chartData.Project;
            PropertyReference reference = chartData.Reference;
            // Each point becomes a new array of one, two or four values, and Write takes the
            // length of the first array as its column count. Any other series type gives no
            // points.
            IEnumerable<(BaseDataPoint Point, double?[] Values)> points = series switch
            {
                SingleValueDataSeries single => single.GetSeriesPoints(project, reference, int.MaxValue).Select(p => ((BaseDataPoint)p, new[] { p.Value })),
                DoubleValueDataSeries pair => pair.GetSeriesPoints(project, reference, int.MaxValue).Select(p => ((BaseDataPoint)p, new[] { p.Value1, p.Value2 })),
                FourValueDataSeries four => four.GetSeriesPoints(project, reference, int.MaxValue).Select(p => ((BaseDataPoint)p, new[] { p.Value1, p.Value2, p.Value3, p.Value4 })),
                _ => Enumerable.Empty<(BaseDataPoint, double?[])>()
            };
            // Only the label text and the values are kept; the point objects are dropped.
            return points.Select(p => (p.Point.LabelText, p.Values)).ToList();
        }
    }
}
