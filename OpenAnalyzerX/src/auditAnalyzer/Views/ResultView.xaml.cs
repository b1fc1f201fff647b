/*
 * Builds the read-only grid panel that shows a table result, and stores header edits as column
 * display names. CreateTableResultGridAsync checks that the table exists, resets the search column
 * list and current-cell state, and wires the view's mouse, key and drag events to the treeView_
 * handlers. It then resolves the effective layout and builds one GridColumnEx per database column,
 * with header template, display format, edit settings and shared cell styles. Rows are fetched on
 * demand through an InfiniteAsyncSource and fetchRowsHandler, and the grid is wrapped in a
 * TableResultGrid inside a fixed LayoutPanel. The grid's Tag holds the result and node handler
 * pair, which TextBoxLostFocusEv reads back to rename a column and rebuild the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Data;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Helper;
using ApplicationLogic.Tree;
using Framework.GUI.ViewComponents;
using GUIToolbox.Handlers;
using NordaRa;
using Application = ApplicationLogic.Application;
using BaseColumn = ApplicationLogic.DatabaseWrapper.Columns.BaseColumn;
using StringAlignment = System.Drawing.StringAlignment;

namespace auditAnalyzer.Views
{
    /// <summary>
    /// Interaction logic for ResultView.xaml
    /// </summary>
    public partial class ResultView : UserControl
    {
        private enum TableResultSearchDirection
        {
            Up = 0,
            Down = 1,
        }

        /// <summary>
        /// Returns a non-closable, non-floating panel for the result; throws OAException when the
        /// table is missing, and honours ct after the layout is resolved and after every 20th
        /// column. When isUpdate is true, the layout is computed synchronously on the calling
        /// thread instead of through Task.Run. Overwrites the shared handler fields and sets
        /// _hasTableResult, so each call replaces the state of the previous build.
        /// </summary>
        private async Task<LayoutPanel> CreateTableResultGridAsync(AppNodeHandler nodeHandler, TableReferenceResult tableResult, bool isUpdate, CancellationToken ct)
        {
            Logging.TraceEnterMethods();

            CheckAndFixTableLayoutDisplayName(tableResult);
            // The existence check runs before any UI state is reset, so a missing table leaves the
            // search list and current-cell fields as they were.
            if (!tableResult.Project.Database.TableExists(tableResult.TableName))
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_TableNotFound, tableResult.TableName));
            }

            //restart the search cols list ...
            searchColsList.SelectedItem = null;
            searchColsList.ItemsSource = null;
            // The search column list is filled again only when a cached entry exists under this
            // exact table name; otherwise it stays empty.
            if (_searchColsListDict.ContainsKey(tableResult.TableName))
            {
                searchColsList.ItemsSource = _searchColsListDict[tableResult.TableName];
            }

            //reset _currCellLayout coords
            _currCellLayout = null;
            // Both coordinates go back to -1 together with clearing _currCellLayout, so no earlier
            // cell stays marked as current.
            _currCellLayoutCoords[0] = -1;
            _currCellLayoutCoords[1] = -1;

            GridControl gridCtrl = new GridControl();
            // TextBoxLostFocusEv reads this tuple back from the grid, and it is also copied to the
            // panel's Tag, so both must keep the (result, node handler) shape.
            gridCtrl.Tag = new Tuple<BaseResult, AppNodeHandler>(tableResult, nodeHandler);
            gridCtrl.BorderThickness = new Thickness(0);
            gridCtrl.AllowDrop = true;

            var view = new TableViewEx();
            view.AllowMoveColumnToDropArea = false; //Please note that this option may slow the performance of the grid control for long lists of data.
            view.AllowDrop = true;
            gridCtrl.View = view;
            // Cell-level multi-selection combined with IncludeHeader means copied blocks carry
            // their column headers.
            gridCtrl.SelectionMode = MultiSelectMode.Cell;
            gridCtrl.ClipboardCopyMode = ClipboardCopyMode.IncludeHeader;
            view.ShowGroupPanel = false;
            view.ShowIndicator = true;
            view.ShowHorizontalLines = true;
            view.RowMinHeight = 20;
            view.KeyUp += treeView_KeyUp;
            view.KeyDown += treeView_KeyDown;
            view.MouseRightButtonUp += treeView_MouseRightButtonUp;
            view.PreviewMouseRightButtonDown += treeView_PreviewMouseRightButtonDown;
            view.MouseLeftButtonUp += treeView_MouseLeftButtonUp;
            view.PreviewMouseLeftButtonDown += treeView_PreviewMouseLeftButtonDown;
            view.ShowGridMenu += treeView_ShowGridMenu;
            view.OnColumnMove += treeView_OnColumnMove;
            view.Drop += treeView_Drop;
            view.DragOver += treeView_DragOver;
            view.PreviewMouseWheel += treeView_PreviewMouseWheel;
            view.PreviewKeyDown += treeView_PreviewKeyDown;

            // Freeze UI updates for large column sets
            gridCtrl.BeginDataUpdate();
            gridCtrl.Columns.BeginUpdate();

            view.MouseDoubleClick += treeView_MouseDoubleClick;

            //this will also update Headers from the result layout
            if (tableResult.LayoutRefreshRequired)
            {
                nodeHandler.ProcessLayoutInheritance(false);
            }

            // get as much information as possible from the database before being dispatched to the UI thread
            Table table = tableResult.Project.Database.GetTable(tableResult.TableName);

            // An update reuses the last effective layout. A fresh build computes the same effective
            // layout off the UI thread.
            var tableLayout = isUpdate
                ? LayoutHelper.GetEffectiveTableLayout(nodeHandler, tableResult) //when on update, use last used effective layout
                : await Task.Run(() => LayoutHelper.GetEffectiveTableLayout(nodeHandler, tableResult), ct);
            //add ad-hoc conditional format definitions from data object layout
            tableLayout.ImportColumnLayoutConditionalFormatsAdHoc(tableResult.Layout);
            // Checking here stops the build after the possibly slow layout step and before any
            // columns are created.
            ct.ThrowIfCancellationRequested();

            // Holds one dynamic property per database column, in column order; propIdx is advanced
            // in the loop and also drives the periodic yield.
            PropertyDescriptor[] propColl = new PropertyDescriptor[table.GetColumnCount()];
            int propIdx = 0;
            DataTemplate template = null;
            var bitmapSource = IconHandler.ImageSource("new_smaller", IconHandler.ImageSizes.Smaller16);
            var colHeaderTemp = this.FindResource("customGridColumnHeader") as DataTemplate;
            var colHeaderTemp_search = this.FindResource("customGridColumnHeader_search") as DataTemplate;
            var colHeaderTemp2 = this.FindResource("customGridColumnHeader2") as DataTemplate;
            var colHeaderTemp2_search = this.FindResource("customGridColumnHeader2_search") as DataTemplate;

            // The four bindings share the same cell bindings, each with a converter that receives
            // this control and the new grid to compute background, foreground, font weight or font
            // style.
            MultiBinding bkgMultiBinding = new MultiBinding() { Converter = new CellBackgroundColourConverter(this) { Grid = gridCtrl } };
            MultiBindingAddCellBindings(ref bkgMultiBinding);

            MultiBinding fgrMultiBinding = new MultiBinding() { Converter = new CellForegroundColourConverter(this) { Grid = gridCtrl } };
            MultiBindingAddCellBindings(ref fgrMultiBinding);

            MultiBinding fwMultiBinding = new MultiBinding() { Converter = new CellFontWeightConverter(this) { Grid = gridCtrl } };
            MultiBindingAddCellBindings(ref fwMultiBinding);

            MultiBinding fsMultiBinding = new MultiBinding() { Converter = new CellFontStyleConverter(this) { Grid = gridCtrl } };
            MultiBindingAddCellBindings(ref fsMultiBinding);

            CheckEditSettings checkEditSettings = new CheckEditSettings();
            // Columns with the same mask and alignment share one TextEditSettings instance; for
            // example, two numeric columns with mask "N2" both get the single ("N2", Right) entry.
            var textEditSettingsCache = new Dictionary<(string Format, EditSettingsHorizontalAlignment Alignment), TextEditSettings>();

            TextEditSettings GetOrCreateTextEditSettings(string format, EditSettingsHorizontalAlignment alignment)
            {
                if (!textEditSettingsCache.TryGetValue((format, alignment), out var settings))
                {
                    settings = new TextEditSettings
                    {
                        DisplayFormat = format,
                        NullText = "<NULL>",
                        HorizontalContentAlignment = alignment,
                        ShowNullTextForEmptyValue = false
                    };
                    textEditSettingsCache[(format, alignment)] = settings;
                }
                return settings;
            }

            // The bool style sets only height and colours; font weight and style are applied only
            // through cellStyle.
            Style cellStyleBool = new Style(typeof(LightweightCellEditor));
            cellStyleBool.Setters.Add(new Setter(FrameworkElement.HeightProperty, 20.0));
            cellStyleBool.Setters.Add(new Setter(LightweightCellEditor.BackgroundProperty, bkgMultiBinding));
            cellStyleBool.Setters.Add(new Setter(LightweightCellEditor.ForegroundProperty, fgrMultiBinding));

            Style cellStyle = new Style(typeof(LightweightCellEditor));
            cellStyle.Setters.Add(new Setter(FrameworkElement.HeightProperty, 20.0));
            cellStyle.Setters.Add(new Setter(LightweightCellEditor.BackgroundProperty, bkgMultiBinding));
            cellStyle.Setters.Add(new Setter(LightweightCellEditor.ForegroundProperty, fgrMultiBinding));
            cellStyle.Setters.Add(new Setter(Control.FontWeightProperty, fwMultiBinding));
            cellStyle.Setters.Add(new Setter(Control.FontStyleProperty, fsMultiBinding));

            foreach (var col in table.GetAllColumns())
            {
                var colName = col.GetName();
                ColumnLayoutDataObject colLayout = tableLayout.GetColumnLayout(colName);

                propColl[propIdx] = new DynamicPropertyDescriptor(colName);
                bool isHidden = colLayout.Hidden;
                string headerName = colLayout.ColumnDisplayName;
                bool ownColHeaderName = colLayout.HasColumnDisplayNameSet();

                if (ownColHeaderName)
                {
                    // The marker prefix flags a header for the search variant: "{__#MATCH#__}
                    // Amount" becomes "Amount" and gets colHeaderTemp2_search when a display name
                    // is set. Without a display name, the branch below picks colHeaderTemp_search
                    // instead.
                    if (headerName.StartsWith("{__#MATCH#__} "))
                    {
                        headerName = headerName.Replace("{__#MATCH#__} ", "").Trim();
                        template = colHeaderTemp2_search;
                    }
                    else
                    {
                        template = colHeaderTemp2;
                    }
                }
                else if (headerName.StartsWith("{__#MATCH#__} "))
                {
                    headerName = headerName.Replace("{__#MATCH#__} ", "").Trim();
                    template = colHeaderTemp_search;
                }
                else
                {
                    template = colHeaderTemp;
                }

                // Resolve per-column display format (user mask wins when applicable, else type default).
                string formatMask = string.IsNullOrWhiteSpace(colLayout.DataFormat)
                    ? col.GetDefaultFormatString()
                    : colLayout.DataFormat;

                // If a stored mask is inapplicable for the current column type, silently fall back to default.
                if (!DisplayFormatHelper.IsApplicable(formatMask, col.GetDataType()))
                {
                    formatMask = col.GetDefaultFormatString();
                }

                BaseEditSettings editSettings;
                // Bool columns use the shared check-box settings; every other column gets cached
                // text settings keyed by its resolved mask.
                switch (col)
                {
                    case BoolColumn _:
                        editSettings = checkEditSettings;
                        break;
                    case TextColumn _:
                    case GuidColumn _:
                        // Text/String/GUID columns use the default alignment so narrow columns stay readable.
                        editSettings = GetOrCreateTextEditSettings(formatMask, EditSettingsHorizontalAlignment.Default);
                        break;
                    default:
                        // Numeric, DateTime, etc. stay right-aligned.
                        editSettings = GetOrCreateTextEditSettings(formatMask, EditSettingsHorizontalAlignment.Right);
                        break;
                }

                string headerTooltip = null;
                // The tooltip shows the database column name only when a custom display name hides
                // it.
                if (ownColHeaderName)
                {
                    headerTooltip = colName;
                }

                // Every grid column is read-only, with editing, filtering, grouping, sorting and
                // search disabled. Position, width and visibility come from the effective layout,
                // and the new-item icon appears only on columns for which IsOriginal is true.
                var gridCol = new GridColumnEx()
                {
                    Header = headerName,
                    HeaderToolTip = headerTooltip,
                    Image = col.IsOriginal() ? bitmapSource : null,
                    ImageAlignment = StringAlignment.Far,
                    HeaderTemplate = template,
                    FieldName = colName,
                    ReadOnly = true,
                    AllowEditing = DefaultBoolean.False,
                    AllowColumnFiltering = DefaultBoolean.False,
                    AllowGrouping = DefaultBoolean.False,
                    AllowSorting = DefaultBoolean.False,
                    AllowSearchPanel = DefaultBoolean.False,
                    CellStyle = col.GetDataType() == typeof(bool) ? cellStyleBool : cellStyle,
                    EditSettings = editSettings,
                    Tag = col,
                    Visible = !isHidden,
                    DefaultDataFormat = col.GetDefaultFormatString(),
                    VisibleIndex = tableLayout.GetColumnPosition(colName),
                    Width = new GridColumnWidth(tableLayout.GetColumnWidth(colName)),
                    ColumnLayout = colLayout,
                };

                gridCol.OnColumnWidthChanged += GridColumn_OnColumnWidthChanged;

                gridCtrl.Columns.Add(gridCol);

                // propIdx is pre-incremented, so the yield happens after the 20th, 40th and later
                // columns; a 45-column table yields twice, and a 19-column table never yields.
                if (++propIdx % 20 == 0)
                {
                    await Dispatcher.Yield(DispatcherPriority.Background); // Allow UI to breathe
                    ct.ThrowIfCancellationRequested(); // Allow cancel
                }
            }

            gridCtrl.Columns.EndUpdate();

            // ParallelRequestsOnly fetch mode is used, and the properties built above define the
            // row fields that fetchRowsHandler must fill by column name.
            var source = new InfiniteAsyncSource()
            {
                FetchMode = FetchMode.ParallelRequestsOnly,
                CustomProperties = new PropertyDescriptorCollection(propColl, true)
            };
            source.FetchRows += fetchRowsHandler;

            gridCtrl.ItemsSource = source;

            // Unfreeze UI updates
            gridCtrl.ShowLoadingPanel = false;
            gridCtrl.EndDataUpdate();

            var tableResultGrid = new TableResultGrid(gridCtrl, tableResult, Project, ParentWindow, this, IsTempResult);

            var newLayoutPanel = new LayoutPanel
            {
                Caption = string.IsNullOrEmpty(tableResult.DisplayName) ? tableResult.Name : tableResult.DisplayName,
                CaptionImage = IconHandler.ImageSource("table", IconHandler.ImageSizes.Smaller16),
                Content = tableResultGrid,
                AllowClose = false,
                AllowFloat = false,
                AllowDrag = false,
                AllowHide = false,
                AllowContextMenu = false,
                Tag = gridCtrl.Tag,
                BorderThickness = new Thickness(0)
            };

            // These handler fields are shared, so each build replaces the handlers from the
            // previous panel, and sourceDisposed is reset to false for the new source.
            layoutLoadedHandler = null;
            unloadHandler = null;
            sourceDisposed = false;

            layoutLoadedHandler = new RoutedEventHandler(LayoutPanel_Load);
            unloadHandler = new RoutedEventHandler(LayoutPanel_Unload);

            newLayoutPanel.Loaded += layoutLoadedHandler;
            newLayoutPanel.Unloaded += unloadHandler;

            // The caption template is applied through a ref parameter after the panel's basic
            // properties are set.
            GetResultCaptionTemplate(tableResult, nodeHandler, ref newLayoutPanel);
            // The view's Tag carries string keys for the table name, the app node's local ID and
            // the result name, which the treeView_ handlers can read from the sender's view.
            view.Tag = new Dictionary<string, string>()
            {
                { "tableName", tableResult.TableName },
                { "appID", nodeHandler.LocalID },
                { "itemID", tableResult.Name }
            };

            // Setup DataMode of the result
            if (tableResult.IsDataMode)
                LoadPanelContent_DataMode(newLayoutPanel, tableResult, new Tuple<BaseResult, AppNodeHandler>(tableResult, nodeHandler));


            _hasTableResult = true;
            Logging.TraceLeaveMethods();
            return newLayoutPanel;
        }

        /// <summary>
        /// Async void handler for a header text box losing focus; it does nothing while
        /// BuildInProgress is true, and shows any exception through ParentWindow instead of letting
        /// it escape. The column is found through the text box's visual parent, whose templated
        /// parent is the header control with the GridColumn as its DataContext.
        /// </summary>
        private async void TextBoxLostFocusEv(object sender, EventArgs e)
        {
            if (!BuildInProgress)
            {
                try
                {
                    Logging.TraceEnterMethods();
                    var textBox = sender as TextBox;
                    var headerContent = textBox.GetVisualParent().TemplatedParent as HeaderContentControl;
                    var parent = headerContent?.DataContext as GridColumn;
                    if (parent != null)
                    {
                        var view = parent.View as TableView;
                        if (view != null)
                        {
                            var tag = ((GridControl)view.Grid).Tag;
                            // Only grids built with the (result, node handler) Tag are handled;
                            // any other grid leaves the name unchanged.
                            if (tag is Tuple<BaseResult, AppNodeHandler> data)
                            {
                                var txt = textBox.Text;
                                // Non-blank text is trimmed; empty or whitespace-only text is
                                // passed on unchanged to SetColumnDisplayName.
                                if (!string.IsNullOrWhiteSpace(txt))
                                {
                                    txt = txt.Trim();
                                }
                                var col = (BaseColumn)parent.Tag;
                                SetColumnDisplayName(data.Item1 as TableReferenceResult, col.GetName(), txt, data.Item2);
                                _lastDBColumnNameByHeaderClicked = null;
                                // The display name is stored first, so the rebuild of the
                                // currently selected tab picks it up; the layout indicator is
                                // refreshed only after the rebuild finishes.
                                await UpdateResultAsync(resultGroup.SelectedTabIndex, data.Item1, data.Item2);
                                data.Item2.UpdateProperty("LayoutIndicatorKeyAndSize");//update layout level indicator
                            }
                        }
                    }

                    // The header text box stops taking focus, even when no column was found.
                    textBox.Focusable = false;
                    Logging.TraceLeaveMethods();
                }
                catch (Exception exp)
                {
                    ParentWindow.DisplayException(exp);
                }
            }
        }
    }
}
