using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ApplicationLogic;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using ApplicationLogic.Tree;
using DevExpress.Xpf.Data;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;
using Framework.GUI.ViewComponents;
using GUIToolbox.Handlers;
using NordaRa;

namespace auditAnalyzer.Views
{
    /// <summary>
    /// Result view: one tab per result of the selected node (tables, charts, texts, files,
    /// displays, exceptions). Core state, construction, tab and panel handlers.
    /// </summary>
    public partial class ResultView : UserControl
    {
        private Project _project;
        private bool _hasTableResult;
        private bool _hasChartResult;
        // Each build takes the next number; only the newest build resets cursor and flags.
        private int _buildEpoch;
        private ContextMenu? _cMenuOpen;
        // Single-entry cell layout cache (see GetCachedTableCellLayout), -1 = empty.
        private TableCellLayout? _currCellLayout;
        private readonly int[] _currCellLayoutCoords = new int[] { -1, -1 };
        // Raw series rows per "result|series|limit[|labels]" key (GetSeriesCacheKey).
        private readonly Dictionary<string, IEnumerable> _seriesRawDataCache = new Dictionary<string, IEnumerable>();
        // Handlers of the most recently built table panel (CreateTableResultGridAsync).
        private RoutedEventHandler? layoutLoadedHandler;
        private RoutedEventHandler? unloadHandler;
        private bool sourceDisposed;
        // Node handlers whose script function (drill-down) event this view listens to.
        private readonly HashSet<AppNodeHandler> _registeredHandlers = new HashSet<AppNodeHandler>();

        /// <summary>
        /// Creates the view. <paramref name="project"/> is the project the results belong to (the
        /// open project when null); temporary results (e.g. shown in a dialog) offer no layout
        /// editing, quick filter or search shortcuts.
        /// </summary>
        public ResultView(MainWindow parentWindow, Project project = null, bool isTempResult = false)
        {
            InitializeComponent();
            ParentWindow = parentWindow;
            _project = project;
            IsTempResult = isTempResult;
            InitTimers();
            SetupSearchBar();
            resultGroup.SelectedItemChanged += resultGroup_SelectedItemChanged;
        }

        /// <summary>
        /// Main window that shows messages and owns the project.
        /// </summary>
        public MainWindow ParentWindow { get; }

        /// <summary>
        /// The project whose results are shown.
        /// </summary>
        public Project Project => _project ?? ParentWindow?.ProjectController?.Project;

        /// <summary>
        /// True for results shown outside the main result area (no layout editing).
        /// </summary>
        public bool IsTempResult { get; }

        /// <summary>
        /// True while result tabs are being built.
        /// </summary>
        public bool BuildInProgress { get; private set; }

        private Task<LayoutPanel> CreateTableResultAsync(TableReferenceResult tableResult, AppNodeHandler nodeHandler, bool isUpdate = false, CancellationToken ct = default)
        {
            return CreateTableResultGridAsync(nodeHandler, tableResult, isUpdate, ct);
        }

        #region ####################### Caption templates ##############################

        /// <summary>
        /// Sets the tab caption template of a chart result panel.
        /// </summary>
        private void GetResultCaptionTemplate(ChartResult chartResult, AppNodeHandler nodeHandler, ref LayoutPanel layoutPanel)
        {
            GetResultCaptionTemplate((BaseResult)chartResult, nodeHandler, ref layoutPanel);
        }

        /// <summary>
        /// Sets the tab caption template of a result panel (the caption text is set by the caller);
        /// the tooltip names the result and the node it comes from.
        /// </summary>
        private void GetResultCaptionTemplate(BaseResult result, AppNodeHandler nodeHandler, ref LayoutPanel layoutPanel)
        {
            if (result == null || layoutPanel == null)
            {
                return;
            }
            layoutPanel.CaptionTemplate = TryFindResource("resultCaptionTemplate") as DataTemplate;
            string nodeName = nodeHandler?.DisplayName;
            layoutPanel.ToolTip = string.IsNullOrWhiteSpace(nodeName) ? result.Name : nodeName + ": " + result.Name;
        }

        #endregion

        #region ####################### Tab and panel handlers ##############################

        private void resultGroup_SelectedItemChanged(object sender, SelectedItemChangedEventArgs ea)
        {
            try
            {
                if (_cMenuOpen != null && _cMenuOpen.IsOpen)
                {
                    _cMenuOpen.IsOpen = false;
                    _cMenuOpen = null;
                }
                if (ea.Item is not LayoutPanel panel || panel.Tag is not Tuple<BaseResult, AppNodeHandler> tuple)
                {
                    return;
                }
                // The node remembers its selected tab, so a rebuild selects it again.
                if (!BuildInProgress && tuple.Item2 != null)
                {
                    int idx = resultGroup.Items.IndexOf(panel);
                    if (idx >= 0)
                    {
                        tuple.Item2.SelectedResultIndex = idx;
                    }
                }
                dlcTableDataMode.IsChecked = tuple.Item1 is TableReferenceResult dataModeResult && dataModeResult.IsDataMode;
                if (tuple.Item1 is TableReferenceResult tableResult && panel.Content is TableResultGrid)
                {
                    // The search column choice is kept per table.
                    searchColsList.ItemsSource = _searchColsListDict.TryGetValue(tableResult.TableName, out var cols) ? cols : null;
                    _lastSearchSetupMarkupFingerprint = string.Empty;
                    RestartTimerSearchMarkup(300);
                }
                else
                {
                    gridSearchBar.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// A table panel that comes back after an unload gets a fresh row source (the old one was
        /// disposed on unload).
        /// </summary>
        private void LayoutPanel_Load(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!sourceDisposed || sender is not LayoutPanel panel || panel.Content is not TableResultGrid grid)
                {
                    return;
                }
                if (grid.GetTableGridControlContent() is GridControl gridCtrl && gridCtrl.ItemsSource is InfiniteAsyncSource oldSource)
                {
                    var source = new InfiniteAsyncSource()
                    {
                        FetchMode = oldSource.FetchMode,
                        CustomProperties = oldSource.CustomProperties
                    };
                    source.FetchRows += fetchRowsHandler;
                    gridCtrl.ItemsSource = source;
                }
                sourceDisposed = false;
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Releases the row source of a table panel that leaves the visual tree.
        /// </summary>
        private void LayoutPanel_Unload(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is not LayoutPanel panel || panel.Content is not TableResultGrid grid)
                {
                    return;
                }
                if (grid.GetTableGridControlContent() is GridControl gridCtrl && gridCtrl.ItemsSource is InfiniteAsyncSource source)
                {
                    source.FetchRows -= fetchRowsHandler;
                    source.Dispose();
                    sourceDisposed = true;
                }
                // A panel that was removed from the group for good does not come back.
                if (!resultGroup.Items.Contains(panel))
                {
                    panel.Loaded -= LayoutPanel_Load;
                    panel.Unloaded -= LayoutPanel_Unload;
                }
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Result panels take no drops: the drag shows "not allowed" and read-only text boxes do not
        /// take dropped text.
        /// </summary>
        private void layoutPanel_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void layoutPanel_Drop(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Context menu of text and file results: copies the shown value to the clipboard.
        /// </summary>
        private ContextMenu GetBaseContextMenu(BaseResult result, AppNodeHandler nodeHandler)
        {
            var menu = new ContextMenu();
            var itemCopy = new MenuItem()
            {
                Header = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_CopyToClipboard,
                Icon = new Image() { Source = IconHandler.ImageSource("copy", IconHandler.ImageSizes.Smaller16), Width = 16, Height = 16 }
            };
            itemCopy.Click += (s, e) =>
            {
                try
                {
                    string text = result?.DataObject?.Value?.ToString();
                    if (!string.IsNullOrEmpty(text))
                    {
                        Clipboard.SetText(text);
                    }
                }
                catch (Exception ex)
                {
                    ParentWindow.DisplayException(ex);
                }
            };
            menu.Items.Add(itemCopy);
            return menu;
        }

        #endregion

        #region ####################### Node events ##############################

        /// <summary>
        /// Listens to the node's drill-down (script function) event.
        /// </summary>
        private void RegisterEvents(AppNodeHandler nodeHandler)
        {
            if (nodeHandler == null)
            {
                return;
            }
            // Removed first, so a node is never listened to twice.
            nodeHandler.ScriptFunctionEvent -= NodeHandler_ScriptFunctionEvent;
            nodeHandler.ScriptFunctionEvent += NodeHandler_ScriptFunctionEvent;
            _registeredHandlers.Add(nodeHandler);
        }

        /// <summary>
        /// Stops listening to the given node and to every node registered for the previous results.
        /// </summary>
        private void UnRegisterEvents(ExecutableNodeHandler nodeHandler)
        {
            if (nodeHandler is AppNodeHandler app)
            {
                app.ScriptFunctionEvent -= NodeHandler_ScriptFunctionEvent;
            }
            foreach (AppNodeHandler handler in _registeredHandlers)
            {
                handler.ScriptFunctionEvent -= NodeHandler_ScriptFunctionEvent;
            }
            _registeredHandlers.Clear();
        }

        #endregion

        #region ####################### Table rows ##############################

        // Rows per scroll fetch (the source asks without a count).
        private const int FetchRowsBlockSize = 200;

        /// <summary>
        /// Row source of a table grid: reads the requested block of rows from the result's table.
        /// Each row is a dictionary from column name to value (DynamicPropertyDescriptor).
        /// </summary>
        private void fetchRowsHandler(object? sender, FetchRowsAsyncEventArgs e)
        {
            TableReferenceResult tableResult = FindTableResultOfSource(sender as InfiniteAsyncSource);
            if (tableResult == null)
            {
                e.Result = Task.FromResult(new FetchRowsResult(Array.Empty<object>(), false));
                return;
            }
            Project project = tableResult.Project ?? Project;
            string tableName = tableResult.TableName;
            int skip = e.Skip;
            // Take is null while scrolling (the next block, up to a pending go-to-row target) and
            // int.MaxValue on ReloadRows.
            int take = e.Take ?? Math.Max(FetchRowsBlockSize, _fetchRowsUpTo - skip);
            CancellationToken ct = e.CancellationToken;
            e.Result = Task.Run(() =>
            {
                Table table = project.Database.GetTable(tableName);
                int rowCount = table.GetRowCount();
                int end = (int)Math.Min(rowCount, (long)skip + take);
                // Table.Preview reads the block under the table's read lock (the source fetches in
                // parallel); each row it gives is a dictionary from column name to value.
                object[] rows = end > skip ? table.Preview(skip, end) : Array.Empty<object>();
                return new FetchRowsResult(rows, end < rowCount);
            }, ct);
        }

        /// <summary>
        /// The table result whose grid uses the given row source (null if none).
        /// </summary>
        private TableReferenceResult FindTableResultOfSource(InfiniteAsyncSource source)
        {
            if (source == null)
            {
                return null;
            }
            foreach (BaseLayoutItem item in resultGroup.Items)
            {
                if (item is LayoutPanel panel && panel.Content is TableResultGrid grid
                    && grid.GetTableGridControlContent() is GridControl gridCtrl && ReferenceEquals(gridCtrl.ItemsSource, source)
                    && gridCtrl.Tag is Tuple<BaseResult, AppNodeHandler> tuple)
                {
                    return tuple.Item1 as TableReferenceResult;
                }
            }
            return null;
        }

        /// <summary>
        /// Binds the cell values the cell converters read: row handle, column and cell value.
        /// </summary>
        private void MultiBindingAddCellBindings(ref System.Windows.Data.MultiBinding multiBinding)
        {
            multiBinding.Bindings.Add(new System.Windows.Data.Binding("RowData.RowHandle.Value"));
            multiBinding.Bindings.Add(new System.Windows.Data.Binding("Column"));
            multiBinding.Bindings.Add(new System.Windows.Data.Binding("Value"));
        }

        /// <summary>
        /// Layout of one cell (conditional formats and search markup of its column), through the
        /// single-entry cache: the four cell converters ask for the same cell one after another.
        /// </summary>
        internal TableCellLayout GetTableCellLayout(GridControl grid, int rowHandle, GridColumnEx column, object value)
        {
            int colIdx = grid?.Columns.IndexOf(column) ?? -1;
            TableCellLayout cellLayout = GetCachedTableCellLayout(rowHandle, colIdx);
            if (cellLayout == null && column?.ColumnLayout != null)
            {
                cellLayout = column.ColumnLayout.GetCellLayout(value);
                if (cellLayout != null)
                {
                    SetCachedTableCellLayout(rowHandle, colIdx, cellLayout);
                }
            }
            return cellLayout;
        }

        /// <summary>
        /// Data mode of a table result: the tab lists the table's columns with their data types and
        /// row count instead of the rows.
        /// </summary>
        private void LoadPanelContent_DataMode(LayoutPanel layoutPanel, TableReferenceResult tableResult, Tuple<BaseResult, AppNodeHandler> tuple)
        {
            Table table = (tableResult.Project ?? Project).Database.GetTable(tableResult.TableName);
            int rowCount = table.GetRowCount();
            var list = new ListView();
            var gridView = new GridView();
            gridView.Columns.Add(new GridViewColumn() { Header = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Column, DisplayMemberBinding = new System.Windows.Data.Binding("Item1") });
            gridView.Columns.Add(new GridViewColumn() { Header = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_DataType, DisplayMemberBinding = new System.Windows.Data.Binding("Item2") });
            gridView.Columns.Add(new GridViewColumn() { Header = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Rows, DisplayMemberBinding = new System.Windows.Data.Binding("Item3") });
            list.View = gridView;
            list.ItemsSource = table.GetAllColumns().Select(c => Tuple.Create(c.GetName(), c.GetDataType().Name, rowCount)).ToList();
            list.Tag = tuple;
            layoutPanel.Content = list;
        }

        /// <summary>
        /// Switches the selected table result between data mode and rows.
        /// </summary>
        private async void dlcTableDataMode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (resultGroup.SelectedItem is LayoutPanel panel && panel.Tag is Tuple<BaseResult, AppNodeHandler> tuple
                    && tuple.Item1 is TableReferenceResult tableResult)
                {
                    tableResult.SetDataModeFlag(dlcTableDataMode.IsChecked.GetValueOrDefault());
                    await UpdateResultAsync(resultGroup.SelectedTabIndex, tableResult, tuple.Item2, false, false);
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
