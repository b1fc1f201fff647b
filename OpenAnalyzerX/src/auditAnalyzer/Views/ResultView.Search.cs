/*
 * Runs the table search behind the result view's search bar: find next and previous, find all with
 * match marking, and a go-to-row popup. The bar's mode box, case toggle, pattern and column choice
 * become a FreeTextFilterSettings in CreateSearchSetup, which GetSearchSetup validates. Find next
 * and previous only record their settings in StartSearch and start timers; FindAndSelectCell reads
 * table rows on the thread pool through a ColumnConnector and passes the hit to the go-to-row
 * timer as a one-based row number in _gotoRowTpl. _searchActive is shared by every path: it blocks
 * a second run while one is active, and clearing it stops the row loops, which check it once per
 * row. InitTimers must run before any timer is started, because it attaches the Tick handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ApplicationLogic;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DatabaseWrapper.TableUtility;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.DataObjects;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using ApplicationLogic.Tree;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using Framework.GUI.ViewComponents;
using NordaRa;
using BaseColumn = ApplicationLogic.DatabaseWrapper.Columns.BaseColumn;

namespace auditAnalyzer.Views
{
    /// <summary>
    /// Column of the table search column choice (searchColsList).
    /// </summary>
    public class TableSearchColumnItem
    {
        /// <summary>
        /// Filled from BaseColumn.GetName() in FillSearchColumnList and collected by name in
        /// GetTableSearchColumnNames, so it must match the names that IsSearchColumn compares
        /// against.
        /// </summary>
        public string ColumnName { get; set; }
        /// <summary>
        /// A plain property with no change notice, which is why the reset handler calls
        /// Items.Refresh after clearing it.
        /// </summary>
        public bool IsSelected { get; set; }
        public override string ToString() => ColumnName;
    }

    /// <summary>
    /// Table search: search bar, find next/previous, find all, go to row, search markup.
    /// </summary>
    public partial class ResultView : UserControl
    {
        // Prefix of the search markup formats (FreeTextFilterSettings.IDString with IsAutoSearchMatch).
        private const string SearchMarkupIDPrefix = "AutoSearchFormat__";

        /// <summary>
        /// Each timer's interval and Tick handler are set in InitTimers; the fields only create the
        /// timers.
        /// </summary>
        private readonly DispatcherTimer _timerHeaderContext = new DispatcherTimer();
        private readonly DispatcherTimer _timerGotoRowDialog = new DispatcherTimer();
        private readonly DispatcherTimer _timerGotoRow = new DispatcherTimer();
        private readonly DispatcherTimer _timerSearchDialog = new DispatcherTimer();
        private readonly DispatcherTimer _timerSearchMarkup = new DispatcherTimer();
        private readonly DispatcherTimer _timerSearch = new DispatcherTimer();
        private readonly DispatcherTimer _timerSearchColClose = new DispatcherTimer();
        private readonly DispatcherTimer _timerColWidthChanged = new DispatcherTimer();

        /// <summary>
        /// Stored by StartSearch for the search tick, so a later change in the bar does not change
        /// a search that is already queued.
        /// </summary>
        private FreeTextFilterSettings? _searchSetup;
        /// <summary>
        /// Cleared together with the fingerprint when the bar closes, so the next markup pass
        /// starts from nothing.
        /// </summary>
        private FreeTextFilterSettings? _searchSetupMarkup;
        private string _lastSearchSetupMarkupFingerprint = string.Empty;
        private TableResultSearchDirection _searchDirection = TableResultSearchDirection.Down;
        // True while a search or go-to-row runs; clearing it stops a running search.
        private bool _searchActive;
        private DateTime _searchStart = DateTime.MinValue;
        /// <summary>
        /// Used as the go-to-row dialog timer's interval, so the wait cursor for go-to-row appears
        /// only after a full second.
        /// </summary>
        private readonly int _showSearchDialogAfterMilliSecs = 1000;
        /// <summary>
        /// Reset to (null, null) at the start of every StartSearch.
        /// </summary>
        private Tuple<GridCell?, FreeTextFilterSettings?> _searchTpl = new Tuple<GridCell?, FreeTextFilterSettings?>(null, null);
        // True when the search starts at the first cell and that cell is searched too.
        private bool _searchIncludeStartCell;
        /// <summary>
        /// Holds the target view, the target column and a one-based row number. It is set by the
        /// go-to-row popup and by FindAndSelectCell, which stores found.row + 1.
        /// </summary>
        private Tuple<TableView?, GridColumn?, int> _gotoRowTpl = new Tuple<TableView?, GridColumn?, int>(null, null, -1);
        // Rows the next scroll fetch reads at least (go-to-row target not fetched yet), 0 = none.
        private int _fetchRowsUpTo;
        private ColumnWidthChangedEventArgs? _eColResize;
        // Search column choice per table name.
        private readonly Dictionary<string, ObservableCollection<TableSearchColumnItem>> _searchColsListDict = new Dictionary<string, ObservableCollection<TableSearchColumnItem>>();
        private string? _lastDBColumnNameByHeaderClicked;

        /// <summary>
        /// Sets fixed periods. The search and go-to-row ticks poll every 50 ms, the search wait
        /// cursor is checked after 250 ms, and the column-popup close and column-width changes wait
        /// 300 ms.
        /// </summary>
        private void InitTimers()
        {
            _timerHeaderContext.Interval = TimeSpan.FromMilliseconds(200);
            _timerHeaderContext.Tick += timer_HeaderContextTick;
            _timerGotoRowDialog.Interval = TimeSpan.FromMilliseconds(_showSearchDialogAfterMilliSecs);
            _timerGotoRowDialog.Tick += timer_GotoRowDialogTick;
            _timerGotoRow.Interval = TimeSpan.FromMilliseconds(50);
            _timerGotoRow.Tick += timer_GotoRowTick;
            _timerSearchDialog.Interval = TimeSpan.FromMilliseconds(250);
            _timerSearchDialog.Tick += timer_SearchDialogTick;
            // This 500 ms is only the first value; RestartTimerSearchMarkup overwrites the
            // interval on every restart.
            _timerSearchMarkup.Interval = TimeSpan.FromMilliseconds(500);
            _timerSearchMarkup.Tick += timer_SearchMarkupTick;
            _timerSearch.Interval = TimeSpan.FromMilliseconds(50);
            _timerSearch.Tick += timer_SearchTick;
            _timerSearchColClose.Interval = TimeSpan.FromMilliseconds(300);
            _timerSearchColClose.Tick += timer_SearchColCloseTick;
            _timerColWidthChanged.Interval = TimeSpan.FromMilliseconds(300);
            _timerColWidthChanged.Tick += timer_ColWidthChangedTick;
        }

        private void SetupSearchBar()
        {
            var labels = ApplicationLogic.Application.LanguageHandler.AllText.Labels;
            var tips = ApplicationLogic.Application.LanguageHandler.AllText.ToolTips;
            // The order of these four Add calls sets the indexes 0 to 3 that the SearchIs*Mode
            // helpers test, so reordering them changes which mode each entry runs.
            cmbSearchMode.Items.Add(labels.T_SearchModeContains);
            cmbSearchMode.Items.Add(labels.T_SearchModeWildcard);
            cmbSearchMode.Items.Add(labels.T_SearchModeRegex);
            cmbSearchMode.Items.Add(labels.T_SearchModeCondition);
            cmbSearchMode.SelectedIndex = 0;
            cmbSearchMode.ToolTip = tips.T_SearchComboMode;
            btnCaseSensitive.ToolTip = tips.T_SearchCaseSensitive;
            btnSearchDown.ToolTip = tips.T_SearchDown;
            btnSearchUp.ToolTip = tips.T_SearchUp;
            btnSearchAll.ToolTip = tips.T_SearchFilter;
            btnSearchClose.ToolTip = tips.T_SearchClose;
            btnSearchCols.ToolTip = tips.T_TableSearchColumnSelect;
            btnSearchColsReset.Content = tips.T_TableSearchColumnSelectReset;
            dlcTableDataMode.Content = labels.T_DataMode;
            lblGotoRow.Text = labels.T_GotoTableRow;
        }

        #region ####################### Search mode ##############################

        /// <summary>
        /// Uses &lt;= 0, so an index of -1 (nothing selected) also counts as contains mode, and the
        /// settings get the Contains criterion.
        /// </summary>
        private bool SearchIsWildcardContainsMode() => cmbSearchMode.SelectedIndex <= 0;
        private bool SearchIsWildcardMode() => cmbSearchMode.SelectedIndex == 1;
        private bool SearchIsRegexMode() => cmbSearchMode.SelectedIndex == 2;
        private bool SearchIsConditionMode() => cmbSearchMode.SelectedIndex == 3;

        /// <summary>
        /// Search settings from the search bar; null with a message when the pattern is empty or
        /// invalid. A hidden search bar is opened instead (null).
        /// </summary>
        private FreeTextFilterSettings? GetSearchSetup()
        {
            // While the bar is hidden, the first Enter or F3 only opens it with an empty pattern
            // and returns null, so no search runs.
            if (gridSearchBar.Visibility != Visibility.Visible)
            {
                ShowSearchTableBar(string.Empty);
                return null;
            }
            var errors = ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors;
            // IsNullOrEmpty lets a whitespace-only pattern through, so "  " is searched as it
            // stands.
            if (string.IsNullOrEmpty(txtSearchPattern.Text))
            {
                ParentWindow.DisplayErrorMessage(errors.T_TableFreeTextSearchEmptyPattern);
                return null;
            }
            // The settings are built before validation so that the error message can show the
            // pattern. Any exception from the check becomes a message, and the method returns
            // null.
            FreeTextFilterSettings setup = CreateSearchSetup();
            try
            {
                CheckSearchPattern(setup);
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayErrorMessage(string.Format(errors.T2_SearchPatternCheckFailed, setup.Pattern, ex.Message));
                return null;
            }
            return setup;
        }

        /// <summary>
        /// Search settings from the search bar: pattern, chosen columns, case and the mode of the
        /// mode box (not yet checked, see CheckSearchPattern).
        /// </summary>
        private FreeTextFilterSettings CreateSearchSetup()
        {
            var setup = new FreeTextFilterSettings();
            // An empty set here means no column is chosen, and IsSearchColumn then accepts every
            // column.
            setup.ColumnNamesTableSearch = GetTableSearchColumnNames();
            setup.Pattern = txtSearchPattern.Text;
            // An unchecked or indeterminate toggle gives IgnoreCase true, so only an explicit
            // check makes the search case-sensitive.
            setup.IgnoreCase = !btnCaseSensitive.IsChecked.GetValueOrDefault(false);
            if (SearchIsRegexMode())
            {
                setup.Mode = FreeTextFilterSettings.SearchMode.Regex;
                setup.Criterion = TextFilterSettings.FilterCriteria.Regex;
            }
            else if (SearchIsWildcardMode())
            {
                setup.Mode = FreeTextFilterSettings.SearchMode.WildCard;
                setup.Criterion = TextFilterSettings.FilterCriteria.WildCard;
            }
            else if (SearchIsWildcardContainsMode())
            {
                // Wildcard-contains runs as a Normal search with the Contains criterion. If no
                // mode matches, the settings keep their defaults.
                setup.Mode = FreeTextFilterSettings.SearchMode.Contains;
                setup.Criterion = TextFilterSettings.FilterCriteria.Contains;
            }
            else if (SearchIsConditionMode())
            {
                setup.Mode = FreeTextFilterSettings.SearchMode.Condition;
                setup.Criterion = TextFilterSettings.FilterCriteria.Condition;
            }
            return setup;
        }

        /// <summary>
        /// Only regex, wildcard and condition patterns are validated; an invalid one throws.
        /// </summary>
        private static void CheckSearchPattern(FreeTextFilterSettings setup)
        {
            // Contains mode has no check, so any text is accepted; the other three modes throw
            // from their Check method on a bad pattern.
            if (setup.Mode == FreeTextFilterSettings.SearchMode.Regex)
            {
                setup.CheckRegex();
            }
            else if (setup.Mode == FreeTextFilterSettings.SearchMode.WildCard)
            {
                setup.CheckWildcard();
            }
            else if (setup.Mode == FreeTextFilterSettings.SearchMode.Condition)
            {
                setup.CheckCondition();
            }
        }

        /// <summary>
        /// Columns chosen in the search column list; empty means all visible columns.
        /// </summary>
        private HashSet<string> GetTableSearchColumnNames()
        {
            // Returns an empty set when ItemsSource is unset or of another type, which means all
            // columns. The HashSet also drops duplicate names.
            var names = new HashSet<string>();
            if (searchColsList.ItemsSource is IEnumerable<TableSearchColumnItem> items)
            {
                foreach (TableSearchColumnItem item in items)
                {
                    if (item.IsSelected)
                    {
                        names.Add(item.ColumnName);
                    }
                }
            }
            return names;
        }

        #endregion

        #region ####################### Search bar ##############################

        /// <summary>
        /// Shows the search bar with the given value as pattern.
        /// </summary>
        private void ShowSearchTableBar(object searchValue, bool flagSelectAll = true, bool flagFocus = true)
        {
            gridSearchBar.Visibility = Visibility.Visible;
            // DateTime is matched before IFormattable because DateTime is itself IFormattable. A
            // value at exactly midnight gets the short date only, so the pattern carries no
            // "00:00" part. Numbers use the current culture's separators, so 1234.5 becomes
            // "1234,5" in a culture that uses a decimal comma.
            string text = searchValue switch
            {
                null => string.Empty,
                DateTime dt => dt.TimeOfDay == TimeSpan.Zero ? dt.ToString("d", CultureInfo.CurrentCulture) : dt.ToString(CultureInfo.CurrentCulture),
                IFormattable f => f.ToString(null, CultureInfo.CurrentCulture),
                _ => searchValue.ToString()
            };
            txtSearchPattern.Text = text;
            // Runs before focusing, so the column popup already lists the current table when the
            // user opens it.
            FillSearchColumnList();
            if (flagFocus)
            {
                txtSearchPattern.Focus();
                // With flagSelectAll, typing replaces the seeded value; without it, the caret goes
                // to the end so the user can extend the value.
                if (flagSelectAll)
                {
                    txtSearchPattern.SelectAll();
                }
                else
                {
                    txtSearchPattern.CaretIndex = txtSearchPattern.Text.Length;
                }
            }
            RestartTimerSearchMarkup(300);
        }

        /// <summary>
        /// Fills the search column choice with the selected table's columns (kept per table).
        /// </summary>
        private void FillSearchColumnList()
        {
            // Works only for table results. Lists are cached by TableName, so two panels on the
            // same table share one column choice, and a list is built only on the first call for
            // its table.
            if (GetSelectedTableResult() is not TableReferenceResult tableResult)
            {
                return;
            }
            if (!_searchColsListDict.TryGetValue(tableResult.TableName, out var items))
            {
                items = new ObservableCollection<TableSearchColumnItem>();
                if (GetSelectedGridControl() is GridControl grid)
                {
                    // Every column tagged with a BaseColumn is listed, hidden ones included.
                    // GetSearchColumnsInOrder later drops hidden columns, so a chosen hidden
                    // column is not searched.
                    foreach (GridColumn col in grid.Columns.OrderBy(c => c.VisibleIndex))
                    {
                        if (col.Tag is BaseColumn dbCol)
                        {
                            items.Add(new TableSearchColumnItem() { ColumnName = dbCol.GetName() });
                        }
                    }
                }
                _searchColsListDict[tableResult.TableName] = items;
            }
            searchColsList.ItemsSource = items;
        }

        /// <summary>
        /// Stop followed by Start resets the countdown, so repeated calls push the markup back.
        /// When keys are typed 200 ms apart with a 500 ms delay, the markup runs only 500 ms after
        /// the last key.
        /// </summary>
        private void RestartTimerSearchMarkup(int milliSecs)
        {
            _timerSearchMarkup.Stop();
            _timerSearchMarkup.Interval = TimeSpan.FromMilliseconds(milliSecs);
            _timerSearchMarkup.IsEnabled = true;
            _timerSearchMarkup.Start();
        }

        private void txtSearchPattern_TextChanged(object sender, TextChangedEventArgs e)
        {
            RestartTimerSearchMarkup(500);
        }

        private void txtSearchPattern_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Shift+Enter runs find-all, Ctrl+Enter searches from the first cell, and plain
                // Enter finds the next match down.
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    e.Handled = true;
                    SearchByModifierKeys(Do_SearchTableAll);
                }
                else if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    CloseSearchBar();
                }
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        private void searchOptions_Changed(object sender, RoutedEventArgs e)
        {
            // Skips option events raised before the view has finished initializing.
            if (IsInitialized)
            {
                RestartTimerSearchMarkup(300);
            }
        }

        private void btnSearchDown_Click(object sender, RoutedEventArgs e) => Do_SearchDown();
        private void btnSearchUp_Click(object sender, RoutedEventArgs e) => Do_SearchUp();
        private void btnSearchAll_Click(object sender, RoutedEventArgs e) => Do_SearchTableAll();
        private void btnSearchClose_Click(object sender, RoutedEventArgs e) => CloseSearchBar();

        private void btnSearchCols_Click(object sender, RoutedEventArgs e)
        {
            // Refilled before toggling, so the popup always shows the list of the table selected
            // at that moment.
            FillSearchColumnList();
            popupCols.IsOpen = !popupCols.IsOpen;
        }

        private void btnSearchColsReset_Click(object sender, RoutedEventArgs e)
        {
            // Clearing every selection means no column is chosen, which the search treats as all
            // visible columns; the markup is then rebuilt.
            if (searchColsList.ItemsSource is IEnumerable<TableSearchColumnItem> items)
            {
                foreach (TableSearchColumnItem item in items)
                {
                    item.IsSelected = false;
                }
                searchColsList.Items.Refresh();
            }
            RestartTimerSearchMarkup(300);
        }

        private void popupCols_Closed(object sender, EventArgs e)
        {
            // The close is handled 300 ms later by the column-close tick; Stop first means
            // repeated closes restart that wait.
            _timerSearchColClose.Stop();
            _timerSearchColClose.IsEnabled = true;
            _timerSearchColClose.Start();
        }

        /// <summary>
        /// Hides the search bar, stops a running search and removes the search markup.
        /// </summary>
        private void CloseSearchBar()
        {
            // Clearing the flag makes a running background row loop stop at its next row. The
            // fingerprint is emptied so the markup is built again the next time the bar opens.
            _searchActive = false;
            gridSearchBar.Visibility = Visibility.Collapsed;
            popupCols.IsOpen = false;
            _searchSetupMarkup = null;
            _lastSearchSetupMarkupFingerprint = string.Empty;
            RemoveTextMatchConditionalFormats(GetSelectedGridControl());
            GetSelectedTableView()?.Focus();
        }

        #endregion

        #region ####################### Search ##############################

        private void Do_SearchDown()
        {
            StartSearch(TableResultSearchDirection.Down);
        }

        private void Do_SearchUp()
        {
            StartSearch(TableResultSearchDirection.Up);
        }

        /// <summary>
        /// Searches down from the first cell, that cell included (Ctrl+Enter, Ctrl+F3).
        /// </summary>
        private void SearchDownFromFirstCell()
        {
            // The first cell is selected even when StartSearch then returns early because a search
            // is already running.
            GridSelectFirstCell();
            StartSearch(TableResultSearchDirection.Down, true);
        }

        /// <summary>
        /// Enter in the search bar and F3 in the grid: Shift runs <paramref name="shiftSearch"/>,
        /// Ctrl searches down from the first cell, otherwise down from the selected cell.
        /// </summary>
        private void SearchByModifierKeys(Action shiftSearch)
        {
            // Shift is tested before Ctrl, so Shift+Ctrl runs the Shift action.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                shiftSearch();
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                SearchDownFromFirstCell();
            }
            else
            {
                Do_SearchDown();
            }
        }

        /// <summary>
        /// Runs a search on the thread pool in the window's culture: pool threads have the process
        /// default, which each app run sets to the project's culture, while the search bar is seeded
        /// and the matches are marked in the window's culture.
        /// </summary>
        private static Task<T> RunInWindowCulture<T>(Func<T> search)
        {
            // Read on the calling thread before Task.Run; inside the lambda, CurrentCulture
            // belongs to the pool thread.
            CultureInfo culture = CultureInfo.CurrentCulture;
            return Task.Run(() =>
            {
                CultureInfo.CurrentCulture = culture;
                return search();
            });
        }

        /// <summary>
        /// Starts a search from the selected cell (from the first cell, that cell included, when
        /// none is selected); the search itself runs from timer_SearchTick.
        /// </summary>
        private void StartSearch(TableResultSearchDirection direction, bool includeStartCell = false)
        {
            // A second press while a search or go-to-row runs is ignored, not queued.
            if (_searchActive)
            {
                return;
            }
            TableView view = GetSelectedTableView();
            if (view == null)
            {
                return;
            }
            FreeTextFilterSettings setup = GetSearchSetup();
            if (setup == null)
            {
                return;
            }
            _searchSetup = setup;
            _searchDirection = direction;
            _searchIncludeStartCell = includeStartCell;
            // With no selected cell, the search starts at row 0 in the first visible column, and
            // that cell is checked as well, so a match there is found.
            if (view.GetSelectedCells().Count == 0)
            {
                GridSelectFirstCell();
                _searchIncludeStartCell = true;
            }
            _searchTpl = new Tuple<GridCell?, FreeTextFilterSettings?>(null, null);
            _searchActive = true;
            // The start time and the 250 ms dialog timer decide when the wait cursor appears; the
            // 50 ms search timer starts the actual find.
            _searchStart = DateTime.Now;
            _timerSearchDialog.IsEnabled = true;
            _timerSearchDialog.Start();
            _timerSearch.IsEnabled = true;
            _timerSearch.Start();
        }

        /// <summary>
        /// Counts all matches of the search in the selected table and marks them.
        /// </summary>
        private async void Do_SearchTableAll()
        {
            try
            {
                // As an async void method, every failure must be caught here; the catch clears
                // _searchActive so later searches are not blocked.
                if (_searchActive || GetSelectedTableResult() is not TableReferenceResult tableResult || GetSelectedGridControl() is not GridControl grid)
                {
                    return;
                }
                FreeTextFilterSettings setup = GetSearchSetup();
                if (setup == null)
                {
                    return;
                }
                // Column names are read on the UI thread before the await, because the grid
                // columns are UI objects. The cast holds because GetSearchColumnsInOrder keeps
                // only columns whose Tag is a BaseColumn.
                List<string> colNames = GetSearchColumnsInOrder(grid, setup).Select(c => ((BaseColumn)c.Tag).GetName()).ToList();
                Project project = tableResult.Project ?? Project;
                // A value of zero or less means no row limit in CountMatches.
                int maxRows = ParentWindow.Application.UserSettings.TableSearchMaxDataRows;
                _searchActive = true;
                _searchStart = DateTime.Now;
                _timerSearchDialog.IsEnabled = true;
                _timerSearchDialog.Start();
                (int matches, int rows) = await RunInWindowCulture(() => CountMatches(project, tableResult.TableName, colNames, setup, maxRows));
                // If the bar was closed during the await, _searchActive is already false; the
                // partial counts are then dropped without a message or markup.
                bool wasStopped = !_searchActive;
                _searchActive = false;
                ParentWindow.ResetCursor();
                if (!wasStopped)
                {
                    RestartTimerSearchMarkup(10);
                    if (matches == 0)
                    {
                        ParentWindow.DisplayInfoMessage(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Informations.T_SearchTableNoMoreMatchesFound);
                    }
                    else
                    {
                        // matches counts cells and rows counts rows with at least one hit. One row
                        // with two matching cells and another with one give 3 matches in 2 rows.
                        ParentWindow.DisplayInfoMessage(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Informations.T2_TableSearchAllMatchesFound, matches, rows));
                    }
                }
            }
            catch (Exception ex)
            {
                _searchActive = false;
                ParentWindow.ResetCursor();
                ParentWindow.DisplayException(ex);
            }
        }

        private (int matches, int rows) CountMatches(Project project, string tableName, List<string> colNames, FreeTextFilterSettings setup, int maxRows)
        {
            Table table = project.Database.GetTable(tableName);
            // With 50,000 table rows and a limit of 10,000, only rows 0 to 9,999 are read; a limit
            // of 0 reads all 50,000.
            int rowCount = Math.Min(table.GetRowCount(), maxRows > 0 ? maxRows : int.MaxValue);
            int matches = 0;
            int rows = 0;
            // The connector reads only the searched columns, so each values array is in colNames
            // order.
            ColumnConnector connector = table.GetColumnConnector(colNames);
            try
            {
                connector.StartReading();
                // The flag is checked once per row, so a stop takes effect between rows.
                for (int r = 0; r < rowCount && _searchActive; r++)
                {
                    object[] values = connector.GetRowAt(r);
                    // Null and DBNull cells are skipped before IsMatch, so empty cells never
                    // count, even for a pattern that would match empty text.
                    int rowMatches = values.Count(v => v != null && v != DBNull.Value && setup.IsMatch(v));
                    matches += rowMatches;
                    if (rowMatches > 0)
                    {
                        rows++;
                    }
                }
            }
            finally
            {
                // Reading is finished even when the loop stops early or IsMatch throws.
                connector.FinishReading();
            }
            return (matches, rows);
        }

        /// <summary>
        /// The columns to search, in the grid's visible order: the chosen columns, or all visible
        /// columns when none is chosen.
        /// </summary>
        private static List<GridColumn> GetSearchColumnsInOrder(GridControl grid, FreeTextFilterSettings setup)
        {
            // Keeps only visible columns tagged with a BaseColumn, which is what lets callers cast
            // Tag to BaseColumn without a check.
            return grid.Columns
                .Where(c => c.Visible && c.Tag is BaseColumn dbCol && IsSearchColumn(setup, dbCol.GetName()))
                .OrderBy(c => c.VisibleIndex)
                .ToList();
        }

        /// <summary>
        /// True when the column is chosen for the search, or when no column is chosen.
        /// </summary>
        private static bool IsSearchColumn(FreeTextFilterSettings setup, string columnName)
        {
            // A null set and an empty set both mean that every column is searched.
            return setup.ColumnNamesTableSearch == null || setup.ColumnNamesTableSearch.Count == 0 || setup.ColumnNamesTableSearch.Contains(columnName);
        }

        private Task FindAndSelectCell_DOWN(GridCell startCell, FreeTextFilterSettings setup)
        {
            return FindAndSelectCell(startCell, setup, TableResultSearchDirection.Down);
        }

        private Task FindAndSelectCell_UP(GridCell startCell, FreeTextFilterSettings setup)
        {
            return FindAndSelectCell(startCell, setup, TableResultSearchDirection.Up);
        }

        /// <summary>
        /// Searches the first TableSearchMaxDataRows rows of the table from the cell after (or
        /// before) the start cell, or from the start cell itself when _searchIncludeStartCell, row by
        /// row in the grid's column order, and selects the first match through timer_GotoRowTick.
        /// Clearing _searchActive stops the search.
        /// </summary>
        private async Task FindAndSelectCell(GridCell startCell, FreeTextFilterSettings setup, TableResultSearchDirection direction)
        {
            try
            {
                // The grid is found from the start cell's column, not from the selected panel, so
                // the search stays on the grid where it began.
                TableView view = startCell.Column?.View as TableView;
                GridControl grid = view?.Grid;
                if (grid == null || grid.Tag is not Tuple<BaseResult, AppNodeHandler> tuple || tuple.Item1 is not TableReferenceResult tableResult)
                {
                    _searchActive = false;
                    return;
                }
                List<GridColumn> columns = GetSearchColumnsInOrder(grid, setup);
                List<string> colNames = columns.Select(c => ((BaseColumn)c.Tag).GetName()).ToList();
                // Returns -1 when the start cell's column is not searched. Searching down without
                // the start cell then starts at column 0 of the start row; searching up starts at
                // -2, so the start row is skipped and the search moves to the row above.
                int startColPos = columns.IndexOf(startCell.Column);
                Project project = tableResult.Project ?? Project;
                // The grid's row handle is used directly as the table row index.
                int startRow = startCell.RowHandle;
                // Copied into a local before the background task starts, so a later StartSearch
                // cannot change the running loop.
                bool includeStartCell = _searchIncludeStartCell;
                int maxRows = ParentWindow.Application.UserSettings.TableSearchMaxDataRows;

                (int row, int col) found = await RunInWindowCulture(() =>
                {
                    Table table = project.Database.GetTable(tableResult.TableName);
                    int rowCount = Math.Min(table.GetRowCount(), maxRows > 0 ? maxRows : int.MaxValue);
                    ColumnConnector connector = table.GetColumnConnector(colNames);
                    try
                    {
                        connector.StartReading();
                        int step = direction == TableResultSearchDirection.Down ? 1 : -1;
                        // Upward from below the searched rows starts at their last row.
                        int firstRow = step < 0 && startRow >= rowCount ? rowCount - 1 : startRow;
                        // Searching down from a row at or past rowCount reads no row and ends with
                        // "no more matches".
                        for (int r = firstRow; r >= 0 && r < rowCount && _searchActive; r += step)
                        {
                            object[] values = connector.GetRowAt(r);
                            // When searching down from column 2 without the start cell, the start
                            // row is read from column 3 on; with the start cell it is read from
                            // column 2. Every other row is read whole, from column 0 down or from
                            // the last column up, and that includes the clamped first row of an
                            // upward search.
                            int c = r == startRow ? (includeStartCell ? Math.Max(startColPos, 0) : startColPos + step) : (step > 0 ? 0 : values.Length - 1);
                            for (; c >= 0 && c < values.Length; c += step)
                            {
                                object v = values[c];
                                if (v != null && v != DBNull.Value && setup.IsMatch(v))
                                {
                                    // c indexes columns, because colNames was built from that list
                                    // in the same order.
                                    return (r, c);
                                }
                            }
                        }
                    }
                    finally
                    {
                        connector.FinishReading();
                    }
                    return (-1, -1);
                });

                // A stopped search only resets the cursor and shows no message.
                if (!_searchActive)
                {
                    ParentWindow.ResetCursor();
                    return;
                }
                if (found.row < 0)
                {
                    _searchActive = false;
                    ParentWindow.ResetCursor();
                    ParentWindow.DisplayInfoMessage(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Informations.T_SearchTableNoMoreMatchesFound);
                    return;
                }
                // The match is selected like a go-to-row target (one-based row number);
                // timer_GotoRowTick fetches up to its row and then ends the search.
                ParentWindow.ResetCursor();
                // _searchActive stays set here; the go-to-row tick takes over the search from this
                // point.
                _gotoRowTpl = new Tuple<TableView?, GridColumn?, int>(view, columns[found.col], found.row + 1);
                _timerGotoRow.IsEnabled = true;
                _timerGotoRow.Start();
            }
            catch (Exception ex)
            {
                _searchActive = false;
                ParentWindow.ResetCursor();
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// A search that runs longer than the threshold shows the wait cursor (Esc stops it).
        /// </summary>
        private void ShowSearchTaskDialog()
        {
            // A search that finished before the timer fired has cleared the flag, so no wait
            // cursor appears.
            if (_searchActive)
            {
                ParentWindow.ShowWaitCursor();
            }
        }

        private void ShowGotoRowTaskDialog()
        {
            if (_searchActive)
            {
                ParentWindow.ShowWaitCursor();
            }
        }

        #endregion

        #region ####################### Go to row ##############################

        /// <summary>
        /// Asks for a row number (one-based) and selects that row in the current column.
        /// </summary>
        private void GotoTableRow(TableView tableView)
        {
            if (tableView == null)
            {
                return;
            }
            // The view is kept on the popup, so Enter goes to the table that was active when the
            // popup opened.
            popupGotoRow.Tag = tableView;
            txtGotoRow.Text = string.Empty;
            popupGotoRow.IsOpen = true;
            txtGotoRow.Focus();
        }

        private void txtGotoRow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    popupGotoRow.IsOpen = false;
                    return;
                }
                if (e.Key != Key.Enter && e.Key != Key.Return)
                {
                    return;
                }
                e.Handled = true;
                if (popupGotoRow.Tag is not TableView view || view.Grid == null || view.Grid.Tag is not Tuple<BaseResult, AppNodeHandler> tuple
                    || tuple.Item1 is not TableReferenceResult tableResult)
                {
                    popupGotoRow.IsOpen = false;
                    return;
                }
                // The range check uses the full table row count, not the TableSearchMaxDataRows
                // limit.
                int rowCount = (tableResult.Project ?? Project).Database.GetTable(tableResult.TableName).GetRowCount();
                // Thousands separators of the current culture are allowed, so "1,000" reads as
                // 1000 in a culture that uses a comma for thousands. With 500 rows, "0" and "501"
                // are both rejected with a message that shows 500.
                if (!int.TryParse(txtGotoRow.Text.Trim(), NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out int rowNumber)
                    || rowNumber < 1 || rowNumber > rowCount)
                {
                    ParentWindow.DisplayErrorMessage(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T1_GotoTableRowNumberValueError, rowCount));
                    return;
                }
                popupGotoRow.IsOpen = false;
                // Falls back from the current column to the column of the last selected cell, and
                // then to the first visible column; the result is null when no column is visible.
                GridColumn column = view.Grid.CurrentColumn as GridColumn
                    ?? view.GetSelectedCells().LastOrDefault()?.Column
                    ?? view.Grid.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).FirstOrDefault();
                _gotoRowTpl = new Tuple<TableView?, GridColumn?, int>(view, column, rowNumber);
                // Setting the flag makes StartSearch and Do_SearchTableAll return early while the
                // row is being reached.
                _searchActive = true;
                _timerGotoRowDialog.IsEnabled = true;
                _timerGotoRowDialog.Start();
                _timerGotoRow.IsEnabled = true;
                _timerGotoRow.Start();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Selects the first visible cell of the selected table and scrolls to the top.
        /// </summary>
        private void GridSelectFirstCell()
        {
            TableView view = GetSelectedTableView();
            GridControl grid = view?.Grid;
            if (grid == null)
            {
                return;
            }
            GridColumn first = grid.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).FirstOrDefault();
            if (first == null)
            {
                return;
            }
            // Clears all selections first, so only cell (0, first) is selected when the next
            // search starts.
            grid.UnselectAll();
            grid.CurrentColumn = first;
            view.SelectCell(0, first);
            EnsureRowVisible(0, view, grid);
        }

        private void EnsureRowVisible(int rowHandle, TableView view, GridControl grid)
        {
            // Negative row handles are ignored, as are a missing view or grid.
            if (view == null || grid == null || rowHandle < 0)
            {
                return;
            }
            view.ScrollIntoView(rowHandle);
        }

        #endregion

        #region ####################### Search markup ##############################

        /// <summary>
        /// Marks the cells that match the search in the searched columns (conditional format with
        /// the search markup ID, placed first) and redraws the grid.
        /// </summary>
        private void InsertTextMatchConditionalFormats(FreeTextFilterSettings setup, GridControl gridCtrl)
        {
            // Old markup is removed first, so repeated calls do not stack formats. The
            // IsAutoSearchMatch flag is set before adding, so the formats carry the prefixed ID
            // that the remove and has methods look for.
            RemoveTextMatchConditionalFormats(gridCtrl);
            setup.IsAutoSearchMatch = true;
            foreach (GridColumn col in gridCtrl.Columns)
            {
                // Unlike GetSearchColumnsInOrder, this does not test visibility, so hidden
                // searched columns also get markup.
                if (col is not GridColumnEx colEx || colEx.ColumnLayout == null || col.Tag is not BaseColumn dbCol
                    || !IsSearchColumn(setup, dbCol.GetName()))
                {
                    continue;
                }
                // Each column's format uses the same settings object as its match checker.
                var markup = new TableCellLayout()
                {
                    MatchChecker = setup,
                    BackgroundType = TableCellLayoutBackground.SetColor,
                    BackgroundColor = new ColorContainer(255, 235, 59),
                    ForegroundColor = new ColorContainer(0, 0, 0)
                };
                // Inserted first, so the search markup comes ahead of the column's other
                // conditional formats.
                colEx.ColumnLayout.AddConditionalFormat(markup, insertFirst: true);
            }
            // _currCellLayout is reset before RefreshData, the same pair of steps the remove
            // method runs.
            _currCellLayout = null;
            gridCtrl.RefreshData();
        }

        private void RemoveTextMatchConditionalFormats(GridControl? gridCtrl)
        {
            if (gridCtrl == null)
            {
                return;
            }
            foreach (GridColumn col in gridCtrl.Columns)
            {
                if (col is GridColumnEx colEx && colEx.ColumnLayout != null)
                {
                    // Only formats whose ID starts with the search prefix are removed; the
                    // column's other formats stay.
                    colEx.ColumnLayout.RemoveConditionalFormatsWithIDPrefix(SearchMarkupIDPrefix);
                }
            }
            _currCellLayout = null;
            gridCtrl.RefreshData();
        }

        private bool HasTextMatchConditionalFormats(GridControl? gridCtrl)
        {
            if (gridCtrl == null)
            {
                return false;
            }
            return gridCtrl.Columns.OfType<GridColumnEx>().Any(c => c.ColumnLayout != null && c.ColumnLayout.HasConditionalFormatsWithIDPrefix(SearchMarkupIDPrefix));
        }

        #endregion

        #region ####################### Selection helpers ##############################

        private TableReferenceResult? GetSelectedTableResult()
        {
            // Reads the (result, node handler) tuple that the panel builders put in the panel's
            // Tag; other result types give null.
            if (resultGroup.SelectedItem is LayoutPanel panel && panel.Tag is Tuple<BaseResult, AppNodeHandler> tuple)
            {
                return tuple.Item1 as TableReferenceResult;
            }
            return null;
        }

        private GridControl? GetSelectedGridControl()
        {
            // Returns null unless the selected panel hosts a TableResultGrid whose table content
            // is a GridControl.
            if (resultGroup.SelectedItem is LayoutPanel panel && panel.Content is TableResultGrid grid)
            {
                return grid.GetTableGridControlContent() as GridControl;
            }
            return null;
        }

        private TableView? GetSelectedTableView() => GetSelectedGridControl()?.View as TableView;

        /// <summary>
        /// Shows count, sum, minimum, maximum and mean of the selected numeric cells (two or more).
        /// </summary>
        private void UpdateSelectedCellInfo(TableView tableView)
        {
            if (tableView == null)
            {
                return;
            }
            List<decimal> numbers = new List<decimal>();
            foreach (GridCell cell in tableView.GetSelectedCells())
            {
                // Only decimal, long, int and double values count; other numeric types and text
                // cells are skipped.
                if (cell.Value is decimal || cell.Value is long || cell.Value is int || cell.Value is double)
                {
                    numbers.Add(Convert.ToDecimal(cell.Value, CultureInfo.InvariantCulture));
                }
            }
            // With fewer than two numbers the flyout closes and its Tag is set to false. Cells
            // holding 2, 4 and "x" give count 2, sum 6, minimum 2, maximum 4 and mean 3.
            if (numbers.Count < 2)
            {
                cellStatsFlyout.IsOpen = false;
                cellStatsFlyout.Tag = false;
                return;
            }
            txtCellStats.Text = string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T5_SelectedCellStatistics,
                numbers.Count, numbers.Sum(), numbers.Min(), numbers.Max(), numbers.Average());
            cellStatsFlyout.Tag = true;
            cellStatsFlyout.IsOpen = true;
        }

        #endregion
    }
}
