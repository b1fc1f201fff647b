/*
 * Handles keyboard shortcuts and deferred timer ticks for the result view's table grids, and edits
 * the saved column layout of a table result. The key handlers turn Alt+F, Ctrl+G, Ctrl+F, F3,
 * Ctrl+Home and Shift/Ctrl+Enter into calls to the filter, goto and search helpers. Each timer
 * tick first stops its own timer, so it runs once per start unless it re-arms itself. The ticks
 * share state through fields such as _searchActive, _gotoRowTpl, _searchTpl, _eColResize and the
 * markup fingerprint. The layout helpers write widths, display names, formats or order removals
 * into result.Layout, raise "LayoutIndicatorKeyAndSize" on the node handler, and most then rebuild
 * the selected tab through UpdateResultAsync.
 */
using ApplicationLogic;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes;
using ApplicationLogic.DataTypes.DataObjects;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using DevExpress.Xpf.Data;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using Framework.GUI.Dialogs;
using Framework.GUI.ViewComponents;
using NordaRa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using BaseColumn = ApplicationLogic.DatabaseWrapper.Columns.BaseColumn;

namespace auditAnalyzer.Views
{
	public partial class ResultView : UserControl
	{
		#region ####################### Events(e.g. MouseDown,..) ##################
		
		/// <summary>
		/// Alt+F opens the quick filter for the table that raised the event. Temporary results get
		/// no quick filter. The event is marked handled so the keystroke goes no further.
		/// </summary>
		private void treeView_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				Logging.TraceEnterMethods();

				// Only key events whose source is a TableView are acted on. Events from any other
				// element fall through and only trace.
				TableView? tableView = e.Source as TableView;
				if (tableView != null && !IsTempResult)
				{
					// Keyboard.IsKeyDown reads the live key state, so Alt must still be held while
					// F is down.
					if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
					{
						if (Keyboard.IsKeyDown(Key.F))
						{
							e.Handled = true;
							QuickFilterTable(tableView);
						}
					}
				}

				Logging.TraceLeaveMethods();
			}
			catch( System.Exception ex )
			{
				ParentWindow.DisplayException(ex);
			}
		}

		/// <summary>
		/// Shortcuts run on key up, so the selected-cell info is refreshed after the grid has
		/// finished moving the selection for arrow and page keys. Goto, search and Ctrl+F are
		/// disabled for temporary results, but navigation, Ctrl+Home and Enter still work on them.
		/// </summary>
		private void treeView_KeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				Logging.TraceEnterMethods();

				TableView? tableView = e.Source as TableView;
				if (tableView != null)
				{
					if( e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left 
						|| e.Key == Key.Right || e.Key == Key.PageDown || e.Key == Key.PageUp)
					{
						UpdateSelectedCellInfo(tableView);
					}
					else if( !IsTempResult && e.Key == Key.G )
					{
						if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
						{
							GotoTableRow(tableView);
						}
					}
					else if (!IsTempResult && e.Key == Key.F)
					{
						// CTRL + F
						if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
						{
							// GetSelectedCells().Last() throws when no cell is selected, and the
							// catch turns that into null, which opens an empty search bar.
							object? selectedValue = null;
							try
							{
								selectedValue = tableView.GetSelectedCells().Last().Value;
							}
							catch
							{
								selectedValue = null;
							}

							// Null, DBNull and boolean cell values are never copied into the
							// search box.
							if (selectedValue != null && selectedValue != DBNull.Value && !(selectedValue is Boolean))
							{
								ShowSearchTableBar(selectedValue, false);
							}
							else
							{
								ShowSearchTableBar(string.Empty);
							}
						}
					}
					else if (!IsTempResult && e.Key == Key.F3)
					{
						// F3 takes no modifier check. It fills the search box with the selected
						// value, puts focus back on the table, and passes Do_SearchUp to
						// SearchByModifierKeys.
						object? selectedValue = null;
						try
						{
							selectedValue = tableView.GetSelectedCells().Last().Value;
						}
						catch
						{
							selectedValue = null;
						}

						if (selectedValue != null && selectedValue != DBNull.Value && !(selectedValue is Boolean))
						{
							// fill search edit box with the selected value
							ShowSearchTableBar(selectedValue, false, false);

							// and !!! begin searching
							((UIElement)tableView).Focus();
							SearchByModifierKeys(Do_SearchUp);
						}
						else
						{
							ShowSearchTableBar(string.Empty);
						}
					}
					else if (e.Key == Key.Home)
					{
                        // CTRL + Home
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
						{
							// Ctrl+Home selects the first cell.
							GridSelectFirstCell();
						}
					}
					else if (e.Key == Key.Enter || e.Key == Key.Return)
					{
						// Shift is tested first, so Shift+Ctrl+Enter runs Do_SearchTableAll, not
						// the search from the first cell.
						if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
						{
							Do_SearchTableAll();
						}
						else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
						{
							// select first field
							SearchDownFromFirstCell();
						}
					}
				}
				Logging.TraceLeaveMethods();
			}
			catch (System.Exception ex)
			{
				ParentWindow.DisplayException(ex);
			}
		}

		/// <summary>
		/// Several node handlers can raise this event, so an event whose NodeID differs from the
		/// sender's LocalID is ignored. A blank function name does nothing. The drilldown call runs
		/// inside a CancelableFunctionTask shown by a TaskDialog. The task object itself and a
		/// fresh Guid string are passed to CallDrilldownFunction. The result dialog appears only
		/// when ShowDialog returns true.
		/// </summary>
		private void NodeHandler_ScriptFunctionEvent(object? sender, ScriptFunctionEventArgs e)
		{
			try
			{
				AppNodeHandler? nodeHandler = sender as AppNodeHandler;
				if (nodeHandler != null)
				{
					if (e.NodeID != nodeHandler.LocalID)
					{
						return;
					}

					if (!string.IsNullOrWhiteSpace(e.FunctionName))
					{
						CancelableFunctionTask<ApplicationLogic.Results.FunctionCallResult?> functionTask = new CancelableFunctionTask<ApplicationLogic.Results.FunctionCallResult?>();
						functionTask.Func = delegate (System.Threading.CancellationToken t)
						{
							return nodeHandler.App.CallDrilldownFunction(e.FunctionName, e.Parameters, nodeHandler, functionTask, Guid.NewGuid().ToString());
						};

						TaskDialog dlg = new TaskDialog(functionTask, ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Execute, 1, ParentWindow);
						dlg.RegisterCallback(Project);

						if (dlg.ShowDialog() == true)
						{
							ApplicationLogic.Results.FunctionCallResult? result = functionTask.GetResult();
							FunctionResultDialog? functionResultDialog = new FunctionResultDialog(ParentWindow, nodeHandler, result);
							functionResultDialog.ShowDialog();
						}
					}
				}
			}
			catch (Exception ex)
			{
				ParentWindow.DisplayException(ex);
			}
		}


		#endregion ####################### Events(e.g. MouseDown,..) ##################

		#region ######################## Timer Events ##############################

        /// <summary>
        /// Opens the pending header context menu after a delay. The menu is opened only if it
        /// exists and is not already open.
        /// </summary>
        private void timer_HeaderContextTick(object? sender, EventArgs e)
		{
			_timerHeaderContext.Stop();
			_timerHeaderContext.IsEnabled = false;

			try
			{
				if (_cMenuOpen != null && _cMenuOpen.IsOpen == false)
				{
					_cMenuOpen.IsOpen = true;
				}
			}
			catch (System.Exception ex)
			{
				ParentWindow.DisplayException(ex);
			}
		}

		/// <summary>
		/// _searchActive is cleared when the goto finishes. If it is already false here, the goto
		/// ended before the delay ran out and no dialog is shown.
		/// </summary>
		private void timer_GotoRowDialogTick(object? sender, EventArgs e)
		{
			_timerGotoRowDialog.Stop();
			_timerGotoRowDialog.IsEnabled = false;
			try
			{
				if (!_searchActive)
				{
					// do nothing, we are running async
					return;
				}

				ShowGotoRowTaskDialog();
			}
			catch (System.Exception ex)
			{
				ParentWindow.DisplayException(ex);
			}
		}

		/// <summary>
		/// Polls while a search is running and shows the progress dialog once the elapsed time
		/// reaches _showSearchDialogAfterMilliSecs. For example, with a 1000 ms threshold, a tick
		/// at 400 ms re-arms the timer and a later tick at 1200 ms shows the dialog.
		/// </summary>
		private void timer_SearchDialogTick(object? sender, EventArgs e)
		{
			_timerSearchDialog.Stop();
			_timerSearchDialog.IsEnabled = false;
			try
			{
				if (!_searchActive)
				{
					// do nothing, we are running async
					return;
				}

				// DateTime ticks are 100-nanosecond units, so the difference converts directly
				// into a TimeSpan.
				long ticks = _searchStart.Ticks;
				TimeSpan duration = TimeSpan.FromTicks(DateTime.Now.Ticks - ticks);

				// show dialog if search takes too long
				if (duration.TotalMilliseconds >= _showSearchDialogAfterMilliSecs)
				{
					ShowSearchTaskDialog();
				}
				else
				{
					_timerSearchDialog.IsEnabled = true;
					_timerSearchDialog.Start();
				}
			}
			catch( System.Exception ex)
			{
				ParentWindow.DisplayException(ex);
			}
		}

		// sets markup to search results
		private void timer_SearchMarkupTick(object? sender, EventArgs e)
		{
            _timerSearchMarkup.Stop();
			_timerSearchMarkup.IsEnabled = false;

			// Markup is only applied while a result tab is selected and the search bar is visible.
			if (resultGroup == null || resultGroup.SelectedItem == null || resultGroup.SelectedItem.Tag == null)
			{
				return;
			}

			if (gridSearchBar.Visibility != Visibility.Visible)
			{
				return;
			}

			// gridCtrl stays null unless the selected panel holds a TableResultGrid whose content
			// is a GridControl.
			GridControl? gridCtrl = null;
			if (resultGroup.SelectedItem is LayoutPanel resContent)
			{
				TableResultGrid? grid = resContent.Content as TableResultGrid;
				if( grid != null )
				{
					GridControl? gridCtrlContent = grid.GetTableGridControlContent() as GridControl;
					if( gridCtrlContent != null )
					{
						gridCtrl = gridCtrlContent;
					}
				}
			}

			// creates a search setup freetext filter with the search string
			if (string.IsNullOrWhiteSpace(txtSearchPattern.Text))
			{
				// Clearing the fingerprint makes sure the next non-empty pattern is always
				// applied.
				_lastSearchSetupMarkupFingerprint = string.Empty;
				_searchSetupMarkup = null;
                RemoveTextMatchConditionalFormats(gridCtrl);
				return;
			}

			_searchSetupMarkup = CreateSearchSetup();

            try
			{
				// CheckSearchPattern throws for a pattern it rejects. The catch then removes the
				// existing markup and clears the setup and fingerprint.
				CheckSearchPattern(_searchSetupMarkup);
			}
			catch
			{
				// Skip if illegal expression
				if (gridCtrl != null)
				{
					RemoveTextMatchConditionalFormats(gridCtrl);
				}
				_searchSetupMarkup = null;
				_lastSearchSetupMarkupFingerprint = string.Empty;
				return;
			}

			// only reapply markup if the actual search criteria changed
			if (string.Equals(_lastSearchSetupMarkupFingerprint, _searchSetupMarkup.IDString, StringComparison.Ordinal)
				&& HasTextMatchConditionalFormats(gridCtrl))
			{
				return;
			}

			// The fingerprint is stored even when gridCtrl is null. When a grid later appears
			// without formats, the HasTextMatchConditionalFormats check still forces the markup to
			// be applied.
			_lastSearchSetupMarkupFingerprint = _searchSetupMarkup.IDString;

            // apply markup to the selected grid
            if (gridCtrl != null) 
			{ 
				InsertTextMatchConditionalFormats(_searchSetupMarkup, gridCtrl);
			}
        }

        #endregion ######################## Timer Events ##############################

        #region ######################## Private Methods (general) ######################### 

		/// <summary>
		/// _gotoRowTpl holds the view, the column and a 1-based row number, which becomes a row
		/// handle by subtracting one. For example, going to row 250 with 200 rows fetched sets
		/// _fetchRowsUpTo to 250, asks for more rows and re-arms the timer. Once Count reaches 250,
		/// row handle 249 is selected.
		/// </summary>
		private void timer_GotoRowTick(object? sender, EventArgs e)
		{
			_timerGotoRow.Stop();
			_timerGotoRow.IsEnabled = false;

			// The row source holds only the rows fetched so far: the rows up to the target are
			// fetched first (in one fetch, see fetchRowsHandler), checked again on the next tick.
			if (_gotoRowTpl.Item1?.Grid?.ItemsSource is InfiniteAsyncSource source && source.Count < _gotoRowTpl.Item3)
			{
				// A new fetch is requested only when none is already running. The timer is
				// re-armed either way, so progress is checked again on the next tick.
				if (_searchActive && source.FetchRowsException == null)
				{
					_fetchRowsUpTo = _gotoRowTpl.Item3;
					if (!source.AreRowsFetching)
					{
						source.FetchMoreRows();
					}
					_timerGotoRow.Start();
					return;
				}
				// Stopped (Esc) or the fetch failed before the row arrived: nothing is selected.
				_searchActive = false;
				ParentWindow.ResetCursor();
				_fetchRowsUpTo = 0;
				_gotoRowTpl = new Tuple<TableView?, GridColumn?, int>(null, null, -1);
				return;
			}
			// The target row is present, or the source does not fetch rows on demand, so no
			// further rows need fetching.
			_fetchRowsUpTo = 0;

			try
			{
                // The current column is set before the cell is selected. CurrentItem is then set
                // to the selected cell's row, so the focused row matches the selection before the
                // view scrolls to it.
                _gotoRowTpl.Item1.Grid.UnselectAll();
                _gotoRowTpl.Item1.Grid.CurrentColumn = _gotoRowTpl.Item2;
				_gotoRowTpl.Item1.SelectCell(_gotoRowTpl.Item3-1, _gotoRowTpl.Item2);
				_gotoRowTpl.Item1.Grid.CurrentItem = _gotoRowTpl.Item1.GetSelectedCells().Last().Row;

                _gotoRowTpl.Item1.Focus();
                EnsureRowVisible(_gotoRowTpl.Item3 - 1, _gotoRowTpl.Item1, _gotoRowTpl.Item1.Grid);
                UpdateSelectedCellInfo(_gotoRowTpl.Item1);
            }
			catch( System.Exception ex )
			{
				ParentWindow.DisplayException(ex);
			}

			// This cleanup also runs after a displayed exception, so the goto state is always
			// reset. A row value of -1 marks the tuple as empty.
			_searchActive = false;
			ParentWindow.ResetCursor();
			_gotoRowTpl = new Tuple<TableView?, GridColumn?, int>(null, null, -1);
 		}

		/// <summary>
		/// Builds the search start from the last selected cell of the current grid paired with
		/// _searchSetup, then starts the directional find. A cell is taken only when it has a
		/// column and a row handle of zero or more. Otherwise the previous _searchTpl stays and is
		/// used again.
		/// </summary>
		private void timer_SearchTick(object? sender, EventArgs e)
		{
			_timerSearch.Stop();
			_timerSearch.IsEnabled = false;
            // _searchActive is not reset here, since it informs the running async find process that the search must be stopped

            try
            {
				string pattern = string.Empty;
				if (!string.IsNullOrEmpty(txtSearchPattern.Text))
				{
					pattern = txtSearchPattern.Text;
				}

				if (resultGroup.SelectedItem is LayoutPanel resContent)
				{
					TableResultGrid? grid = resContent.Content as TableResultGrid;
					if (grid != null)
					{
						GridControl? gridCtrlContent = grid.GetTableGridControlContent() as GridControl;
						if (gridCtrlContent != null)
						{
							if (gridCtrlContent.View is TableView view)
							{
								GridCell? selectedCell = null;
								try
								{
									selectedCell = view.GetSelectedCells().Last();
								}
								catch
								{
									selectedCell = null;
								}

								if (selectedCell != null)
								{
									if (selectedCell is GridCell cell)
									{
										if (cell.Column != null && cell.RowHandle >= 0)
										{
											_searchTpl = new Tuple<GridCell?, FreeTextFilterSettings?>(cell, _searchSetup);
										}
									}
								}
							}
						}
					}
				}

				if( _searchTpl.Item1 != null && _searchTpl.Item2 != null )
				{
					switch (_searchDirection)
					{
						case TableResultSearchDirection.Up:
                            // The returned task is not awaited, so this tick returns at once while
                            // the find keeps running. Any direction other than Up or Down starts
                            // nothing.
                            FindAndSelectCell_UP(_searchTpl.Item1, _searchTpl.Item2).ConfigureAwait(false);
                            break;
						case TableResultSearchDirection.Down:
                            FindAndSelectCell_DOWN(_searchTpl.Item1, _searchTpl.Item2).ConfigureAwait(false);
                            break;
					}
                }
            }
            catch (System.Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }
        #endregion ######################## Private Methods (general) ######################### 

        #region ######################## Private Methods (search) ######################## 

        /// <summary>
        /// Closing the column popup schedules a markup refresh (RestartTimerSearchMarkup with 500),
        /// because the searched columns may have changed, and then closes popupCols.
        /// </summary>
        private void timer_SearchColCloseTick(object? sender, EventArgs? e)
		{
			_timerSearchColClose.Stop();
			_timerSearchColClose.IsEnabled = false;

			try
			{
				RestartTimerSearchMarkup(500);

				if (popupCols.IsOpen)
				{
					popupCols.IsOpen = false;
				}
			}
			catch (System.Exception ex)
			{
				ParentWindow.DisplayException(ex);
			}
		}
		#endregion ######################## Private Methods (search) ########################


		#region ######################## Private Methods (layout) ######################## 
		/// <summary>
		/// Saves a resized column's width once the drag has ended. While the left button is still
		/// down, the timer re-arms and checks again. Temporary results and columns whose Tag is not
		/// a BaseColumn are not saved.
		/// </summary>
		private void timer_ColWidthChangedTick(object? sender, EventArgs e)
		{
			_timerColWidthChanged.Stop();
			_timerColWidthChanged.IsEnabled = false;

			try
			{
				if( Mouse.LeftButton == MouseButtonState.Pressed )
				{
					// we must wait for mouse left go up ... try again in some ms
					_timerColWidthChanged.IsEnabled = true;
					_timerColWidthChanged.Start();
					return;
				}

				if( IsTempResult )
				{
					return;
				}

				BaseColumn? dbCol = _eColResize.Column.Tag as BaseColumn;
				if (dbCol == null)
				{
					return;
				}

				TableResultGrid? selTableResGrid = null;
				if ( resultGroup.SelectedItem is LayoutPanel resContent && resContent.Content is TableResultGrid)
				{
					selTableResGrid = resContent.Content as TableResultGrid;
				}

				string colName = dbCol.GetName();
				// The grid's DataControl.Tag must carry the result and its node handler. Any other
				// tag ends the processing with _eColResize left set.
				Tuple<BaseResult, AppNodeHandler?>? tuple = _eColResize.Column.View.DataControl.Tag as Tuple<BaseResult, AppNodeHandler?>;
				if (tuple == null)
				{
					return;
				}

				if (tuple.Item1 is TableReferenceResult tableResult)
				{
					// The width is keyed by the database column name, so it outlives column
					// reordering.
					tableResult.Layout.ColumnWidths[colName] = _eColResize.NewWidth;
					AppNodeHandler? handler = tuple.Item2;
					if (handler != null)
					{
						// With a handler present, the layout change is checked, pushed down the
						// inheritance chain, shown on the node indicator, and the layout button of
						// the selected grid is toggled.
						tableResult.CheckLayoutChanged(false);
						handler.ProcessLayoutInheritanceChainDownwards();
						handler.UpdateProperty("LayoutIndicatorKeyAndSize");
						if (selTableResGrid != null)
						{
							selTableResGrid.ToggleLayoutButtonVisibility();
						}
					}
				}
				_eColResize = null;
			}
			catch (System.Exception ex)
			{
				ParentWindow.DisplayException(ex);
			}
		}
		#endregion ######################## Private Methods (layout) ##########################

		#region ####################### Private Methods (event helpers) ##############################

		/// <summary>
		/// Moves a display name stored in the table layout onto the result itself, unless the user
		/// has set a custom name. The layout field is then cleared, so later calls return at the
		/// first check.
		/// </summary>
		private void CheckAndFixTableLayoutDisplayName(TableReferenceResult tableResult)
		{
			if( tableResult == null || tableResult.Layout == null || string.IsNullOrWhiteSpace(tableResult.Layout.TableDisplayName) )
			{
				return;
			}
			
			// correct old saved table layout display names
			string tblDspName = tableResult.Layout.TableDisplayName;

			//
			// Notes:
			// since the user can delete the tables display name, we need to check HasCustomDisplayName
			//
			if( tableResult.HasCustomDisplayName == false )
			{
				tableResult.DisplayName = tblDspName;
			}

			tableResult.Layout.TableDisplayName = null;
		}

		/// <summary>
		/// Returns the effective data format of the last selected cell's column when that column is
		/// a GridColumnEx with a non-blank format. Any exception, such as no selected cell, and any
		/// other case give null.
		/// </summary>
		private string GetCurrentColumnFormatString()
		{
			try
			{
				if (resultGroup.SelectedItem is LayoutPanel resContent)
				{
					TableResultGrid? grid = resContent.Content as TableResultGrid;
					if (grid != null)
					{
						GridControl? gridCtrlContent = grid.GetTableGridControlContent() as GridControl;
						if (gridCtrlContent != null)
						{
							if (gridCtrlContent.View is TableView view)
							{
								object curr = view.GetSelectedCells().Last().Column;
								if (curr is GridColumnEx col)
								{
									if( col.EffectiveDataFormat != null && col.EffectiveDataFormat.Trim().Length > 0)
									{
                                        return col.EffectiveDataFormat;
                                    }
                                }
							}
						}
					}
				}
			}
			catch
			{ }
			return null; 
		}

		/// <summary>
		/// Without a layout the parent table layout is pulled by default.
		/// </summary>
		private bool GetPullInheritanceFlag(TableLayoutDataObject? layout)
		{
			if( layout == null )
			{
				return true;
			}

			return layout.PullParentTableLayout; 
		}

		/// <summary>
		/// Only columns tagged with a BaseColumn contribute a name. Duplicates collapse in the set,
		/// and a null list gives an empty set.
		/// </summary>
		private HashSet<string> GetColumnNames(List<GridColumn> columns )
		{
			HashSet<string> selCols = new HashSet<string>();
			if (columns != null)
			{
				foreach (GridColumn col in columns)
				{
					BaseColumn? selDbCol = col.Tag as BaseColumn;
					if (selDbCol != null)
					{
						string selColName = selDbCol.GetName();
						selCols.Add(selColName);
					}
				}
			}

			return selCols;
		}

		/// <summary>
		/// True as soon as any one selected column has a saved position. For example, selecting {A,
		/// B} when only B is in ColumnOrder returns true.
		/// </summary>
		private bool HasColumnPositions( TableReferenceResult tableResult, HashSet<string> selColNames)
		{
			if( selColNames == null || selColNames.Count == 0 )
			{
				return false;
			}

			if( tableResult == null )
			{
				return false;
			}

			if( tableResult.Layout == null || tableResult.Layout.ColumnOrder == null )
			{
				return false;
			}

			foreach( string colName in selColNames )
			{
				if( tableResult.Layout.ColumnOrder.ContainsKey(colName) )
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same test as HasColumnPositions, run against the saved column widths.
		/// </summary>
		private bool HasColumnWidths(TableReferenceResult tableResult, HashSet<string> selColNames)
		{
			if (selColNames == null || selColNames.Count == 0)
			{
				return false;
			}

			if (tableResult == null)
			{
				return false;
			}

			if (tableResult.Layout == null || tableResult.Layout.ColumnWidths == null)
			{
				return false;
			}

			foreach (string colName in selColNames)
			{
				if (tableResult.Layout.ColumnWidths.ContainsKey(colName))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Both names are trimmed, and an empty new name becomes null. The comparison is ordinal,
		/// so " Amount " against "Amount" changes nothing. An empty new name against an empty
		/// current name compares null with "", so the name is still cleared and the tab rebuilt.
		/// </summary>
		private async Task Do_ContextSetColumnDisplayName(string? s, string? currColName, TableReferenceResult tableResult, BaseColumn dbColumn, Tuple<BaseResult, AppNodeHandler?> tuple)
		{
			string? displayName = s;
			if (!string.IsNullOrEmpty(displayName))
			{
				displayName = displayName.Trim();
			}
			else
            {
                displayName = null;
            }

			if( !string.IsNullOrEmpty(currColName) )
			{
				currColName = currColName.Trim();
			}
			
			// no change?
			if (string.Equals(displayName, currColName))
			{
				// do nothing since it's the same
				return;
			}

			SetColumnDisplayName(tableResult, dbColumn.GetName(), displayName, tuple.Item2 );
            await UpdateResultAsync(resultGroup.SelectedTabIndex, tableResult, tuple.Item2, false, false );
		}

        /// <summary>
        /// A blank format is stored as null, which clears the format of existing column layouts.
        /// For columns without a layout entry, a new entry is added carrying that format, even when
        /// it is null.
        /// </summary>
        private async Task SetColumnFormat(TableReferenceResult result, List<GridColumn> columns, string? format, AppNodeHandler handler)
		{
			try
			{
				Logging.TraceEnterMethods();

				if (string.IsNullOrWhiteSpace(format))
				{
					format = null;
				}

				foreach (GridColumn col in columns)
				{
					string colName = ((BaseColumn)col.Tag).GetName();
					ColumnLayoutDataObject? clayout = result.Layout.GetColumnLayout(colName);
					if (clayout != null)
					{
						clayout.DataFormat = format;
					}
					else
					{
						ColumnLayoutDataObject obj = new ColumnLayoutDataObject() { DataFormat = format, ColumnName = colName };
						result.Layout.ColumnLayouts.Add(obj);
					}
				}

				handler.UpdateProperty("LayoutIndicatorKeyAndSize");

                await UpdateResultAsync(resultGroup.SelectedTabIndex, result, handler, false, false );

                Logging.TraceLeaveMethods();
			}
			catch ( System.Exception ex )
			{
				ParentWindow.DisplayException(ex);
			}
		}

		/// <summary>
		/// Only updates the layout and the node indicator. The callers rebuild the grid afterwards.
		/// </summary>
		private void SetColumnDisplayName(TableReferenceResult result, string colName, string? displayName, AppNodeHandler handler)
		{
			try
			{
				Logging.TraceEnterMethods();

				// && binds tighter than ||, so the name is reset to null when it is blank or
				// equals the column name. Either way the column counts as having no custom name.
				if (!string.IsNullOrWhiteSpace(displayName) && displayName == colName || string.IsNullOrWhiteSpace(displayName))
				{
					displayName = null;
				}

				bool found = false;
				ColumnLayoutDataObject? clayoutFound = null;
				ColumnLayoutDataObject? clayout = result.Layout.GetColumnLayout(colName);
				if (clayout != null)
				{
					clayoutFound = clayout;
					clayoutFound.ColumnDisplayName = displayName;
					found = true;
				}

				// A new layout entry is added only for a real name, so clearing a name never
				// creates empty entries.
				if( !found && displayName != null )
				{
					clayoutFound = new ColumnLayoutDataObject()
					{
						ColumnDisplayName = displayName,
						ColumnName = colName
					};

					result.Layout.ColumnLayouts.Add(clayoutFound);
				}

				handler.UpdateProperty("LayoutIndicatorKeyAndSize");

				Logging.TraceLeaveMethods();
			}
			catch (System.Exception ex)
			{
				ParentWindow.DisplayException(ex);
			}
		}

		/// <summary>
		/// Removes the saved positions of the selected columns from ColumnOrder, leaving their
		/// widths and other layout entries unchanged, then rebuilds the selected tab.
		/// </summary>
		private async Task DeleteColumnLayoutPosition(TableReferenceResult result, List<GridColumn> columns, AppNodeHandler handler )
		{
			try
			{
				Logging.TraceEnterMethods();

				HashSet<string> selColNames = new HashSet<string>();
				foreach (GridColumn col in columns)
				{
					selColNames.Add(((BaseColumn)col.Tag).GetName());
				}

				if (selColNames.Count > 0)
				{
					if (result.Layout.ColumnOrder != null)
					{
						foreach (string dbColumn in selColNames)
						{
							result.Layout.ColumnOrder.Remove(dbColumn);
						}
					}
				}

				handler.UpdateProperty("LayoutIndicatorKeyAndSize");

				await UpdateResultAsync(resultGroup.SelectedTabIndex, result, handler, false, false );

				Logging.TraceLeaveMethods();
			}
			catch (System.Exception ex)
			{
				ParentWindow.DisplayException(ex);
			}
		}

        #endregion ####################### Private Methods (event helpers) ##############################
    }
}
