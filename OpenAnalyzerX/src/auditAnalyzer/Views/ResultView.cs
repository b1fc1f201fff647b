/*
 * Applies column and table layout edits to table results, and builds the docked result panels for
 * a node or for the whole project. Each layout handler changes the result's Layout for the chosen
 * grid columns or for the whole table. It then refreshes the handler's LayoutIndicatorKeyAndSize
 * property and calls UpdateResultAsync for the selected tab so the grid is drawn again.
 * BuildResultsAsync clears the result group, the series cache and the event registrations, then
 * adds one LayoutPanel per result through CreateResultAsync. A build epoch counter and the
 * BuildInProgress flag let only the newest build restore cursor and flag state. A one-cell layout
 * cache, series cache keys and caption refresh helpers support these paths.
 */
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ChartData;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.Helper;
using ApplicationLogic.Tree;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors.Flyout;
using DevExpress.Xpf.Grid;
using Framework.GUI.Dialogs;
using GUIToolbox.Handlers;
using NordaRa;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
using ColorConverter = GUIToolbox.Converter.ColorContainerConverter;

namespace auditAnalyzer.Views
{
    /// <summary>
    /// Interaction logic for ResultView.xaml
    /// </summary>
    public partial class ResultView : UserControl
    {
        /// <summary>
        /// Deletes column widths only for columns specified in columns
        /// </summary>
        /// <param name="columns"></param>
        private async Task DeleteColumnLayoutWidth(TableReferenceResult result, List<GridColumn> columns, AppNodeHandler handler)
        {
            try
            {
                Logging.TraceEnterMethods();
                // Get all column names
                HashSet<string> colNameList = new HashSet<string>();
                // Column names come from the BaseColumn stored in each grid column's Tag, and the
                // HashSet drops a name that is passed twice.
                foreach (var column in columns)
                {
                    colNameList.Add(((BaseColumn)column.Tag).GetName());
                }
                // With no columns, or with a null ColumnWidths collection, no width is removed,
                // but the layout indicator update and the rebuild below still run.
                if (colNameList.Count > 0)
                {
                    if (result.Layout.ColumnWidths != null)
                    {
                        foreach (string c in colNameList)
                        {
                            result.Layout.ColumnWidths.Remove(c);
                        }
                    }
                }
                // Update Layout indicator
                handler.UpdateProperty("LayoutIndicatorKeyAndSize");
                // Rebuild Results
                await UpdateResultAsync(resultGroup.SelectedTabIndex, result, handler, false, false);
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                // Any exception is shown through the parent window and not passed to the caller,
                // including one thrown during the rebuild.
                ParentWindow.DisplayException(ex);
            }
        }
        
        /// <summary>
        /// Removes custom col layout for specified columns
        /// </summary>
        /// <param name="columns"></param>
        /// <returns></returns>
        private async Task ResetColumnLayout(TableReferenceResult result, List<GridColumn> columns, AppNodeHandler handler)
        {
            try
            {
                Logging.TraceEnterMethods();

                //Get all col names
                HashSet<string> colNameList = new HashSet<string>();
                // colNameListOthers will hold every layout column name that was not selected, so
                // those columns keep their custom layout.
                HashSet<string> colNameListOthers = new HashSet<string>();
                foreach (var column in columns)
                {
                    colNameList.Add(((BaseColumn)column.Tag).GetName());
                }
                // An empty selection leaves the layout untouched, but the indicator update and the
                // rebuild still happen.
                if (colNameList.Count > 0)
                {
                    foreach (var name in result.Layout.GetColumnNames())
                    {
                        if (!colNameList.Contains(name))
                        {
                            colNameListOthers.Add(name);
                        }
                    }
                    // Keeping only the other columns drops the custom layouts of the selected
                    // ones, and their stored position and width are then discarded. Example: the
                    // layout has A, B and C and B is selected; others becomes {A, C}, so A and C
                    // are kept and position and width are discarded for {B}.
                    result.Layout.RemoveAllColumnsExcept(colNameListOthers);
                    result.Layout.DiscardPositionWidthForColumns(colNameList);
                }
                // Update Layout indicator
                handler.UpdateProperty("LayoutIndicatorKeyAndSize");
                // Rebuild Results
                await UpdateResultAsync(resultGroup.SelectedTabIndex, result, handler, false, false);
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        private async Task HideColumn(TableReferenceResult result, List<GridColumn> columns, AppNodeHandler handler)
        {
            try
            {
                Logging.TraceEnterMethods();
                // An existing layout entry for the column is changed in place, and a new entry is
                // added only when none is found. A column that already has an entry therefore gets
                // no second one from this path.
                foreach (var col in columns)
                {
                    string colName = ((BaseColumn)col.Tag).GetName();
                    bool flagExisting = false;
                    ColumnLayoutDataObject cl = null;
                    var lay = result.Layout.GetColumnLayout(colName);
                    if (lay != null)
                    {
                        cl = lay;
                        cl.Hidden = true;
                        flagExisting = true;
                    }
                    if (!flagExisting)
                    {
                        // The new entry sets only Hidden and the column name; its other settings
                        // keep their defaults.
                        cl = new ColumnLayoutDataObject() { Hidden = true, ColumnName = colName };
                        result.Layout.ColumnLayouts.Add(cl);
                    }
                }
                // Update Layout indicator
                handler.UpdateProperty("LayoutIndicatorKeyAndSize");
                // Rebuild Results
                await UpdateResultAsync(resultGroup.SelectedTabIndex, result, handler, false, false);
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        private async Task SetColumnBackgroundColor(TableReferenceResult result, List<GridColumn> columns, Color color, AppNodeHandler handler)
        {
            try
            {
                Logging.TraceEnterMethods();
                // Same find-or-add pattern as HideColumn, but the background color is set instead
                // of Hidden.
                foreach (var col in columns)
                {
                    string colName = ((BaseColumn)col.Tag).GetName();
                    bool flagExisting = false;

                    ColumnLayoutDataObject cl = null;
                    var lay = result.Layout.GetColumnLayout(colName);
                    if (lay != null)
                    {
                        cl = lay;
                        // The WPF Color is turned into the layout's color container by
                        // ColorContainerConverter, imported here under the alias ColorConverter; a
                        // new converter is made for each column.
                        cl.BackgroundColor = new ColorConverter().ContainerFromColor(color);
                        flagExisting = true;
                    }
                    if (!flagExisting)
                    {
                        cl = new ColumnLayoutDataObject() { BackgroundColor = new ColorConverter().ContainerFromColor(color), ColumnName = colName };
                        result.Layout.ColumnLayouts.Add(cl);
                    }
                }
                // Update Layout indicator
                handler.UpdateProperty("LayoutIndicatorKeyAndSize");
                // Rebuild Results
                await UpdateResultAsync(resultGroup.SelectedTabIndex, result, handler, false, false);
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        
        private async Task PasteTableLayoutFromClipboard(TableReferenceResult result, AppNodeHandler nodeHandler, bool flagMerge = true)
        {
            try
            {
                Logging.TraceEnterMethods();
                // The clipboard format is named after the full type name of TableLayoutDataObject,
                // the same name CopyTableLayoutToClipboard writes, so only data stored under that
                // format is picked up.
                var format = DataFormats.GetDataFormat(typeof(TableLayoutDataObject).FullName);
                if (Clipboard.ContainsData(format.Name))
                {
                    // The clipboard data is read as a string and turned from XML into a
                    // TableLayoutDataObject. A null result means nothing is imported and no
                    // rebuild runs.
                    var data = CloneFactory<TableLayoutDataObject>.GetCloneFromXML(Clipboard.GetData(format.Name).ToString());
                    if (data != null)
                    {
                        // With the default flagMerge true the clipboard layout goes through
                        // ImportMerge; with false it goes through Import.
                        if (!flagMerge)
                        {
                            result?.Layout.Import(data);
                        }
                        else
                        {
                            result?.Layout.ImportMerge(data);
                        }
                        // Update Layout indicator
                        nodeHandler.UpdateProperty("LayoutIndicatorKeyAndSize");
                        // Rebuild Results
                        await UpdateResultAsync(resultGroup.SelectedTabIndex, result, nodeHandler, false, false);
                    }
                    data = null;
                }
                // When the clipboard lacks the format, the method only traces and returns, without
                // any rebuild.
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        private void CopyTableLayoutToClipboard(TableReferenceResult result)
        {
            try
            {
                Logging.TraceEnterMethods();
                var format = DataFormats.GetDataFormat(typeof(TableLayoutDataObject).FullName);
                // The result's layout is written as XML under the custom format name, which is the
                // counterpart that PasteTableLayoutFromClipboard reads.
                Clipboard.SetData(format.Name, CloneFactory<TableLayoutDataObject>.GetXML(result?.Layout));
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        private async Task OpenTableLayoutDialog(TableReferenceResult result, AppNodeHandler nodeHandler)
        {
            try
            {
                Logging.TraceEnterMethods();
                // test1 records the three inheritance flags as one semicolon-joined string taken
                // before the dialog opens, so any change made in the dialog can be found by
                // comparing strings.
                string test1 = $@"{result.Layout.InheritTableLayout};{result.Layout.PullParentTableLayout};{result.Layout.PullParentTableLayoutReplaceLocal}";
                var dialog = new TableLayoutEditorDialog(result, nodeHandler, ParentWindow);
                var res = dialog.ShowDialog();
                // GetValueOrDefault treats a null dialog result like false, so cancelling or
                // closing the dialog skips the rebuild.
                if (res.GetValueOrDefault())
                {
                    string test2 = $@"{result.Layout.InheritTableLayout};{result.Layout.PullParentTableLayout};{result.Layout.PullParentTableLayoutReplaceLocal}";
                    // The fourth argument is true only when an inheritance flag changed. Example:
                    // "True;False;False" before and "True;True;False" after differ, so true is
                    // passed; identical strings pass false.
                    await UpdateResultAsync(resultGroup.SelectedTabIndex, result, nodeHandler, (!String.Equals(test1, test2)), false);
                }
                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Single-entry cache: one cell layout is kept with its row and column index in the
        /// two-slot _currCellLayoutCoords array.
        /// </summary>
        private void SetCachedTableCellLayout(int rowIdx, int colIdx, TableCellLayout cellLay)
        {
            _currCellLayout = cellLay;
            _currCellLayoutCoords[0] = rowIdx;
            _currCellLayoutCoords[1] = colIdx;
        }

        /// <summary>
        /// A hit needs both indexes to match exactly. Any miss clears the cache and sets both
        /// coordinates to -1. Example: after caching (3,5), asking for (3,6) returns null and
        /// clears it, so a later request for (3,5) also returns null.
        /// </summary>
        private TableCellLayout GetCachedTableCellLayout(int rowIdx, int colIdx)
        {
            if (_currCellLayout != null)
            {
                if (_currCellLayoutCoords[0] == rowIdx && _currCellLayoutCoords[1] == colIdx)
                {
                    return _currCellLayout;
                }
                else
                {
                    _currCellLayout = null;
                    _currCellLayoutCoords[0] = -1;
                    _currCellLayoutCoords[1] = -1;
                    return null;
                }
            }
            else
            {
                _currCellLayoutCoords[0] = -1;
                _currCellLayoutCoords[1] = -1;
                return null;
            }
        }

        /// <summary>
        /// Builds all BaseResults into DocumentGroups and registers the node events
        /// </summary>
        public async Task BuildResultsAsync(ExecutableNodeHandler nodeHandler, bool isUpdate = false, CancellationToken ct = default)
        {
            Logging.TraceEnterMethods();
            // These flags are read after the build to decide whether dlcTableDataMode is shown, so
            // they start false for every build.
            _hasTableResult = false;
            _hasChartResult = false;
            // Both flyouts are closed and their Tag set to false before any panel is rebuilt.
            groupsFlyout.Tag = false;
            groupsFlyout.IsOpen = false;
            cellStatsFlyout.Tag = false;
            cellStatsFlyout.IsOpen = false;

            bool flagShowResults = true;
            bool flagException = false;
            bool flagIsProcessing = false;

            // A null handler returns here, after the flyouts are reset but before BuildInProgress
            // is set or any item is cleared.
            if (nodeHandler == null) return;

            // For an AppNodeHandler, results are shown only when the app's status is Executed.
            // Otherwise flagIsProcessing records whether it is Processing, and flagException is
            // set if any result is an ExceptionResult. Other handler types keep flagShowResults
            // true.
            switch (nodeHandler)
            {
                case AppNodeHandler app:
                    {
                        if(app.App != null)
                        {
                            if (app.App.ExecutionStatus != BaseApp.Status.Executed)
                            {
                                flagShowResults = false;
                                flagIsProcessing = (app.App.ExecutionStatus == BaseApp.Status.Processing);
                            }
                            if (app.App.Results != null)
                            {
                                foreach(var r in app.App.Results)
                                {
                                    if (r is ExceptionResult) { flagException = true; break; }
                                }
                            }
                        }
                        break;
                    }
            }

            // Lock against rebuild triggers and against fast-follow selection changes
            BuildInProgress = true;
            // Each build takes its own epoch number. The cleanup below runs only while that number
            // is still the newest, so a build started while this one awaits is not undone by it.
            int myEpoch = ++_buildEpoch;

            // Remove SelectedItemChanged event handler temporarily
            resultGroup.SelectedItemChanged -= resultGroup_SelectedItemChanged;
            // The handler was detached just above so that clearing and refilling the items does
            // not fire selection changes.
            resultGroup.Items.Clear();
            _seriesRawDataCache.Clear();
            // Events are unregistered here and registered again in the switch below only when
            // results are going to be shown.
            UnRegisterEvents(nodeHandler);

            ParentWindow.ShowWaitCursor();

            bool eventResubscribed = false;
            try
            {
                // When all three flags are false, no panel is created. The group is then
                // collapsed, and the selection handler is still attached again.
                if (flagShowResults || flagException || flagIsProcessing)
                {
                    switch (nodeHandler)
                    {
                        case AppNodeHandler app:
                            {
                                RegisterEvents(app);
                                // While a restore job runs for this node, events are registered
                                // but no panels are created.
                                if (!ParentWindow.ProjectController.Project.ResultRestore.IsRestoreJobRunningForNode(app.LocalID))
                                {
                                    foreach (var result in app.App.Results)
                                    {
                                        ct.ThrowIfCancellationRequested();
                                        // Create a propertyreference to connect the result item with in the isolated projects
                                        try
                                        {
                                            // An error while setting the property reference is
                                            // ignored, so one result cannot stop the others from
                                            // being built.
                                            result.SetPropertyReference(new PropertyReference(app.LocalID, result.Name));
                                        }
                                        catch { }
                                        var item = await CreateResultAsync(result, app, isUpdate, ct);
                                        ct.ThrowIfCancellationRequested();
                                        resultGroup.Items.Add(item);
                                        // Yielding at Background priority lets the dispatcher
                                        // process other pending work between panels, and
                                        // cancellation is checked again after each await.
                                        await Dispatcher.Yield(DispatcherPriority.Background);
                                        ct.ThrowIfCancellationRequested();
                                    }
                                }
                                break;
                            }
                        // For any other handler, every available project result reference is
                        // resolved to its node. The first result whose Name equals the reference's
                        // ItemID is built; isUpdate is always false on this path.
                        default:
                            {
                                // Execution results
                                foreach (PropertyReference pr in ParentWindow.ProjectController.Project.GetAvailableProjectResults())
                                {
                                    ct.ThrowIfCancellationRequested();
                                    var handle = pr.GetReferencedNode(Project);
                                    RegisterEvents(handle);
                                    // Get result
                                    foreach (var result in handle.App.Results)
                                    {
                                        if (result.Name == pr.ItemID)
                                        {
                                            result.SetPropertyReference(pr);
                                            var item = await CreateResultAsync(result, handle, false, ct);
                                            ct.ThrowIfCancellationRequested();
                                            resultGroup.Items.Add(item);
                                            await Dispatcher.Yield(DispatcherPriority.Background);
                                            ct.ThrowIfCancellationRequested();
                                            break;
                                        }
                                    }
                                }
                                break;
                            }
                    }
                }

                // Re-add SelectedItemChanged event handler
                resultGroup.SelectedItemChanged += resultGroup_SelectedItemChanged;
                eventResubscribed = true;

                // Load
                var idx = Math.Min(nodeHandler.SelectedResultIndex, resultGroup.Items.Count - 1);
                // idx is SelectedResultIndex capped at the last item. Example: an index of 4 with
                // three panels gives 2, and an empty group gives -1, so nothing is selected.
                if (idx >= 0)
                {
                    // Clearing and then setting IsSelectedItem makes the selection a real change
                    // even if the panel was already marked selected, now that the
                    // SelectedItemChanged handler is attached again.
                    resultGroup.Items[idx].IsSelectedItem = false;
                    resultGroup.Items[idx].IsSelectedItem = true;
                }
            }
            catch (OperationCanceledException)
            {
                // Resubscribe only if this build is still the current one
                if (!eventResubscribed && _buildEpoch == myEpoch)
                {
                    // A cancelled build returns at once and skips the visibility updates below.
                    // The handler is attached again only if no newer build has started.
                    resultGroup.SelectedItemChanged += resultGroup_SelectedItemChanged;
                }
                return;
            }
            catch (Exception ex)
            {
                if (!eventResubscribed && _buildEpoch == myEpoch)
                {
                    resultGroup.SelectedItemChanged += resultGroup_SelectedItemChanged;
                }

                // The cursor and flag are reset only for the current build before the error is
                // shown; the finally block does the same check again.
                if (_buildEpoch == myEpoch)
                {
                    ParentWindow.ResetCursor();
                    BuildInProgress = false;
                }
                ParentWindow.DisplayException(ex);
                return;
            }
            finally
            {
                // This runs on every exit of the try, so the current build always clears
                // BuildInProgress and the wait cursor, while an older build leaves them to the
                // newer one.
                if (_buildEpoch == myEpoch)
                {
                    ParentWindow.ResetCursor();
                    BuildInProgress = false;
                }
            }

            // Show/hide the table data mode layout control
            if (_hasTableResult || _hasChartResult)
            {
                // The data mode control is shown if any table or chart panel was created.
                // Otherwise it is hidden together with the search bar.
                dlcTableDataMode.Visibility = Visibility.Visible;
            }
            else
            {
                dlcTableDataMode.Visibility = Visibility.Collapsed;
                gridSearchBar.Visibility = Visibility.Collapsed;
            }
            // Reflect LayoutGroup panels' visibility to docking root
            if (resultGroup.Items == null || resultGroup.Items.Count == 0)
            {
                // An empty group is collapsed so the docking root shows no empty tab area.
                resultGroup.Visibility = Visibility.Collapsed;
            }
            else
            {
                resultGroup.Visibility = Visibility.Visible;
            }
            
            Logging.TraceLeaveMethods();
        }

        /// <summary>
        /// An open context menu is closed and forgotten before each panel is created.
        /// </summary>
        private Task<LayoutPanel> CreateResultAsync(BaseResult result, AppNodeHandler nodeHandler, bool isUpdate = false, CancellationToken ct = default)
        {
            if (_cMenuOpen != null && _cMenuOpen.IsOpen)
            {
                _cMenuOpen.IsOpen = false;
                _cMenuOpen = null;
            }
            // Table and chart panels are built asynchronously and the other kinds are wrapped in
            // finished tasks. An unknown result type yields a null panel.
            return result switch
            {
                TableReferenceResult tbl => CreateTableResultAsync(tbl, nodeHandler, isUpdate, ct),
                ChartResult chart        => CreateChartResultAsync(chart, nodeHandler, ct),
                FileReferenceResult file   => Task.FromResult(CreateFileResult(file, nodeHandler)),
                TextResult text            => Task.FromResult(CreateTextResult(text, nodeHandler)),
                DisplayResult display      => Task.FromResult(CreateDisplayResult(display, nodeHandler)),
                ExceptionResult exception  => Task.FromResult(CreateExceptionResult(exception, nodeHandler)),
                _                          => Task.FromResult<LayoutPanel>(null),
            };
        }

        /// <summary>
        /// Builds a single result by putting it into its own tab in the dock layout
        /// </summary>
        /// <param name="result"></param>
        public async Task BuildResultAsync(BaseResult result, AppNodeHandler nodeHandler)
        {
            Logging.TraceEnterMethods();
            // Unlike BuildResultsAsync, the panel is added to the existing group without clearing
            // it and without an epoch or cancellation. A result type not listed adds nothing.
            BuildInProgress = true;
            switch (result)
            {
                case TableReferenceResult tbl:
                    resultGroup.Items.Add(await CreateTableResultAsync(tbl, nodeHandler));
                    break;
                case ChartResult chart:
                    // Clear per-result series cache so the rebuilt results are queried again
                    // instead of serving stale data keyed on the same (name, series) pair.
                    InvalidateSeriesCache(chart.Name);
                    resultGroup.Items.Add(await CreateChartResultAsync(chart, nodeHandler));
                    break;
                case FileReferenceResult file:
                    resultGroup.Items.Add(CreateFileResult(file, nodeHandler));
                    break;
                case TextResult text:
                    resultGroup.Items.Add(CreateTextResult(text, nodeHandler));
                    break;
                case DisplayResult display:
                    resultGroup.Items.Add(CreateDisplayResult(display, nodeHandler));
                    break;
                case ExceptionResult exception:
                    resultGroup.Items.Add(CreateExceptionResult(exception, nodeHandler));
                    break;
            }
            BuildInProgress = false;
            Logging.TraceLeaveMethods();
        }

        /// <summary>
        /// Produces a stable cache key for per-result/per-series data. When <paramref name="series"/>
        /// contains label-column overrides they are baked into the key, so a label change automatically
        /// resolves to a different cache entry and the stale lookups miss.
        /// </summary>
        private static string GetSeriesCacheKey(string resultName, string seriesName, int previewLimit, BaseDataSeries series = null)
        {
            // Only the three column series types add their label column names. Any other series,
            // or null, gives an empty label key. Example: result "Sales", series "Q1", limit 100
            // and labels Region and Year give "Sales|Q1|100|Region,Year"; without labels the key
            // is "Sales|Q1|100".
            string labelKey = series switch
            {
                SingleValueColumnDataSeries s1 => string.Join(",", s1.LabelColumnNames),
                DoubleValueColumnDataSeries s2 => string.Join(",", s2.LabelColumnNames),
                FourValueColumnDataSeries s4   => string.Join(",", s4.LabelColumnNames),
                _ => ""
            };
            // An empty label list also leaves out the suffix, so it shares its key with a series
            // that has no labels.
            return string.IsNullOrEmpty(labelKey)
                ? $"{resultName}|{seriesName}|{previewLimit}"
                : $"{resultName}|{seriesName}|{previewLimit}|{labelKey}";
        }

        /// <summary>
        /// Evicts all cached series entries belonging to the given result name. Called before a
        /// ChartResult is rebuilt so fresh data is picked up.
        /// </summary>
        private void InvalidateSeriesCache(string resultName)
        {
            // The trailing separator keeps eviction of "Sales" from touching keys of a result
            // named "Sales2".
            var prefix = resultName + "|";
            var keysToRemove = new List<string>();
            // Matching keys are first collected into a list and removed afterwards, so the cache
            // is not changed while its keys are enumerated; the comparison is ordinal, character
            // by character.
            foreach (string k in _seriesRawDataCache.Keys)
            {
                if (k.StartsWith(prefix, StringComparison.Ordinal))
                    keysToRemove.Add(k);
            }
            foreach (string k in keysToRemove)
                _seriesRawDataCache.Remove(k);
        }

        /// <summary>
        /// Updates the caption of a specific result in the docking system based on its PropertyReference
        /// </summary>
        private void UpdateResultCaptionForResultByPropertyReference(PropertyReference propRef)
        {
            // A null reference, or one flagged as a null reference, does nothing.
            if (propRef == null || propRef.IsNullReference)
                return;

            if (resultGroup == null || resultGroup.Items == null || resultGroup.Items.Count == 0)
                return;

            // Iterate through all result panels
            foreach (var item in resultGroup.Items)
            {
                // Only panels whose Tag holds a Tuple of BaseResult and AppNodeHandler, with a
                // non-blank handler LocalID and a named result, are checked.
                if (item is LayoutPanel resPanel && resPanel.Tag != null)
                {
                    if (resPanel.Tag is Tuple<BaseResult, AppNodeHandler> tuple)
                    {
                        var nodeHandler = tuple.Item2;
                        if (!String.IsNullOrWhiteSpace(nodeHandler.LocalID))
                        {
                            //NOTE: Result names have to be unique
                            if (tuple.Item1 != null && !string.IsNullOrWhiteSpace(tuple.Item1.Name))
                            {
                                // The matching panel takes its caption from DisplayName, and its
                                // caption template is built again through
                                // GetResultCaptionTemplate, which receives the panel by ref.
                                BaseResult resData = tuple.Item1;

                                // Check if PropertyReference matches
                                if (resData != null && resData.PropRef == propRef)
                                {
                                    // Update the caption
                                    item.Caption = resData.DisplayName;

                                    // Update template
                                    GetResultCaptionTemplate(resData, nodeHandler, ref resPanel);

                                    // Stops after the first panel whose result reference matches,
                                    // so any later panel with the same reference keeps its old
                                    // caption.
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the captions of all result panels
        /// </summary>
        public void UpdateAllResultCaptions()
        {
            // Uses the same Tag, LocalID and name filter as the single-result update, but
            // refreshes every qualifying panel without matching a reference.
            if (resultGroup == null || resultGroup.Items == null || resultGroup.Items.Count == 0)
                return;

            // Iterate through all result panel
            foreach (var item in resultGroup.Items)
            {
                if (item is LayoutPanel resPanel && resPanel.Tag != null)
                {
                    if (resPanel.Tag is Tuple<BaseResult, AppNodeHandler> tuple)
                    {
                        var nodeHandler = tuple.Item2;
                        if (!String.IsNullOrWhiteSpace(nodeHandler.LocalID))
                        {
                            //NOTE: Result names have to be unique
                            if (tuple.Item1 != null && !string.IsNullOrWhiteSpace(tuple.Item1.Name))
                            {
                                BaseResult resData = tuple.Item1;

                                if (resData != null)
                                {
                                    // Update the caption
                                    item.Caption = resData.DisplayName;

                                    // Update template
                                    GetResultCaptionTemplate(resData, nodeHandler, ref resPanel);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
