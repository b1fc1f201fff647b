/*
 * Builds a docked DevExpress chart panel for one chart result. Only the series the layout does not
 * hide are used. Their rows are loaded on the thread pool before any control is created, so a
 * failure or cancellation leaves no half-built panel. Rows are served from and stored into the
 * shared _seriesRawDataCache, and some series are thinned to the canvas size. Validation failures,
 * such as mixed series types or too many pie points, return an exception panel instead of a chart.
 * The finished panel clears its chart when it is unloaded after leaving resultGroup.
 */
using ApplicationLogic;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ChartData;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes;
using ApplicationLogic.DataTypes.DataObjects;
using ApplicationLogic.Tree;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using NordaRa;
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Control = System.Windows.Controls.Control;
using ToolTip = System.Windows.Controls.ToolTip;

namespace auditAnalyzer.Views
{
    /// <summary>
    /// Interaction logic for ResultView.xaml
    /// The form is a WPF user control with the ability to show results.
    /// </summary>
    public partial class ResultView : UserControl
    {
        /// <summary>
        /// Creates a Chart-Result-Panel (LayoutPanel)
        /// </summary>
        public async Task<DevExpress.Xpf.Docking.LayoutPanel> CreateChartResultAsync(ApplicationLogic.DataObjects.Results.ChartResult chartResult, ApplicationLogic.Tree.AppNodeHandler app, CancellationToken ct = default)
        {
            NordaRa.Logging.TraceEnterMethods();

            ApplicationLogic.DataObjects.ChartDataObject data =
                   chartResult.DataObject as ApplicationLogic.DataObjects.ChartDataObject;
            ApplicationLogic.DataObjects.ChartLayoutDataObject layout = chartResult.Layout;

            //---------------------------------------------------
            // Only include series the user has not hidden.
            //---------------------------------------------------
            Dictionary<string, ApplicationLogic.DataObjects.DataSeriesLayoutDataObject> allSeriesLayouts = layout.GetSeriesLayouts();
            List<BaseDataSeries> visibleDataSeries = new List<BaseDataSeries>();
            List<ApplicationLogic.DataObjects.DataSeriesLayoutDataObject> visibleLayouts = new List<ApplicationLogic.DataObjects.DataSeriesLayoutDataObject>();
            // Walks SeriesOrder so the visible series keep the layout's order. A name with no data
            // series or no layout entry is skipped silently. visibleDataSeries and visibleLayouts
            // stay parallel by index, and every later loop relies on that.
            foreach (string hiddenSeriesName in layout.SeriesOrder)
            {
                BaseDataSeries baseDataSeries = data.GetDataSeries(hiddenSeriesName);
                if (baseDataSeries == null || !allSeriesLayouts.ContainsKey(hiddenSeriesName)) continue;
                ApplicationLogic.DataObjects.DataSeriesLayoutDataObject seriesLayout = allSeriesLayouts[hiddenSeriesName];
                if (seriesLayout.Hidden) continue;
                visibleDataSeries.Add(baseDataSeries);
                visibleLayouts.Add(seriesLayout);
            }

            //---------------------------------------------------
            // Validace: deduplikace pixelů je podporovaná pouze
            // pro stejný typ řady
            //---------------------------------------------------
            if (visibleLayouts.Any(ResultView.NeedsPixelDeduplication))
            {
                // The chart is all-or-nothing. For example, two series that need pixel
                // deduplication plus one that does not produce the localized error panel and no
                // chart.
                if (visibleLayouts.Any(l => !NeedsPixelDeduplication(l)))
                {
                    string errMsg = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T1_ChartErrorSeriesTypeMixForbidden;
                    return CreateExceptionResult(new ApplicationLogic.DataObjects.Results.ExceptionResult(chartResult.Name, new ExceptionDataObject(new InvalidOperationException(errMsg)), data.Project, null), app);
                }
            }

            //---------------------------------------------------
            // Phase 1: Pre-load data (BEFORE creating UI)
            // This prevents zombie UI when loading fails
            // Supports cancellation
            //---------------------------------------------------
            int count = visibleDataSeries.Count;
            // Holds one row set per visible series, at the same index as visibleDataSeries.
            IEnumerable[] preloadedData = new IEnumerable[count];

            // Capture property object values for thread-safe access
            Project capturedProject = data.Project;
            PropertyReference capturedReference = data.Reference;
            // Disabling the preview limit turns it into int.MaxValue, so no row cap applies.
            // Otherwise each series gets its own limit derived from this one below.
            int effectiveLimit = layout.PreviewLimitDisabled
                ? int.MaxValue
                : layout.PreviewLimit;
            // Yield UI briefly for tab-switch spinner, then preload data on thread pool and render
            await Task.Yield();
            // Calculate canvas resolution upfront before preload (snapped to 20px grid)
            double canvasW = Math.Max(800, Math.Round(resultGroup.ActualWidth / 20) * 20);
            // The height loses 28 before snapping, and both sizes are clamped. For example, a
            // 1234x650 group gives 1234/20=61.7→62→1240 and (650-28)/20=31.1→31→620. A 500-wide
            // group snaps to 500 and is then raised to 800.
            double canvasH = Math.Max(400, Math.Round((resultGroup.ActualHeight - 28) / 20) * 20);
            int[] effectiveLimits = new int[count];
            for (int i = 0; i < count; i++)
            {
                effectiveLimits[i] = GetEffectivePreviewLimit(visibleLayouts[i], effectiveLimit);
            }
            // Build cache keys upfront so both thread-pool and UI phases share the same key per series
            string[] cacheKeys = new string[count];
            for (int i = 0; i < count; i++)
            {
                // The key includes the series' effective limit, so the same series loaded under
                // different limits occupies separate cache entries.
                cacheKeys[i] = GetSeriesCacheKey(chartResult.Name, visibleDataSeries[i].Name, effectiveLimits[i], visibleDataSeries[i]);
            }
            // Runs on the thread pool with ct. A cancellation checked before each series surfaces
            // as OperationCanceledException from this await, before any UI exists.
            await Task.Run(() =>
            {
                for (int i = 0; i < count; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    string cacheKey = cacheKeys[i];

                    // A cache hit reuses the raw rows without reloading. Deduplication below runs
                    // on both paths.
                    if (_seriesRawDataCache.TryGetValue(cacheKey, out IEnumerable rawData))
                    {
                        preloadedData[i] = rawData;
                    }
                    else
                    {
                        BaseDataSeries series = visibleDataSeries[i];
                        int limit = effectiveLimits[i];
                        IEnumerable loaded = LoadSeriesData(series, capturedProject, capturedReference, limit, ct);
                        preloadedData[i] = loaded;
                        // Cache raw rows for future tab/window switches
                        System.Collections.ICollection coll = loaded as System.Collections.ICollection;
                        if (coll != null && coll.Count >= 0)
                            _seriesRawDataCache[cacheKey] = loaded;
                    }
                    // Series that need it are reduced to what the canvas can show; the cache keeps the raw rows.
                    if (NeedsPixelDeduplication(visibleLayouts[i]))
                        preloadedData[i] = DeduplicatePoints(preloadedData[i], canvasW, canvasH);
                }
            }, ct);

            //---------------------------------------------------
            // Pie charts may only show a limited number of points
            //---------------------------------------------------
            int maxPiePoints = ParentWindow.Application.UserSettings.ChartMaxPiePoints;
            for (int i = 0; i < count; i++)
            {
                if (!SeriesAndChartTypeMapper.IsPieType(visibleLayouts[i])) continue;
                // Counts are taken after deduplication. A row set that is not an ICollection
                // counts as 0 and always passes. For example, with ChartMaxPiePoints 50, a pie
                // series with 51 rows is rejected.
                int pointCount = (preloadedData[i] as System.Collections.ICollection)?.Count ?? 0;
                if (pointCount > maxPiePoints)
                {
                    string pieErrMsg = String.Format(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T1_ChartErrorPieThresholdExceeded, maxPiePoints);
                    return CreateExceptionResult(new ApplicationLogic.DataObjects.Results.ExceptionResult(chartResult.Name, new ExceptionDataObject(new InvalidOperationException(pieErrMsg)), data.Project, null), app);
                }
            }
            // A second cancellation check after the pie validation, right before the first control
            // is created.
            ct.ThrowIfCancellationRequested();

            //---------------------------------------------------
            // Build the chart using DevExpress ChartControl
            //---------------------------------------------------
            DevExpress.Xpf.Charts.ChartControl chart = new DevExpress.Xpf.Charts.ChartControl();
            // The tuple of result and node handler is also copied to the panel's Tag. The tuple is
            // set before any handler is attached.
            chart.Tag = new Tuple<BaseResult, AppNodeHandler>(chartResult, app);
            chart.AutoLayout = false;
            // Batches the property changes until EndInit. EndInit is reached only when every step
            // in the try succeeds.
            chart.BeginInit();

            try
            {
                chart.PreviewMouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler(Chart_PreviewMouseRightButtonUp);
                chart.Titles.Add(new DevExpress.Xpf.Charts.Title() { Content = layout.ChartTitle, FontFamily = new System.Windows.Media.FontFamily("Tahoma") });
                if (!String.IsNullOrEmpty(chartResult.FunctionName))
                    chart.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(chart_MouseDoubleClick);

                chart.Diagram = GetDiagram(layout);

                DevExpress.Xpf.Charts.CustomPalette palette = new DevExpress.Xpf.Charts.CustomPalette();
                foreach (ColorContainer colorContainer in ParentWindow.ColorHandler.GetSelectedPalette().Colors)
                {
                    palette.Colors.Add(new GUIToolbox.Converter.ColorContainerConverter().ColorFromContainer(colorContainer));
                }
                chart.Palette = palette;

                // One argument scale type is decided from the whole data object and all preloaded
                // row sets. It is applied to the axis labels and to every series, so the series
                // share one X scale.
                ScaleType xScaleType = DetermineChartScaleType(data, preloadedData);
                ConfigureAxisXLabels(chart.Diagram, xScaleType);

                int reducedSeriesCount = 0;
                int totalReducedPoints = 0;

                for (int i = 0; i < count; i++)
                {
                    // Receives the preloaded rows, so the series is built without another load.
                    // The chart-wide effectiveLimit is passed here, not the per-series value.
                    Series series = GetSeries(visibleDataSeries[i], capturedProject, capturedReference, visibleLayouts[i], effectiveLimit, preloadedData[i]);
                    // Declares the rows already ordered by argument, so the chart does not sort
                    // them itself.
                    series.DataSourceSorted = true;
                    series.ArgumentScaleType = xScaleType;
                    // Resampling is switched on only for 2D XY series whose layout asks for it.
                    // Other series types keep the control's default.
                    if (series is XYSeries2D xySeries && NeedsAllowResample(visibleLayouts[i])) xySeries.AllowResample = true;
                    // Append reduction thresholds to the series legend label, show banner in corner
                    if (NeedsPixelDeduplication(visibleLayouts[i]))
                    {
                        _seriesRawDataCache.TryGetValue(cacheKeys[i], out IEnumerable rawEnum);
                        // A missing cache entry or a non-collection yields -1, which fails the
                        // check below, so no suffix is added.
                        int originalCount = (rawEnum as System.Collections.ICollection)?.Count ?? -1;
                        int reducedCount = (preloadedData[i] as System.Collections.ICollection)?.Count ?? -1;
                        if (originalCount > 0 && reducedCount >= 0 && reducedCount < originalCount)
                        {
                            // Math.Round uses banker's rounding. For example, 12,000 reduced
                            // points give 2.4→2→10. 12,500 give 2.5→2→10. 2,000 give 0.4→0→0,
                            // which is then raised to 1.
                            int thresholdPct = (int)Math.Round(reducedCount / 5000.0) * 5;
                            thresholdPct = Math.Max(1, thresholdPct);
                            series.DisplayName += String.Format(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T1_ChartSeriesReducedPointsSuffix, thresholdPct);
                            reducedSeriesCount++;
                            // Adds the original row count of each reduced series, not the reduced
                            // count. The banner shows that total.
                            totalReducedPoints += originalCount;
                        }
                    }
                    chart.Diagram.Series.Add(series);
                }

                // The banner is placed away from the legend, using the legend position and
                // visibility.
                if (reducedSeriesCount > 0)
                {
                    var (halign, valign) = GetAnnotationAlignment(layout.LegendPosition, layout.ShowLegend);
                    AddReducedPointsAnnotation(chart, totalReducedPoints, reducedSeriesCount, halign, valign);
                }

                LegendTitle legendTitle = !string.IsNullOrEmpty(layout.LegendTitle)
                    ? new DevExpress.Xpf.Charts.LegendTitle(){Content = layout.LegendTitle, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, FontFamily = new System.Windows.Media.FontFamily("Tahoma")}
                    : null;
                Legend legend = new DevExpress.Xpf.Charts.Legend() {Title = legendTitle, Visible = layout.ShowLegend};
                // Maps the layout's legend position by enum name. A name with no match in the
                // renderer's enum makes Enum.Parse throw, which the catch below handles.
                lanvaRix.Engine.Renderer.DevExpressChartRenderer.ApplyLegendPosition(legend, Enum.Parse<lanvaRix.Template.Settings.LegendPosition>(layout.LegendPosition.ToString()));
                chart.Legends.Add(legend);
                chart.EndInit();
            }
            catch
            {
                // Removing a freshly created delegate works because delegates compare equal by
                // method and target. The double-click handler may never have been added, and
                // removing it then does nothing.
                chart.PreviewMouseRightButtonUp -= new System.Windows.Input.MouseButtonEventHandler(Chart_PreviewMouseRightButtonUp);
                chart.MouseDoubleClick -= new System.Windows.Input.MouseButtonEventHandler(chart_MouseDoubleClick);
                chart.Diagram?.Series.Clear();
                chart.Diagram = null;
                chart.Titles.Clear();
                chart.Legends.Clear();
                chart.Annotations.Clear();
                // Rethrows after detaching content, so the caller sees the original exception and
                // no chart remains referenced.
                throw;
            }

            // The caption falls back to Name when DisplayName is blank. The panel cannot be
            // closed, floated, dragged or hidden, but accepts drops handled by layoutPanel_Drop
            // and layoutPanel_DragOver.
            DevExpress.Xpf.Docking.LayoutPanel layoutPanel = new DevExpress.Xpf.Docking.LayoutPanel() {
                Caption = String.IsNullOrWhiteSpace(chartResult.DisplayName) ? chartResult.Name : chartResult.DisplayName,
                Background = System.Windows.Media.Brushes.White,
                CaptionImage = GUIToolbox.Handlers.IconHandler.ImageSource("charts_color", GUIToolbox.Handlers.IconHandler.ImageSizes.Size24x24),
                Content = chart,
                AllowClose = false,
                AllowFloat = false,
                AllowDrag = false,
                AllowDrop = true,
                AllowHide = false,
                AllowContextMenu = false,
                Tag = chart.Tag,
                BorderThickness = new System.Windows.Thickness(0)
            };

            layoutPanel.Drop += new DragEventHandler(layoutPanel_Drop);
            layoutPanel.DragOver += new System.Windows.DragEventHandler(layoutPanel_DragOver);

            // Define unload Handler (unsubscribes Handlers from LayoutGroup object without layoutPanel (closed) - to reduce LayoutPanels default serialization memory issues)
            // Clears cached visual layers to release GPU/GDI+ resources before the panel is destroyed
            RoutedEventHandler unloadHandler = null;
            // The variable is declared first so the lambda can remove itself in its finally block.
            unloadHandler = (s, e) =>
            {
                // A panel still in the group was only switched away from and loads again.
                if (resultGroup.Items.Contains(layoutPanel))
                {
                    // Returns without unsubscribing, so the handler stays attached and runs again
                    // on the next unload.
                    return;
                }
                try
                {
                    // The cast assumes the sender is the panel, which is a ContentControl.
                    // Any other sender throws before cleanup runs.
                    ContentControl panel = (ContentControl)s;
                    DevExpress.Xpf.Charts.ChartControl chartControl = panel.Content as DevExpress.Xpf.Charts.ChartControl;
                    // CacheMode errors are swallowed so that clearing the chart still happens.
                    try { panel.CacheMode = null; } catch { }
                    if (chartControl != null)
                    {
                        chartControl.Diagram?.Series.Clear();
                        chartControl.Diagram = null;
                        chartControl.Titles.Clear();
                        chartControl.Legends.Clear();
                        chartControl.Annotations.Clear();
                        try { chartControl.CacheMode = null; } catch { }
                    }
                }
                finally
                {
                    // Runs even if the cleanup throws, so the handler fires for real teardown only
                    // once.
                    layoutPanel.Unloaded -= unloadHandler;
                }
            };
            layoutPanel.Unloaded += unloadHandler;

            // Passed by ref, so the method can adjust or replace the panel that is returned.
            GetResultCaptionTemplate(chartResult: chartResult, app, ref layoutPanel);
            // Set only on the success path. The early exception-panel returns above leave the flag
            // unchanged.
            _hasChartResult = true;
            NordaRa.Logging.TraceLeaveMethods();
            return layoutPanel;
        }
    }
}
