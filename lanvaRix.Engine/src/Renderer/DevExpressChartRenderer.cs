/*
 * Renders a chart template and its data onto a DevExpress WPF ChartControl, and reads a rendered
 * control back into a template and data pair. Render clears the control, builds title, diagram,
 * palette, legend and series inside one BeginInit/EndInit batch, then adds annotations; relative
 * annotations get their position on the first LayoutUpdated. Series values pass through
 * BuildPoints and, if enabled, pixel deduplication, and are bound as ChartDataPoint lists.
 * ExportToPng lays the control out at a fixed logical width and clears it afterwards.
 * ExtractContainerFile relies on the conventions Render writes: label patterns, the " [#: n]" name
 * suffix, the 8 px preset margin and the "__args__" argument series.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Charts;
using lanvaRix.Data;
using lanvaRix.Template;
using lanvaRix.Template.Settings;

namespace lanvaRix.Engine.Renderer;

/// <summary>
/// XAML Renderer using DevExpress WPF Charts (Windows only).
/// - X and Y axes are built from the template's axis settings
/// - MarkerVisible on LineScatterSeries2D → dots rendered on line
/// </summary>
public class DevExpressChartRenderer : IChartRenderer
{
    /// <summary>
    /// Logical width used for PNG export and as fallback while the chart
    /// has no measured size yet.
    /// </summary>
    private const double ReferenceWidth = 1280.0;

    /// <summary>
    /// Logical height used as fallback while the chart has no measured size yet.
    /// </summary>
    private const double ReferenceHeight = 800.0;

    /// <summary>
    /// Name of the argument series built during extraction; ExtractContainerFile also stores it in
    /// ArgumentDataSeriesName, so a later Render finds the same series through TryGetSeries.
    /// </summary>
    private const string ExtractedArgSeriesName = "__args__";

    /// <summary>
    /// Matches the point-count suffix that BuildSeries appends when ShowPointCount is set. It is
    /// anchored at the end, so only a trailing suffix is removed: "Sales [#: 42]" becomes "Sales",
    /// while "Sales [#: 42] EU" stays as it is.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex _pointCountSuffix =
        new(@" \[#: \d+\]$", System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Also passed to ChartContainerFile.Create by ExtractContainerFile to label where the
    /// extracted file came from.
    /// </summary>
    public string DisplayName => "DevExpress WPF Charts";

    /// <summary>Raised when rendering fails; the exception is rethrown afterwards.</summary>
    public event EventHandler<Exception>? RenderFailed;

    /// <summary>
    /// The control is returned empty; Render fills it later and ClearChart resets it.
    /// </summary>
    public FrameworkElement CreateChartControl()
    {
        var chart = new ChartControl();
        // ClearChart sets AutoLayout back to false as well, so the control keeps this setting
        // across repeated renders.
        chart.AutoLayout = false;
        return chart;
    }

    /// <summary>
    /// Fills a control made by CreateChartControl. strictDataMatching is passed down to
    /// ResolveSeriesKey and decides whether a series may only use its explicit DataSeriesName. Any
    /// failure leaves the control empty, raises RenderFailed and rethrows.
    /// </summary>
    public void Render(
        FrameworkElement chartControl,
        ChartTemplate template,
        ChartDataContainer data,
        bool strictDataMatching = false)
    {
        // Only a ChartControl can be filled; for a null argument the message shows an empty type
        // name.
        if (chartControl is not ChartControl ctrl)
            throw new ArgumentException(
                $"Expected {nameof(ChartControl)}, got {chartControl?.GetType().Name}.",
                nameof(chartControl));

        // The outer try also covers BuildAnnotations, which runs after EndInit, so a failure at
        // any stage gets the same cleanup and event.
        try
        {
            // Batch mutations (Title, Diagram, Series) so the chart relayouts
            // once at EndInit. On error the finally block still calls EndInit
            // to keep WPF's init stack balanced.
            ctrl.BeginInit();
            try
            {
                // Removes titles, series, legends, annotations and the diagram left by an earlier
                // Render, so calling Render again on the same control does not stack a second
                // copy.
                ClearChart(ctrl);

                // Title
                if (!string.IsNullOrWhiteSpace(template.Title))
                {
                    // Left and Right map directly; Center and any other value give Center.
                    var chartTitle = template.TitleAlignment switch
                    {
                        ChartTitleAlignment.Left  => System.Windows.HorizontalAlignment.Left,
                        ChartTitleAlignment.Right => System.Windows.HorizontalAlignment.Right,
                        _                         => System.Windows.HorizontalAlignment.Center
                    };
                    // Same mapping for the text inside the title block, so wrapped lines line up
                    // on the same side as the block itself.
                    var textAlignment = template.TitleAlignment switch
                    {
                        ChartTitleAlignment.Left  => System.Windows.TextAlignment.Left,
                        ChartTitleAlignment.Right => System.Windows.TextAlignment.Right,
                        _                         => System.Windows.TextAlignment.Center
                    };

                    // A custom content template shows the title as a wrapping TextBlock, so long
                    // titles break into lines instead of being cut.
                    var titleDataTemplateFactory = new FrameworkElementFactory(typeof(TextBlock));
                    titleDataTemplateFactory.SetValue(TextBlock.TextAlignmentProperty, textAlignment);
                    titleDataTemplateFactory.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
                    titleDataTemplateFactory.SetValue(
                        System.Windows.FrameworkElement.HorizontalAlignmentProperty, chartTitle);
                    // A Binding with no path binds to the DataContext, which for a ContentTemplate
                    // is the Title's Content, here the template.Title string.
                    titleDataTemplateFactory.SetBinding(
                        TextBlock.TextProperty,
                        new Binding());

                    var titleDataTemplate = new DataTemplate { VisualTree = titleDataTemplateFactory };
                    // Sealing makes the template read-only before it is handed to the chart.
                    titleDataTemplate.Seal();

                    // HorizontalAlignment is kept on the Title itself as well;
                    // BuildExtractedTemplate reads Titles[0].HorizontalAlignment to recover
                    // TitleAlignment.
                    ctrl.Titles.Add(new Title
                    {
                        Content = template.Title,
                        HorizontalAlignment = chartTitle,
                        ContentTemplate = titleDataTemplate
                    });
                }

                // The diagram must be on the control before BuildSeries, which adds series and
                // secondary Y axes to this diagram object.
                var diagram = BuildDiagram(template);
                ctrl.Diagram = diagram;

                // Only radial charts (SimpleDiagram2D) take their colours from a palette; XY
                // series get an explicit Brush per series in BuildSeries.
                if (diagram is SimpleDiagram2D)
                    ctrl.Palette = BuildEffectivePalette(template);

                // Legend before series, so BuildSeries only adds series; the legend collection is
                // read back by ExtractLegendSettings.
                BuildLegend(ctrl, template);
                // Done last inside the batch because it needs the diagram and its axes already in
                // place.
                BuildSeries(ctrl, diagram, template, data, strictDataMatching);
            }
            finally
            {
                ctrl.EndInit();
            }

            // Runs after EndInit; the diagram set above is passed in, since annotations dock to
            // its default pane or to the diagram itself.
            BuildAnnotations(ctrl, template, ctrl.Diagram!);
        }
        catch (Exception ex)
        {
            // Leaves the control empty rather than half built; subscribers to RenderFailed then
            // see the exception before it is rethrown unchanged.
            ClearChart(ctrl);
            RenderFailed?.Invoke(this, ex);
            throw;
        }
    }

    /// <summary>
    /// Renders the control to a PNG of exactly width × height pixels. The layout is always done at
    /// a logical width of 1280 with the requested aspect ratio, and the DPI is scaled so the pixel
    /// size matches. Example: 2560 × 1600 gives a logical height of 1280 · 1600 / 2560 = 800 and a
    /// DPI of 2560 / 1280 · 96 = 192, so 1280 logical units become 2560 pixels.
    /// </summary>
    public void ExportToPng(
        FrameworkElement chartControl,
        string filePath,
        int width,
        int height)
    {
        if (chartControl is not ChartControl ctrl)
            throw new ArgumentException(
                $"Expected {nameof(ChartControl)}, got {chartControl?.GetType().Name}.",
                nameof(chartControl));

        // A null path throws ArgumentNullException; an empty or whitespace path throws
        // ArgumentException.
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        try
        {
            // The logical width is fixed, so text and labels keep the same size relative to the
            // chart whatever pixel size is asked for; only the DPI changes.
            double logicalW = ReferenceWidth;
            double logicalH = ReferenceWidth * height / width;

            // Explicit Width and Height make the following Measure and Arrange produce exactly
            // this size; ClearChart does not reset them.
            ctrl.Width = logicalW;
            ctrl.Height = logicalH;

            ctrl.Measure(new Size(logicalW, logicalH));
            ctrl.Arrange(new Rect(0, 0, logicalW, logicalH));
            // Forces any pending layout to finish, so the bitmap captures the arranged chart and
            // not a stale state.
            ctrl.UpdateLayout();

            // At 96 DPI one logical unit is one pixel; scaling the DPI by width / 1280 makes the
            // 1280-unit layout fill exactly width pixels.
            double dpi = width / logicalW * 96.0;

            var rtb = new RenderTargetBitmap(
                width, height, dpi, dpi,
                System.Windows.Media.PixelFormats.Pbgra32);
            // Pbgra32 keeps an alpha channel, so transparent areas of the chart stay transparent
            // in the PNG.
            rtb.Render(ctrl);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rtb));
            // File.Create overwrites an existing file; the using declaration closes the stream
            // when the try block ends.
            using var stream = File.Create(filePath);
            encoder.Save(stream);
        }
        finally
        {
            // Clears the chart after export whether or not it succeeded, so the caller has to call
            // Render again before showing or exporting it once more.
            ClearChart(ctrl);
        }
    }

    // -------------------------------------------------------------------------
    // Chart lifecycle
    // -------------------------------------------------------------------------

    private static void ClearChart(ChartControl chart)
    {
        // Puts the control back into the state CreateChartControl produces.
        chart.AutoLayout = false;
        chart.Titles.Clear();
        // Series are cleared through the diagram before it is detached; the null check covers the
        // first render and a chart that was already cleared.
        chart.Diagram?.Series.Clear();
        chart.Legends.Clear();
        chart.Annotations.Clear();
        // Detaching the diagram removes its axes and secondary axes too, so BuildDiagram always
        // starts from a fresh diagram.
        chart.Diagram = null;
    }

    // -------------------------------------------------------------------------
    // Diagram
    // -------------------------------------------------------------------------

    private static Diagram BuildDiagram(ChartTemplate template)
    {
        // The four axis-based template types get an XY diagram; every other type, such as Pie,
        // Donut, Funnel and NestedDonut, gets a SimpleDiagram2D.
        if (template.ChartType is ChartTemplateType.Axis or ChartTemplateType.FullStackedAxis
            or ChartTemplateType.HorizontalAxis or ChartTemplateType.HorizontalFullStackedAxis)
        {
            // Rotated swaps the axes for the horizontal variants; DetectTemplateType reads Rotated
            // back to tell the horizontal types apart.
            var diagram = new XYDiagram2D
            {
                DefaultPane = new Pane(),
                Rotated = template.ChartType is ChartTemplateType.HorizontalAxis or ChartTemplateType.HorizontalFullStackedAxis,
            };
            // Without IHasAxes the diagram keeps the DevExpress default axes.
            if (template is IHasAxes hasAxes)
            {
                diagram.AxisX = BuildAxisX(hasAxes.XAxis);
                diagram.AxisY = BuildAxisY(hasAxes.YAxis);
            }
            return diagram;
        }

        return new SimpleDiagram2D();
    }

    /// <summary>
    /// Builds the argument axis from the template settings. A format without braces is wrapped for
    /// the labels and turned into an "{A:…}" crosshair pattern, label overlap is handled by the
    /// chart, and a log scale takes priority over a fixed grid step.
    /// </summary>
    private static AxisX2D BuildAxisX(AxisSettings s)
    {
        var axis = new AxisX2D();
        if (!string.IsNullOrWhiteSpace(s.Title))
            axis.Title = new AxisTitle { Content = s.Title };

        // Label overlap resolution: DX rotates, staggers or hides labels
        // automatically (AllowHide).
        var label = new AxisLabel();
        if (!string.IsNullOrWhiteSpace(s.Format))
        {
            // Example: format "N0" becomes the label pattern "{V:N0}"; a format that already
            // contains braces is used unchanged.
            label.TextPattern = WrapAxisFormat(s.Format);
            // The crosshair label shows the argument, so the same plain format goes into an {A:…}
            // placeholder instead: "N0" becomes "{A:N0}".
            string chFormat = s.Format.Contains('{') ? s.Format : "{A:" + s.Format + "}";
            axis.CrosshairAxisLabelOptions = new CrosshairAxisLabelOptions { Pattern = chFormat };
        }
        // Options are attached to the label object; MinIndent sets the minimum gap kept between
        // neighbouring labels.
        Axis2D.SetResolveOverlappingOptions(label, new AxisLabelResolveOverlappingOptions
        {
            AllowRotate  = true,
            AllowStagger = true,
            AllowHide    = true,
            MinIndent    = 3,
        });
        axis.Label = label;

        // Ticks: major + minor linked
        ApplyTickSettings(axis, s.Ticks);

        // Scale: logarithm OR step size — LogScale wins.
        if (s.LogScale)
        {
            // Because the grid step sits in the else branch, MajorInterval is ignored on the X
            // axis whenever LogScale is set.
            axis.Logarithmic = true;
            axis.LogarithmicBase = s.LogarithmicBase;
        }
        else if (s.Ticks.MajorInterval is { } majorStep)
        {
            // The qualitative grid spacing is a whole number of categories: a step below 1 becomes
            // 1 and a fractional step is truncated, so 2.7 gives 2.
            axis.QualitativeScaleOptions = new QualitativeScaleOptions
            {
                AutoGrid = false,
                GridSpacing = (int)Math.Max(1, majorStep),
            };
        }

        // Min/Max → WholeRange.
        if (s.Min.HasValue || s.Max.HasValue)
        {
            // A bound that is given gets no side margin, a free bound gets 10 percent of the axis
            // range. Example: only Min = 0 gives StartSideMargin 0 and EndSideMargin 10.
            var range = new DevExpress.Xpf.Charts.Range
            {
                SideMarginSizeUnit = SideMarginSizeUnit.AxisRangePercentage,
                StartSideMargin = s.Min.HasValue ? 0 : 10,
                EndSideMargin   = s.Max.HasValue ? 0 : 10,
            };
            if (s.Min.HasValue) range.MinValue = s.Min.Value;
            if (s.Max.HasValue) range.MaxValue = s.Max.Value;
            axis.WholeRange = range;
        }

        // FillAxisYSettings and ExtractAxisXSettings read these properties back when a chart is
        // extracted.
        return axis;
    }

    /// <summary>
    /// Applies the Y-axis settings (title, format, tick marks, logarithmic,
    /// step size, Min/Max) to a Y axis (primary or additional).
    /// </summary>
    private static void ApplyYAxisSettings(Axis2D axis, AxisSettings s)
    {
        // Shared by the primary and additional Y axes, so both get the same handling; unlike the X
        // axis, no crosshair pattern and no overlap options are set.
        if (!string.IsNullOrWhiteSpace(s.Title))
            axis.Title = new AxisTitle { Content = s.Title };

        // Same wrapping as the X axis: "F2" becomes "{V:F2}"; UnwrapAxisFormat turns it back on
        // extraction.
        if (!string.IsNullOrWhiteSpace(s.Format))
            axis.Label = new AxisLabel { TextPattern = WrapAxisFormat(s.Format) };

        // Tick and grid line settings are applied the same way as on the X axis.
        ApplyTickSettings(axis, s.Ticks);

        // Logarithmic — Y axis is always quantitative.
        if (s.LogScale)
        {
            // Unlike the X axis there is no else here, so a log scale and a fixed grid step can
            // both apply on a Y axis.
            axis.Logarithmic = true;
            axis.LogarithmicBase = s.LogarithmicBase;
        }

        // Step size for the Y axis.
        if (s.Ticks.MajorInterval is { } step && axis is AxisY2D numericY)
        {
            // SecondaryAxisY2D is also an AxisY2D, so additional axes get the step too. The
            // numeric spacing keeps fractions: a step of 0.5 stays 0.5.
            numericY.NumericScaleOptions = new ContinuousNumericScaleOptions
            {
                AutoGrid = false,
                GridSpacing = step,
            };
        }

        // Min/Max → WholeRange — Y is always quantitative.
        if (s.Min.HasValue || s.Max.HasValue)
        {
            // Same margin rule as on the X axis: 0 at a fixed bound, 10 percent at a free one.
            var range = new DevExpress.Xpf.Charts.Range
            {
                SideMarginSizeUnit = SideMarginSizeUnit.AxisRangePercentage,
                StartSideMargin = s.Min.HasValue ? 0 : 10,
                EndSideMargin   = s.Max.HasValue ? 0 : 10,
            };
            if (s.Min.HasValue) range.MinValue = s.Min.Value;
            if (s.Max.HasValue) range.MaxValue = s.Max.Value;
            axis.WholeRange = range;
        }
    }

    /// <summary>
    /// Primary Y axis, set on the diagram by BuildDiagram.
    /// </summary>
    private static AxisY2D BuildAxisY(AxisSettings s)
    {
        var axis = new AxisY2D();
        ApplyYAxisSettings(axis, s);
        return axis;
    }

    /// <summary>
    /// Additional Y axis; BuildSeries adds it to SecondaryAxesY and routes series to it by Id.
    /// </summary>
    private static SecondaryAxisY2D BuildSecondaryAxisY(AxisSettings s)
    {
        var axis = new SecondaryAxisY2D();
        ApplyYAxisSettings(axis, s);
        return axis;
    }

    /// <summary>
    /// The four visibility flags and the minor count are always written; brushes only when a colour
    /// is given, so the chart's default grid colours stay in place otherwise.
    /// </summary>
    private static void ApplyTickSettings(Axis2D axis, AxisTickSettings t)
    {
        axis.GridLinesVisible      = t.ShowMajorGridLines;
        axis.GridLinesMinorVisible = t.ShowMinorGridLines;
        axis.TickmarksVisible      = t.ShowMajorTicks;
        axis.TickmarksMinorVisible = t.ShowMinorTicks;
        axis.MinorCount            = t.MinorTickCount;
        if (t.MajorGridLineColor.HasValue)
            axis.GridLinesBrush = ToSolidBrush(t.MajorGridLineColor.Value);
        if (t.MinorGridLineColor.HasValue)
            axis.GridLinesMinorBrush = ToSolidBrush(t.MinorGridLineColor.Value);
    }

    // -------------------------------------------------------------------------
    // Legend
    // -------------------------------------------------------------------------

    private static void BuildLegend(ChartControl chart, ChartTemplate template)
    {
        // One legend is always added, even when hidden, so extraction can read its visibility,
        // title and position back from Legends[0].
        var legend = new Legend { Visible = template.Legend.Visible };

        if (!string.IsNullOrWhiteSpace(template.Legend.Title))
            legend.Title = new LegendTitle
            {
                Content = template.Legend.Title,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };

        // Shared with the result view's charts, so both place the legend the same way.
        ApplyLegendPosition(legend, template.Legend.Position);
        chart.Legends.Add(legend);
    }

    /// <summary>
    /// Places the legend (outside positions beside the diagram, the others in a corner inside it);
    /// the result view's charts use it too.
    /// </summary>
    internal static void ApplyLegendPosition(Legend legend, LegendPosition position)
    {
        // Outside positions also set the item orientation: horizontal above or below the diagram,
        // vertical beside it. Corner positions leave the orientation as it is.
        // ExtractLegendSettings reverses this table.
        switch (position)
        {
            case LegendPosition.TopOutside:
                legend.HorizontalPosition = HorizontalPosition.Center;
                legend.VerticalPosition = VerticalPosition.TopOutside;
                legend.Orientation = System.Windows.Controls.Orientation.Horizontal;
                break;
            case LegendPosition.BottomOutside:
                legend.HorizontalPosition = HorizontalPosition.Center;
                legend.VerticalPosition = VerticalPosition.BottomOutside;
                legend.Orientation = System.Windows.Controls.Orientation.Horizontal;
                break;
            case LegendPosition.LeftOutside:
                legend.HorizontalPosition = HorizontalPosition.LeftOutside;
                legend.VerticalPosition = VerticalPosition.Center;
                legend.Orientation = System.Windows.Controls.Orientation.Vertical;
                break;
            case LegendPosition.RightOutside:
                legend.HorizontalPosition = HorizontalPosition.RightOutside;
                legend.VerticalPosition = VerticalPosition.Center;
                legend.Orientation = System.Windows.Controls.Orientation.Vertical;
                break;
            case LegendPosition.LeftTop:
                legend.HorizontalPosition = HorizontalPosition.Left;
                legend.VerticalPosition = VerticalPosition.Top;
                break;
            case LegendPosition.LeftBottom:
                legend.HorizontalPosition = HorizontalPosition.Left;
                legend.VerticalPosition = VerticalPosition.Bottom;
                break;
            case LegendPosition.RightBottom:
                legend.HorizontalPosition = HorizontalPosition.Right;
                legend.VerticalPosition = VerticalPosition.Bottom;
                break;
            case LegendPosition.RightTop:
            // RightTop and any value not listed above end up in the top right corner.
            default:
                legend.HorizontalPosition = HorizontalPosition.Right;
                legend.VerticalPosition = VerticalPosition.Top;
                break;
        }
    }

    // -------------------------------------------------------------------------
    // Series
    // -------------------------------------------------------------------------

    private static void BuildSeries(
        ChartControl chart,
        Diagram diagram,
        ChartTemplate template,
        ChartDataContainer data,
        bool strictMatching)
    {
        // Without an argument series, BuildPoints numbers the points 1, 2, 3, … instead.
        IDataSeries? argSeries = null;
        IReadOnlyList<object>? argValues = null;

        if (!string.IsNullOrEmpty(template.ArgumentDataSeriesName)
            && data.TryGetSeries(template.ArgumentDataSeriesName, out var argSeriesData))
        {
            argSeries = argSeriesData;
            argValues = argSeriesData.ValuesAsObjects;
        }

        // First pass: the row count comes from the first visible series whose key resolves to
        // existing data; the other series do not change it.
        int rowCount = 0;
        // The index is incremented before the Hidden check, so it always equals the position in
        // template.Series, hidden entries included; ResolveSeriesKey and the default names depend
        // on this.
        int seriesIndex = -1;
        foreach (var st in template.Series)
        {
            seriesIndex++;
            if (st.Hidden) continue;

            string? key = ResolveSeriesKey(st, seriesIndex, strictMatching);
            if (string.IsNullOrEmpty(key)) continue;

            if (data.TryGetSeries(key, out var ds) && ds != null)
            {
                rowCount = ds.Count;
                break;
            }
        }

        // Example: 5000 rows with PreviewLimit 1000 enabled gives 1000 points per series; with the
        // limit off all 5000 are used. If no series resolved, the count is 0 and every series gets
        // an empty point list.
        int limit = template.PreviewLimitEnabled ? template.PreviewLimit : int.MaxValue;
        int count = Math.Min(rowCount, limit);

        // The control may not have been laid out yet: fall back to the
        // explicit size, then to the reference canvas.
        double referenceW = chart.ActualWidth > 0
            ? chart.ActualWidth
            : (!double.IsNaN(chart.Width) && chart.Width > 0 ? chart.Width : ReferenceWidth);
        double referenceH = chart.ActualHeight > 0
            ? chart.ActualHeight
            : (!double.IsNaN(chart.Height) && chart.Height > 0 ? chart.Height : ReferenceHeight);

        // The argument type decides the scale: no argument series (counter 1..N) and numeric types
        // are numerical, DateTime is a date scale, anything else, such as strings, becomes
        // categories.
        ScaleType argScaleType = argSeries?.DataType switch
        {
            null => ScaleType.Numerical,
            SeriesDataType.Float  => ScaleType.Numerical,
            SeriesDataType.Int => ScaleType.Numerical,
            SeriesDataType.Long    => ScaleType.Numerical,
            SeriesDataType.Decimal => ScaleType.Numerical,
            SeriesDataType.DateTime => ScaleType.DateTime,
            _ => ScaleType.Qualitative
        };

        // DateTime axis: type-suitable options + rotated labels.
        if (argScaleType == ScaleType.DateTime
            && diagram is XYDiagram2D dtDiagram
            && dtDiagram.AxisX is { } dtAxis)
        {
            // BuildAxisX always sets a label; the null check covers axes left at the chart's
            // defaults.
            if (dtAxis.Label != null)
                dtAxis.Label.Angle = -45;
            // Replaces any scale options so the axis is treated as a continuous date axis.
            dtAxis.DateTimeScaleOptions = new DevExpress.Xpf.Charts.ContinuousDateTimeScaleOptions();
            // Crosshair header shows the date in the X-axis format.
            if (template is IHasAxes hasAxesDt
                && !string.IsNullOrWhiteSpace(hasAxesDt.XAxis.Format))
            {
                string dtFormat = hasAxesDt.XAxis.Format;
                string chDt = dtFormat.Contains('{') ? dtFormat : "{A:" + dtFormat + "}";
                // Creates crosshair options only when the control has none, keeping any existing
                // settings.
                chart.CrosshairOptions ??= new CrosshairOptions();
                chart.CrosshairOptions.GroupHeaderPattern = chDt;
            }
        }

        // Additional Y axes: each template axis gets exactly one
        // matching DX axis object; SecondaryAxesY only on demand.
        var secondaryAxesById = new Dictionary<string, SecondaryAxisY2D>(StringComparer.OrdinalIgnoreCase);
        // The lookup ignores case, so a series with YAxisId "y2" finds the axis "Y2".
        if (template is AxisChartTemplate axisTemplate
            && diagram is XYDiagram2D xyDiagram)
        {
            foreach (var additional in axisTemplate.AdditionalYAxes)
            {
                // An axis without Id could not be referenced by any series and is left out.
                if (string.IsNullOrWhiteSpace(additional.Id))
                    continue;

                var secondaryAxis = BuildSecondaryAxisY(additional);
                xyDiagram.SecondaryAxesY.Add(secondaryAxis);
                secondaryAxesById[additional.Id] = secondaryAxis;
            }
        }

        // Second pass over the same list with the same index scheme, so ResolveSeriesKey sees the
        // same index as in the first pass.
        int seriesIdx = -1;
        foreach (var st in template.Series)
        {
            seriesIdx++;
            if (st.Hidden) continue;

            // When the key does not resolve, valSeries stays null; the series is set up but never
            // added to the diagram.
            IDataSeries? valSeries = null;
            string? key = ResolveSeriesKey(st, seriesIdx, strictMatching);
            if (!string.IsNullOrEmpty(key))
                data.TryGetSeries(key, out valSeries);

            // An explicit series type wins; otherwise the axis template's default is used, and
            // other templates fall back to Bar. Radial containers pick their series by container
            // type anyway.
            var seriesType = st.ChartType != SeriesChartType.UseChartDefault
                ? st.ChartType
                : ((template as AxisChartTemplate)?.DefaultSeriesType ?? SeriesChartType.Bar);
            // For radial containers the container type decides the series class; the series type
            // only matters for XY charts.
            var dxSeries = CreateDxSeries(seriesType, template.ChartType);
            if (dxSeries == null) continue;

            // Unnamed series get a base name from their position; extraction recognises that name
            // with IsDefaultName and turns it back into an empty DisplayName.
            string displayName = string.IsNullOrWhiteSpace(st.DisplayName)
                ? Template.Settings.SeriesNaming.BaseName(seriesIdx)
                : st.DisplayName;
            dxSeries.DisplayName = displayName;
            dxSeries.ShowInLegend = st.ShowInLegend;
            // Labels are shown when either label flag is set.
            dxSeries.LabelsVisibility = st.ShowPointLabels || st.ShowDataPointValues;
            dxSeries.ArgumentScaleType = argScaleType;

            if (dxSeries.LabelsVisibility)
            {
                // Radial charts show the argument, plus value and percentage when values are on;
                // axis charts show "{V}" or "{A}" and hide overlapping labels. With both flags
                // set, an axis chart shows "{V}". Extraction only recognises the exact "{A}" and
                // "{V}" patterns.
                bool allowOverlap = template.ChartType is ChartTemplateType.Pie or ChartTemplateType.Funnel
                                                       or ChartTemplateType.Donut or ChartTemplateType.NestedDonut;
                dxSeries.Label = new SeriesLabel
                {
                    TextPattern = allowOverlap
                        ? (st.ShowDataPointValues ? "{A}\n{V:F2} ({VP:P2})" : "{A}")
                        : (st.ShowDataPointValues ? "{V}" : "{A}"),
                    ResolveOverlappingMode = allowOverlap
                        ? ResolveOverlappingMode.Default
                        : ResolveOverlappingMode.HideOverlapped,
                };
            }

            if (dxSeries is XYSeries2D xy2d)
            {
                // Only XY series get a per-series brush; radial series take their colours from the
                // palette.
                xy2d.Brush = ToSolidBrush(st.Color);

                // Additional Y axis: route the series to the matching DX axis.
                if (!string.IsNullOrEmpty(st.YAxisId)
                    && secondaryAxesById.TryGetValue(st.YAxisId, out var targetAxis))
                {
                    // A series whose YAxisId matches no additional axis stays on the primary Y
                    // axis.
                    xy2d.AxisY = targetAxis;
                }
            }

            // Pin marker: own settings (model + size) instead of the DX default.
            if (seriesType is SeriesChartType.ScatterLine or SeriesChartType.Point)
            {
                // Only ScatterLine and Point series get a marker here; an unknown or Default kind
                // keeps the chart's own marker model, while the size is always applied.
                if (dxSeries is DevExpress.Xpf.Charts.ISupportMarker2D markerSupport)
                {
                    var markerModel = CreateMarkerModel(st.MarkerKind);
                    if (markerModel != null)
                        markerSupport.MarkerModel = markerModel;
                    markerSupport.MarkerSize = st.MarkerSize;
                }
            }

            // Also applies to series derived from LineSeries2D; a width of 0 or less keeps the
            // default line style.
            if (dxSeries is LineSeries2D ls && st.LineWidth > 0)
                ls.LineStyle = new LineStyle(st.LineWidth);

            if (valSeries != null)
            {
                // Both the value count and count limit the loop, so a shorter series just yields
                // fewer points.
                var points = BuildPoints(argValues, valSeries.ValuesAsObjects, count);

                // Deduplicate data values to the screen resolution.
                //
                // Screen density takes the canvas size; a series on an
                // additional Y axis uses that axis' scale instead of the
                // template's shared Y axis.
                List<ChartDataPoint> shownPoints;
                // Deduplication works on all points already built, so count limits the input first
                // and deduplication thins the result.
                if (template.DeduplicationEnabled)
                {
                    IHasAxes? baseAxes = template as IHasAxes;
                    AxisSettings? yAxis = baseAxes?.YAxis;
                    if (!string.IsNullOrEmpty(st.YAxisId)
                        && template is AxisChartTemplate axisTpl)
                    {
                        // An Id with no matching additional axis falls back to the primary Y axis
                        // settings.
                        yAxis = axisTpl.AdditionalYAxes.FirstOrDefault(a => a.Id == st.YAxisId) ?? yAxis;
                    }

                    // The log transforms make the tolerances apply in the displayed coordinate
                    // space; each is null for a linear axis.
                    shownPoints = PixelDeduplicator.Deduplicate(
                        points, referenceW, referenceH,
                        CreateLogScaleTransform(yAxis),
                        CreateLogScaleTransform(baseAxes?.XAxis));
                }
                else
                {
                    shownPoints = points;
                }
                // The point list is bound directly; ReadDataPoints recognises it as
                // IEnumerable<ChartDataPoint> when extracting.
                dxSeries.DataSource = shownPoints;
                // The member names must match the ChartDataPoint properties, because the chart
                // reads Arg and Val by name.
                dxSeries.ArgumentDataMember = nameof(ChartDataPoint.Arg);
                dxSeries.ValueDataMember = nameof(ChartDataPoint.Val);

                // "#: x" — number of points the series actually delivers to the chart.
                if (st.ShowPointCount)
                    dxSeries.DisplayName = $"{displayName} [#: {shownPoints.Count}]";

                // Only series that found data are added to the diagram.
                diagram.Series.Add(dxSeries);
            }
        }
    }

    /// <summary>
    /// Scale function for a logarithmic axis: tolerances are
    /// meant in the displayed coordinate space. Values are mapped to
    /// sign(v) · log(|v| + 1) in the axis base, so zero stays zero and the
    /// function is strictly monotonic around zero. Returns null when the
    /// axis has no logarithmic scale.
    /// </summary>
    internal static Func<double, double>? CreateLogScaleTransform(AxisSettings? axis)
    {
        // Returns null for a linear axis and for a base of 1 or below, including NaN, since NaN >
        // 1 is false. Example with base 10: 9 maps to 1, −99 maps to −2, 0 stays 0. NaN is passed
        // through first, because Math.Sign throws on NaN.
        if (axis?.LogScale != true || !(axis.LogarithmicBase > 1))
            return null;
        // Offset by 1 keeps the function smooth below 1, so small positive
        // and negative values do not collapse onto 0.
        return v => double.IsNaN(v)
            ? double.NaN
            : Math.Sign(v) * Math.Log(Math.Abs(v) + 1, axis.LogarithmicBase);
    }

    // -------------------------------------------------------------------------
    // Markers
    // -------------------------------------------------------------------------

    /// <summary>
    /// Marker model for a pin marker. Returns null for unknown /
    /// Default → the default model is kept.
    /// </summary>
    private static Marker2DModel? CreateMarkerModel(SeriesMarkerKind kind) => kind switch
    {
        SeriesMarkerKind.Circle => new CircleMarker2DModel(),
        SeriesMarkerKind.Square => new SquareMarker2DModel(),
        SeriesMarkerKind.Diamond => new DiamondMarker2DModel(),
        SeriesMarkerKind.Triangle => new TriangleMarker2DModel(),
        SeriesMarkerKind.InvertedTriangle => new InvertedTriangleMarker2DModel(),
        SeriesMarkerKind.Star => new StarMarker2DModel(),
        SeriesMarkerKind.Cross => new CrossMarker2DModel(),
        SeriesMarkerKind.Plus => new PlusMarker2DModel(),
        SeriesMarkerKind.Ring => new RingMarker2DModel(),
        SeriesMarkerKind.Pentagon => new PentagonMarker2DModel(),
        SeriesMarkerKind.Polygon => new PolygonMarker2DModel(),
        _ => null,
    };

    /// <summary>
    /// Reverse: DX Marker2DModel → SeriesMarkerKind enum.
    /// </summary>
    private static SeriesMarkerKind ReverseMarkerKind(Marker2DModel model) => model switch
    {
        CircleMarker2DModel => SeriesMarkerKind.Circle,
        SquareMarker2DModel => SeriesMarkerKind.Square,
        DiamondMarker2DModel => SeriesMarkerKind.Diamond,
        TriangleMarker2DModel => SeriesMarkerKind.Triangle,
        InvertedTriangleMarker2DModel => SeriesMarkerKind.InvertedTriangle,
        StarMarker2DModel => SeriesMarkerKind.Star,
        CrossMarker2DModel => SeriesMarkerKind.Cross,
        PlusMarker2DModel => SeriesMarkerKind.Plus,
        RingMarker2DModel => SeriesMarkerKind.Ring,
        PentagonMarker2DModel => SeriesMarkerKind.Pentagon,
        PolygonMarker2DModel => SeriesMarkerKind.Polygon,
        _ => SeriesMarkerKind.Default,
    };

    /// <summary>
    /// Radial containers always get their own series class, whatever the series type; Pie gets a
    /// hole radius of 0, Donut keeps the default hole, and that difference is how
    /// DetectTemplateType tells them apart. XY charts map each series type to a matching class, and
    /// UseChartDefault or an unknown type becomes a side-by-side bar.
    /// </summary>
    private static Series? CreateDxSeries(SeriesChartType type, ChartTemplateType containerType) =>
        // SimpleDiagram2D (Pie/Donut/Funnel variants) only accepts explicit
        // Pie2DSeries/Funnel2DSeries instances. The detection in
        // DetectTemplateType reads SimpleDiagram2D.Series[0], so we need
        // the matching Reverse branches here.
        containerType switch
        {
            ChartTemplateType.Pie => new PieSeries2D
            {
                HoleRadiusPercent = 0,
                LegendTextPattern = "{A}: {V:F2}",
                Model = new SimplePie2DModel(),
            },
            ChartTemplateType.Donut => new PieSeries2D
            {
                LegendTextPattern = "{A}: {V:F2}",
                Model = new SimplePie2DModel(),
            },
            ChartTemplateType.Funnel => new FunnelSeries2D
            {
                LegendTextPattern = "{A}: {V:F2}",
            },
            ChartTemplateType.NestedDonut => new NestedDonutSeries2D
            {
                LegendTextPattern = "{A}: {V:F2}",
                Model = new SimplePie2DModel(),
            },
            _ => type switch
            {
                SeriesChartType.Bar => new BarSideBySideSeries2D
                {
                    Model = new BorderlessGradientBar2DModel()
                },
                SeriesChartType.StackedBar => new BarSideBySideStackedSeries2D
                {
                    Model = new BorderlessGradientBar2DModel()
                },
                SeriesChartType.FullStackedBar => new BarSideBySideFullStackedSeries2D
                {
                    Model = new BorderlessGradientBar2DModel()
                },
                SeriesChartType.Waterfall => new WaterfallSeries2D(),
                SeriesChartType.Line => new LineSeries2D
                {
                    ShowIsolatedPoints = true,
                },
                SeriesChartType.Spline => new SplineSeries2D(),
                SeriesChartType.StepLine => new LineStepSeries2D(),
                SeriesChartType.ScatterLine => new LineScatterSeries2D
                {
                    MarkerVisible = true
                },
                SeriesChartType.StackedLine => new LineStackedSeries2D(),
                SeriesChartType.FullStackedLine => new LineFullStackedSeries2D(),
                SeriesChartType.Area => new AreaSeries2D(),
                SeriesChartType.SplineArea => new SplineAreaSeries2D(),
                SeriesChartType.StepArea => new AreaStepSeries2D(),
                SeriesChartType.StackedArea => new AreaStackedSeries2D(),
                SeriesChartType.StackedSplineArea => new SplineAreaStackedSeries2D(),
                SeriesChartType.StackedStepArea => new AreaStepStackedSeries2D(),
                SeriesChartType.FullStackedArea => new AreaFullStackedSeries2D(),
                SeriesChartType.FullStackedSplineArea => new SplineAreaFullStackedSeries2D(),
                SeriesChartType.FullStackedStepArea => new AreaStepFullStackedSeries2D(),
                SeriesChartType.Point => new PointSeries2D(),
                // SimpleDiagram2D charts (Pie / Funnel / Donut / NestedDonut)
                // dispatch on containerType above and never reach here.
                _ => new BarSideBySideSeries2D
                {
                    Model = new BorderlessGradientBar2DModel()
                }
            }
        };

    /// <summary>
    /// Pairs argument and value by index, up to count and the value count. Arguments past the end
    /// of argValues, or with no argument list at all, become the 1-based index: 3 arguments with 5
    /// values give a, b, c, 4, 5. Points with a null argument are skipped, so the list can be
    /// shorter than count.
    /// </summary>
    private static List<ChartDataPoint> BuildPoints(
        IReadOnlyList<object>? argValues,
        IReadOnlyList<object> valValues,
        int count)
    {
        var points = new List<ChartDataPoint>(count);
        for (int i = 0; i < count && i < valValues.Count; i++)
        {
            var arg = argValues != null && i < argValues.Count ? argValues[i] : (object)(i + 1);
            if (arg == null) continue; // skip points without argument
            double val = valValues[i] switch
            {
                double d  => d,
                float f   => f,
                decimal d => (double)d,
                int n     => n,
                long l    => l,
                IConvertible c => Convert.ToDouble(c),
                _         => double.NaN,
            };
            points.Add(new ChartDataPoint { Arg = arg, Val = val });
        }
        return points;
    }

    // -------------------------------------------------------------------------
    // Axis title format wrapping for DevExpress
    // -------------------------------------------------------------------------

    private static string WrapAxisFormat(string raw)
    {
        // Example: "N0" becomes "{V:N0}"; "{V:N0} kg" already has braces and is used as is.
        // UnwrapAxisFormat reverses the wrap.
        if (!raw.Contains('{'))
            return "{V:" + raw + "}";   // Standard axis value binding
        return raw;
    }

    // -------------------------------------------------------------------------
    // Palette helper
    // -------------------------------------------------------------------------

    private static CustomPalette BuildEffectivePalette(ChartTemplate template)
    {
        // Template colours are used in their given order; an empty template palette falls back to
        // SeriesColorPalette. Only radial charts use this palette.
        var palette = new CustomPalette();
        if (template.ColorPalette.Colors.Count > 0)
        {
            foreach (var c in template.ColorPalette.Colors)
                palette.Colors.Add(System.Windows.Media.Color.FromArgb(c.Color.A, c.Color.R, c.Color.G, c.Color.B));
        }
        else
        {
            foreach (var c in SeriesColorPalette.Colors)
                palette.Colors.Add(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
        }
        return palette;
    }

    /// <summary>
    /// In strict mode only an explicit DataSeriesName counts and an empty one gives null, so the
    /// series finds no data; otherwise SeriesNaming.EffectiveDataKey picks the key from the
    /// template and index.
    /// </summary>
    private static string? ResolveSeriesKey(SeriesTemplate st, int index, bool strict) =>
        strict
            ? string.IsNullOrEmpty(st.DataSeriesName) ? null : st.DataSeriesName
            : SeriesNaming.EffectiveDataKey(st, index);

    // -------------------------------------------------------------------------
    // Annotations
    // -------------------------------------------------------------------------

    private static void BuildAnnotations(ChartControl chart, ChartTemplate template, Diagram diagram)
    {
        // Annotations are docked to the pane or the diagram. Relative
        // positions are fractions of the dock target's size; absolute
        // positions are pixel offsets from its top left corner.
        var diagramXY = diagram as XYDiagram2D;
        // Radial charts have no pane, so PlotPanel anchors there get a null dock target.
        var pane = diagramXY?.DefaultPane;

        // Relative annotations need the real pane size, which is only known
        // after DX's first layout. Collected here and placed in the
        // LayoutUpdated handler below.
        List<(Annotation Annotation, AnnotationPosition Pos, FrameworkElement? Target)>? relativeDeferred = null;

        foreach (var ann in template.Annotations)
        {
            // Annotations without text are skipped; TryExtractAnnotation also rejects empty text,
            // so both directions agree.
            if (string.IsNullOrWhiteSpace(ann.Text))
                continue;

            // Colours are optional; missing ones are painted transparent and the border width
            // drops to 0.
            bool hasBgColor     = ann.BackgroundColor.HasValue;
            bool hasBorderColor = ann.BorderColor.HasValue;

            var (posShape, posMargin) = BuildAnnotationPosition(ann.Position, pane, diagram);

            // The annotation frame itself stays invisible; the inner Border paints background and
            // border, and TryExtractAnnotation reads those brushes back.
            var dxAnnotation = new Annotation
            {
                // Transparent by default — content Border paints bg/border.
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
                Content = new Border
                {
                    Background      = hasBgColor     ? ToSolidBrush(ann.BackgroundColor!.Value) : Brushes.Transparent,
                    BorderBrush     = hasBorderColor ? ToSolidBrush(ann.BorderColor!.Value)     : Brushes.Transparent,
                    BorderThickness = new Thickness(hasBorderColor ? 1 : 0),
                    CornerRadius    = new CornerRadius(3),
                    Padding         = new Thickness(6, 4, 6, 4),
                    Child = new TextBlock { Text = ann.Text },
                },
                AnchorPoint = new ChartAnchorPoint { X = 0, Y = 0 },
                ShapePosition = posShape,
            };
            // Margin assigned afterwards: either here (absolute/preset case)
            // or later, once the pane size is known (relative case).
            chart.Annotations.Add(dxAnnotation);
            // A zero margin, used by relative annotations, is not assigned here; presets get 8 px
            // and absolute annotations get their X/Y offset.
            if (posMargin != default)
                dxAnnotation.Margin = posMargin;

            // The target mirrors the dock target chosen in BuildAnnotationPosition; a null pane
            // makes the handler fall back to the chart size.
            if (ann.Position.Mode == AnnotationPositionMode.Custom && ann.Position.Relative)
            {
                FrameworkElement? target = ann.Position.Anchor == AnnotationAnchor.PlotPanel ? pane : diagram;
                (relativeDeferred ??= []).Add((dxAnnotation, ann.Position, target));
            }
        }

        // The handler is only hooked when at least one relative annotation exists.
        if (relativeDeferred != null)
            ScheduleRelativeMarginUpdate(chart, relativeDeferred);
    }

    /// <summary>
    /// Places relative annotations as soon as the chart has been laid out —
    /// the X/Y fractions resolve against the real pane size.
    /// </summary>
    private static void ScheduleRelativeMarginUpdate(
        ChartControl chart,
        List<(Annotation Annotation, AnnotationPosition Pos, FrameworkElement? Target)> deferred)
    {
        // Declared first and assigned after, so the lambda can refer to itself to unsubscribe.
        EventHandler? handler = null;
        handler = (_, _) =>
        {
            // Unsubscribes on the first layout pass, so the margins are computed once; later
            // resizes do not move the annotations.
            chart.LayoutUpdated -= handler;

            // Fallback sizes for a chart that still has no measured size.
            double chartW = chart.ActualWidth  > 0 ? chart.ActualWidth  : ReferenceWidth;
            double chartH = chart.ActualHeight > 0 ? chart.ActualHeight : ReferenceHeight;

            foreach (var (ann, pos, target) in deferred)
            {
                // Example: X = 0.25 on a pane 800 wide gives a left margin of 200; a target
                // without a measured size uses the chart size.
                double refW = target is { ActualWidth:  > 0 } ? target.ActualWidth  : chartW;
                double refH = target is { ActualHeight: > 0 } ? target.ActualHeight : chartH;

                ann.Margin = new Thickness(
                    pos.X * refW,
                    pos.Y * refH,
                    0, 0);
            }
        };
        chart.LayoutUpdated += handler;
    }

    private static (FreePosition freePosition, Thickness margin) BuildAnnotationPosition(
        AnnotationPosition pos,
        Pane? pane,
        Diagram? diagram)
    {
        // PlotPanel docks to the plot pane, every other anchor docks to the whole diagram.
        IDockTarget? dockTarget = pos.Anchor == AnnotationAnchor.PlotPanel ? pane : diagram as IDockTarget;

        if (pos.Mode == AnnotationPositionMode.Custom)
        {
            if (!pos.Relative)
                // Pure pixel offset from the pane/diagram origin.
                // X/Y are measured from the left top of the pane.
                return (new FreePosition
                {
                    DockTarget = dockTarget,
                    HorizontalAlignment = AnnotationHorizontalAlignment.Left,
                    VerticalAlignment = AnnotationVerticalAlignment.Top,
                }, new Thickness(pos.X, pos.Y, 0, 0));

            // Relative variant: the offset is a fraction of the dock target's
            // size, measured from its left top. The size is only known after
            // the first layout, so the margin is applied in
            // ScheduleRelativeMarginUpdate.
            return (new FreePosition
            {
                DockTarget = dockTarget,
                HorizontalAlignment = AnnotationHorizontalAlignment.Left,
                VerticalAlignment = AnnotationVerticalAlignment.Top,
            }, new Thickness(0));   // leading edge on 0,0; fraction added after layout
        }

        // Preset names map to one horizontal and one vertical alignment; an unknown preset goes to
        // the top right, like RightTop.
        var (horizontal, vertical) = pos.Preset switch
        {
            AnnotationPresetPosition.LeftTop =>
                (AnnotationHorizontalAlignment.Left, AnnotationVerticalAlignment.Top),
            AnnotationPresetPosition.LeftBottom =>
                (AnnotationHorizontalAlignment.Left, AnnotationVerticalAlignment.Bottom),
            AnnotationPresetPosition.Left =>
                (AnnotationHorizontalAlignment.Left, AnnotationVerticalAlignment.Center),
            AnnotationPresetPosition.Right =>
                (AnnotationHorizontalAlignment.Right, AnnotationVerticalAlignment.Center),
            AnnotationPresetPosition.Top =>
                (AnnotationHorizontalAlignment.Center, AnnotationVerticalAlignment.Top),
            AnnotationPresetPosition.Bottom =>
                (AnnotationHorizontalAlignment.Center, AnnotationVerticalAlignment.Bottom),
            AnnotationPresetPosition.RightTop =>
                (AnnotationHorizontalAlignment.Right, AnnotationVerticalAlignment.Top),
            AnnotationPresetPosition.RightBottom =>
                (AnnotationHorizontalAlignment.Right, AnnotationVerticalAlignment.Bottom),
            AnnotationPresetPosition.Center =>
                (AnnotationHorizontalAlignment.Center, AnnotationVerticalAlignment.Center),
            _ =>
                (AnnotationHorizontalAlignment.Right, AnnotationVerticalAlignment.Top),
        };

        // Presets keep an 8 px margin on every side; TryExtractAnnotation relies on that value to
        // tell presets from pixel offsets.
        return (new FreePosition
        {
            DockTarget = dockTarget,
            HorizontalAlignment = horizontal,
            VerticalAlignment = vertical,
        }, new Thickness(8)); // 8 px padding from the relative edge
    }

    /// <summary>
    /// Copies all four channels, alpha included.
    /// </summary>
    private static SolidColorBrush ToSolidBrush(ChartColor c) =>
        new(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));

    // -------------------------------------------------------------------------
    // ExtractContainerFile (diagram → ChartContainerFile)
    // -------------------------------------------------------------------------

    /// <summary>
    /// Reverse mapper: converts a rendered DX ChartControl back into a Template
    /// + Data pair and wraps it as ChartContainerFile.
    /// </summary>
    public ChartContainerFile ExtractContainerFile(FrameworkElement chartControl)
    {
        // Reads a chart filled by Render back into a template and data container; other content is
        // read where it fits the same conventions.
        if (chartControl is not ChartControl chart)
            throw new ArgumentException(
                $"Expected {nameof(ChartControl)}, got {chartControl?.GetType().Name}.",
                nameof(chartControl));

        // Type detection by diagram variant
        var type = DetectTemplateType(chart);

        // Template shell + axes + legend + title
        var template = BuildExtractedTemplate(chart, type);

        // Data
        var container = BuildExtractedData(chart);

        // PreviewLimit = number of rows in data container
        template.PreviewLimitEnabled = false;
        // The limit is switched off, so rendering the extracted file shows all rows; the stored
        // value is the row count, or 1000 when there is no data.
        template.PreviewLimit = container.RowCount > 0 ? container.RowCount : 1000;

        // DisplayName labels the file with this renderer's name.
        return ChartContainerFile.Create(template, container, DisplayName);
    }

    /// <summary>
    /// XY diagrams are told apart by Rotated and by whether any series is full-stacked; plain
    /// stacked series do not count. Radial diagrams are identified by their first series, and an
    /// empty one counts as Pie. A control without a diagram is reported as Axis.
    /// </summary>
    private static ChartTemplateType DetectTemplateType(ChartControl chart)
    {
        if (chart.Diagram is XYDiagram2D xy)
        {
            // Stacked or Bar detectable via series type
            bool anyStacked = xy.Series.Any(s =>
                s is BarSideBySideFullStackedSeries2D ||
                s is LineFullStackedSeries2D ||
                s is AreaFullStackedSeries2D);

            return xy.Rotated
                ? (anyStacked ? ChartTemplateType.HorizontalFullStackedAxis : ChartTemplateType.HorizontalAxis)
                : (anyStacked ? ChartTemplateType.FullStackedAxis : ChartTemplateType.Axis);
        }

        if (chart.Diagram is SimpleDiagram2D)
        {
            var first = chart.Diagram.Series.FirstOrDefault();
            // NestedDonut must be checked BEFORE PieSeries2D — NestedDonut
            // inherits from it, so without the specific branch the hole
            // diameter Donut detection check would take it.
            return first switch
            {
                NestedDonutSeries2D => ChartTemplateType.NestedDonut,
                PieSeries2D p when p.HoleRadiusPercent == 0 => ChartTemplateType.Pie,
                PieSeries2D => ChartTemplateType.Donut,
                FunnelSeries2D => ChartTemplateType.Funnel,
                _ => ChartTemplateType.Pie,
            };
        }

        return ChartTemplateType.Axis;
    }

    private static ChartTemplate BuildExtractedTemplate(ChartControl chart, ChartTemplateType type)
    {
        // Only the four axis types get an axis template; all others become a radial template.
        bool isAxisChart =
            type == ChartTemplateType.Axis ||
            type == ChartTemplateType.FullStackedAxis ||
            type == ChartTemplateType.HorizontalAxis ||
            type == ChartTemplateType.HorizontalFullStackedAxis;

        // Maps each DX secondary axis object to the Id given to it below, so the series loop can
        // write YAxisId.
        var xySecondaryIds = new Dictionary<SecondaryAxisY2D, string>();

        ChartTemplate template;
        // Both checks are needed: the type must be an axis type and the diagram must really be an
        // XY diagram.
        if (isAxisChart && chart.Diagram is XYDiagram2D xyDiagram)
        {
            var axisTemplate = new AxisChartTemplate
            {
                ChartType          = type,
                XAxis              = ExtractAxisXSettings(xyDiagram.AxisX),
                YAxis              = ExtractAxisYSettings(xyDiagram.AxisY),
            };
            // The first series' type becomes the template default; each series also stores its own
            // type below.
            var firstXySeries = xyDiagram.Series.FirstOrDefault();
            if (firstXySeries != null)
                axisTemplate.DefaultSeriesType = ReverseSeriesType(firstXySeries);

            // Additional Y axes get the Ids "Y2", "Y3", …;
            // the series on them get the matching YAxisId.
            int axisNumber = 2;
            // Ids are given by position: the first entry in SecondaryAxesY becomes Y2, the second
            // Y3.
            foreach (SecondaryAxisY2D secondaryAxis in xyDiagram.SecondaryAxesY)
            {
                string axisId = $"Y{axisNumber++}";
                axisTemplate.AdditionalYAxes.Add(ExtractAdditionalAxisSettings(secondaryAxis, axisId));
                xySecondaryIds[secondaryAxis] = axisId;
            }
            template = axisTemplate;
        }
        else
        {
            // Radial charts have no axes; only the chart type is stored.
            template = new RadialChartTemplate { ChartType = type };
        }

        // Extracted templates always get this fixed name.
        template.Name = "Extrahierter Chart";

        // Only a string title is read; Stretch alignment is read as Left, unknown values as
        // Center.
        if (chart.Titles.Count > 0 && chart.Titles[0].Content is string t)
        {
            template.Title = t;
            template.TitleAlignment = chart.Titles[0].HorizontalAlignment switch
            {
                System.Windows.HorizontalAlignment.Left => ChartTitleAlignment.Left,
                System.Windows.HorizontalAlignment.Right => ChartTitleAlignment.Right,
                System.Windows.HorizontalAlignment.Stretch => ChartTitleAlignment.Left,
                _ => ChartTitleAlignment.Center,
            };
        }

        // Without a legend the template keeps its default legend settings.
        if (chart.Legends.Count > 0)
            template.Legend = ExtractLegendSettings(chart.Legends[0]);

        foreach (var dxSeries in chart.Diagram?.Series ?? Enumerable.Empty<Series>())
        {
            // Strip the " [#: x]" suffix — otherwise the DisplayName would
            // accumulate it with each render/extract round trip. ShowPointCount
            // is recovered from the suffix (round-trip).
            string rawName = dxSeries.DisplayName ?? string.Empty;
            // Name without the point-count suffix; if the suffix was present the stripped name is
            // shorter, which is how ShowPointCount is recovered below.
            string displayName = StripPointCountSuffix(rawName);

            // DataSeriesName uses the same stripped name that BuildExtractedData gives the data
            // series, so a later Render can find the data. Marker size defaults to 10 and line
            // width to 2 when the series has no such settings; radial series keep UseChartDefault
            // as type.
            var stItem = new SeriesTemplate
            {
                DisplayName = Template.Settings.SeriesNaming.IsDefaultName(displayName) ? string.Empty : displayName,
                DataSeriesName = displayName,
                ShowPointCount = displayName.Length < rawName.Length,
                Color = dxSeries is XYSeries2D xy2d && xy2d.Brush is SolidColorBrush br
                    ? FromWpfColor(br.Color)
                    : ChartColor.Default,
                // Reverse mapping of the additional Y axis:
                // the DX axis object is mapped back to the template axis Id.
                YAxisId = dxSeries is XYSeries2D xy2d2 &&
                          xy2d2.AxisY is SecondaryAxisY2D secAxis &&
                          xySecondaryIds.TryGetValue(secAxis, out var foundId)
                    ? foundId
                    : null,
                ShowInLegend = dxSeries.ShowInLegend,
                ShowPointLabels = dxSeries.LabelsVisibility && dxSeries.Label?.TextPattern == "{A}",
                ShowDataPointValues = dxSeries.LabelsVisibility && dxSeries.Label?.TextPattern == "{V}",
                ChartType = isAxisChart ? ReverseSeriesType(dxSeries) : SeriesChartType.UseChartDefault,
                MarkerKind = dxSeries is DevExpress.Xpf.Charts.ISupportMarker2D ms2
                    ? ReverseMarkerKind(ms2.MarkerModel)
                    : SeriesMarkerKind.Default,
                MarkerSize = dxSeries is DevExpress.Xpf.Charts.ISupportMarker2D ms ? ms.MarkerSize : 10,
                LineWidth = dxSeries is LineSeries2D ls && ls.LineStyle is { Thickness: int lt } ? lt : 2,
            };
            // Series are added in diagram order, matching the order of the data series in
            // BuildExtractedData.
            template.Series.Add(stItem);
        }

        // ArgumentDataSeriesName is only set when BuildExtractedData creates
        // an explicit args series from the first series' arguments.

        var enumeratedData = chart.Diagram?.Series
            .Select((dxSeries, index) => new { Series = dxSeries, Index = index })
            .ToList();
        // Checks the same first series as the data extraction: an argument name is only set when
        // ExtractArgSeries builds an explicit series, and not for an implicit 1..N counter.
        if (enumeratedData?.FirstOrDefault() is { Series: { } firstDxSeries })
        {
            var points = ReadDataPoints(firstDxSeries);
            if (points != null && ExtractArgSeries(points) != null)
                template.ArgumentDataSeriesName = ExtractedArgSeriesName;
        }

        // Palette colours are only read for radial charts, matching Render, which sets a palette
        // only on SimpleDiagram2D.
        if (!isAxisChart && chart.Palette is CustomPalette cp)
        {
            foreach (var c in cp.Colors)
                template.ColorPalette.Colors.Add(new PaletteColor { Color = FromWpfColor(c) });
        }

        // Annotations — read markup text and position
        foreach (var ann in chart.Annotations)
        {
            // Annotations whose text cannot be read are left out.
            if (TryExtractAnnotation(ann, out var exported))
                template.Annotations.Add(exported);
        }

        return template;
    }

    /// <summary>
    /// Reverse mapper for data: DX series → container. The argument list is
    /// taken from the first series; every series has its own decimal values.
    /// </summary>
    private static ChartDataContainer BuildExtractedData(ChartControl chart)
    {
        // Arguments come from the first series that has points; every series contributes its
        // values as decimals, and NaN or infinity becomes a null entry.
        var container = new ChartDataContainer();
        bool argAdded = false;

        foreach (var dxSeries in chart.Diagram?.Series ?? Enumerable.Empty<Series>())
        {
            var points = ReadDataPoints(dxSeries);
            // Series without a readable data source or without points add nothing to the
            // container.
            if (points == null || points.Count == 0) continue;

            if (!argAdded)
            {
                // Explicit args series so the generator knows the
                // X source (ArgumentDataSeriesName).
                var argSeries = ExtractArgSeries(points);
                if (argSeries != null)
                    container.AddSeries(argSeries);
                // Set even when ExtractArgSeries returned null for a 1..N counter, so later series
                // never supply the arguments.
                argAdded = true;
            }

            // Strip the " [#: x]" suffix (same as in the Template reverse mapping).
            var ds = new DataSeries<decimal>(
                !string.IsNullOrEmpty(dxSeries.DisplayName)
                    ? StripPointCountSuffix(dxSeries.DisplayName)
                    : $"Serie {container.SeriesCount + 1}");
            foreach (var p in points)
            {
                if (double.IsNaN(p.Val) || double.IsInfinity(p.Val))
                    ds.AddNull();
                else
                    ds.Add((decimal)p.Val);
            }
            // Series get their display name without suffix, or "Serie n" numbered by the current
            // series count when the name is empty.
            container.AddSeries(ds);
        }

        return container;
    }

    /// <summary>
    /// Reads the points of a DX series. Supported sources: directly
    /// IEnumerable&lt;ChartDataPoint&gt; (our generator binding) OR
    /// IEnumerable with ArgumentDataMember/ValueDataMember reflection.
    /// </summary>
    private static List<ChartDataPoint>? ReadDataPoints(Series dxSeries)
    {
        // A list bound by Render is copied directly, with no reflection.
        if (dxSeries.DataSource is IEnumerable<ChartDataPoint> direct)
            return direct.ToList();

        // Any other enumerable source is read through the member names set on the series.
        if (dxSeries.DataSource is not IEnumerable src)
            return null;

        string? argMember = dxSeries.ArgumentDataMember;
        string? valMember = dxSeries.ValueDataMember;
        // Without a value member there is nothing to read, so the series is treated as unreadable.
        if (string.IsNullOrEmpty(valMember)) return null;

        var result = new List<ChartDataPoint>();
        PropertyInfo? argProp = null;
        PropertyInfo? valProp = null;

        // Null items are skipped; the properties are looked up on the first non-null item's type
        // and reused for all later items.
        foreach (var item in src)
        {
            if (item == null) continue;
            if (valProp == null)
            {
                var t = item.GetType();
                if (!string.IsNullOrEmpty(argMember))
                    argProp = t.GetProperty(argMember!, BindingFlags.Instance | BindingFlags.Public);
                valProp = t.GetProperty(valMember, BindingFlags.Instance | BindingFlags.Public);
                // A value member that the item type does not have makes the whole series
                // unreadable.
                if (valProp == null) return null;
            }
            // A missing argument member leaves Arg null.
            var argV = (argProp != null) ? argProp.GetValue(item) : null;
            var valV = valProp!.GetValue(item);
            // Same conversion as in BuildPoints: null and unknown values become NaN.
            double val = valV switch
            {
                double d  => d,
                float f   => f,
                decimal d => (double)d,
                int n     => n,
                long l    => l,
                IConvertible c => Convert.ToDouble(c),
                _         => double.NaN,
            };
            // Points are kept in source order.
            result.Add(new ChartDataPoint { Arg = argV, Val = val });
        }
        return result;
    }

    /// <summary>
    /// Builds args series from the data points — chooses the type
    /// (DateTime, Int64, decimal, string) from the first argument.
    /// </summary>
    private static IDataSeries? ExtractArgSeries(List<ChartDataPoint> points)
    {
        // No points, no argument series.
        if (points.Count == 0) return null;

        // If the X values exactly match 1..N then the generator defaults
        // to the implicit counter — no explicit args series needed.
        bool matchesImplicit = true;
        // Only boxed int arguments exactly 1, 2, …, N count as the counter BuildPoints produces.
        // Example: 1, 2, 3 gives null; 1, 2, 4 gives an Int64 series.
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].Arg is not int n || n != i + 1) { matchesImplicit = false; break; }
        }
        if (matchesImplicit) return null;

        // The first non-null argument decides the series type; points whose argument has another
        // type get a fallback value below.
        var first = points.FirstOrDefault(p => p.Arg != null)?.Arg;
        switch (first)
        {
            case DateTime:
            {
                // Non-DateTime arguments become DateTime.MinValue.
                var ds = new DataSeries<DateTime>(ExtractedArgSeriesName);
                foreach (var p in points)
                    ds.Add(p.Arg is DateTime dt ? dt : DateTime.MinValue);
                return ds;
            }
            case int or long:
            {
                // int and long are both stored as long; other types become 0.
                var ds = new DataSeries<long>(ExtractedArgSeriesName);
                foreach (var p in points)
                    ds.Add(p.Arg is long l ? l : (p.Arg is int n ? n : 0L));
                return ds;
            }
            // Float, double and decimal arguments become a decimal series.
            case float or double or decimal:
            {
                // Convertible values go through Convert.ToDecimal; others become 0.
                var ds = new DataSeries<decimal>(ExtractedArgSeriesName);
                foreach (var p in points)
                    ds.Add(p.Arg is decimal d ? d : (p.Arg is IConvertible c ? Convert.ToDecimal(c) : 0));
                return ds;
            }
            default:
            {
                // Anything else is stored as text; null arguments become empty strings.
                var ds = new DataSeries<string>(ExtractedArgSeriesName);
                foreach (var p in points)
                    ds.Add(p.Arg?.ToString() ?? string.Empty);
                return ds;
            }
        }
    }

    // -------------------------------------------------------------------------
    // Reverse mappers (extraction helpers)
    // -------------------------------------------------------------------------

    private static SeriesChartType ReverseSeriesType(Series series)
    {
        // Exact type test is necessary: subclass checks would otherwise
        // mix up derived series types with their base types.
        var type = series.GetType();
        // Each check compares exact types. A series type not listed here, such as a pie or funnel
        // series, is reported as Bar.
        if (type == typeof(BarSideBySideSeries2D))             return SeriesChartType.Bar;
        if (type == typeof(BarSideBySideStackedSeries2D))      return SeriesChartType.StackedBar;
        if (type == typeof(BarSideBySideFullStackedSeries2D))  return SeriesChartType.FullStackedBar;
        if (type == typeof(WaterfallSeries2D))                 return SeriesChartType.Waterfall;
        if (type == typeof(LineSeries2D))                      return SeriesChartType.Line;
        if (type == typeof(SplineSeries2D))                    return SeriesChartType.Spline;
        if (type == typeof(LineStepSeries2D))                  return SeriesChartType.StepLine;
        if (type == typeof(LineScatterSeries2D))               return SeriesChartType.ScatterLine;
        if (type == typeof(LineStackedSeries2D))               return SeriesChartType.StackedLine;
        if (type == typeof(LineFullStackedSeries2D))           return SeriesChartType.FullStackedLine;
        if (type == typeof(AreaSeries2D))                      return SeriesChartType.Area;
        if (type == typeof(SplineAreaSeries2D))                return SeriesChartType.SplineArea;
        if (type == typeof(AreaStepSeries2D))                  return SeriesChartType.StepArea;
        if (type == typeof(AreaStackedSeries2D))               return SeriesChartType.StackedArea;
        if (type == typeof(SplineAreaStackedSeries2D))         return SeriesChartType.StackedSplineArea;
        if (type == typeof(AreaStepStackedSeries2D))           return SeriesChartType.StackedStepArea;
        if (type == typeof(AreaFullStackedSeries2D))           return SeriesChartType.FullStackedArea;
        if (type == typeof(SplineAreaFullStackedSeries2D))     return SeriesChartType.FullStackedSplineArea;
        if (type == typeof(AreaStepFullStackedSeries2D))       return SeriesChartType.FullStackedStepArea;
        if (type == typeof(PointSeries2D))                     return SeriesChartType.Point;
        return SeriesChartType.Bar;
    }

    /// <summary>
    /// Mirror of BuildAxisX; a missing axis gives default settings.
    /// </summary>
    private static AxisSettings ExtractAxisXSettings(AxisX2D? axis)
    {
        var s = new AxisSettings();

        if (axis == null) return s;

        // Only a string title is read; other title content is ignored.
        if (axis.Title?.Content is string t) s.Title = t;

        // The label pattern carries the "{V:fmt}" wrap for formatted axes;
        // it is unwrapped back to the plain format.
        s.Format = UnwrapAxisFormat(axis.Label?.TextPattern) ?? string.Empty;

        // Visibility flags and minor count are copied one to one from the axis.
        s.Ticks.ShowMajorGridLines = axis.GridLinesVisible;
        s.Ticks.ShowMinorGridLines = axis.GridLinesMinorVisible;
        s.Ticks.ShowMajorTicks = axis.TickmarksVisible;
        s.Ticks.ShowMinorTicks = axis.TickmarksMinorVisible;
        s.Ticks.MinorTickCount = axis.MinorCount;

        // Scale — logarithm and step size are read independently.
        if (axis.Logarithmic)
        {
            s.LogScale = true;
            s.LogarithmicBase = axis.LogarithmicBase;
        }
        // Only a fixed spacing is read back; automatic grids leave MajorInterval unset.
        if (axis.QualitativeScaleOptions is { AutoGrid: false } qso)
        {
            s.Ticks.MajorInterval = qso.GridSpacing;
        }

        // Any solid grid brush is read back, including the chart's own default if it is solid.
        if (axis.GridLinesBrush is SolidColorBrush majorBrush)
            s.Ticks.MajorGridLineColor = FromWpfColor(majorBrush.Color);
        if (axis.GridLinesMinorBrush is SolidColorBrush minorBrush)
            s.Ticks.MinorGridLineColor = FromWpfColor(minorBrush.Color);

        // Min/Max from WholeRange.
        if (axis.WholeRange?.MinValue is double min && !double.IsInfinity(min))
            s.Min = min;
        // Only double bounds are read, and infinite ones count as unset.
        if (axis.WholeRange?.MaxValue is double max && !double.IsInfinity(max))
            s.Max = max;

        return s;
    }

    /// <summary>
    /// Primary Y axis; a missing axis gives default settings.
    /// </summary>
    private static AxisSettings ExtractAxisYSettings(AxisY2D? axis)
    {
        var s = new AxisSettings();

        if (axis == null) return s;
        FillAxisYSettings(axis, s);
        return s;
    }

    /// <summary>
    /// Additional Y axis, stored with the Id given by position in BuildExtractedTemplate.
    /// </summary>
    private static AdditionalAxisSettings ExtractAdditionalAxisSettings(AxisY2D axis, string id)
    {
        var s = new AdditionalAxisSettings { Id = id };
        FillAxisYSettings(axis, s);
        return s;
    }

    /// <summary>
    /// Reads the Y-axis settings from a Y axis (primary or additional) and
    /// stores the record into <paramref name="s"/> — mirror of
    /// <see cref="ApplyYAxisSettings"/>.
    /// </summary>
    private static void FillAxisYSettings(AxisY2D axis, AxisSettings s)
    {
        // Only a string title is read back, as on the X axis.
        if (axis.Title?.Content is string t) s.Title = t;

        // "{V:F2}" comes back as "F2"; other patterns are kept unchanged.
        s.Format = UnwrapAxisFormat(axis.Label?.TextPattern) ?? string.Empty;

        s.Ticks.ShowMajorGridLines = axis.GridLinesVisible;
        s.Ticks.ShowMinorGridLines = axis.GridLinesMinorVisible;
        s.Ticks.ShowMajorTicks = axis.TickmarksVisible;
        s.Ticks.ShowMinorTicks = axis.TickmarksMinorVisible;
        s.Ticks.MinorTickCount = axis.MinorCount;

        // Scale — Y axis is quantitative (no QualitativeScaleOptions).
        if (axis.Logarithmic)
        {
            s.LogScale = true;
            s.LogarithmicBase = axis.LogarithmicBase;
        }
        // Only a fixed numeric spacing is read back; automatic grids leave MajorInterval unset.
        if (axis.NumericScaleOptions is { AutoGrid: false } cnso)
        {
            s.Ticks.MajorInterval = cnso.GridSpacing;
        }

        // Grid line colours are read only from solid brushes.
        if (axis.GridLinesBrush is SolidColorBrush majorBrush)
            s.Ticks.MajorGridLineColor = FromWpfColor(majorBrush.Color);
        if (axis.GridLinesMinorBrush is SolidColorBrush minorBrush)
            s.Ticks.MinorGridLineColor = FromWpfColor(minorBrush.Color);

        // Min/Max from WholeRange.
        if (axis.WholeRange?.MinValue is double min && !double.IsInfinity(min))
            s.Min = min;
        // Only double bounds are read, and infinite ones count as unset.
        if (axis.WholeRange?.MaxValue is double max && !double.IsInfinity(max))
            s.Max = max;
    }

    /// <summary>
    /// An unset Visible value is read as hidden.
    /// </summary>
    private static LegendSettings ExtractLegendSettings(Legend legend)
    {
        var s = new LegendSettings
        {
            Visible = legend.Visible ?? false
        };

        // Only a string legend title is read back.
        if (legend.Title?.Content is string t) s.Title = t;

        // Unmatched combinations fall back to RightTop, as the render default does.
        s.Position = (legend.HorizontalPosition, legend.VerticalPosition) switch
        {
            (HorizontalPosition.Center, VerticalPosition.TopOutside) => LegendPosition.TopOutside,
            (HorizontalPosition.Center, VerticalPosition.BottomOutside) => LegendPosition.BottomOutside,
            (HorizontalPosition.LeftOutside, VerticalPosition.Center) => LegendPosition.LeftOutside,
            (HorizontalPosition.RightOutside, VerticalPosition.Center) => LegendPosition.RightOutside,
            (HorizontalPosition.Left, VerticalPosition.Top) => LegendPosition.LeftTop,
            (HorizontalPosition.Left, VerticalPosition.Bottom) => LegendPosition.LeftBottom,
            (HorizontalPosition.Right, VerticalPosition.Bottom) => LegendPosition.RightBottom,
            _ => LegendPosition.RightTop,
        };

        // The position table reverses ApplyLegendPosition pair by pair.
        return s;
    }

    /// <summary>
    /// Reads text, colours and position back from an annotation built by BuildAnnotations; a plain
    /// string content is accepted too. Returns false when no text is found.
    /// </summary>
    private static bool TryExtractAnnotation(Annotation ann, out ChartAnnotation result)
    {
        result = null!;
        string? text = null;

        // Primary pattern: build Border with TextBlock child
        if (ann.Content is Border border &&
            border.Child is TextBlock textBlock)
        {
            // Text shape written by BuildAnnotations: a Border holding a TextBlock.
            text = textBlock.Text;
        }
        // Fallback: plain string
        else if (ann.Content is string s)
        {
            text = s;
        }

        // Rejected here, like BuildAnnotations rejects empty text.
        if (string.IsNullOrWhiteSpace(text))
            return false;

        var exported = new ChartAnnotation { Text = text };

        // Colours come only from the Border; a plain string annotation has none.
        if (ann.Content is Border contentBorder)
        {
            if (contentBorder.Background is SolidColorBrush bg)
                exported.BackgroundColor = FromWpfColor(bg.Color);
            if (contentBorder.BorderBrush is SolidColorBrush bn)
                exported.BorderColor = FromWpfColor(bn.Color);
        }

        // Without a FreePosition the annotation keeps the default position of ChartAnnotation.
        if (ann.ShapePosition is FreePosition fp)
        {
            var anchor = fp.DockTarget is Pane
                ? AnnotationAnchor.PlotPanel
                : AnnotationAnchor.ChartCanvas;

            // Pixel mode: HorizontalAlignment=Left and VerticalAlignment=Top
            // are the defaults set during BuildAnnotationPosition. Detection: if
            // HorizontalAlignment is Left AND VerticalAlignment is Top AND Margin
            // is not filled with the 8 px padding value (absolute offset),
            // treat it as pixel mode.
            bool looksAbsolute =
                fp.HorizontalAlignment == AnnotationHorizontalAlignment.Left &&
                fp.VerticalAlignment == AnnotationVerticalAlignment.Top &&
                ann.Margin.Right < 8; // 8 px padding = sure sign for preset mode

            // Absolute annotations have Margin (X, Y, 0, 0) and presets 8 px on every side, so a
            // right margin below 8 marks pixel mode. Relative annotations also have right margin 0
            // and come back as pixel offsets holding the margin computed after layout: 0.25 of an
            // 800 px pane gives X = 200 with Relative false.
            if (looksAbsolute)
            {
                exported.Position = new AnnotationPosition
                {
                    Mode = AnnotationPositionMode.Custom,
                    Anchor = anchor,
                    X = ann.Margin.Left,
                    Y = ann.Margin.Top,
                    Relative = false,
                };
            }
            else
            {
                // Reverses the preset table of BuildAnnotationPosition; unmatched pairs, including
                // Right/Top, give RightTop.
                var preset = (fp.HorizontalAlignment, fp.VerticalAlignment) switch
                {
                    (AnnotationHorizontalAlignment.Left, AnnotationVerticalAlignment.Top) => AnnotationPresetPosition.LeftTop,
                    (AnnotationHorizontalAlignment.Left, AnnotationVerticalAlignment.Bottom) => AnnotationPresetPosition.LeftBottom,
                    (AnnotationHorizontalAlignment.Left, AnnotationVerticalAlignment.Center) => AnnotationPresetPosition.Left,
                    (AnnotationHorizontalAlignment.Right, AnnotationVerticalAlignment.Center) => AnnotationPresetPosition.Right,
                    (AnnotationHorizontalAlignment.Right, AnnotationVerticalAlignment.Bottom) => AnnotationPresetPosition.RightBottom,
                    (AnnotationHorizontalAlignment.Center, AnnotationVerticalAlignment.Top) => AnnotationPresetPosition.Top,
                    (AnnotationHorizontalAlignment.Center, AnnotationVerticalAlignment.Bottom) => AnnotationPresetPosition.Bottom,
                    (AnnotationHorizontalAlignment.Center, AnnotationVerticalAlignment.Center) => AnnotationPresetPosition.Center,
                    _ => AnnotationPresetPosition.RightTop,
                };
                exported.Position = new AnnotationPosition
                {
                    Mode = AnnotationPositionMode.Preset,
                    Anchor = anchor,
                    Preset = preset
                };
            }
        }

        // The out value is only a real object when the method returns true.
        result = exported;
        return true;
    }

    // -------------------------------------------------------------------------
    // Axis title format wrapping for DevExpress
    // -------------------------------------------------------------------------

    /// <summary>
    /// "{V:F2} €" → "F2 €"; non-wrapped patterns → unchanged.
    /// </summary>
    private static string? UnwrapAxisFormat(string? textPattern)
    {
        // Empty patterns give null; callers store an empty format then.
        if (string.IsNullOrEmpty(textPattern))
            return null;
        const string prefix = "{V:";
        // Example: "{V:N0}" gives "N0". "{V:N0} kg" does not end with a brace and is returned
        // unchanged, as is "{A}".
        if (textPattern.StartsWith(prefix, StringComparison.Ordinal) && textPattern.EndsWith('}'))
            return textPattern[prefix.Length..^1];
        return textPattern;
    }

    /// <summary>
    /// Copies all four channels, the reverse of ToSolidBrush.
    /// </summary>
    private static ChartColor FromWpfColor(System.Windows.Media.Color c) =>
        new() { A = c.A, R = c.R, G = c.G, B = c.B };

    /// <summary>
    /// Removes the " [#: x]" suffix — otherwise it accumulates over several
    /// render/extract round trips.
    /// </summary>
    private static string StripPointCountSuffix(string name) =>
        string.IsNullOrEmpty(name) ? string.Empty : _pointCountSuffix.Replace(name, string.Empty);
}
