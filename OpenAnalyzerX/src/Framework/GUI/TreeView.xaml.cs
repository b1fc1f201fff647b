/*
 * Code-behind for a tree-list control that shows a project's node handlers and acts on them. Long
 * operations run as tasks inside a modal TaskDialog and then refresh files, results and the
 * parameter tree: freezing or unfreezing an app, and resetting a branch. Highlight markers
 * (source, target, running and focus) are stored on the Project, and cells are redrawn by raising
 * property changes on the affected nodes. New app nodes get parameter assignments from the
 * parent's table result, the app history or default values. Expansion is read from and written to
 * the DevExpress tree rows, and calls from other threads go through the Dispatcher.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Application = ApplicationLogic.Application;
using ApplicationLogic.Tree;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Exceptions;
using ApplicationLogic;
using ApplicationLogic.Tasks;
using System.Windows.Threading;
using System;
using System.Windows.Controls.Ribbon;
using DevExpress.Xpf.Bars;
using NordaRa;
using auditAnalyzer.Data;
using Framework.GUI.Dialogs;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using auditAnalyzer;

namespace Framework.GUI {
    /// <summary>
    /// Interaction logic for TreeView.xaml
    /// </summary>
    public partial class TreeView : UserControl {
        /// <summary>
        /// Freezes the app when isFrozen is false and unfreezes it when true. The work runs in a
        /// modal TaskDialog. After a freeze, any collected job exceptions trigger an error message,
        /// undo the freeze and show the exception texts. Job exceptions are then cleared and the
        /// file sizes and parameter tree are refreshed. Any exception is shown through
        /// ParentWindow.DisplayException.
        /// </summary>
        private void ToggleFreezeApp (AppNodeHandler handler, bool isFrozen) {
            try {
                Logging.TraceEnterMethods ();
                // The task cannot be cancelled, so the dialog waits until the freeze or unfreeze
                // action has finished.
                NonCancelableTask task = new NonCancelableTask ();
                if (isFrozen) {
                    task.Action = new Action (() => {
                        handler.UnFreezeApp ();
                    });
                } else {
                    task.Action = new Action (() => {
                        // The lambda captures the task itself, so FreezeApp receives the running
                        // task object.
                        handler.FreezeApp (task);
                    });
                }
                UpdateFileSizes ();
                // The third argument is the step count. It is 1 here because a single app is
                // handled, while ResetAll passes the branch's node count in this position.
                TaskDialog taskDialog = new TaskDialog (task, Application.LanguageHandler.AllText.Labels.T_FreezeApp, 1, ParentWindow);
                taskDialog.ShowDialog ();
                // Only a freeze (isFrozen false) is checked for job exceptions. If there are any,
                // the app is unfrozen again right after the error message.
                if (!isFrozen && Project.ResultRestore.JobExceptions.Count > 0) {
                    ParentWindow.DisplayErrorMessage (string.Format (Application.LanguageHandler.AllText.Messages.Errors.T1_FreezeAppExceptions, handler.DisplayName), null);
                    handler.UnFreezeApp ();
                    try {
                        List<string> messages = new List<string> ();
                        foreach (string key in Project.ResultRestore.JobExceptions.Keys) {
                            // An entry is skipped when its key is blank, its value is null, or it
                            // carries no exception in Item2. Each kept entry adds five lines: key,
                            // marker, exception text, marker and a blank line. For example, two
                            // entries give ten lines.
                            if (String.IsNullOrWhiteSpace (key)) continue;
                            if (Project.ResultRestore.JobExceptions [key] == null) continue;
                            if (Project.ResultRestore.JobExceptions [key].Item2 == null) continue;
                            messages.Add (key + ":");
                            messages.Add ("---- Exception ----");
                            messages.Add (Project.ResultRestore.JobExceptions [key].Item2.ToString ());
                            messages.Add ("---- Exception ----");
                            messages.Add (String.Empty);
                        }
                        if (messages.Count > 0) {
                            // Each insert goes to index 0, so the title is inserted last to end up
                            // first, followed by two blank lines. Ten entry lines become thirteen.
                            messages.Insert (0, String.Empty);
                            messages.Insert (0, String.Empty);
                            messages.Insert (0, string.Format (Application.LanguageHandler.AllText.Labels.T1_FreezeAppExceptionsCollected, handler.DisplayName));
                            // The lines are joined with CRLF and trimmed, which drops the blank
                            // line after the last entry.
                            TextDialog td = new TextDialog (String.Join ("\r\n", messages).Trim (), ParentWindow, string.Format (Application.LanguageHandler.AllText.Labels.T1_FreezeAppExceptionsDialogTitle, handler.DisplayName), "delete_button_error", ParentWindow);
                            td.ShowDialog ();
                        }
                    } catch { }
                }
                // Cleared on every path that gets here, so the next freeze starts with an empty
                // exception set.
                Project.ResultRestore.ClearJobExceptions ();
                UpdateFileSizes ();
                ParentWindow.ProjectController.ParamInfo.UpdateTree ();
                Logging.TraceLeaveMethods ();
            } catch (Exception e) {
                ParentWindow.DisplayException(e, null);
                return;
            }
        }

        /// <summary>
        /// Scrollt ans Element
        /// </summary>
        /// <param name="handler"></param>
        public void SelectItem (BaseNodeHandler handler) {
            // Off the UI thread, the assignment is run synchronously through the Dispatcher.
            // Passing null clears the current item, which callers use before reselecting a node to
            // force a change.
            if (Dispatcher.CheckAccess () == false) {
                treeListControl.Dispatcher.Invoke (DispatcherPriority.Normal, new System.Action (delegate {
                    treeListControl.CurrentItem = handler;
                }));
            } else {
                treeListControl.CurrentItem = handler;
            }
        }

        /// <summary>
        /// Marks only a source node; any existing target marker is cleared because null is passed
        /// as the target.
        /// </summary>
        public void MarkHighlight(BaseNodeHandler node, string reason = null) {
            MarkHighlight(node, reason, null, null);
        }

        /// <summary>
        /// Markiert den Source-Node und optional einen Ziel-Node, aktualisiert die betroffenen Zellen
        /// und blendet die Highlight-Spalte passend ein oder aus.
        /// </summary>
        public void MarkHighlight(BaseNodeHandler source, string sourceReason, BaseNodeHandler target, string targetReason) {
            // Without a project nothing changes. The old source and target are read before being
            // overwritten so their cells can be repainted neutral. A null source or target clears
            // that marker.
            var project = Project;
            if (project == null) return;
            
            // Alte Hervorhebung löschen
            var oldSource = project.Highlight?.Node;
            var oldTarget = project.HighlightTarget?.Node;
            project.Highlight = source == null ? null : new NodeHighlight(source, sourceReason, NodeHighlightKind.Highlight);
            project.HighlightTarget = target == null ? null : new NodeHighlight(target, targetReason, NodeHighlightKind.Highlight);

            // Zelle des alten Nodes refreshen - damit der Hintergrund wieder neutral wird
            RefreshHighlightCell(oldSource);
            RefreshHighlightCell(oldTarget);

            RefreshHighlightCell(source);
            RefreshHighlightCell(target);
            // The focus node's cell is repainted too, since its highlight properties are raised
            // together with the others.
            RefreshHighlightCell(project.FocusHighlight?.Node);
            UpdateHighlightColumnVisibility();

            // Scrolls to the target when one is given, otherwise to the source. If both are null,
            // TryBringIntoView returns false and nothing moves.
            TryBringIntoView(target ?? source);
        }

        /// <summary>
        /// Blendet die Highlight-Spalte ein, sobald eine Highlight-, Ziel- oder Fokus-Markierung vorhanden ist.
        /// </summary>
        private void UpdateHighlightColumnVisibility() {
            var project = Project;
            // With a null project all three checks are false, so the column is hidden.
            tlcHighlight.Visible = project?.Highlight != null || project?.HighlightTarget != null || project?.FocusHighlight != null;
        }

        /// <summary>
        /// Markiert den gerade laufenden Knoten bzw. seinen sichtbaren Carrier.
        /// </summary>
        public void MarkRunningNode(BaseNodeHandler node) {
            // Shows the running marker on the node's visible carrier, so a node inside a collapsed
            // branch still shows it on the collapsed ancestor. Any target marker is dropped. The
            // view jumps to the node only on the first running mark. Exceptions are swallowed so a
            // failing mark does not interrupt the caller.
            var project = Project;
            if (project == null) {
                UpdateHighlightColumnVisibility();
                return;
            }
            try {
                // A null node gives a null carrier and therefore clears the running highlight
                // further down.
                var carrier = node == null ? null : FindVisibleCarrier(node);
                var oldSource = project.Highlight?.Node;
                var oldTarget = project.HighlightTarget?.Node;
                var wasRunSource = project.Highlight?.Kind == NodeHighlightKind.HighlightRunning;
                // The reason text tells apart a node marked directly from a collapsed branch
                // marked in its place.
                var reason = carrier == null ? null : _RunningHighlightReason(carrier, node);
                // This skips the call when nothing would change: same carrier, already running,
                // same reason and no target. A null node never matches, so a clearing call always
                // proceeds.
                if (node != null && ReferenceEquals(oldSource, carrier) 
                    && project.Highlight?.Kind == NodeHighlightKind.HighlightRunning 
                    && string.Equals(project.Highlight?.Reason, reason, StringComparison.Ordinal)
                    && oldTarget == null) {
					// Wiederholter Tick auf denselben Knoten: nichts zu aktualisieren.
					return;
				}
				// Beim ersten Markieren eines laufenden Knotens einmalig zum Knoten springen.
				if (!wasRunSource && carrier is ExecutableNodeHandler sr) {
					// The jump prefers ShowExpParameterPath when the node has a non-blank
					// ExpParameterPath. Otherwise it expands the ancestors and scrolls.
					var expPath = sr.ExpParameterPath;
					if (!string.IsNullOrWhiteSpace (expPath)) {
						var pc = ParentWindow?.ProjectController;
						pc?.ShowExpParameterPath (expPath);
					} else {
						TryBringIntoView (carrier);
					}
					RefreshHighlightCell(carrier);
				}
                // This replaces any highlight set by MarkHighlight, because the source slot is
                // shared and only its Kind tells the markers apart.
                project.Highlight = carrier == null ? null : new NodeHighlight(carrier, reason, NodeHighlightKind.HighlightRunning);
                project.HighlightTarget = null;
                // Old and new cells are repainted. RefreshHighlightCell ignores nulls, so nulls
                // need no check here.
                RefreshHighlightCell(oldSource);
                RefreshHighlightCell(oldTarget);
                RefreshHighlightCell(carrier);
                RefreshHighlightCell(project.FocusHighlight?.Node);
                UpdateHighlightColumnVisibility();
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Löst die LocalID in den App-Knoten auf und markiert ihn als laufend.
        /// </summary>
        public void MarkRunningNodeById (string localId) {
            // A blank id clears the running mark. An id that GetAppNode cannot resolve, or a
            // missing project, also ends up as MarkRunningNode(null).
            if (string.IsNullOrWhiteSpace (localId)) {
                MarkRunningNode (null);
                return;
            }
            MarkRunningNode (Project?.GetAppNode (localId));
        }

        /// <summary>
        /// Setzt die Fokus-Markierung auf den sichtbaren Carrier des Knotens.
        /// </summary>
        public void MarkFocusNode (BaseNodeHandler node, string reason) {
            // Works like MarkRunningNode but uses the separate FocusHighlight slot and never
            // scrolls. Without a project it only updates column visibility. Exceptions are
            // swallowed.
            var project = Project;
            if (project == null) {
                UpdateHighlightColumnVisibility();
                return;
            }
            try {
                var carrier = node == null ? null : FindVisibleCarrier (node);
                var old = project.FocusHighlight?.Node;
                // The same carrier with the same reason needs no update. The same carrier with a
                // new reason rebuilds the marker so the tooltip changes.
                if (carrier != null && ReferenceEquals (old, carrier)) {
                    if (string.Equals (project.FocusHighlight?.Reason, reason, StringComparison.Ordinal)) return;
                }
                // Clearing when no focus marker exists does nothing, which also avoids a needless
                // visibility update.
                if (carrier == null && old == null) return;
                project.FocusHighlight = carrier == null ? null : new NodeHighlight (carrier, reason, NodeHighlightKind.HighlightFocus);
                RefreshHighlightCell (old);
                RefreshHighlightCell (carrier);
                UpdateHighlightColumnVisibility();
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Tooltip-Text: unterscheidet, ob der Knoten selbst oder ein eingeklappter Zweig darüber markiert ist.
        /// </summary>
        private static string _RunningHighlightReason (BaseNodeHandler carrier, BaseNodeHandler node) {
            // The carrier differs from the node only when FindVisibleCarrier replaced it with a
            // collapsed ancestor.
            if (!ReferenceEquals (carrier, node)) return Application.LanguageHandler.AllText.ToolTips.T_HighlightRunningBranch;
            return Application.LanguageHandler.AllText.ToolTips.T_HighlightRunningNode;
        }

        /// <summary>
        /// Liefert den obersten eingeklappten Vorfahren des Knotens, sonst den Knoten selbst.
        /// </summary>
        private BaseNodeHandler FindVisibleCarrier(BaseNodeHandler node) {
            // Walks from the row's parent up to the top. Every collapsed ancestor overwrites the
            // carrier, so the outermost one wins. For example, with A collapsed above B collapsed
            // above the node, the carrier becomes B and then A. A node without a row, or any
            // exception, yields the node itself.
            if (node == null) {
                return null;
            }
            try {
                var nodeRow = this.treeListView.GetNodeByContent(node);
                if (nodeRow == null) {
                    return node;
                }
                var carrier = node;
                // Expanded parents are passed over rather than stopping the walk, so a collapsed
                // grandparent above an expanded parent still becomes the carrier.
                for (var parent = nodeRow.ParentNode as TreeListNode; parent != null; parent = parent.ParentNode as TreeListNode) {
                    if (parent.IsExpanded) {
                        continue;
                    }
                    var ancestor = parent.Content as BaseNodeHandler;
                    if (ancestor != null) {
                        carrier = ancestor;
                    }
                }
                return carrier;
            } catch (Exception) {
                return node;
            }
        }

        /// <summary>
        /// Expandiert die Elternknoten und scrollt den Knoten ins Bild. Liefert false, wenn die Row
        /// nicht existiert.
        /// </summary>
        public bool TryBringIntoView (BaseNodeHandler node) {
            // Expands every ancestor row and then scrolls to the node. Only the view rows are
            // changed; the handlers' Expanded flags are not touched, unlike ExpandRow.
            if (node == null) return false;
            try {
                var nodeRow = this.treeListView.GetNodeByContent (node);
                if (nodeRow == null) return false;
                for (var parent = nodeRow.ParentNode as TreeListNode; parent != null; parent = parent.ParentNode as TreeListNode) {
                    parent.IsExpanded = true;
                }
                this.treeListView.ScrollIntoView (node);
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Liefert den Expanded-Zustand der Row des Knotens. Null, wenn die Row (noch) nicht existiert.
        /// </summary>
        public bool? TryGetRowExpanded (BaseNodeHandler nodeHandler) {
            // Returns true or false for an existing row. Null means no handler, no row, or a
            // failed lookup.
            if (nodeHandler == null) return null;
            try {
                var nodeRow = this.treeListView.GetNodeByContent (nodeHandler);
                return nodeRow?.IsExpanded;
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Aktualisiert die Highlight-Eigenschaften des Knotens, damit seine Zelle neu gezeichnet wird.
        /// </summary>
        private static void RefreshHighlightCell(BaseNodeHandler node) {
            // Raises change notifications for the five highlight-related properties so the bound
            // cell redraws. The strings must match the node's property names. A null node is
            // ignored, so callers can pass possibly-null old nodes directly.
            if (node == null) return;
            node.UpdateProperty("IsApprovalHighlighted");
            node.UpdateProperty("IsRunHighlighted");
            node.UpdateProperty("IsFocusHighlighted");
            node.UpdateProperty("HighlightImageKeyAndSize");
            node.UpdateProperty("HighlightTooltip");
        }

        /// <summary>
        /// Inserts the node at index, or appends it when index is negative (the default -1), and
        /// makes it the current row. Parameters without assignments are then filled, in order, from
        /// the parent's table result, the app history and the default value. For one fixed
        /// GlobalID, parameters that already have assignments get their sort settings reset.
        /// Finally the optional parameter dialog opens and the ribbon switches to "Edit".
        /// </summary>
        public void AddNodeAsChild(AppNodeHandler newNodeHandler, BaseNodeHandler parenNodeHandler, bool openParamAssignment, int index = -1) {
            Logging.TraceEnterMethods();
            
            if (index >= 0)
            {
                parenNodeHandler.AddChildAt(newNodeHandler, index);
            }
            else
            {
                parenNodeHandler.AddChild(newNodeHandler);
            }

            treeListControl.CurrentItem = newNodeHandler;

            // App-Historie ermitteln
            AppHistory appHistory = null;
            // An empty GlobalID means no history lookup, and a GlobalID missing from AppHistories
            // also leaves appHistory null.
            if (!string.IsNullOrEmpty(newNodeHandler.App.GlobalID))
            {
                appHistory = ParentWindow.Application.AppHistory.AppHistories.ContainsKey(newNodeHandler.App.GlobalID) ? ParentWindow.Application.AppHistory.AppHistories[newNodeHandler.App.GlobalID] : null;
            }

            foreach (BaseParameterSignature parameter in newNodeHandler.App.ParameterSignatures)
            {
                // Ermittlung, ob für den Parameter eine Zuweisung vorhanden ist
                if (parameter.Assignments.Count == 0)
                {
                    // Cast auf AppNodeHandler und Auswahl des ersten übereinstimmenden Spaltenwertes im Vorgänger-AppNode
                    AppNodeHandler parentAppNodeHandler = parenNodeHandler as AppNodeHandler;
                    Boolean tableInputParametersAssigned = false;
                    // Parent-derived assignments happen only when the parent is an AppNodeHandler
                    // and the parameter allows default values.
                    if (parentAppNodeHandler != null && parameter.UseDefaultValue)
                    {
                        TableReferenceResult parentTableRef = null;
                        // Only the first TableReferenceResult in the parent's results is used;
                        // break stops the scan there.
                        foreach (ApplicationLogic.DataObjects.Results.BaseResult res in parentAppNodeHandler.App.Results)
                        {
                            if (res is TableReferenceResult)
                            {
                                parentTableRef = (TableReferenceResult)res;
                                break;
                            }
                        }
                        if (parentTableRef != null)
                        {
                            // Four parameter kinds are handled here. Each assignment refers to the
                            // parent's LocalID plus the table result name. Other kinds get nothing
                            // in this step.
                            if (parameter is ColumnMappingParameterSignature)
                            {
                                //autoselect column
                                ColumnMappingParameterSignature columnMappingParam = ((ColumnMappingParameterSignature)parameter);
                                ApplicationLogic.DataObjects.ColumnMappingDataObject columnMappingDataObject = new ApplicationLogic.DataObjects.ColumnMappingDataObject(ParentWindow.ProjectController.Project, new PropertyReference(parentAppNodeHandler.LocalID, parentTableRef.Name));
                                // The column-mapping object preselects a column of the parent
                                // table before it is wrapped in a ValueAssignment.
                                columnMappingDataObject.SelectFirstMatchingColumn(columnMappingParam);
                                columnMappingParam.AddAssignment(new ValueAssignment(columnMappingDataObject, ParentWindow.ProjectController.Project));
                            }
                            else if (parameter is TableReferenceParameterSignature)
                            {
                                TableReferenceParameterSignature tableRefParameter = (TableReferenceParameterSignature)parameter;
                                // The table parameter gets a ReferenceAssignment straight to the
                                // parent property. The other kinds wrap a new data object in a
                                // ValueAssignment.
                                tableRefParameter.AddAssignment(new ReferenceAssignment(new PropertyReference(parentAppNodeHandler.LocalID, parentTableRef.Name), Project));
                            }
                            else if (parameter is ChartParameterSignature)
                            {
                                ChartParameterSignature chartParameterSignature = (ChartParameterSignature)parameter;
                                ApplicationLogic.DataObjects.ChartDataObject chart = new ApplicationLogic.DataObjects.ChartDataObject(ParentWindow.ProjectController.Project, new PropertyReference(parentAppNodeHandler.LocalID, parentTableRef.Name));
                                chartParameterSignature.AddAssignment(new ValueAssignment(chart, ParentWindow.ProjectController.Project));
                            }
                            else if (parameter is TransformationScriptParameterSignature)
                            {
                                TransformationScriptParameterSignature parameterSignature = (TransformationScriptParameterSignature)parameter; 

                                ApplicationLogic.DataObjects.TransformationScriptDataObject tsdo = new ApplicationLogic.DataObjects.TransformationScriptDataObject(ParentWindow.ProjectController.Project, new PropertyReference(parentAppNodeHandler.LocalID, parentTableRef.Name));
                                parameterSignature.AddAssignment(new ValueAssignment(tsdo, ParentWindow.ProjectController.Project));
                            }
                        }
                    }

                    tableInputParametersAssigned = false;


                    // Assignments aus der App-History zuweisen
                    if (parameter.UseAssignmentHistroy && appHistory != null && !String.IsNullOrEmpty(parameter.Name))
                    {
                        if (appHistory.ParameterHistories.ContainsKey(parameter.Name))
                        {
                            appHistory.ParameterHistories[parameter.Name].ApplyHistory(parameter, ParentWindow.ProjectController.Project);
                            tableInputParametersAssigned = true;
                        }
                    }

                    // Assignments.Count is checked again so that a parent-derived assignment also
                    // prevents the default. The default is used only when neither earlier step
                    // assigned anything.
                    if (parameter.UseDefaultValue && !tableInputParametersAssigned && parameter.Assignments.Count == 0)
                    {
                        parameter.AssignDefaultValue(ParentWindow.ProjectController.Project);
                    }
                }
                else if (string.Equals(newNodeHandler.App.GlobalID, "sortieren_a572bea0-6975-4982-b48c-9b8d372bbca7"))
                {
                    // remove sorting settings
                    if (parameter is ColumnMappingParameterSignature)
                    {
                        // For this app, every column setting in every lane of each column-mapping
                        // assignment gets its sort mode set to None. SortSettings is created where
                        // missing. Null lanes, empty lanes and null settings are skipped.
                        ColumnMappingParameterSignature columnMappingParam = (ColumnMappingParameterSignature)parameter;

                        foreach (BaseAssignment baseAssignment in columnMappingParam.Assignments)
                        {
                            if (baseAssignment.AssignedValue is ApplicationLogic.DataObjects.ColumnMappingDataObject)
                            {
                                ApplicationLogic.DataObjects.ColumnMappingDataObject columnMappingDataObject = (ApplicationLogic.DataObjects.ColumnMappingDataObject)(baseAssignment.AssignedValue);
                                if (columnMappingDataObject.ColumnLanes != null)
                                {
                                    foreach (List<ApplicationLogic.DataObjects.ColumnMappingSettings.ColumnMappingSettings> columnLane in columnMappingDataObject.ColumnLanes)
                                    {
                                        if (columnLane != null && columnLane.Count > 0)
                                        {
                                            foreach (ApplicationLogic.DataObjects.ColumnMappingSettings.ColumnMappingSettings columnMappingSettings in columnLane)
                                            {
                                                if (columnMappingSettings != null)
                                                {
                                                    if (columnMappingSettings.SortSettings == null)
                                                    {
                                                        columnMappingSettings.SortSettings = new SortSettings();
                                                    }
                                                    columnMappingSettings.SortSettings.Mode = SortSettings.SortMode.None;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Parameterzuweisung öffnen, wenn der Node Paramter besitzt und die Darstellung gewünscht ist
            if (openParamAssignment)
            {
                // The dialog opens after all automatic assignments so that it shows them.
                OpenParameterAssignmentDialog(newNodeHandler);
            }

            ParentWindow.SelectRibbonPage("Edit");

            Logging.TraceLeaveMethods();
        }

        /// <summary>
        /// Adds below the currently selected node, or below the root when nothing is selected.
        /// </summary>
        public void AddNodeAsChild(AppNodeHandler newNodeHandler, Boolean openParamAssignment = true) {
            Logging.TraceEnterMethods();
            ExecutableNodeHandler parenNodeHandler;

            parenNodeHandler = ParentWindow.ProjectController.SelectedNodeHandler;
            if (parenNodeHandler == null) {
                parenNodeHandler = RootNode;
            }

            AddNodeAsChild(newNodeHandler, parenNodeHandler, openParamAssignment);
            Logging.TraceLeaveMethods();
        }

        /// <summary>
        /// Before the node is added, the value is assigned to every parameter that accepts it for
        /// the given column type, and several parameters may each receive it. Those parameters then
        /// have assignments, so AddNodeAsChild skips its automatic filling for them.
        /// </summary>
        public void AddNodeWithAssignment(AppNodeHandler newNodeHandler, Object value, String tabelName, String columnName, Type colType, PropertyReference reference, ApplicationLogic.Project project, Boolean openParamAssignment = true) {
            Logging.TraceEnterMethods();
            ExecutableNodeHandler parenNodeHandler;
            parenNodeHandler = ParentWindow.ProjectController.SelectedNodeHandler;
            if (parenNodeHandler == null) {
                parenNodeHandler = RootNode;
            }

            foreach (BaseParameterSignature parameter in newNodeHandler.App.ParameterSignatures) {
                if (parameter.AcceptsValue(value, colType)) {
                    parameter.AssignValue(value, tabelName, columnName, colType, reference, project);
                }
            }

            AddNodeAsChild(newNodeHandler, parenNodeHandler, openParamAssignment);
            Logging.TraceLeaveMethods();
        }

        /// <summary>
        /// The root node is refused with a message. Any other node needs a Yes; a null dialog
        /// result counts as No. File sizes are refreshed whenever a node was selected, even when
        /// the deletion was refused or declined.
        /// </summary>
        public void DeleteSelectedNode() {
            Logging.TraceEnterMethods();
            ApplicationLogic.Tree.ExecutableNodeHandler nodeToDelete = this.ParentWindow.ProjectController.SelectedNodeHandler;
            if (nodeToDelete != null) {
                if (nodeToDelete is RootNodeHandler) {
                    this.ParentWindow.DisplayErrorMessage(Application.LanguageHandler.AllText.Messages.Informations.T_RootNodeCanNotBeDeleted, null);
                } else {
                    MessageBoxDialog dlg = new MessageBoxDialog(Application.LanguageHandler.AllText.Messages.Questions.T_DeleteSelectedElementYN, MessageBoxDialog.MessageBoxType.Question, MessageBoxDialog.MessageBoxButtons.YesNo, this.ParentWindow);

                    if (dlg.ShowDialog().GetValueOrDefault()) {
                        BaseNodeHandler parenNodeHandler = nodeToDelete.ParentHandler;

                        // The row index is looked up first, then the node is cleaned up and its
                        // row removed from the view.
                        int row = this.treeListControl.FindRow(nodeToDelete);
                        nodeToDelete.CleanUp();
                        this.treeListView.DeleteNode(row, true);

                        // Selecting null first makes the parent's selection register as a change
                        // even if it was already current.
                        this.SelectItem(null);
                        this.SelectItem(parenNodeHandler);

                    }
                }
                UpdateFileSizes();
            }
            Logging.TraceLeaveMethods();
        }

        /// <summary>
        /// Expands the node and, recursively, all descendants. The depth check bounds the
        /// recursion, so nodes more than 200 levels below the start stay untouched.
        /// </summary>
        public void ExpandBranch(BaseNodeHandler nodeHandler, int depth = 0) {
            if (nodeHandler == null ||
                depth > 200) return;

            ExpandRow(nodeHandler);

            if (nodeHandler.HasChildren == false)
                return;

            foreach (BaseNodeHandler child in nodeHandler.Children) {
                ExpandBranch(child, depth + 1);
            }
        }

        public void ExpandRow(BaseNodeHandler nodeHandler) {
            if (nodeHandler == null) return;
            // Both the handler's Expanded flag and the view row are set. A missing row or a failed
            // lookup leaves only the flag changed.
            nodeHandler.Expanded = true;
            try {
                TreeListNode nodeRow = this.treeListView.GetNodeByContent(nodeHandler);
                if (nodeRow != null) {
                    nodeRow.IsExpanded = true;
                }
            }
            catch {
                // ignore
            }
        }

        /// <summary>
        /// Records the hash codes of nodes whose row exists and is collapsed. Nodes without a row
        /// are not recorded. A null set is created on entry, and children of collapsed nodes are
        /// visited as well.
        /// </summary>
        private void GetNodesExpansionCollapsed(BaseNodeHandler nodeHandler, ref HashSet<int> result) {
            if(result == null) {
                result = new HashSet<int>();
            }
            
            // get state
            try {
                TreeListNode nodeRow = this.treeListView.GetNodeByContent(nodeHandler);
                if(nodeRow != null) {
                    if(nodeRow.IsExpanded == false) {
                        if (result.Contains(nodeHandler.GetHashCode()) == false) {
                            result.Add(nodeHandler.GetHashCode());
                        }
                    }
                }
            }
            catch {
                // ignore
            }

            // follow tree
            if (nodeHandler.HasChildren == false)
                return;
            foreach (BaseNodeHandler child in nodeHandler.Children) {
                GetNodesExpansionCollapsed(child, ref result);
            }
        }

        /// <summary>
        /// Collapses again every node whose hash code was recorded. Unrecorded nodes keep their
        /// current state. Matching relies on the handlers returning the same hash codes as when the
        /// set was collected.
        /// </summary>
        private void RestoreNodesExpansionCollapsed(BaseNodeHandler nodeHandler, HashSet<int> collapsed) {

            // restore expansion
            TreeListNode nodeRow;
            int hashCode = nodeHandler.GetHashCode();
            if (collapsed.Contains(hashCode)) {
                try {
                    nodeRow = this.treeListView.GetNodeByContent(nodeHandler);
                    if(nodeRow != null) {
                        nodeRow.IsExpanded = false;
                    }
                }
                catch{
                    // ignore
                }
            }

            // follow tree
            if (nodeHandler.HasChildren == false)
                return;
            foreach (BaseNodeHandler child in nodeHandler.Children) {
                RestoreNodesExpansionCollapsed(child, collapsed);
            }
        }

        /// <summary>
        /// Refreshes the node and then each child recursively, depth-first. Failures are swallowed
        /// so the refresh never throws to the caller.
        /// </summary>
        public void RefreshBranch(BaseNodeHandler handler) {
            try {
                if (handler == null)
                    return;

                FindAndRefreshNode(handler, ParentWindow.ProjectController);                

                if(handler.HasChildren == true) {
                    foreach(BaseNodeHandler child in handler.Children) {
                        this.RefreshBranch(child);
                    }
                }
            } catch {
                // ignore
            }
        }

        /// <summary>
        /// Runs a template-version check on the node (skipped when pCtrl is null) and then redraws
        /// its row. Off the UI thread, both steps are marshalled synchronously through the
        /// Dispatcher.
        /// </summary>
        public void FindAndRefreshNode(BaseNodeHandler handler, ProjectController pCtrl) {
            try {
                if (Dispatcher.CheckAccess() == false) {
                    treeListControl.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(delegate {
                        if (pCtrl != null) {
                            pCtrl.CheckTemplateVersion(handler, false);
                        }
                        int row = treeListControl.FindRow(handler);
                        treeListControl.RefreshRow(row);
                    }));
                } else {
                    if (pCtrl != null) {
                        pCtrl.CheckTemplateVersion(handler, false);
                    }
                    int row = treeListControl.FindRow(handler);
                    treeListControl.RefreshRow(row);
                }
            } catch {
                // ignore
            }
        }

        /// <summary>
        /// Records collapsed rows, builds the set of local IDs for progress, and runs the recursive
        /// reset as a cancelable task in a modal TaskDialog. Afterwards it refreshes results and
        /// the parameter tree, reselects the node, and re-collapses the rows that were collapsed
        /// before. Exceptions are shown through DisplayException.
        /// </summary>
        public void ResetAll(BaseNodeHandler nodeHandler) {
            try {
                Logging.TraceEnterMethods();

                // collect states
                HashSet<int> states = new HashSet<int> ();
                GetNodesExpansionCollapsed(nodeHandler, ref states);

                // analyze branch for a progres bar
                HashSet<string> localIDs = new HashSet<string> ();
                // The number of IDs in this set becomes the progress total passed to Do_ResetAll.
                AnalyzeBranchGetLocalIDs (nodeHandler, ref localIDs);

                // create task
                CancelableTask task = new CancelableTask();
                task.Action = new Action<CancellationToken>((token) => {
                    // The total and the start time are taken when the task starts, and the same
                    // set instance is shrunk as apps are reset.
                    Do_ResetAll (nodeHandler, task, token, localIDs.Count, DateTime.Now, ref localIDs);
                });

                // start task via dialog
                TaskDialog taskDialog = new TaskDialog(task, Application.LanguageHandler.AllText.Labels.T_ResetAll, nodeHandler.CountNodes(), ParentWindow);
                taskDialog.ShowDialog();

                // reset the parameter view
                ParentWindow.ProjectController.UpdateResults(true);
                ParentWindow.ProjectController.ParamInfo.UpdateTree();
                this.SelectItem(null);
                this.SelectItem(nodeHandler);

                ExecutableNodeHandler exh = nodeHandler as ExecutableNodeHandler;
                if(exh != null) {
                    // Clearing first makes the reassignment of the same node register as a change
                    // in the controller.
                    this.ParentWindow.ProjectController.SelectedNodeHandler = null;
                    this.ParentWindow.ProjectController.SelectedNodeHandler = exh;
                }

                // restore expansion collapsion states
                if (states.Count > 0) {
                    RestoreNodesExpansionCollapsed(nodeHandler, states);
                }

                Logging.TraceLeaveMethods();
            }
            catch (Exception e3) {
                ParentWindow.DisplayException(e3, null);
                return;
            }
        }

        /// <summary>
        /// Resets the branch in pre-order. Cancellation is checked before the node and before each
        /// child, so a cancel stops after the current node. Each app node that ResetNode reports as
        /// reset gets a status message prefixed with its hash code, and its row is refreshed.
        /// </summary>
        private void Do_ResetAll(BaseNodeHandler nodeHandler, CancelableTask task, CancellationToken token, int cntTodo, DateTime start, ref HashSet<string> appIDs) {
            if (token.IsCancellationRequested)
                return;
            if (nodeHandler is AppNodeHandler) {
                AppNodeHandler appNode = (AppNodeHandler)nodeHandler;
                if (ResetNode(appNode, false)) {
                    task.RaiseUpdateEvent($"[{nodeHandler.GetHashCode()}] " + string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_ResetNode, nodeHandler.DisplayName), true);
                    this.FindAndRefreshNode(appNode, ParentWindow.ProjectController);
                }

                // progress of app ..
                if (appIDs != null && !String.IsNullOrWhiteSpace(appNode.LocalID) && appIDs.Contains(appNode.LocalID)) {
                    appIDs.Remove(appNode.LocalID);
                    int progress = cntTodo - appIDs.Count;
                    task.RaiseProgressEvent(progress, progress, cntTodo, start);
                }
            }

            // Children of non-app nodes such as the root are visited too, so the whole branch is
            // reset.
            foreach (BaseNodeHandler child in nodeHandler.Children) {
                if (token.IsCancellationRequested)
                    return;
                Do_ResetAll(child, task, token, cntTodo, start, ref appIDs);
            }
        }
    }
}
