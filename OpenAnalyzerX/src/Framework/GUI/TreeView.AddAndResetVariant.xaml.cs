/*
 * Adds app nodes to the project tree and prefills their parameters, deletes nodes, and swaps
 * nodes' apps for newer template versions. Those versions come either from the project's
 * registered templates or from an imported .oatx package. Adding fills each empty parameter
 * signature from the parent app's table result, the stored assignment history or the signature's
 * default value, and may then open the parameter dialog. Bulk resets walk a branch inside a
 * CancelableTask shown by a TaskDialog, and FindAndRefreshNode refreshes each replaced row on the
 * dispatcher thread. Afterwards results are rebuilt, the branch root is selected again, and rows
 * that were collapsed, recorded by node hash code before the reset, are collapsed again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NordaRa;

using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;
using ApplicationLogic.Extensions.Apps;
using ApplicationLogic.Extensions.ParameterSignatures;
using ApplicationLogic.Application;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort;
using Framework.GUI.Class;
using GUIToolbox.Handles;
using NordaRa.Settings;
using ApplicationLogic.Tasks;
using GUIToolbox.Tasks;
using Framework.GUI.Dialogs;
using DevExpress.Xpf.NavBar;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using auditAnalyzer.Data;

namespace Framework.GUI
{
    /// <summary>
    /// Interaction logic for TreeView.xaml
    /// </summary>
    public partial class TreeView : UserControl
    {
        //---------------------------------------------------------------------------------------------------------
        public void AddNodeAsChild(AppNodeHandler newNodeHandler, BaseNodeHandler parenNodeHandler, bool openParamAssignment, int index = -1)
        {
            // Inserts the node under the parent at index, or appends it when index is negative,
            // and makes it the current tree row. It then seeds every parameter signature that has
            // no assignment yet. For one specific app GlobalID, signatures that are already
            // assigned instead have sorting switched off on each column mapping. Finally it may
            // open the parameter dialog, and in every case it switches the ribbon to the Edit
            // page.
            Logging.TraceEnterMethods();
            // add to tree structure
            if (index >= 0)
            {
                // Any index of zero or more is passed to AddChildAt as given, without a range
                // check here.
                parenNodeHandler.AddChildAt(newNodeHandler, index);
            }
            else
            {
                parenNodeHandler.AddChild(newNodeHandler);
            }
            // add to gui
            treeListControl.CurrentItem = newNodeHandler;

            // The history lookup is keyed by the app's GlobalID. An app without one, or with no
            // stored history, leaves appHistory null, so the history step below is skipped for
            // every signature.
            AppHistory appHistory = null;
            if (!string.IsNullOrEmpty(newNodeHandler.App.GlobalID))
            {
                appHistory = ParentWindow.Application.AppHistory.AppHistories.ContainsKey(newNodeHandler.App.GlobalID) ? ParentWindow.Application.AppHistory.AppHistories[newNodeHandler.App.GlobalID] : null;
            }

            // Auswahl ist nicht von der veröffentlichten Vorlage (newNode.App)
            foreach (BaseParameterSignature dest in newNodeHandler.App.ParameterSignatures)
            {
                // Only signatures that are still empty are seeded. Signatures that already have
                // assignments are left alone, except in the GlobalID-specific branch further down.
                if (dest.Assignments.Count == 0)
                {
                    // Prefilling from the parent happens only when the parent is itself an app
                    // node and the signature opts into default values.
                    AppNodeHandler handler = parenNodeHandler as AppNodeHandler;
                    if (handler != null && dest.UseDefaultValue)
                    {
                        TableReferenceResult tblResult = null;
                        // Takes the first TableReferenceResult in the parent's result list, and
                        // any later table results are ignored. Example: results [chart, tableA,
                        // tableB] give tableA.
                        foreach (var res in handler.App.Results)
                        {
                            TableReferenceResult tblRes = res as TableReferenceResult;
                            if (tblRes != null)
                            {
                                tblResult = tblRes;
                                break;      // direct node has priority
                            }
                        }
                        // The parent's table is wrapped according to the signature type. A column
                        // mapping gets a data object with its first matching column selected; a
                        // table reference gets a plain reference assignment; a chart gets a chart
                        // data object; a transformation script gets a script data object. Each
                        // points at the parent's LocalID and the table result's name, and any
                        // other signature type gets nothing here.
                        if (tblResult != null)
                        {
                            ColumnMappingParameterSignature colMapSig = dest as ColumnMappingParameterSignature;
                            if (colMapSig != null)
                            {
                                ColumnMappingDataObject cmdo = new ColumnMappingDataObject(ParentWindow.ProjectController.Project, new PropertyReference(handler.LocalID, tblResult.Name));
                                cmdo.SelectFirstMatchingColumn(colMapSig);
                                colMapSig.AddAssignment(new ApplicationLogic.Assignments.ValueAssignment(cmdo, ParentWindow.ProjectController.Project));
                            }
                            else
                            {
                                TableReferenceParameterSignature tblRefPsDest = dest as TableReferenceParameterSignature;
                                if (tblRefPsDest != null)
                                {
                                    tblRefPsDest.AddAssignment(new ApplicationLogic.Assignments.ReferenceAssignment(new PropertyReference(handler.LocalID, tblResult.Name), Project));
                                }
                                else
                                {
                                    ChartParameterSignature chartParamSig = dest as ChartParameterSignature;
                                    if (chartParamSig != null)
                                    {
                                        ChartDataObject chartDO = new ChartDataObject(ParentWindow.ProjectController.Project, new PropertyReference(handler.LocalID, tblResult.Name));
                                        chartParamSig.AddAssignment(new ApplicationLogic.Assignments.ValueAssignment(chartDO, ParentWindow.ProjectController.Project));
                                    }
                                    else
                                    {
                                        TransformationScriptParameterSignature trfScriptSig = dest as TransformationScriptParameterSignature;
                                        if (trfScriptSig != null)
                                        {
                                            TransformationScriptDataObject tfDO = new TransformationScriptDataObject(ParentWindow.ProjectController.Project, new PropertyReference(handler.LocalID, tblResult.Name));
                                            trfScriptSig.AddAssignment(new ApplicationLogic.Assignments.ValueAssignment(tfDO, ParentWindow.ProjectController.Project));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // History is applied even when the parent prefill above has just added an
                    // assignment. The default value is the last resort: it is used only when no
                    // history was applied and the signature is still empty.
                    bool historyApplied = false;
                    // History is looked up by signature name, so a signature without a name never
                    // takes history.
                    if (dest.UseAssignmentHistroy && appHistory != null && !string.IsNullOrEmpty(dest.Name) && appHistory.ParameterHistories.ContainsKey(dest.Name))
                    {
                        appHistory.ParameterHistories[dest.Name].ApplyHistory(dest, ParentWindow.ProjectController.Project);
                        historyApplied = true;
                    }
                    if (dest.UseDefaultValue && !historyApplied && dest.Assignments.Count == 0)
                    {
                        dest.AssignDefaultValue(ParentWindow.ProjectController.Project);
                    }
                }
                //Korrekturen
                else if (string.Equals(newNodeHandler.App.GlobalID, "sortieren_a572bea0-6975-4982-b48c-9b8d372bbca7"))
                {
                    // For this one app, column mappings that are already assigned get every
                    // column's sort mode forced to None. Null assignments, non-column-mapping
                    // values, null lane lists, null or empty lanes and null entries are skipped.
                    ColumnMappingParameterSignature sig = dest as ColumnMappingParameterSignature;
                    if (sig is not null)
                    {
                        foreach (var assignment in sig.Assignments)
                        {
                            ColumnMappingDataObject? cmdo = assignment.AssignedValue as ColumnMappingDataObject;
                            if (cmdo != null && cmdo.ColumnLanes != null)
                            {
                                foreach (var lane in cmdo.ColumnLanes)
                                {
                                    if (lane != null && lane.Count > 0)
                                    {
                                        foreach (var columnmappingSettings in lane)
                                        {
                                            if (columnmappingSettings is not null)
                                            {
                                                // An entry may have no SortSettings yet; one is
                                                // created first so that Mode can be set.
                                                if (columnmappingSettings.SortSettings is null)
                                                {
                                                    columnmappingSettings.SortSettings = new SortSettings();
                                                }
                                                columnmappingSettings.SortSettings.Mode = SortSettings.SortMode.None;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }

            // The dialog opens only after all seeding, so it sees the prefilled, history and
            // default assignments made above.
            if (openParamAssignment)
            {
                OpenParameterAssignmentDialog(newNodeHandler);
            }
            // Runs whether or not the dialog was opened.
            ParentWindow.SelectRibbonPage("Edit");
            
            Logging.TraceLeaveMethods();
        }
        //---------------------------------------------------------------------------------------------------------
        public void AddNodeAsChild(AppNodeHandler newNodeHandler, bool openParamAssignment = true)
        {
            // Adds the node under the currently selected node, or under the root when nothing is
            // selected, and appends it at the end with openParamAssignment passed through.
            Logging.TraceEnterMethods();
            ExecutableNodeHandler selectedNode = ParentWindow.ProjectController.SelectedNodeHandler;
            if (selectedNode == null)
            {
                selectedNode = RootNode;
            }
            AddNodeAsChild(newNodeHandler, selectedNode, openParamAssignment, -1);
            
            Logging.TraceLeaveMethods();
        }
        //---------------------------------------------------------------------------------------------------------
        public void AddNodeWithAssignment(AppNodeHandler newNodeHandler, object value, string tabelName, string columnName, Type colType, PropertyReference reference, Project project, bool openParamAssignment = true)
        {
            // Same target choice as the overload above: the selected node, or the root when
            // nothing is selected.
            Logging.TraceEnterMethods();
            ExecutableNodeHandler selectedNode = ParentWindow.ProjectController.SelectedNodeHandler;
            if (selectedNode == null)
            {
                selectedNode = RootNode;
            }
            foreach (BaseParameterSignature sig in newNodeHandler.App.ParameterSignatures)
            {
                // The value is offered to every parameter signature of the new app, and each
                // signature that accepts the value and column type gets it, so several signatures
                // can receive the same value. Those signatures are then no longer empty, so
                // AddNodeAsChild skips them when seeding.
                if (sig.AcceptsValue(value, colType))
                {
                    sig.AssignValue(value, tabelName, columnName, colType, reference, project);
                }
            }
            // Assignment happens before the node is attached, so the seeding loop inside
            // AddNodeAsChild already sees these assignments.
            AddNodeAsChild(newNodeHandler, selectedNode, openParamAssignment, -1);
            Logging.TraceLeaveMethods();
        }
        //---------------------------------------------------------------------------------------------------------
        public void DeleteSelectedNode()
        {
            // Deletes the selected node after a yes/no confirmation. The root node cannot be
            // deleted and produces an error message instead, and with nothing selected nothing
            // happens.
            Logging.TraceEnterMethods();

            ExecutableNodeHandler handler = ParentWindow.ProjectController.SelectedNodeHandler;

            if (handler is not null)
            {
                if (handler is RootNodeHandler)
                {
                    ParentWindow.DisplayErrorMessage(LanguageHandler.AllText.Messages.Informations.T_RootNodeCanNotBeDeleted);
                }
                else
                {
                    MessageBoxDialog dialog = new MessageBoxDialog(LanguageHandler.AllText.Messages.Questions.T_DeleteSelectedElementYN, MessageBoxDialog.MessageBoxType.Question, MessageBoxDialog.MessageBoxButtons.YesNo, ParentWindow);
                    if (dialog.ShowDialog() == true)
                    {
                        // The parent is captured before cleanup so that it can be selected once
                        // the node is gone.
                        BaseNodeHandler parent = handler.ParentHandler;

                        // remove visually
                        int handlerRowIndex = treeListControl.FindRow(handler);
                        // The row index is looked up before CleanUp runs, and that index is then
                        // used to remove the row from the DevExpress view with the focused row
                        // updated.
                        handler.CleanUp();
                        treeListView.DeleteNode(handlerRowIndex, updateFocusedRow: true);

                        // update selection
                        SelectItem(null);
                        // Clearing the selection first means the parent is selected from an empty
                        // selection rather than repeated as the current item.
                        SelectItem(parent);
                    }
                }
                // File sizes are refreshed whenever a node was selected, including after a
                // declined confirmation or the root-node error.
                UpdateFileSizes();
            }
            Logging.TraceLeaveMethods();
        }
        //---------------------------------------------------------------------------------------------------------
        private void GetNodesExpansionCollapsed(BaseNodeHandler nodeHandler, ref HashSet<int> result)
        {
            // Walks the branch depth-first and records the hash code of each node whose tree row
            // exists and is collapsed. A null set is replaced by a new one. A row that is not
            // found, or a lookup that throws, is skipped, but the walk still continues into that
            // node's children.
            if (result is null)
            {
                result = new HashSet<int>();
            }
            try
            {
                DevExpress.Xpf.Grid.TreeListNode n = treeListView.GetNodeByContent(nodeHandler);
                if (n is not null)
                {
                    if (n.IsExpanded == false)
                    {
                        result.Add(nodeHandler.GetHashCode());
                    }
                }
            }
            catch { }
            if (nodeHandler.HasChildren)
            {
                foreach (BaseNodeHandler child in nodeHandler.Children)
                {
                    GetNodesExpansionCollapsed(child, ref result);
                }
            }
        }
        //---------------------------------------------------------------------------------------------------------
        private void RestoreNodesExpansionCollapsed(BaseNodeHandler nodeHandler, HashSet<int> collapsed)
        {
            // Mirror of the collection walk: any node whose hash code was recorded has its row
            // collapsed again. Nodes that were not recorded keep whatever state they have, and the
            // walk descends into all children either way.
            int hash = nodeHandler.GetHashCode();
            if (collapsed.Contains(hash))
            {
                try
                {
                    DevExpress.Xpf.Grid.TreeListNode n = treeListView.GetNodeByContent(nodeHandler);
                    if (n is not null)
                    {
                        n.IsExpanded = false;
                    }
                }
                catch { }
            }
            if (nodeHandler.HasChildren)
            {
                foreach (BaseNodeHandler child in nodeHandler.Children)
                {
                    RestoreNodesExpansionCollapsed(child, collapsed);
                }
            }
        }
        //---------------------------------------------------------------------------------------------------------
        public void RefreshBranch(BaseNodeHandler handler)
        {
            // Refreshes the handler's row first, then every descendant's row, parents before
            // children. A null handler returns at once. An exception at one level ends that
            // level's remaining children without being reported.
            try
            {
                if (handler is null)
                {
                    return;
                }
                FindAndRefreshNode(handler, ParentWindow.ProjectController);
                if (handler.HasChildren)
                {
                    foreach (BaseNodeHandler child in handler.Children)
                    {
                        RefreshBranch(child);
                    }
                }
            }
            catch { }
        }
        //---------------------------------------------------------------------------------------------------------
        public void FindAndRefreshNode(BaseNodeHandler handler, ProjectController? pCtrl)
        {
            try
            {
                // Tree rows are touched only on the control's dispatcher thread. Callers on
                // another thread are marshalled over with Dispatcher.Invoke, which waits for the
                // delegate to finish.
                if (treeListControl.Dispatcher.CheckAccess())
                {
                    if (pCtrl is not null)
                    {
                        // A null controller skips only the template version check; the row is
                        // refreshed either way.
                        pCtrl.CheckTemplateVersion(handler);
                    }
                    int rowIndex = treeListControl.FindRow(handler);
                    treeListControl.RefreshRow(rowIndex);
                }
                else
                {
                    treeListControl.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (pCtrl is not null)
                        {
                            pCtrl.CheckTemplateVersion(handler);
                        }
                        int rowIndex = treeListControl.FindRow(handler);
                        treeListControl.RefreshRow(rowIndex);
                    }));
                }
            }
            catch { }
        }
        //---------------------------------------------------------------------------------------------------------
        public void ResetAll(BaseNodeHandler nodeHandler)
        {
            // Replaces every app node in the branch whose registered template is newer. This runs
            // inside a cancellable task with a progress dialog. Afterwards it rebuilds results and
            // the parameter info tree, selects the branch root again and restores collapsed rows.
            // Any exception on this path is displayed instead of propagating.
            try
            {
                Logging.TraceEnterMethods();

                HashSet<int> collapsed = new HashSet<int>();
                // Collapsed rows are captured before any node is replaced, so they can be
                // collapsed again after the rows were refreshed.
                GetNodesExpansionCollapsed(nodeHandler, ref collapsed);

                HashSet<string> appIDs = new HashSet<string>();
                // The set of LocalIDs drives progress: its starting count is the total, and
                // Do_ResetAll removes each ID as it reaches the node. Example: 5 distinct IDs with
                // 3 still left give done = 5 - 3 = 2.
                AnalyzeBranchGetLocalIDs(nodeHandler, ref appIDs);
                CancelableTask task = new CancelableTask();
                // The lambda captures appIDs and passes it by ref, so the removals land in the set
                // created here. DateTime.Now is read when the action runs, not when it is built.
                task.Action = (_token) => { Do_ResetAll(nodeHandler, task, _token, appIDs.Count, DateTime.Now, ref appIDs); };

                // The dialog is given the branch's total node count, while the progress events
                // report against the number of distinct LocalIDs.
                TaskDialog dialog = new TaskDialog(task, LanguageHandler.AllText.Labels.T_ResetAll, nodeHandler.CountNodes(), ParentWindow);
                dialog.ShowDialog();

                // Results and the parameter tree are rebuilt once for the whole branch;
                // Do_ResetAll calls ResetNode with updateResults false so this is not repeated for
                // each node.
                ParentWindow.ProjectController.UpdateResults();
                ParentWindow.ProjectController.ParamInfo.UpdateTree();

                // update selection
                SelectItem(null);
                SelectItem(nodeHandler);

                // update selection
                ExecutableNodeHandler nodeHandlerExec = nodeHandler as ExecutableNodeHandler;
                if (nodeHandlerExec != null)
                {
                    // Setting null first and then the node gives the controller a selection change
                    // even if this node was already selected.
                    ParentWindow.ProjectController.SelectedNodeHandler = null;
                    ParentWindow.ProjectController.SelectedNodeHandler = nodeHandlerExec;
                }

                // restore collapsed
                if (collapsed.Count > 0)
                {
                    RestoreNodesExpansionCollapsed(nodeHandler, collapsed);
                }
                Logging.TraceLeaveMethods();
            }
            catch (Exception e)
            {
                ParentWindow.DisplayException(e);
            }
        }
        //---------------------------------------------------------------------------------------------------------
        private void Do_ResetAll(BaseNodeHandler nodeHandler, CancelableTask task, CancellationToken token, int cntTodo, DateTime start, ref HashSet<string> appIDs)
        {
            // Depth-first walk that checks for cancellation on entry and before each child, so a
            // cancel stops at the next node boundary. Nodes already replaced stay replaced.
            if (token.IsCancellationRequested)
            {
                return;
            }
            if (nodeHandler is AppNodeHandler)
            {
                AppNodeHandler appNodeHandler = nodeHandler as AppNodeHandler;
                if (appNodeHandler is not null)
                {
                    // ResetNode returns true only when the app was actually swapped, and only then
                    // is a status line raised and the row refreshed. Each status line is prefixed
                    // with the node's hash code in brackets.
                    if (ResetNode(appNodeHandler, false))
                    {
                        task.RaiseUpdateEvent(string.Format("[{0}] ", nodeHandler.GetHashCode()) + string.Format(LanguageHandler.AllText.Messages.Informations.T1_ResetNode, nodeHandler.DisplayName));
                        FindAndRefreshNode(appNodeHandler, ParentWindow.ProjectController);
                    }
                    // Progress advances once per distinct LocalID, whether or not the node was
                    // replaced. The first node with a given ID removes it; later nodes sharing
                    // that ID find it gone and raise no progress. Nodes with a blank LocalID never
                    // count.
                    if (appIDs is not null && !string.IsNullOrWhiteSpace(appNodeHandler.LocalID) && appIDs.Contains(appNodeHandler.LocalID))
                    {
                        appIDs.Remove(appNodeHandler.LocalID);
                        int done = cntTodo - appIDs.Count;
                        task.RaiseProgressEvent(done, done, cntTodo, start);
                    }
                }
            }
            foreach (BaseNodeHandler node in nodeHandler.Children)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                Do_ResetAll(node, task, token, cntTodo, start, ref appIDs);
            }
        }
        //---------------------------------------------------------------------------------------------------------
        private void Do_ResetAllByFile(List<AppNodeHandler> resetNodes, BaseApp template, CancelableTask task, CancellationToken token, ref List<Exception> exList, bool checkVersion = true)
        {
            // Replaces each candidate node's app with the imported template one node after
            // another, checking for cancellation before each. A failure for one node is added to
            // exList and the loop moves on, so all failures can be reported together afterwards.
            if (token.IsCancellationRequested)
            {
                return;
            }
            // A null list is replaced by a new one, so the caller always gets a list back through
            // the ref parameter.
            if (exList is null)
            {
                exList = new List<Exception>();
            }
            DateTime start = DateTime.Now;
            int done = 0;
            foreach (AppNodeHandler node in resetNodes)
            {
                try
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    // The status line is raised before the attempt, so it also appears for nodes
                    // that then fail.
                    task.RaiseUpdateEvent(string.Format("[{0}] ", node.GetHashCode()) + string.Format(LanguageHandler.AllText.Messages.Informations.T1_ResetNode, node.DisplayName));
                    if (Do_ResetNodeByFile(node, template, checkVersion))
                    {
                        FindAndRefreshNode(node, ParentWindow.ProjectController);
                    }
                    // done counts only nodes that didn't throw. With 4 nodes and one failure,
                    // progress ends at 3 of 4.
                    done++;
                    task.RaiseProgressEvent(done, done, resetNodes.Count, start);
                }
                catch (Exception ex)
                {
                    exList.Add(ex);
                }
            }
        }
        //---------------------------------------------------------------------------------------------------------
        private void GetAllChildAppNodesByGlobalID(BaseNodeHandler nodeHandler, string globalID, ref List<AppNodeHandler> result)
        {
            // Collects the node itself and every descendant app node whose app GlobalID equals the
            // given ID. Only the search ID is trimmed, not the nodes' IDs, and the comparison is
            // ordinal and case-sensitive. A null node or a blank ID adds nothing.
            if (nodeHandler is null ||
                string.IsNullOrWhiteSpace(globalID))
            {
                return;
            }
            globalID = globalID.Trim();

            if (result is null)
            {
                result = new List<AppNodeHandler>();
            }
            AppNodeHandler appNodeHandler = nodeHandler as AppNodeHandler;
            if (appNodeHandler is not null &&
                appNodeHandler.App.GlobalID.Equals(globalID))
            {
                result.Add(appNodeHandler);
            }
            if (nodeHandler.Children is null ||
                nodeHandler.Children.Count == 0)
            {
                return;
            }
            foreach (BaseNodeHandler child in nodeHandler.Children)
            {
                GetAllChildAppNodesByGlobalID(child, globalID, ref result);
            }
        }
        //---------------------------------------------------------------------------------------------------------
        private void FilterUpdateCandidateNodeList(ref List<AppNodeHandler> appNodes, BaseApp app, bool checkVersion = true)
        {
            // Narrows the list to nodes with the template's GlobalID and a strictly lower version.
            // With checkVersion false, or any empty or missing input, the list is left unchanged.
            // Example: a template at 1.2.0 keeps a node at 1.1.5 but drops nodes at 1.2.0 or 1.3.
            if (!checkVersion ||
                appNodes is null ||
                appNodes.Count == 0 ||
                app is null ||
                string.IsNullOrWhiteSpace(app.GlobalID))
            {
                return;
            }
            List<AppNodeHandler> result = new List<AppNodeHandler>();
            foreach (AppNodeHandler node in appNodes)
            {
                if (string.Equals(app.GlobalID, node.App.GlobalID))
                {
                    // Versions are parsed with System.Version, so a string that doesn't parse
                    // throws out of this method into the caller's handler. A missing component
                    // compares lower than zero, so 1.2.0 counts as newer than 1.2.
                    System.Version verExisting = new System.Version(node.App.VersionString);
                    if ((new System.Version(app.VersionString)) > verExisting)
                    {
                        result.Add(node);
                    }
                }
            }
            // The ref parameter is pointed at a new list, and the caller's original list object is
            // not modified.
            appNodes = result;
        }
        //---------------------------------------------------------------------------------------------------------
        public void ResetAllByFile(BaseNodeHandler nodeHandler, bool checkVersion = true)
        {
            // Lets the user pick a .oatx package and imports its template. Every app node in the
            // branch with the same GlobalID is then replaced inside a cancellable task, only the
            // older ones unless checkVersion is false. Failures for individual nodes are gathered
            // and raised afterwards as a single exception, which this method's own catch displays.
            try
            {
                // get update template package
                Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
                fileDialog.Filter = "OA App|*.oatx";

                if (fileDialog.ShowDialog() == true)
                {
                    var res = ParentWindow.ProjectController.ImportTemplate(fileDialog.FileName, false, false, false);
                    BaseApp template = res.Item2;
                    // When the import yields no template, the method ends without a message.
                    if (template is not null)
                    {
                        // base node has to be non empty
                        if (string.IsNullOrWhiteSpace(template.GlobalID))
                        {
                            // Checked once here, so a package without a GlobalID fails before any
                            // node is searched or touched.
                            throw new ApplicationLogic.Exceptions.OAException(string.Format(LanguageHandler.AllText.Messages.Errors.T1_AppUpdateFailTemplateGlobalIdEmpty, template.Name));
                        }
                        // find certain node handler
                        List<AppNodeHandler> foundNodes = new List<AppNodeHandler>();
                        GetAllChildAppNodesByGlobalID(nodeHandler, template.GlobalID, ref foundNodes);
                        // make sure that they are older
                        FilterUpdateCandidateNodeList(ref foundNodes, template, checkVersion);
                        // update potentially
                        if (foundNodes.Count > 0)
                        {
                            List<Exception> exList = new List<Exception>();
                            CancelableTask task = new CancelableTask();
                            // exList is captured by the lambda and filled through ref inside the
                            // task, so the list checked below holds every exception from the
                            // individual nodes.
                            task.Action = (_token) => { Do_ResetAllByFile(foundNodes, template, task, _token, ref exList, checkVersion); };
                            // The title gets a [FORCE] suffix when version checking is off; in the
                            // other case null is appended, which adds nothing.
                            TaskDialog taskDialog = new TaskDialog(task, LanguageHandler.AllText.Labels.T_ResetAll + (checkVersion ? null : " [FORCE]"), foundNodes.Count, ParentWindow);
                            taskDialog.ShowDialog();

                            ParentWindow.ProjectController.UpdateResults();
                            ParentWindow.ProjectController.ParamInfo.UpdateTree();

                            // update selection
                            SelectItem(null);
                            SelectItem(nodeHandler);

                            // update selection
                            ExecutableNodeHandler nodeHandlerExec = nodeHandler as ExecutableNodeHandler;
                            if (nodeHandlerExec != null)
                            {
                                ParentWindow.ProjectController.SelectedNodeHandler = null;
                                ParentWindow.ProjectController.SelectedNodeHandler = nodeHandlerExec;
                            }

                            if (exList.Count > 0)
                            {
                                Exception e = null;
                                // Each failure becomes one line of the form "message | inner
                                // message", and the lines are joined with CRLF into the inner
                                // exception of the OAException.
                                List<string> exMessages = new List<string>();
                                foreach (Exception ex in exList)
                                {
                                    string exInner = string.Empty;
                                    if (ex.InnerException != null && !string.IsNullOrWhiteSpace(ex.InnerException.Message))
                                    {
                                        exInner = string.Format(" | {0}", ex.InnerException.Message.Trim());
                                    }
                                    exMessages.Add(string.Format("{0}{1}", ex.Message, exInner));
                                }
                                if (exMessages.Count > 0)
                                {
                                    e = new Exception(string.Join("\r\n", exMessages));
                                }
                                // This OAException is caught by the handler at the end of this
                                // method and displayed, so it does not leave the method.
                                throw new ApplicationLogic.Exceptions.OAException(LanguageHandler.AllText.Messages.Errors.T_AppUpdateBranchFail, 100, e);
                            }
                        }
                        else
                        {
                            // When no node matches, or none is older, an error naming the template
                            // and its version is shown and no task is run.
                            ParentWindow.DisplayErrorMessageWithTitle(string.Format(LanguageHandler.AllText.Messages.Errors.T2_AppUpdateBranchFailNoMatchFound, template.Name, template.VersionString), LanguageHandler.AllText.Labels.T_ResetAllPackage);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ParentWindow.DisplayException(e);
            }
        }
        //---------------------------------------------------------------------------------------------------------
        private bool Do_ResetNodeByFile(AppNodeHandler handler, BaseApp template, bool checkVersion = true)
        {
            //******************************** GlobalId ********************************
            if (string.IsNullOrWhiteSpace(template.GlobalID))
            {
                throw new ApplicationLogic.Exceptions.OAException(string.Format(LanguageHandler.AllText.Messages.Errors.T1_AppUpdateFailTemplateGlobalIdEmpty, template.Name));
            }
            // Checks run in order: the template has a GlobalID, that ID equals the node's, and,
            // when checkVersion is set, the template version is strictly newer. Each failure
            // throws an OAException, which the bulk path collects per node and the single-node
            // path displays.
            if (!template.GlobalID.Equals(handler.App.GlobalID))
            {
                Exception e = new Exception(string.Format(LanguageHandler.AllText.Messages.Errors.T2_AppUpdateFailGlobalIdMismatchInner, handler.App.GlobalID, template.GlobalID));
                throw new ApplicationLogic.Exceptions.OAException(string.Format(LanguageHandler.AllText.Messages.Errors.T1_AppUpdateFailGlobalIdMismatch, handler.DisplayName), 100, e);
            }
            //******************************** Version ********************************
            if (checkVersion)
            {
                System.Version verExisting = new System.Version(handler.App.VersionString);
                if (!((new System.Version(template.VersionString)) > verExisting))
                {
                    Exception e = new Exception(string.Format(LanguageHandler.AllText.Messages.Errors.T2_AppUpdateFailVersionInner, handler.App.VersionString, template.VersionString));
                    throw new ApplicationLogic.Exceptions.OAException(string.Format(LanguageHandler.AllText.Messages.Errors.T1_AppUpdateFailVersion, handler.DisplayName), 100, e);
                }
            }
            //******************************** Update ********************************
            IconHandler.ClearIconCacheForGlobalID(handler.App.GlobalID);
            // The template is cloned and keeps the node's own app name, and the assignments are
            // carried over from the old app. The handler is then refreshed and its template-newer
            // and release-candidate flags are cleared. Results are not rebuilt here; both callers
            // do that themselves.
            BaseApp oldApp = handler.App;
            BaseApp newApp = template.Clone(false, Project);
            newApp.Name = oldApp.Name;
            BaseApp.TransferAssignments(oldApp, newApp);
            handler.App = newApp;
            handler.UpdateAll();
            handler.IsTemplateNewer = false;
            handler.IsReleaseCandidate = false;
            // Every path that doesn't throw returns true.
            return true;
        }
        //---------------------------------------------------------------------------------------------------------
        public void ResetNodeByFile(AppNodeHandler handler, bool updateResults = true, bool checkVersion = true)
        {
            // Single-node variant: a node without a GlobalID is refused before the file dialog
            // even opens. It then imports the chosen package and replaces the app through
            // Do_ResetNodeByFile. Every error, including mismatch and version failures, is shown
            // through the catch.
            try
            {
                // base node has to be non empty
                if (string.IsNullOrWhiteSpace(handler.App.GlobalID))
                {
                    throw new ApplicationLogic.Exceptions.OAException(string.Format(LanguageHandler.AllText.Messages.Errors.T1_AppUpdateFailGlobalIdEmpty, handler.DisplayName));
                }
                // get update template package
                Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
                fileDialog.Filter = "OA App|*.oatx";

                if (fileDialog.ShowDialog() == true)
                {
                    var res = ParentWindow.ProjectController.ImportTemplate(fileDialog.FileName, false, false, false);
                    BaseApp? template = res.Item2;
                    if (template is not null)
                    {
                        // reset node
                        Do_ResetNodeByFile(handler, template, checkVersion);

                        // update selection
                        SelectItem(null);
                        // The node is selected again after the swap, clearing the selection first
                        // as the other paths do.
                        SelectItem(handler);

                        if (updateResults)
                        {
                            ParentWindow.ProjectController.UpdateResults();
                            // This path calls BuildTree, where the bulk resets call UpdateTree.
                            ParentWindow.ProjectController.ParamInfo.BuildTree();
                        }

                        // Reached only when Do_ResetNodeByFile didn't throw. handler.App is now
                        // the new app, so the message reports the new version.
                        ParentWindow.DisplayInfoMessageWithTitle(string.Format(LanguageHandler.AllText.Messages.Informations.T2_AppUpdateSuccess, handler.DisplayName, handler.App.VersionString), LanguageHandler.AllText.Labels.T_ReplaceWithTemplatePackage, ParentWindow);
                    }
                }
            }
            catch (Exception e)
            {
                ParentWindow.DisplayException(e);
            }
        }
        //---------------------------------------------------------------------------------------------------------
        private bool IsAppNodeVersionHigherThanAppTemplate(AppNodeHandler handler, ref System.Version templateVer)
        {
            // Reports whether the node's app is newer than the registered template with the same
            // GlobalID. templateVer is set whenever a template is found, even when the result is
            // false. A missing app, a blank GlobalID, a missing template or any exception gives
            // false.
            try
            {
                if (handler.App == null ||
                    string.IsNullOrWhiteSpace(handler.App.GlobalID))
                {
                    return false;
                }

                BaseApp app = ParentWindow.ProjectController.GetAppTemplate(handler.App.GlobalID);
                if (app != null)
                {
                    templateVer = app.AppVersion;
                    if (app.AppVersion < handler.App.AppVersion)
                    {
                        return true;
                    }
                }
            }
            catch
            { }
            return false;
        }

        //---------------------------------------------------------------------------------------------------------
        public bool ResetNode(AppNodeHandler handler, bool updateResults = true, bool forceReplace = false)
        {
            // Replaces the node's app with a fresh clone of the registered template with the same
            // GlobalID, only when that template's version is strictly higher or forceReplace is
            // set. It returns true only when the swap happened; an exception is displayed and
            // gives false.
            bool replaced = false;
            try
            {
                NordaRa.Logging.TraceEnterMethods();

                BaseApp app = ParentWindow.ProjectController.GetAppTemplate(handler.App.GlobalID);
                if (app == null)
                {
                    return replaced;
                }
                // The icon cache is cleared and the clone is made before the version comparison,
                // so both happen even when the method then returns without replacing.
                IconHandler.ClearIconCacheForGlobalID(handler.App.GlobalID);
                BaseApp oldApp = handler.App;
                BaseApp newApp = app.Clone(false, Project);
                System.Version verExisting = oldApp.AppVersion;
                System.Version verTemplate = newApp.AppVersion;

                // Example: a node at 2.0.1 with a template at 2.1 is replaced. With a template
                // equal to 2.0.1, the method returns false unless forceReplace is set.
                if (!(forceReplace || verTemplate > verExisting))
                {
                    // already has latest template version
                    return replaced;
                }
                
                newApp.Name = oldApp.Name;
                BaseApp.TransferAssignments(oldApp, newApp);
                handler.App = newApp;
                handler.UpdateAll();
                handler.IsTemplateNewer = false;
                handler.IsReleaseCandidate = false;
                // Do_ResetAll passes false so that the rebuild happens once after the whole branch
                // instead of once per node.
                if (updateResults)
                {
                    ParentWindow.ProjectController.UpdateResults();
                    ParentWindow.ProjectController.ParamInfo.BuildTree();
                }

                replaced = true;
                // The leave trace is logged only on the replacing path; the early returns and the
                // exception path skip it.
                NordaRa.Logging.TraceLeaveMethods();
            }
            catch (Exception e)
            {
                ParentWindow.DisplayException(e);
            }
            return replaced;
        }
    }
}
