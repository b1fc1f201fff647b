/*
 * Handles the mouse, keyboard and column events of the table grids in the result tabs and builds
 * their right-click menu. Each grid carries its result and node as a tuple in its Tag, read
 * through GetGridTuple, and handlers that need them return when it is missing. A right press on a
 * header stores that column's database name, and the menu built on the following button release
 * uses it to choose the columns its items act on. The open menu lives in _cMenuOpen, which the
 * left-press, wheel and tab-change handlers close. Column moves write the grid's visible order
 * into the result's layout and pass it down the node's chain, while width changes go through a
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.DataObjects;
using ApplicationLogic.Tree;
using DevExpress.Xpf.Grid;
using Framework.GUI.ViewComponents;
using NordaRa;
using BaseColumn = ApplicationLogic.DatabaseWrapper.Columns.BaseColumn;
using Color = System.Windows.Media.Color;

namespace auditAnalyzer.Views
{
    /// <summary>
    /// Table grid handlers: context menus, header rename, column moves and widths, drill-down.
    /// </summary>
    public partial class ResultView : UserControl
    {
        /// <summary>
        /// Null when the view has no grid or its Tag is not the result tuple; callers treat that as
        /// "not a result grid" and stop.
        /// </summary>
        private static Tuple<BaseResult, AppNodeHandler>? GetGridTuple(TableView view) =>
            view?.Grid?.Tag as Tuple<BaseResult, AppNodeHandler>;

        /// <summary>
        /// Columns of the selected cells, each once, in the order of selection.
        /// </summary>
        private static List<GridColumn> GetSelectedColumns(TableView view)
        {
            // Distinct keeps the first occurrence, so cells selected in columns B, A, B give the
            // list B, A; cells without a column are dropped.
            return view.GetSelectedCells().Select(c => c.Column).Where(c => c != null).Distinct().ToList();
        }

        #region ####################### Mouse ##############################

        /// <summary>
        /// Runs on every right press in the grid; outside a header FindHeaderColumn gives null,
        /// which clears the stored name so the menu falls back to the selected cells.
        /// </summary>
        private void treeView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Remembers the column whose header was clicked (its header host carries the column).
            GridColumn column = FindHeaderColumn(e.OriginalSource as DependencyObject);
            // Only the database name is kept, and BuildTableContextMenu looks the grid column up
            // again by it; a header whose Tag is not a BaseColumn stores null.
            _lastDBColumnNameByHeaderClicked = (column?.Tag as BaseColumn)?.GetName();
        }

        private void treeView_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is not TableView view || GetGridTuple(view) is not Tuple<BaseResult, AppNodeHandler> tuple)
                {
                    return;
                }
                // The old menu is only closed here, because the field is overwritten with the new
                // menu on the next line.
                if (_cMenuOpen != null && _cMenuOpen.IsOpen)
                {
                    _cMenuOpen.IsOpen = false;
                }
                // A new menu is built on each right click, so its enabled items and target columns
                // match the current header choice and selection.
                _cMenuOpen = BuildTableContextMenu(view, tuple);
                _cMenuOpen.PlacementTarget = view;
                // Opened after a short delay, so the grid finishes its own selection handling first.
                _timerHeaderContext.Stop();
                _timerHeaderContext.IsEnabled = true;
                _timerHeaderContext.Start();
                e.Handled = true;
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// The grid's own menu is replaced by the result menu (treeView_MouseRightButtonUp).
        /// </summary>
        private void treeView_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            // Marking the event handled suppresses the built-in grid menu, so only one menu
            // appears.
            e.Handled = true;
        }

        private void treeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_cMenuOpen != null && _cMenuOpen.IsOpen)
                {
                    _cMenuOpen.IsOpen = false;
                    _cMenuOpen = null;
                }
                // A double click on a header text starts renaming the column (TextBoxLostFocusEv stores it).
                if (e.ClickCount == 2 && !IsTempResult && FindParent<TextBox>(e.OriginalSource as DependencyObject) is TextBox textBox
                    && FindHeaderColumn(textBox) is GridColumn)
                {
                    // The text box is made focusable before Focus so the call can take focus;
                    // SelectAll makes typing replace the whole name.
                    textBox.Focusable = true;
                    textBox.Focus();
                    textBox.SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        private void treeView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is TableView view)
                {
                    // The selected-cell information is refreshed on button release, after the grid
                    // has applied the new selection.
                    UpdateSelectedCellInfo(view);
                }
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Double click on a cell calls the result's drill-down function with the values of the
        /// cell's row (in column order).
        /// </summary>
        private void treeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Without a function name or a node there is nothing to call, so double clicks do
                // nothing.
                if (sender is not TableView view || GetGridTuple(view) is not Tuple<BaseResult, AppNodeHandler> tuple
                    || string.IsNullOrEmpty(tuple.Item1.FunctionName) || tuple.Item2 == null)
                {
                    return;
                }
                // The last selected cell stands for the clicked one; negative row handles are
                // non-data rows in the DevExpress grid and are skipped.
                GridCell cell = view.GetSelectedCells().LastOrDefault();
                if (cell == null || cell.RowHandle < 0)
                {
                    return;
                }
                var parameters = new List<object>();
                // Values follow the order of the grid's Columns collection, not the visible order;
                // for columns Id, Name, Amount the list is the row's Id, Name and Amount values.
                foreach (GridColumn col in view.Grid.Columns)
                {
                    parameters.Add(view.Grid.GetCellValue(cell.RowHandle, col));
                }
                // The view subscribes NodeHandler_ScriptFunctionEvent to this event in
                // RegisterEvents; the event carries the node's LocalID so the receiver knows the
                // source node.
                tuple.Item2.RaiseScriptFunctionEvent(new ScriptFunctionEventArgs(tuple.Item2.LocalID, tuple.Item1.FunctionName, parameters));
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        private void treeView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolling away from an open menu closes it.
            if (_cMenuOpen != null && _cMenuOpen.IsOpen)
            {
                _cMenuOpen.IsOpen = false;
                _cMenuOpen = null;
            }
        }

        private void treeView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Esc stops a running search or go-to-row.
            if (e.Key == Key.Escape && _searchActive)
            {
                _searchActive = false;
                ParentWindow.ResetCursor();
                e.Handled = true;
            }
        }

        private void treeView_DragOver(object sender, DragEventArgs e)
        {
            // Grids refuse drops exactly as result panels do.
            layoutPanel_DragOver(sender, e);
        }

        private void treeView_Drop(object sender, DragEventArgs e)
        {
            layoutPanel_Drop(sender, e);
        }

        #endregion

        #region ####################### Columns ##############################

        /// <summary>
        /// A moved column stores the new order of all columns in the result's layout.
        /// </summary>
        private void treeView_OnColumnMove(object sender, ColumnMoveEventArgs e)
        {
            try
            {
                // Ignored while tabs are being built and for temporary results, whose layout is
                // not edited.
                if (BuildInProgress || IsTempResult || sender is not TableView view || GetGridTuple(view) is not Tuple<BaseResult, AppNodeHandler> tuple
                    || tuple.Item1 is not TableReferenceResult tableResult)
                {
                    return;
                }
                // Every database column writes its VisibleIndex, not only the moved one, because a
                // move shifts others: moving C in front of A, B, C stores C=0, A=1, B=2.
                foreach (GridColumn col in view.Grid.Columns)
                {
                    if (col.Tag is BaseColumn dbCol)
                    {
                        tableResult.Layout.ColumnOrder[dbCol.GetName()] = col.VisibleIndex;
                    }
                }
                // The order must be stored before the layout is checked for changes and passed
                // down the node's inheritance chain; the indicator property is refreshed
                // afterwards so it reflects the new layout.
                tableResult.CheckLayoutChanged(false);
                tuple.Item2.ProcessLayoutInheritanceChainDownwards();
                tuple.Item2.UpdateProperty("LayoutIndicatorKeyAndSize");
                // Only the selected tab's grid gets its layout button toggled, as the move happens
                // in the tab being shown.
                if (resultGroup.SelectedItem is DevExpress.Xpf.Docking.LayoutPanel panel && panel.Content is TableResultGrid grid)
                {
                    grid.ToggleLayoutButtonVisibility();
                }
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Width changes arrive while the user drags; timer_ColWidthChangedTick stores the last one.
        /// </summary>
        private void GridColumn_OnColumnWidthChanged(object? sender, ColumnWidthChangedEventArgs e)
        {
            // Skipped during builds and for temporary results, like column moves.
            if (BuildInProgress || IsTempResult)
            {
                return;
            }
            // Only the latest args are kept, and restarting the timer on each change means a drag
            // of many steps ends in a single store.
            _eColResize = e;
            _timerColWidthChanged.Stop();
            _timerColWidthChanged.IsEnabled = true;
            _timerColWidthChanged.Start();
        }

        /// <summary>
        /// Alt+F: searches the selected cell's value in the whole table and marks the matches.
        /// </summary>
        private void QuickFilterTable(TableView tableView)
        {
            GridCell cell = tableView.GetSelectedCells().LastOrDefault();
            // Null and DBNull cells start no search, since there is no value to look for.
            if (cell == null || cell.Value == null || cell.Value == DBNull.Value)
            {
                return;
            }
            // The mode box is set to its first entry before the search bar opens with the cell
            // value.
            cmbSearchMode.SelectedIndex = 0;
            ShowSearchTableBar(cell.Value, false, false);
            Do_SearchTableAll();
        }

        #endregion

        #region ####################### Context menu ##############################

        private ContextMenu BuildTableContextMenu(TableView view, Tuple<BaseResult, AppNodeHandler> tuple)
        {
            var labels = ApplicationLogic.Application.LanguageHandler.AllText.Labels;
            var menu = new ContextMenu();
            // The column items act on the right-clicked header's column, else on the selected cells' columns.
            GridColumn? headerColumn = _lastDBColumnNameByHeaderClicked == null ? null
                : view.Grid.Columns.FirstOrDefault(c => (c.Tag as BaseColumn)?.GetName() == _lastDBColumnNameByHeaderClicked);
            // Example: a right click on header Amount while cells in Id and Name are selected
            // makes the column items act on Amount only.
            List<GridColumn> columns = headerColumn != null ? new List<GridColumn>() { headerColumn } : GetSelectedColumns(view);

            // Copy is offered on every grid, temporary results included; the remaining items need
            // an editable table result with a node.
            AddMenuItem(menu, labels.T_CopyToClipboard, () => CopySelectedCellsToClipboard(view));

            if (IsTempResult || tuple.Item1 is not TableReferenceResult tableResult || tuple.Item2 == null)
            {
                return menu;
            }
            AppNodeHandler handler = tuple.Item2;
            // The name set only decides whether the reset-width and reset-position items are
            // enabled.
            HashSet<string> colNames = GetColumnNames(columns);

            if (columns.Count > 0)
            {
                menu.Items.Add(new Separator());
                AddMenuItem(menu, labels.T_ResultColumnHide, async () => await HideColumn(tableResult, columns, handler));

                var colorItem = new MenuItem() { Header = labels.T_ResultColumnBackgroundColor };
                // One item per palette colour; each click handler captures the same column list
                // and its own colour.
                foreach (ColorContainer cc in ParentWindow.ColorHandler.GetSelectedPalette().Colors)
                {
                    Color color = new GUIToolbox.Converter.ColorContainerConverter().ColorFromContainer(cc);
                    var item = new MenuItem() { Header = new Border() { Width = 60, Height = 14, Background = new SolidColorBrush(color), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) } };
                    item.Click += async (s, a) => await SetColumnBackgroundColor(tableResult, columns, color, handler);
                    colorItem.Items.Add(item);
                }
                menu.Items.Add(colorItem);

                var formatItem = new MenuItem() { Header = labels.T_ResultColumnFormat };
                // A header column shows its effective format; for a cell selection the box starts
                // with GetCurrentColumnFormatString.
                string currFormat = headerColumn != null ? (headerColumn as GridColumnEx)?.EffectiveDataFormat : GetCurrentColumnFormatString();
                formatItem.Items.Add(CreateMenuTextBox(currFormat ?? string.Empty, async text =>
                {
                    // The menu is closed before the awaited change, so it does not stay open while
                    // the layout is updated.
                    menu.IsOpen = false;
                    await SetColumnFormat(tableResult, columns, text, handler);
                }));
                menu.Items.Add(formatItem);

                // Renaming applies to one database column only; the box starts with the layout's
                // display name, else the database name.
                if (columns.Count == 1 && columns[0].Tag is BaseColumn dbColumn)
                {
                    string currName = tableResult.Layout.GetColumnLayout(dbColumn.GetName())?.ColumnDisplayName;
                    var nameItem = new MenuItem() { Header = labels.T_ResultColumnDisplayName };
                    nameItem.Items.Add(CreateMenuTextBox(currName ?? dbColumn.GetName(), async text =>
                    {
                        menu.IsOpen = false;
                        await Do_ContextSetColumnDisplayName(text, currName, tableResult, dbColumn, tuple);
                    }));
                    menu.Items.Add(nameItem);
                }

                menu.Items.Add(new Separator());
                // Reset width and reset position are disabled when none of the chosen columns has
                // a stored value of that kind.
                AddMenuItem(menu, labels.T_ResultColumnResetWidth, async () => await DeleteColumnLayoutWidth(tableResult, columns, handler), HasColumnWidths(tableResult, colNames));
                AddMenuItem(menu, labels.T_ResultColumnResetPosition, async () => await DeleteColumnLayoutPosition(tableResult, columns, handler), HasColumnPositions(tableResult, colNames));
                AddMenuItem(menu, labels.T_ResultColumnResetLayout, async () => await ResetColumnLayout(tableResult, columns, handler));
            }

            // The table layout items apply to the whole table, so they are added even when no
            // column was chosen.
            menu.Items.Add(new Separator());
            AddMenuItem(menu, labels.T_TableLayoutCopy, () => CopyTableLayoutToClipboard(tableResult));
            // The two paste items differ only in the last argument: true for T_TableLayoutPaste,
            // false for T_TableLayoutPasteReplace.
            AddMenuItem(menu, labels.T_TableLayoutPaste, async () => await PasteTableLayoutFromClipboard(tableResult, handler, true));
            AddMenuItem(menu, labels.T_TableLayoutPasteReplace, async () => await PasteTableLayoutFromClipboard(tableResult, handler, false));
            AddMenuItem(menu, ApplicationLogic.Application.LanguageHandler.AllText.Dialogs.T_TableLayoutEditorDialog, async () => await OpenTableLayoutDialog(tableResult, handler));
            return menu;
        }

        /// <summary>
        /// Each click runs the action inside a try; for async lambdas this covers the part up to
        /// their first await.
        /// </summary>
        private void AddMenuItem(ContextMenu menu, string header, Action action, bool isEnabled = true)
        {
            var item = new MenuItem() { Header = header, IsEnabled = isEnabled };
            item.Click += (s, e) =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    ParentWindow.DisplayException(ex);
                }
            };
            menu.Items.Add(item);
        }

        /// <summary>
        /// Text box inside a menu: Enter passes its text on.
        /// </summary>
        private TextBox CreateMenuTextBox(string text, Action<string> onEnter)
        {
            var textBox = new TextBox() { Text = text, MinWidth = 160 };
            textBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    // The key is marked handled so the Enter press is not processed further by the
                    // menu.
                    e.Handled = true;
                    try
                    {
                        onEnter(textBox.Text);
                    }
                    catch (Exception ex)
                    {
                        ParentWindow.DisplayException(ex);
                    }
                }
            };
            return textBox;
        }

        /// <summary>
        /// Copies the selected cells as tab-separated text, one line per row, with the column headers.
        /// </summary>
        private void CopySelectedCellsToClipboard(TableView view)
        {
            // With no selected cells nothing is copied and the clipboard stays as it was.
            IList<GridCell> cells = view.GetSelectedCells();
            if (cells.Count == 0)
            {
                return;
            }
            // Columns are ordered by VisibleIndex and rows by row handle, whatever the selection
            // order.
            List<GridColumn> columns = cells.Select(c => c.Column).Distinct().OrderBy(c => c.VisibleIndex).ToList();
            var sb = new StringBuilder();
            sb.AppendLine(string.Join("\t", columns.Select(c => Convert.ToString(c.Header, CultureInfo.CurrentCulture))));
            foreach (var row in cells.GroupBy(c => c.RowHandle).OrderBy(g => g.Key))
            {
                // Each row line has one field per copied column; cells (row 2, Id) and (row 5,
                // Name) give "Id\tName", then "v\t" for row 2 and "\tv" for row 5.
                sb.AppendLine(string.Join("\t", columns.Select(col =>
                {
                    GridCell cell = row.FirstOrDefault(c => c.Column == col);
                    // Missing cells, null and DBNull become empty fields; other values are
                    // formatted with the current culture, like the headers.
                    return cell?.Value == null || cell.Value == DBNull.Value ? string.Empty : Convert.ToString(cell.Value, CultureInfo.CurrentCulture);
                })));
            }
            Clipboard.SetText(sb.ToString());
        }

        #endregion

        #region ####################### Visual tree ##############################

        private static T? FindParent<T>(DependencyObject element) where T : DependencyObject
        {
            // Visuals use the visual parent and other elements, such as text content, the logical
            // parent; the start element itself is returned when it already is a T, and null when
            // the top is reached.
            while (element != null && element is not T)
            {
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }
            return element as T;
        }

        /// <summary>
        /// The column whose header contains the element (null outside headers).
        /// </summary>
        private static GridColumn? FindHeaderColumn(DependencyObject element)
        {
            // The header host's DataContext is the column, so a click anywhere inside a header
            // resolves to its column.
            return FindParent<HeaderContentControl>(element)?.DataContext as GridColumn;
        }

        #endregion
    }
}
