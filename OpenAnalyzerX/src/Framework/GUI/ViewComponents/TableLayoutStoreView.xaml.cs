/*
 * Shows the project's table layout store as a two-level tree, with each layout container as a
 * top-level node and its column layouts as child nodes that are added by hand after the container
 * list is bound. Keyboard shortcuts, context menu actions, double-click, import, export, duplicate
 * and remove each go through a Do_ method. That method changes the store reached through the
 * parent window's project, then calls RefreshItemSource, which rebuilds the whole tree and reopens
 * containers that were expanded before, matched by name. Context menus are rebuilt on every
 * right-click, chosen by whether a row was hit and whether the current item is a container or a
 * column. Column layouts are copied to and pasted from the clipboard as XML in a nested wrapper
 * that also carries the column width. Exceptions in the handlers are caught and shown through the
 * parent window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes.DataObjects;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Framework.GUI.ContextMenu;
using Framework.GUI.Dialogs;
using GUIToolbox.Handlers;
using NordaRa;

namespace Framework.GUI.ViewComponents
{
	/// <summary>
	/// Interaction logic for TableLayoutStoreView.xaml
	/// </summary>
	public partial class TableLayoutStoreView : UserControl
	{
		/// <summary>
		/// Owning main window passed to the constructor. Every store access in this control goes
		/// through ParentWindow.ProjectController.Project.TableLayoutStore, so this must be set
		/// before anything reads the store. The private setter keeps it fixed after construction.
		/// </summary>
		public auditAnalyzer.MainWindow ParentWindow
		{
			get;
			private set;
		}

		/// <summary>
		/// Clipboard payload for copying one column layout. It is serialized to XML with
		/// CloneFactory, and its full type name is used as the clipboard format name. Renaming or
		/// moving this type therefore changes the format name, and paste will no longer recognize
		/// data copied under the old name.
		/// </summary>
		[Serializable]
		public class LayoutStoreColumnClipboardWrapper
		{
			/// <summary>
			/// Holds a clone of the copied column layout. When null after deserialization, paste
			/// skips the import and the width step.
			/// </summary>
			public ColumnLayoutDataObject ColumnLayout
			{
				get; set;
			} = null;

			/// <summary>
			/// NaN means "no width". Copy leaves it NaN when the source column is hidden or no
			/// owning container is found. Paste then removes the target's width entry without
			/// adding a new one.
			/// </summary>
			public double ColumnLayoutWidth
			{
				get; set;
            } = double.NaN;
        }

        /// <summary>
        /// The order matters. InitializeComponent must run first because SetupControl uses the tree
        /// and column controls declared in XAML. ParentWindow must be assigned before SetupControl
        /// because RefreshItemSource reads the project through it.
        /// </summary>
        public TableLayoutStoreView(auditAnalyzer.MainWindow parent)
		{
			InitializeComponent();

			ParentWindow = parent;

			SetupControl();
		}

		/// <summary>
		/// One-time setup after construction: binds the data, sets localized column headers and
		/// turns off inline editing.
		/// </summary>
		private void SetupControl()
		{
            Logging.TraceEnterMethods();

			// Builds the tree once before the headers are set. It binds the containers and appends
			// their column child nodes.
			RefreshItemSource();

            // Header texts come from the language handler's label set at runtime, not from the
            // XAML.
            tlcName.Header = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Name;
			tlcDesc.Header = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Description;
            tlcColType.Header = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Type;

            // Inline cell editing is off. Names, formats, colors and the other values change only
            // through the context menu and keys, which route through Do_ methods that refresh the
            // tree afterwards.
            tlvLayoutStore.AllowEditing = false;
            Logging.TraceLeaveMethods();
		}

		/// <summary>
		/// Collects the names of expanded top-level container nodes. Only nodes whose content is a
		/// TableLayoutStorageContainerNodeHandler wrapping a TableLayoutStorageContainer count.
		/// Names are used instead of node objects because RefreshItemSource replaces every node, so
		/// names are the only key that survives a rebuild. Containers with the same name collapse
		/// to one entry in the set.
		/// </summary>
		private HashSet<string> GetOpenNodeLayoutNames()
		{
            var layoutNames = new HashSet<string>();

			foreach (TreeListNode node in tlcLayoutStore.View.Nodes)
			{
				// Collapsed nodes are skipped, so the set holds only containers the user left
				// open.
				if (node.IsExpanded == true)
				{
					var cnh = node.Content as TableLayoutStorageContainerNodeHandler;

					if (cnh != null)
					{
						var cont = cnh.Item as TableLayoutStorageContainer;

						if (cont != null)
						{
							layoutNames.Add(cont.Name);
						}
					}
				}
			}

			return layoutNames;
        }

		/// <summary>
		/// Restores expansion after a rebuild. Every top-level node is first collapsed, then
		/// re-expanded only if its container name is in the set. Example: with the set {"Sales"}
		/// and nodes Sales and Costs, Sales ends expanded and Costs collapsed. A container renamed
		/// since its name was captured stays collapsed, because its new name is not in the set.
		/// </summary>
		private void ExpandNodes(HashSet<string> layoutNames)
		{
			foreach (TreeListNode node in tlcLayoutStore.View.Nodes)
			{
				var cnh = node.Content as TableLayoutStorageContainerNodeHandler;

				// Collapses before checking, so nodes that are not container handlers, or whose
				// names are not in the set, end up closed.
				node.IsExpanded = false;

                if (cnh != null)
				{
					var cont = cnh.Item as TableLayoutStorageContainer;

					if (cont != null)
					{
                        if (layoutNames.Contains(cont.Name) == true)
						{
                            node.IsExpanded = true;
                        }
                    }
				}
			}
        }

        /// <summary>
        /// Rebuilds the whole tree from the store. Called after every change made in this view and
        /// also from elsewhere through ProjectController.TableLayoutStoreView. The order is: let
        /// the store run its fixup, close any open menu, record expanded names, rebind the
        /// containers, append column children, fit column widths, then restore expansion.
        /// </summary>
        public void RefreshItemSource()
        {
            // Called on the store before the containers are read, so the width and position
            // lookups further down see the state this call leaves.
            ParentWindow.ProjectController.Project.TableLayoutStore.FixupTableLayoutContainerPosWidthEntries();

			// An open menu belongs to the tree being replaced, and its item actions capture node
			// handlers from that tree. So it is closed and detached before the rebuild.
			if (ContextMenu != null)
			{
				ContextMenu.IsOpen = false;
				ContextMenu = null;
			}

			// Must run before ItemsSource is reassigned. Rebinding creates new nodes, and without
			// this the expanded state would be lost.
			var openNodesLayoutNames = GetOpenNodeLayoutNames();
				
			var currSelectedItem = tlcLayoutStore.SelectedItem;

			// Only containers are bound as items. Their column rows are not part of the bound
			// collection and are attached to each node in the loop below.
			var nodeHandlers = new ObservableCollection<TableLayoutStorageBaseNodeHandler>();

			foreach (var contItem in ParentWindow.ProjectController.Project.TableLayoutStore.LayoutContainers)
			{
				nodeHandlers.Add(new TableLayoutStorageContainerNodeHandler(contItem));
			}

			tlcLayoutStore.ItemsSource = nodeHandlers;

			// Walks the top-level nodes the binding just created. A container node gets one child
			// per column layout only when its TableLayout is non-null and has at least one column
			// layout; other containers stay without children.
			foreach (TreeListNode tln in tlcLayoutStore.View.Nodes)
			{
				var container = tln.Content as TableLayoutStorageContainerNodeHandler;

				// append column layout nodes
				// ===============================
				if (container != null)
				{
					var currContItem = container.Item as TableLayoutStorageContainer;

					if (currContItem != null)
					{
						var currContLay = currContItem.TableLayout;

						if (currContLay != null)
						{
							var currColLayoutItems = currContLay.ColumnLayouts;

							if (currColLayoutItems != null && currColLayoutItems.Count > 0)
							{
								foreach (var colLayItem in currColLayoutItems)
								{
									// Width and position are looked up by column name in the
									// container's layout at build time, so the displayed values
									// are snapshots that change only on the next refresh.
									var colItem = new TableLayoutStorageColumnNodeHandler(colLayItem, currContItem.TableLayout.GetColumnWidth(colLayItem.ColumnName), currContItem.TableLayout.GetColumnPosition(colLayItem.ColumnName));
									// This back-reference is how copy, paste, the delete actions
									// and the enable checks for column rows find the owning
									// container.
									colItem.ParentContainerHandler = container;
                                    tln.Nodes.Add(new TreeListNode(colItem));
								}
							}
						}
					}
				}
				// ===============================
			}

			// Runs after the child nodes are added, so the column rows' texts are included when
			// fitting the column widths.
			tlcLayoutStore.View.BestFitColumns();

			// When nothing was expanded, ExpandNodes is skipped and the new nodes keep whatever
			// state the tree gives them. Calling it with an empty set would collapse every node.
			if (openNodesLayoutNames.Count > 0)
			{
				ExpandNodes(openNodesLayoutNames);
			}
		}

		/// <summary>
		/// Keyboard shortcuts, acting only when exactly one row is selected. On a column row,
		/// Ctrl+C copies, Ctrl+V pastes and Delete removes the column layout. On a container row,
		/// Delete removes the container and Ctrl+D duplicates it. Modifiers are compared with ==,
		/// so Ctrl+Shift+C does not count as Ctrl+C.
		/// </summary>
		private void tvlLayoutStore_KeyUp(object sender, KeyEventArgs e)
		{
            try
            {
                Logging.TraceEnterMethods();

                var tlc = sender as TreeListView;

				if (tlc != null)
				{
					// Marks that a column row claimed the key, so the container branch below is
					// not tried.
					var handled = false;

					if (tlc.DataControl.SelectedItems.Count == 1)
					{
						var colItem = tlc.DataControl.SelectedItems[0] as TableLayoutStorageColumnNodeHandler;

						if (colItem != null)
						{
							// Set for any column row, even if the key matches none of the
							// shortcuts. The key is then not passed on to the container checks.
							handled = true;

							if (e.Key == Key.C && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
							{
								Do_CopyColumnLayout(colItem.Item as ColumnLayoutDataObject, colItem.ParentContainerHandler);
                            }
							else if (e.Key == Key.V && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
							{
                                Do_PasteColumnLayout(colItem.Item as ColumnLayoutDataObject, colItem.ParentContainerHandler);
                            }
							else if (e.Key == Key.Delete)
							{
								// Uses a direct cast here instead of "as". An item of another type
								// raises an exception, which the catch below shows through the
								// parent window.
								Do_DeleteColumnLayout(((ColumnLayoutDataObject)colItem.Item).ColumnName, colItem.ParentContainerHandler);
							}
						}
					}

					// Reached only when the selected row is not a column handler.
					if (handled == false && tlc.DataControl.SelectedItems.Count == 1)
					{
						var layItem = tlc.DataControl.SelectedItems[0] as TableLayoutStorageContainerNodeHandler;

						if (layItem != null)
						{
							if (e.Key == Key.Delete)
							{
								Do_RemoveLayoutContainer(layItem.Item as TableLayoutStorageContainer);
							}
							else if (e.Key == Key.D && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
							{
                                Do_DuplicateLayoutContainer(layItem.Item as TableLayoutStorageContainer);
                            }
						}
					}
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Chooses a menu by hit-testing the pointer position relative to the tree. A row hit gets
        /// the item-specific menu from GenerateContextMenu. Empty space and other areas get
        /// GenerateContextMenu_Default. GenerateContextMenu can return null, in which case no menu
        /// is shown.
        /// </summary>
        private void tvlLayoutStore_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Logging.TraceEnterMethods();

                // Cleared first, so a failure while building the new menu leaves no stale menu
                // attached.
                ContextMenu = null;


                var pnt = e.GetPosition(tlcLayoutStore);

				// The hit test uses the tree's view, with the point already mapped into the tree
				// control's coordinates.
				var hi = tlcLayoutStore.View.CalcHitInfo(pnt);

				if (hi.HitTest == DevExpress.Xpf.Grid.TreeList.TreeListViewHitTest.Row)
				{
					ContextMenu = GenerateContextMenu();
                }
				else
				{
                    ContextMenu = GenerateContextMenu_Default();
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Menu for clicks outside a row, with three outcomes. If the current item is a container:
        /// import layout, export store, import store and clear store. Otherwise, after making sure
        /// a store exists, an empty store gets only the two import items, and a non-empty store
        /// gets the same four items as the container case.
        /// </summary>
        private System.Windows.Controls.ContextMenu GenerateContextMenu_Default()
		{
            Logging.TraceEnterMethods();

			var layoutItem = tlcLayoutStore.CurrentItem as TableLayoutStorageContainerNodeHandler;

			if (layoutItem != null)
			{
				if (layoutItem != null)
				{
					ContextMenuBuilder builder = new ContextMenuBuilder();

					// ---------------
					builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ImportTableLayout,
														"table-paint_import",
														() => { Do_ImportTableLayout(); }));
					// ---------------
					builder.AddSeparator();
					// ---------------
					builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ExportTableLayoutStore,
														"package-export",
														() => { Do_ExportLayoutStore(); }));
					// ---------------
					builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ImportTableLayoutStore,
														"package-import",
														() => { Do_ImportLayoutStore(); }));
					// ---------------
					builder.AddSeparator();
					// ---------------
					builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ClearTableLayoutStore,
														"package_delete_soft",
														() => { Do_ClearLayoutStore(); }));
					// ---------------

					Logging.TraceLeaveMethods();
					return builder.BuildContextMenu();
				}
			}
			
			// Creates an empty store when the project has none. The Count check below, and the
			// import actions that add to the store, then always have a store to work on.
			if (ParentWindow.ProjectController.Project.TableLayoutStore == null)
			{
				ParentWindow.ProjectController.Project.TableLayoutStore = new TableLayoutStore();
			}

			// With no containers, export and clear are left out. Do_ExportLayoutStore and
			// Do_ClearLayoutStore return without doing anything on an empty store anyway.
			if (ParentWindow.ProjectController.Project.TableLayoutStore.Count == 0)
			{
                ContextMenuBuilder builder = new ContextMenuBuilder();

                // ---------------
                builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ImportTableLayout,
                                                    "table-paint_import",
                                                    () => { Do_ImportTableLayout(); }));
                // ---------------
                builder.AddSeparator();
                // ---------------
                builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ImportTableLayoutStore,
                                                    "package-import",
                                                    () => { Do_ImportLayoutStore(); }));
                // ---------------


                Logging.TraceLeaveMethods();
				return builder.BuildContextMenu();
            }

			{
                // A non-empty store gets the full set: import layout, export store, import store
                // and clear store.
                ContextMenuBuilder builder = new ContextMenuBuilder();

                // ---------------
                builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ImportTableLayout,
                                                    "table-paint_import",
                                                    () => { Do_ImportTableLayout(); }));
                // ---------------
                builder.AddSeparator();
                // ---------------
                builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ExportTableLayoutStore,
                                                    "package-export",
                                                    () => { Do_ExportLayoutStore(); }));
                // ---------------
                builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ImportTableLayoutStore,
                                                    "package-import",
                                                    () => { Do_ImportLayoutStore(); }));
                // ---------------
                builder.AddSeparator();
                // ---------------
                builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ClearTableLayoutStore,
                                                    "package_delete_soft",
                                                    () => { Do_ClearLayoutStore(); }));
                // ---------------

                Logging.TraceLeaveMethods();
                return builder.BuildContextMenu();
            }
		}

		/// <summary>
		/// Normalizes both values the same way: null or whitespace becomes null, anything else is
		/// trimmed. It writes and refreshes only when they differ. Example: new " Total " and old
		/// "Total" both become "Total", so nothing changes. New "" with old "Total" writes null,
		/// which clears the display name. The menu passes "" as old for an unset name, so an empty
		/// entry on an unset name does nothing.
		/// </summary>
		private void Do_SetColumnDisplayName(ColumnLayoutDataObject colLayDataTarget, string newName, string oldValue)
		{
            try
            {
                Logging.TraceEnterMethods();

                if (String.IsNullOrWhiteSpace(newName))
                {
                    newName = null;
                }
                else
                {
                    newName = newName.Trim();
                }

				if (String.IsNullOrWhiteSpace(oldValue))
                {
                    oldValue = null;
                }
                else
                {
                    oldValue = oldValue.Trim();
                }

				// The static String.Equals treats two nulls as equal and a null against a string
				// as different, so clearing a set name still counts as a change.
				if (colLayDataTarget != null && String.Equals(newName, oldValue) == false)
				{
					colLayDataTarget.ColumnDisplayName = newName;
					RefreshItemSource();
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

		/// <summary>
		/// Blank or whitespace input is stored as null, which clears the format. Other input is
		/// stored untrimmed. Unlike the display name, it is not compared with the old value, so a
		/// non-null target is always written and refreshed.
		/// </summary>
		private void Do_SetColumnLayoutFormat(ColumnLayoutDataObject colLayDataTarget, string dataFormat)
		{
            try
            {
                Logging.TraceEnterMethods();

                if (colLayDataTarget != null)
				{
					if (String.IsNullOrWhiteSpace(dataFormat))
					{
						dataFormat = null;
					}

					colLayDataTarget.DataFormat = dataFormat;
					RefreshItemSource();
				}

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

		/// <summary>
		/// Stores the picked color converted by ColorContainerConverter.ContainerFromColor. The
		/// menu reads it back with ColorFromContainer from the same converter to show the current
		/// color.
		/// </summary>
		private void Do_SetColumnLayoutColor(ColumnLayoutDataObject colLayDataTarget, System.Windows.Media.Color dataColor)
		{
            try
            {
                Logging.TraceEnterMethods();

                if (colLayDataTarget != null)
				{
					colLayDataTarget.BackgroundColor = new GUIToolbox.Converter.ColorContainerConverter().ContainerFromColor(dataColor);
					RefreshItemSource();
				}

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

		/// <summary>
		/// Flips the hidden flag. The context menu labels the same action as hide or unhide
		/// depending on the flag when the menu is built.
		/// </summary>
		private void Do_ToggleColumnLayoutHidden(ColumnLayoutDataObject colLayDataTarget)
		{
            try
            {
                Logging.TraceEnterMethods();

                if (colLayDataTarget != null)
                {
                    colLayDataTarget.Hidden = !colLayDataTarget.Hidden;
                    RefreshItemSource();
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

		/// <summary>
		/// Returns true only when parentNode is a container handler whose container has a layout
		/// with a ColumnWidths entry keyed by colName. An empty name, a null or other node, or a
		/// missing layout or dictionary gives false, and so does an exception after it has been
		/// shown. It decides whether "delete column width" is enabled.
		/// </summary>
		public bool HasColumnWidth(string colName, TableLayoutStorageBaseNodeHandler parentNode)
		{
            try
            {
                Logging.TraceEnterMethods();

                if (String.IsNullOrEmpty(colName) == false && parentNode != null)
                {
                    var contHandler = parentNode as TableLayoutStorageContainerNodeHandler;

                    if (contHandler != null && contHandler.Item != null)
                    {
                        var cont = contHandler.Item as TableLayoutStorageContainer;

						if (cont != null)
						{
							var currLayout = cont.TableLayout;

							if (currLayout != null && currLayout.ColumnWidths != null)
							{
								if (currLayout.ColumnWidths.ContainsKey(colName) == true)
								{
                                    return true;
                                }
							}
						}
                    }
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }

            return false;
        }

        /// <summary>
        /// Same checks as HasColumnWidth but against ColumnOrder. It decides whether "delete column
        /// position" is enabled in the column menu.
        /// </summary>
        public bool HasColumnPosition(string colName, TableLayoutStorageBaseNodeHandler parentNode)
        {
            try
            {
                Logging.TraceEnterMethods();

                if (String.IsNullOrEmpty(colName) == false && parentNode != null)
                {
                    var contHandler = parentNode as TableLayoutStorageContainerNodeHandler;

                    if (contHandler != null && contHandler.Item != null)
                    {
                        var cont = contHandler.Item as TableLayoutStorageContainer;

						if (cont != null)
						{
							var currLayout = cont.TableLayout;

							if (currLayout != null && currLayout.ColumnOrder != null)
							{
								if (currLayout.ColumnOrder.ContainsKey(colName) == true)
								{
                                    return true;
                                }
							}
						}
                    }
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }

            return false;
        }

        /// <summary>
        /// Asks for confirmation before checking anything else, so the question appears even when
        /// the inputs would make the delete a no-op. Removal is delegated to the container, and the
        /// tree is rebuilt only when DeleteColumnWidth reports true.
        /// </summary>
        private void Do_DeleteColumnWidth(string colName, TableLayoutStorageBaseNodeHandler parentNode)
		{
            try
            {
                Logging.TraceEnterMethods();

                // The question label is used as a format string, with the column name as its
                // single argument.
                bool userRes = ParentWindow.DisplayYesNoMessage(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T1_RemoveColumnWidthQuestion, colName));

				if (userRes == true && String.IsNullOrEmpty(colName) == false && parentNode != null)
				{
					var contHandler = parentNode as TableLayoutStorageContainerNodeHandler;

					if (contHandler != null && contHandler.Item != null)
					{
						var cont = contHandler.Item as TableLayoutStorageContainer;

						if (cont != null && cont.DeleteColumnWidth(colName) == true)
						{
							RefreshItemSource();
						}
					}
				}

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Same flow as Do_DeleteColumnWidth for the column's position entry: confirm, find the
        /// container through the handler, delete, and refresh only on true.
        /// </summary>
        private void Do_DeleteColumnPosition(string colName, TableLayoutStorageBaseNodeHandler parentNode)
        {
            try
            {
                Logging.TraceEnterMethods();

                bool userRes = ParentWindow.DisplayYesNoMessage(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T1_RemoveColumnPositionQuestion, colName));

                if (userRes == true && String.IsNullOrEmpty(colName) == false && parentNode != null)
                {
                    var contHandler = parentNode as TableLayoutStorageContainerNodeHandler;

                    if (contHandler != null && contHandler.Item != null)
                    {
                        var cont = contHandler.Item as TableLayoutStorageContainer;

                        if (cont != null && cont.DeleteColumnPosition(colName) == true)
                        {
                            RefreshItemSource();
                        }
                    }
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Removes the whole column layout entry through the container's DeleteColumn after
        /// confirmation. It is reached from the Delete key and from the column menu. The tree is
        /// rebuilt only when DeleteColumn returns true.
        /// </summary>
        private void Do_DeleteColumnLayout(string colName, TableLayoutStorageBaseNodeHandler parentNode)
        {
            try
            {
                Logging.TraceEnterMethods();

                bool userRes = ParentWindow.DisplayYesNoMessage(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T1_RemoveColumnLayoutQuestion, colName));

                if (userRes == true && String.IsNullOrEmpty(colName) == false && parentNode != null)
                {
                    var contHandler = parentNode as TableLayoutStorageContainerNodeHandler;

                    if (contHandler != null && contHandler.Item != null)
                    {
                        var cont = contHandler.Item as TableLayoutStorageContainer;

						if (cont != null && cont.DeleteColumn(colName) == true)
						{
							RefreshItemSource();
						}
                    }
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Imports one container from a file chosen with the ".oalyc" extension. The file is read
        /// whole, trimmed and deserialized with CloneFactory, and the result is added under a
        /// unique name by Do_InsertLayoutContainer. A cancelled dialog, a blank file or a null
        /// result leaves the store unchanged.
        /// </summary>
        private void Do_ImportTableLayout()
        {
            try
            {
                Logging.TraceEnterMethods();

                string layoutFile = ParentWindow.ShowOpenFileDialog(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_TableLayout,
                                                                    ".oalyc");

                if (String.IsNullOrWhiteSpace(layoutFile) == true)
                {
                    return;
                }

                string xmlContent = null;

                // The using block closes the reader before parsing starts.
                using (var file = new System.IO.StreamReader(layoutFile))
                {
                    xmlContent = file.ReadToEnd();
                }

                if (String.IsNullOrWhiteSpace(xmlContent) == false)
                {
                    // Trimmed so surrounding whitespace from the file is not passed to the XML
                    // deserializer.
                    xmlContent = xmlContent.Trim();
                    var newLayoutContainer = ApplicationLogic.Helper.CloneFactory<TableLayoutStorageContainer>.GetCloneFromXML(xmlContent);

                    if (newLayoutContainer != null)
                    {
                        Do_InsertLayoutContainer(newLayoutContainer);
                    }
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Exports one container. It is serialized before the save dialog opens, and the
        /// container's name is the suggested file name. StreamWriter with append false overwrites
        /// an existing file. The success message is shown only if the file exists afterwards.
        /// </summary>
        private void Do_ExportTableLayout(TableLayoutStorageContainer layCont)
        {
            try
            {
                Logging.TraceEnterMethods();

                if (layCont != null)
				{
					string file2save = ApplicationLogic.Helper.CloneFactory<TableLayoutStorageContainer>.GetXML(layCont);

                    string layoutFile = ParentWindow.ShowSaveFileDialog(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_TableLayout, 
																		".oalyc",
																		layCont.Name);

					if (String.IsNullOrWhiteSpace(layoutFile) == false)
					{
						using (var file = new System.IO.StreamWriter(layoutFile, false))
						{
							file.Write(file2save);
						}

						// The existence check gates the success message. Write failures surface as
						// exceptions through the catch below.
						if (System.IO.File.Exists(layoutFile) == true)
						{
							ParentWindow.DisplayInfoMessage(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Informations.T1_TableLayoutSaveSuccess, layoutFile));
						}
					}
				}

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Copies a column layout to the clipboard. The layout is cloned into the wrapper, and the
        /// width from the owning container's layout is added only when the column is not hidden and
        /// the container can be found. Otherwise the width stays NaN, and paste then drops the
        /// target's width.
        /// </summary>
        private void Do_CopyColumnLayout(ColumnLayoutDataObject colLayData, TableLayoutStorageBaseNodeHandler parentNode)
        {
            try
            {
                Logging.TraceEnterMethods();

                if (colLayData != null)
				{
					var wrapper = new LayoutStoreColumnClipboardWrapper();
					wrapper.ColumnLayout = ApplicationLogic.Helper.CloneFactory<ColumnLayoutDataObject>.GetClone(colLayData);

					if (colLayData.Hidden == false && parentNode != null)
					{
                        var contHandler = parentNode as TableLayoutStorageContainerNodeHandler;

                        if (contHandler != null && contHandler.Item != null)
                        {
                            var cont = contHandler.Item as TableLayoutStorageContainer;

                            if (cont != null && cont.TableLayout != null)
                            {
								wrapper.ColumnLayoutWidth = cont.TableLayout.GetColumnWidth(colLayData.ColumnName);
                            }
                        }
                    }

					// The data is stored as an XML string, not as the object, under the format
					// named after the wrapper's full type name. Paste and the menu's paste-enabled
					// check look for that same name.
					Clipboard.SetData(DataFormats.GetDataFormat(typeof(LayoutStoreColumnClipboardWrapper).FullName).Name, ApplicationLogic.Helper.CloneFactory<LayoutStoreColumnClipboardWrapper>.GetXML(wrapper));
				}

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Pastes a copied layout onto the target column. ImportLayoutConfig takes over the copied
        /// settings, and the target's own ColumnName is then used as the key for its width.
        /// Example: a copied width of 120 sets the target's width to 120. A copied NaN (hidden
        /// source) removes the target's width entry. Without a parent container, only the layout
        /// settings change, and the tree is still refreshed.
        /// </summary>
        private void Do_PasteColumnLayout(ColumnLayoutDataObject colLayDataTarget, TableLayoutStorageBaseNodeHandler parentNode)
        {
            try
            {
                Logging.TraceEnterMethods();

                if (colLayDataTarget != null)
				{
					// Gets the format by the same name copy uses, so only data written by
					// Do_CopyColumnLayout matches.
					var dataFormat = DataFormats.GetDataFormat(typeof(LayoutStoreColumnClipboardWrapper).FullName);

					if (Clipboard.ContainsData(dataFormat.Name))
					{
						var wrapper = ApplicationLogic.Helper.CloneFactory<LayoutStoreColumnClipboardWrapper>.GetCloneFromXML(Clipboard.GetData(dataFormat.Name).ToString());
                            
						var newLayout = wrapper.ColumnLayout;

						if (newLayout != null)
						{
                            colLayDataTarget.ImportLayoutConfig(newLayout);

							if (parentNode != null)
							{
								var contHandler = parentNode as TableLayoutStorageContainerNodeHandler;

								if (contHandler != null && contHandler.Item != null)
								{
									var cont = contHandler.Item as TableLayoutStorageContainer;

                                    if (cont != null && cont.TableLayout != null && cont.TableLayout.ColumnWidths != null)
									{
										double width = wrapper.ColumnLayoutWidth;

										// The old width is removed first, so the Add below never
										// meets an existing key. For a NaN width the removal is
										// the only effect.
										cont.TableLayout.ColumnWidths.Remove(colLayDataTarget.ColumnName);

										if (double.IsNaN(width) == false)
										{
											cont.TableLayout.ColumnWidths.Add(colLayDataTarget.ColumnName, width);
										}
                                    }
								}
							}

							RefreshItemSource();
						}

						newLayout = null;
                    }
				}

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Menu for a row hit, based on the tree's current item. A container gets edit, remove,
        /// duplicate, export and clear store. A column gets a Layout submenu and then copy, paste,
        /// the delete actions for position and width, and delete layout. Any other item returns
        /// null, and no menu is shown.
        /// </summary>
        private System.Windows.Controls.ContextMenu GenerateContextMenu()
		{
            Logging.TraceEnterMethods();

            var layoutItem = tlcLayoutStore.CurrentItem as TableLayoutStorageContainerNodeHandler;

			if (layoutItem != null)
			{
				if (layoutItem != null)
				{
					ContextMenuBuilder builder = new ContextMenuBuilder();

					// ---------------
					builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_EditTableLayout2,
														"table-paint",
														() => { Do_EditLayoutContainer(layoutItem.Item as TableLayoutStorageContainer); }));
					// ---------------
					builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_RemoveTableLayout,
														"table-paint_delete",
														() => { Do_RemoveLayoutContainer(layoutItem.Item as TableLayoutStorageContainer); }));
					// ---------------
					builder.AddSeparator();
					// ---------------
					builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_DuplicateTableLayout,
														"table-paint_add",
														() => { Do_DuplicateLayoutContainer(layoutItem.Item as TableLayoutStorageContainer); }));
					// ---------------
					builder.AddSeparator();
					// ---------------
					builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ExportTableLayout,
														"table-paint_export",
														() => { Do_ExportTableLayout(layoutItem.Item as TableLayoutStorageContainer); }));
					// ---------------
					builder.AddSeparator();
                    // ---------------
                    builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ClearTableLayoutStore,
                                                        "package_delete_soft",
                                                        () => { Do_ClearLayoutStore(); }));
                    // ---------------

                    Logging.TraceLeaveMethods();
					return builder.BuildContextMenu();
				}
			}
			else
			{
				// Reached when the current item is not a container, so it is checked as a column
				// handler next.
				var layoutColItem = tlcLayoutStore.CurrentItem as TableLayoutStorageColumnNodeHandler;

				if (layoutColItem != null)
				{
					if (layoutColItem.Item != null)
					{
						var colLayData = layoutColItem.Item as ColumnLayoutDataObject;

						if (colLayData != null)
						{
							ContextMenuBuilder builder = new ContextMenuBuilder();

							// Parent item for the editors. It has no action of its own and only
							// groups the sub-items added below.
							ContextMenuItem layoutMenuItem = new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Layout, 
                                                                                 "tool_brush");

							builder.AddItem(layoutMenuItem);

							// Current format, color and hidden flag are read once here to seed the
							// editors and to pick the hide or unhide label.
							var currColFormat = colLayData?.DataFormat;
							var currBckgColor = colLayData != null ? new GUIToolbox.Converter.ColorContainerConverter().ColorFromContainer(colLayData.BackgroundColor) : System.Windows.Media.Colors.Transparent;
							var currColHidden = colLayData?.Hidden ?? false;

							// An unset or blank display name is shown as "". The same value is
							// passed as the old value, so Do_SetColumnDisplayName can skip edits
							// that change nothing.
							string currDisplayName = "";

							if (String.IsNullOrWhiteSpace(colLayData.ColumnDisplayName) == false)
							{
								currDisplayName = colLayData.ColumnDisplayName;
                            }

							layoutMenuItem.AddSubItem(new ContextMenuTextEditItem("tag_horizontal",
																			      currDisplayName,
																			      (s) => { Do_SetColumnDisplayName(colLayData, s, currDisplayName); }));

							layoutMenuItem.AddSubItem(new ContextMenuComboBoxItem("format_text",
																			      currColFormat,
																			      (s) => { Do_SetColumnLayoutFormat(colLayData, s); }));

							layoutMenuItem.AddSubItem(new ContextMenuColorEditItem(currBckgColor,
																			       (c) => { Do_SetColumnLayoutColor(colLayData, c); }));

							// Shows "unhide" for a hidden column and "hide" otherwise. Both call
							// the same toggle.
							if (currColHidden == true)
							{
								layoutMenuItem.AddSubItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_UnhideColumn,
																		      "eye",
																		      () => { Do_ToggleColumnLayoutHidden(colLayData); }));
							}
							else
							{
								layoutMenuItem.AddSubItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_HideColumn,
																		      "eye-remove",
																		      () => { Do_ToggleColumnLayoutHidden(colLayData); }));
							}

							// ---------------
							builder.AddSeparator();

							builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_CopyColumnLayout,
															    "clipboard_copy",
																() => { Do_CopyColumnLayout(colLayData, layoutColItem.ParentContainerHandler); }));

                            var pasteLayoutMenuItem = new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_PasteColumnLayout,
																		  "clipboard_paste",
																		  () => { Do_PasteColumnLayout(colLayData, layoutColItem.ParentContainerHandler); });

							// Paste is enabled only when the clipboard holds data under the
							// wrapper's format at the moment the menu is built.
							if (Clipboard.ContainsData(DataFormats.GetDataFormat(typeof(LayoutStoreColumnClipboardWrapper).FullName).Name) == false)
							{
                                pasteLayoutMenuItem.Enabled = false;
                            }

							builder.AddItem(pasteLayoutMenuItem);
							// ---------------
							builder.AddSeparator();
							// ---------------
							var delColPosItem = new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_DeleteColumnPosition,
																	"delete_soft",
																	() => { Do_DeleteColumnPosition(colLayData.ColumnName, layoutColItem.ParentContainerHandler); });

                            var delColWidItem = new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_DeleteColumnWidth,
                                                                    "delete_soft",
                                                                    () => { Do_DeleteColumnWidth(colLayData.ColumnName, layoutColItem.ParentContainerHandler); });

							// The delete position and delete width items are enabled only when the
							// owning container's layout holds an entry for this column, checked by
							// HasColumnPosition and HasColumnWidth.
							delColPosItem.Enabled = HasColumnPosition(colLayData.ColumnName, layoutColItem.ParentContainerHandler);
							delColWidItem.Enabled = HasColumnWidth(colLayData.ColumnName, layoutColItem.ParentContainerHandler);

							builder.AddItem(delColPosItem);
							builder.AddItem(delColWidItem);
                            builder.AddSeparator();
                            // ---------------
                            builder.AddItem(new ContextMenuItem(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_DeleteColumnLayout,
															    "delete_soft",
                                                                () => { Do_DeleteColumnLayout(colLayData.ColumnName, layoutColItem.ParentContainerHandler); }));
							// ---------------

							Logging.TraceLeaveMethods();
							return builder.BuildContextMenu();
                        }
					}
				}
			}

            Logging.TraceLeaveMethods();
			return null;
		}

		/// <summary>
		/// Replaces the project's whole store with one read from a file with the ".oalys"
		/// extension. Confirmation is asked only when the current store has containers, and before
		/// the file is chosen. Declining, cancelling the dialog, a blank file or a null
		/// deserialization result all leave the current store untouched. On success the tree is
		/// rebuilt from the new store.
		/// </summary>
		private void Do_ImportLayoutStore()
		{
            try
            {
                Logging.TraceEnterMethods();

				if (ParentWindow.ProjectController.Project.TableLayoutStore != null && ParentWindow.ProjectController.Project.TableLayoutStore.Count > 0)
				{
					var userRes = ParentWindow.DisplayYesNoMessage(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Questions.T_ImportTableLayoutStore);

					if (userRes == false)
					{
						return;
					}
				}

                string layoutFile = ParentWindow.ShowOpenFileDialog(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_TableLayoutStore,
                                                                    ".oalys");

                if (String.IsNullOrWhiteSpace(layoutFile) == true)
                {
                    return;
                }

                string xmlContent = null;

                using (var file = new System.IO.StreamReader(layoutFile))
                {
                    xmlContent = file.ReadToEnd();
                }

                if (String.IsNullOrWhiteSpace(xmlContent) == false)
                {
                    // Trimmed before deserializing, as in the single-layout import.
                    xmlContent = xmlContent.Trim();
                    var newLayoutStore = ApplicationLogic.Helper.CloneFactory<TableLayoutStore>.GetCloneFromXML(xmlContent);

                    if (newLayoutStore != null)
                    {
						// The existing store is emptied before the project is pointed at the
						// imported one.
						if (ParentWindow.ProjectController.Project.TableLayoutStore != null)
						{
							ParentWindow.ProjectController.Project.TableLayoutStore.Clear();
							ParentWindow.ProjectController.Project.TableLayoutStore = new TableLayoutStore();
						}

                        ParentWindow.ProjectController.Project.TableLayoutStore = newLayoutStore;
						RefreshItemSource();
                    }
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Exports the whole store. It returns silently, with no dialog, when the store is missing
        /// or empty. The suggested file name is the project name followed by "_TabLayoutStore".
        /// Existing files are overwritten, and the success message depends on the file existing
        /// afterwards.
        /// </summary>
        private void Do_ExportLayoutStore()
        {
            try
            {
                Logging.TraceEnterMethods();

				if (ParentWindow.ProjectController.Project.TableLayoutStore == null || ParentWindow.ProjectController.Project.TableLayoutStore.Count == 0)
				{
					return;
				}

				var file2save = ApplicationLogic.Helper.CloneFactory<TableLayoutStore>.GetXML(ParentWindow.ProjectController.Project.TableLayoutStore);

				string layoutFile = ParentWindow.ShowSaveFileDialog(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_TableLayoutStore,
                                                                    ".oalys",
                                                                    ParentWindow.ProjectController.Project.ProjectName + "_TabLayoutStore");

                if (String.IsNullOrWhiteSpace(layoutFile) == false)
                {
                    using (var file = new System.IO.StreamWriter(layoutFile, false))
                    {
                        file.Write(file2save);
                    }

                    if (System.IO.File.Exists(layoutFile) == true)
                    {
                        ParentWindow.DisplayInfoMessage(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Informations.T1_TableLayoutStoreSaveSuccess, layoutFile));
                    }
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

		/// <summary>
		/// Empties the store after a confirmation that shows the current container count. After
		/// clearing, this tree is rebuilt, the project tree's layout indicators are updated and
		/// results are refreshed. An info message then confirms the clear. It does nothing when the
		/// store is missing or already empty.
		/// </summary>
		private void Do_ClearLayoutStore()
		{
            try
            {
                Logging.TraceEnterMethods();

				if (ParentWindow.ProjectController.Project.TableLayoutStore == null || ParentWindow.ProjectController.Project.TableLayoutStore.Count == 0)
				{
					return;
				}
				
				var userRes = ParentWindow.DisplayYesNoMessage(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T1_ClearTableLayoutStoreQuestion, ParentWindow.ProjectController.Project.TableLayoutStore.Count));

				if (userRes == true)
				{
                    ParentWindow.ProjectController.Project.TableLayoutStore.Clear();
					RefreshItemSource();
					ParentWindow.ProjectController.TreeView.UpdateLayoutIndicators();
					ParentWindow.ProjectController.UpdateResults(true);

                    ParentWindow.DisplayInfoMessage(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Informations.T_TableLayoutStoreCleared);
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Adds an imported container under a name not yet in the store. The suffix is always built
        /// from the original name, starting at 2. Example: with "Sales" and "Sales(2)" present, the
        /// tries are "Sales", then "Sales(2)", then "Sales(3)", which is used. The passed container
        /// itself is renamed. The tree is refreshed only when AddTableLayoutContainer returns true.
        /// </summary>
        private void Do_InsertLayoutContainer(TableLayoutStorageContainer layCont)
        {
            try
            {
                Logging.TraceEnterMethods();

                if (layCont != null)
				{
					string freeName = layCont.Name;

					// Starts at 1 and is incremented before the first suffix is built, so the
					// first numbered name is "(2)". The unsuffixed name counts as the first copy.
					int c = 1;
					while (ParentWindow.ProjectController.Project.TableLayoutStore.ContainerExists(freeName))
					{
						c++;
						freeName = String.Format("{0}({1})", layCont.Name, c);
					}

					layCont.Name = freeName;

					bool bRes = ParentWindow.ProjectController.Project.TableLayoutStore.AddTableLayoutContainer(layCont, false);

					if (bRes == true)
					{
						RefreshItemSource();
					}
				}

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Adds a renamed clone of a container. It uses the same free-name search as
        /// Do_InsertLayoutContainer, starting from the source's name. When the source is in the
        /// store under that name, the first candidate tried after it is "Name(2)". Only the clone
        /// is renamed and added, so the source container stays unchanged. The tree is refreshed
        /// only when the add returns true.
        /// </summary>
        private void Do_DuplicateLayoutContainer(TableLayoutStorageContainer layCont)
        {
            try
            {
                Logging.TraceEnterMethods();

                if (layCont != null)
				{
                    string freeName = layCont.Name;

					int c = 1;
					while (ParentWindow.ProjectController.Project.TableLayoutStore.ContainerExists(freeName))
					{
						c++;
						freeName = String.Format("{0}({1})", layCont.Name, c);
					}

					// Cloned after the name search. The clone's name is then overwritten with the
					// free name.
					var layContClone = ApplicationLogic.Helper.CloneFactory<TableLayoutStorageContainer>.GetClone(layCont);
					layContClone.Name = freeName;

					bool bRes = ParentWindow.ProjectController.Project.TableLayoutStore.AddTableLayoutContainer(layContClone, false);

					if (bRes == true)
					{
						RefreshItemSource();
					}
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Removes a container by name after confirmation. If the store reports failure, an error
        /// message is shown and nothing is refreshed. On success, the view registered on the
        /// project controller is rebuilt, the layout indicators in the project tree are updated and
        /// the results are refreshed.
        /// </summary>
        private void Do_RemoveLayoutContainer(TableLayoutStorageContainer layCont)
        {
            try
            {
                Logging.TraceEnterMethods();

                if (layCont != null)
                {
                    bool userRes = ParentWindow.DisplayYesNoMessage(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T1_RemoveTableLayoutContainerQuestion, layCont.Name));

					if (userRes == true)
					{
						if (ParentWindow.ProjectController.Project.TableLayoutStore.RemoveTableLayoutContainer(layCont.Name) == false)
						{
							ParentWindow.DisplayErrorMessage(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T_TableLayoutContainerRemoveError);
						}
						else
						{
							ParentWindow.ProjectController.TableLayoutStoreView.RefreshItemSource();
							ParentWindow.ProjectController.TreeView.UpdateLayoutIndicators();
							ParentWindow.ProjectController.UpdateResults(true);
						}
					}
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        /// <summary>
        /// Renames or re-describes a container through a dialog prefilled with its current name and
        /// description. Results are read as index 0 for the name and index 1 for the description,
        /// and an empty name is ignored. On success, the tree, the layout indicators and the
        /// results are refreshed, and an info message is shown.
        /// </summary>
        private void Do_EditLayoutContainer(TableLayoutStorageContainer layCont)
		{
            try
            {
                Logging.TraceEnterMethods();

                if (layCont != null)
				{
                    // Captured before the dialog because layCont.Name is overwritten with the new
                    // name before the store entry is removed, and the removal needs the old key.
                    string oldName = layCont.Name;

                    EditTableLayoutContainerNameDialog dlg = new EditTableLayoutContainerNameDialog(ParentWindow, layCont.Name, layCont.Description, true);

                    if (dlg.ShowDialog() == true)
                    {
                        string[] dlgresults = dlg.GetResults();

                        if (String.IsNullOrEmpty(dlgresults[0]) == false)
                        {
                            layCont.Name = dlgresults[0];
                            layCont.Description = dlgresults[1];

							// Only a changed name removes the old entry. In both cases the
							// container is then added back with true as the second argument.
							if (String.Equals(layCont.Name, oldName) == false)
							{
								ParentWindow.ProjectController.Project.TableLayoutStore.RemoveTableLayoutContainer(oldName);
                            }

                            bool bRes = ParentWindow.ProjectController.Project.TableLayoutStore.AddTableLayoutContainer(layCont, true);

							if (bRes == true)
							{
                                ParentWindow.ProjectController.TableLayoutStoreView.RefreshItemSource();
                                ParentWindow.DisplayInfoMessage(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Informations.T1_TableLayoutSaveSuccess, layCont.Name));
                                ParentWindow.ProjectController.TreeView.UpdateLayoutIndicators();
                                ParentWindow.ProjectController.UpdateResults(true);
                            }
                        }
                    }
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
		}

		/// <summary>
		/// Double-click opens the edit dialog for a container row. Column rows and empty space do
		/// nothing.
		/// </summary>
		private void tlvLayoutStore_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
            try
            {
                Logging.TraceEnterMethods();

                var layoutItem = tlcLayoutStore.CurrentItem as TableLayoutStorageContainerNodeHandler;

				if (layoutItem != null)
				{
					Do_EditLayoutContainer(layoutItem.Item as TableLayoutStorageContainer);
				}

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

		/// <summary>
		/// Decides whether a drag may start, using the grid's record drag data read by its format
		/// name. Only the first dragged record is checked. A container allows Copy, and a column or
		/// unknown record allows nothing. The event is marked handled here.
		/// </summary>
		private void tvlLayoutStore_StartRecordDrag(object sender, DevExpress.Xpf.Core.StartRecordDragEventArgs e)
		{
            try
            {
                Logging.TraceEnterMethods();

                var dragData = e.Data.GetData("DevExpress.Xpf.Core.RecordDragDropData") as RecordDragDropData;
				// With no drag data or a record that is not a node handler, dragItem is null, and
				// the drag is refused below.
				var dragItem = dragData?.Records[0] as TableLayoutStorageBaseNodeHandler;

				if (dragItem == null)
				{
					e.AllowedEffects = DragDropEffects.None;
					return;
				}

                if (dragItem is TableLayoutStorageContainerNodeHandler)
                {
                    e.AllowedEffects = DragDropEffects.Copy;
                }
                else
                {
                    e.AllowedEffects = DragDropEffects.None;
                }

                e.Handled = true;

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

		/// <summary>
		/// Marks the finished drag-and-drop as handled and does nothing else, so this handler makes
		/// no change to the store or the tree.
		/// </summary>
		private void tvlLayoutStore_CompleteRecordDragDrop(object sender, DevExpress.Xpf.Core.CompleteRecordDragDropEventArgs e)
		{
            try
            {
                Logging.TraceEnterMethods();

				e.Handled = true;

                Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }
    }
}
