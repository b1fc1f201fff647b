/*
 * Replaces app nodes in the project tree with a newer app, taken either from an .oatx template
 * file the user picks or from the project's template store, and controls drag-and-drop moves of
 * nodes. For a branch, ResetAllByFile imports and checks the template, collects every matching app
 * node below the chosen node, and filters out nodes that are not older. It then runs
 * Do_ResetAllByFile inside a cancelable task dialog and gathers per-node failures into one error.
 * Do_ResetNodeByFile is the shared replacement step: it validates ids, key and version, then swaps
 * in a clone of the template and carries over the name and assignments. ResetNode does the same
 * swap from the template store without a file. The drag handlers decide which drops are allowed,
 * and MoveNodeTo validates the move, detaches the node, reinserts it and refreshes results.
 */
using ApplicationLogic;
using ApplicationLogic.Exceptions;
using ApplicationLogic.ResourcePools.Entries;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using GUIToolbox.Handlers;
using NordaRa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ApplicationLogic.Apps;
using auditAnalyzer.Data;
using Application = ApplicationLogic.Application;

namespace Framework.GUI;

public partial class TreeView : UserControl
{
    /// <summary>
    /// Runs as the task's action and processes the nodes in list order. A failing node has its
    /// exception added to exList and the loop continues, so one bad node does not stop the rest.
    /// Cancellation is checked before the loop and before each node; once it is seen, the method
    /// returns and later nodes stay unchanged.
    /// </summary>
    private void Do_ResetAllByFile(List<AppNodeHandler> resetNodes, BaseApp template, CancelableTask task, CancellationToken token, ref List<Exception> exList, bool checkVersion = true)
    {
        if (token.IsCancellationRequested)
        {
            return;
        }

        // The caller passes a non-null list, which is kept; a new list is only created when null
        // is passed.
        exList ??= [];

        // One start time is taken here and passed with every progress report.
        var now = DateTime.Now;
        int c = 0;
        foreach (var n in resetNodes)
        {
            try
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                task.RaiseUpdateEvent($"[{n.GetHashCode()}] " + string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_ResetNode, n.DisplayName), true);

                // Do_ResetNodeByFile either returns true or throws, so the node is refreshed
                // whenever its replacement did not fail.
                if (Do_ResetNodeByFile(n, template, checkVersion))
                {
                    FindAndRefreshNode(n, ParentWindow.ProjectController);
                }

                // Only nodes that did not throw are counted. For example, with 3 nodes where the
                // second fails, progress is reported as (1,1,3) and then (2,2,3).
                c++;

                task.RaiseProgressEvent(c, c, resetNodes.Count, now);
            }
            catch (Exception ex)
            {
                exList.Add(ex);
            }
        }
    }

    /// <summary>
    /// Depth-first walk that adds the start node and every descendant whose app GlobalID equals the
    /// given id. The match is an ordinal, case-sensitive comparison. A null node or a blank id
    /// leaves result untouched.
    /// </summary>
    private void GetAllChildAppNodesByGlobalID(BaseNodeHandler nodeHandler, string globalID, ref List<AppNodeHandler> result)
    {
        if (nodeHandler == null || string.IsNullOrWhiteSpace(globalID))
        {
            return;
        }

        // The id is trimmed once and then passed down already trimmed. The apps' own ids are
        // compared without trimming.
        globalID = globalID.Trim();

        result ??= [];

        if (nodeHandler is AppNodeHandler bodyNode && string.Equals(bodyNode.App.GlobalID, globalID))
        {
            result.Add(bodyNode);
        }

        if (nodeHandler.Children == null || nodeHandler.Children.Count == 0)
        {
            return;
        }

        foreach (var c in nodeHandler.Children)
        {
            GetAllChildAppNodesByGlobalID(c, globalID, ref result);
        }
    }

    /// <summary>
    /// Keeps only nodes with the template's GlobalID whose version is strictly lower than the
    /// template's, and replaces the caller's list with the result. For example, with template
    /// 1.2.0, nodes at 1.1.5 and 1.2.0 become a list holding only 1.1.5. With checkVersion false,
    /// the list is left unchanged so that every matched node is forced.
    /// </summary>
    private void FilterUpdateCandidateNodeList(ref List<AppNodeHandler> appNodes, BaseApp app, bool checkVersion = true)
    {
        if (!checkVersion || appNodes is not { Count: > 0 } || app == null || string.IsNullOrWhiteSpace(app.GlobalID))
        {
            return;
        }

        var newList = new List<AppNodeHandler>();

        foreach (var node in appNodes)
        {
            if (!string.Equals(app.GlobalID, node.App.GlobalID))
            {
                continue;
            }

            // Version's constructor throws on a malformed string, and that exception ends the
            // whole branch update in ResetAllByFile's catch.
            var oldVersion = new Version(node.App.VersionString);

            if (new Version(app.VersionString) <= oldVersion)
            {
                continue;
            }

            newList.Add(node);
        }

        appNodes = newList;
    }

    /// <summary>
    /// True only when the application is in developer or maintenance mode and either Ctrl key is
    /// held at the moment of the call.
    /// </summary>
    private bool IsForceUpdateRequested()
    {
        return ParentWindow.Application.IsInDeveloperOrMaintenanceMode &&  (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl));
    }

    /// <summary>
    /// Branch update from a file. Cancelling the file dialog or getting no template back from the
    /// import ends the method silently. All other failures, including the combined per-node errors,
    /// are shown through DisplayException.
    /// </summary>
    public void ResetAllByFile(BaseNodeHandler nodeHandler, bool checkVersion = true)
    {
        try
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = @"OA App|*.oatx"
            };

            if (openFileDialog.ShowDialog() != true)
            {
                return;
            }

            var tmpRet = ParentWindow.ProjectController.ImportTemplate(openFileDialog.FileName, false, false, false, true);
            // Item2 of the import result is the template app that the nodes are replaced with.
            var template = tmpRet.Item2;
            if (template == null)
            {
                return;
            }

            // The signature is checked against the project before any node is looked up or
            // changed.
            template.EnsureValidSignature(Project);

            // Without a GlobalID no node could be matched, so the update is refused up front.
            if (string.IsNullOrWhiteSpace(template.GlobalID))
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_AppUpdateFailTemplateGlobalIdEmpty, template.Name));
            }

            var foundNodes = new List<AppNodeHandler>();

            GetAllChildAppNodesByGlobalID(nodeHandler, template.GlobalID, ref foundNodes);
            FilterUpdateCandidateNodeList(ref foundNodes, template, checkVersion);

            if (foundNodes is { Count: > 0 })
            {
                var exList = new List<Exception>();
                var task = new CancelableTask();
                // The lambda captures foundNodes, template and exList, so errors recorded by the
                // task are in exList when it is read after the dialog.
                task.Action = (token) =>
                {
                    Do_ResetAllByFile(foundNodes, template, task, token, ref exList, checkVersion);
                };

                // When version checking is off, the title gets a " [FORCE]" suffix; otherwise null
                // is appended, which leaves the label unchanged.
                Dialogs.TaskDialog taskDialog = new(task, Application.LanguageHandler.AllText.Labels.T_ResetAll + (checkVersion ? null : " [FORCE]"), foundNodes.Count, ParentWindow);
                // The refresh below runs only after this modal dialog has closed.
                taskDialog.ShowDialog();
                ParentWindow.ProjectController.UpdateResults(true);

                ParentWindow.ProjectController.ParamInfo.UpdateTree();

                // Clearing the selection first makes selecting the same node again a real change.
                SelectItem(null);
                SelectItem(nodeHandler);

                if (nodeHandler is ExecutableNodeHandler exec)
                {
                    // Set to null first for the same reason, so the controller sees the executable
                    // node selected anew.
                    ParentWindow.ProjectController.SelectedNodeHandler = null;
                    ParentWindow.ProjectController.SelectedNodeHandler = exec;
                }

                // Each failure becomes one line made of its message plus " | " and the inner
                // message, if any. For example, failures "A" with inner "B" and "C" without one
                // give "A | B\r\nC". The result is thrown as the inner exception of one
                // OAException, which the catch below displays.
                if (exList.Count > 0)
                {
                    Exception? subEx = null;

                    var msgs = new List<string>();
                    foreach (var e in exList)
                    {
                        var ext = string.Empty;
                        if (e.InnerException != null && !string.IsNullOrWhiteSpace(e.InnerException.Message))
                        {
                            ext = $" | {e.InnerException.Message.Trim()}";
                        }

                        msgs.Add($"{e.Message}{ext}");
                    }

                    if (msgs.Count > 0)
                    {
                        subEx = new Exception(string.Join("\r\n", msgs));
                    }

                    throw new OAException(Application.LanguageHandler.AllText.Messages.Errors.T_AppUpdateBranchFail, innerException: subEx);
                }

            }
            else
            {
                // Reached when no node below has the template's id or, with checkVersion set, when
                // none has a lower version.
                ParentWindow.DisplayErrorMessageWithTitle(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_AppUpdateBranchFailNoMatchFound, template.Name, template.VersionString), Application.LanguageHandler.AllText.Labels.T_ResetAllPackage);
            }
        }
        catch (Exception ex)
        {
            ParentWindow.DisplayException(ex);
        }

        return;
    }


    /// <summary>
    /// Checks run in this order: the template has an id, the ids match, the template is not of an
    /// earlier key, and, if checkVersion is set, the template version is strictly higher. A failed
    /// check throws an OAException with a localized message and leaves the node unchanged. After
    /// the checks the method only returns true.
    /// </summary>
    private bool Do_ResetNodeByFile(AppNodeHandler handler, BaseApp template, bool checkVersion = true)
    {
        if (string.IsNullOrWhiteSpace(template.GlobalID))
        {
            throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_AppUpdateFailTemplateGlobalIdEmpty, template.Name));
        }

        if (!template.GlobalID.Equals(handler.App.GlobalID))
        {
            var e = new Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_AppUpdateFailGlobalIdMismatchInner, handler.App.GlobalID, template.GlobalID));
            throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_AppUpdateFailGlobalIdMismatch, handler.DisplayName), innerException: e);
        }

        if (ProjectController.IsTemplateOfEarlierKey(handler.App, template))
        {
            throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_AppUpdateFailEarlierKey, handler.DisplayName));
        }

        if (checkVersion)
        {
            var oldVersion = new Version(handler.App.VersionString);

            if (new Version(template.VersionString) <= oldVersion)
            {
                var e = new Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_AppUpdateFailVersionInner, handler.App.VersionString, template.VersionString));
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_AppUpdateFailVersion, handler.DisplayName), innerException: e);
            }
        }

        // The cached icon for this GlobalID is cleared before the app is swapped.
        IconHandler.ClearIconCacheForGlobalID(handler.App.GlobalID);

        var oldApp = handler.App;
        var newApp = template.Clone(false, Project);
        // The clone keeps the node's existing app name instead of the template's.
        newApp.Name = oldApp.Name;

        // Assignments are moved from the old app to the new one before the handler is pointed at
        // the new app.
        BaseApp.TransferAssignments(oldApp, newApp);

        handler.App = newApp;
        handler.UpdateAll();
        handler.IsTemplateNewer = false;
        handler.IsReleaseCandidate = false;

        // Skipped when Project is null.
        Project?.RemoveAppTakeOverUndo(handler.LocalID);

        return true;
    }

    /// <summary>
    /// Single-node update from a file. The node's own GlobalID is checked before the dialog opens,
    /// and the template's id is checked later in Do_ResetNodeByFile. With updateResults false, the
    /// results and parameter tree are not rebuilt. Errors are displayed, not rethrown.
    /// </summary>
    public void ResetNodeByFile(AppNodeHandler handler, bool updateResults = true, bool checkVersion = true)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(handler.App.GlobalID))
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_AppUpdateFailGlobalIdEmpty,handler.DisplayName));
            }

            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = @"OA App|*.oatx"
            };

            if (openFileDialog.ShowDialog() != true)
            {
                return;
            }

            var tmpRet = ParentWindow.ProjectController.ImportTemplate(openFileDialog.FileName, false, false, false, true);
            var template = tmpRet.Item2;
            if (template == null)
            {
                return;
            }

            template.EnsureValidSignature(Project);

            Do_ResetNodeByFile(handler,template, checkVersion);

            SelectItem(null);
            SelectItem(handler);

            if (updateResults)
            {
                ParentWindow.ProjectController.UpdateResults(true);
                ParentWindow.ProjectController.ParamInfo.BuildTree();
            }

            // handler.App is the new app at this point, so the message shows the new version.
            ParentWindow.DisplayInfoMessageWithTitle(string.Format(Application.LanguageHandler.AllText.Messages.Informations.T2_AppUpdateSuccess,handler.DisplayName,handler.App.VersionString), Application.LanguageHandler.AllText.Labels.T_ReplaceWithTemplatePackage, ParentWindow);
        }
        catch (Exception ex)
        {
            ParentWindow.DisplayException(ex);
        }
    }


    /// <summary>
    /// Returns true only when the store has a template for the node's GlobalID and that template's
    /// AppVersion is strictly lower than the node's. templateVer is set whenever a template is
    /// found, even when the result is false. For example, template 1.0 and node 1.1 give true with
    /// templateVer 1.0. Any exception gives false.
    /// </summary>
    private bool IsAppNodeVersionHigherThanAppTemplate(AppNodeHandler handler, ref Version? templateVer)
    {
        try
        {
            if (handler.App == null || string.IsNullOrWhiteSpace(handler.App.GlobalID))
            {
                return false;
            }

            var template = ParentWindow.ProjectController.GetAppTemplate(handler.App.GlobalID);

            if (template != null)
            {
                templateVer = template.AppVersion;

                if (template.AppVersion < handler.App.AppVersion)
                {
                    return true;
                }
            }
        }
        catch { }

        return false;
    }

    /// <summary>
    /// Replaces the node's app with the store's template for its GlobalID, without a file. It
    /// returns false with no message when no template exists, when the template is of an earlier
    /// key, or when the template is not newer and forceReplace is false. Exceptions are displayed
    /// and also give false.
    /// </summary>
    public bool ResetNode(AppNodeHandler handler, bool updateResults = true, bool forceReplace = false)
    {
        var ret = false;

        try
        {
            Logging.TraceEnterMethods();

            var template = ParentWindow.ProjectController.GetAppTemplate(handler.App.GlobalID);
            
            if (template == null)
            {
                return ret;
            }

            if (ProjectController.IsTemplateOfEarlierKey(handler.App,template))
            {
                return ret;
            }

            // The icon cache is cleared and the template cloned before the version test, so both
            // happen even when the method then returns false.
            IconHandler.ClearIconCacheForGlobalID(handler.App.GlobalID);

            var oldApp = handler.App;
            var newApp = template.Clone(false, Project);

            var oldVersion = oldApp.AppVersion;
            var newVer = newApp.AppVersion;

            // forceReplace allows an equal or older version. For example, node 2.0 with template
            // 2.0 returns false unless forceReplace is set.
            if (!forceReplace && newVer <= oldVersion)
            {
                return ret;
            }

            newApp.Name = oldApp.Name;

            BaseApp.TransferAssignments(oldApp, newApp);

            handler.App = newApp;
            handler.UpdateAll();
            handler.IsTemplateNewer = false;
            handler.IsReleaseCandidate = false;

            Project?.RemoveAppTakeOverUndo(handler.LocalID);

            if (updateResults)
            {
                ParentWindow.ProjectController.UpdateResults(true);
                ParentWindow.ProjectController.ParamInfo.BuildTree();
            }

            ret = true;

            Logging.TraceLeaveMethods();
        }
        catch (Exception ex)
        {
            ParentWindow.DisplayException(ex);
        }

        return ret;
    }
    /// <summary>
    /// Sets the allowed drop effect while a record is dragged over the tree. The target must be an
    /// executable node. Data in the "app" format gives Copy. For record drags only the first record
    /// is examined: an executable node that is not an ancestor of the target, a TableResourceFile
    /// or a DocumentResourceFile gives Move, and everything else gives None. Handled is set only
    /// when the drop is refused.
    /// </summary>
    private void treeListView_DragRecordOver(object sender, DevExpress.Xpf.Core.DragRecordOverEventArgs e)
    {
        try
        {
            Logging.TraceEnterMethods();

            if ((e.TargetRecord as ExecutableNodeHandler) == null)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                Logging.TraceLeaveMethods();
                return;
            }

            if (e.Data.GetDataPresent("app"))
            {
                e.Effects = DragDropEffects.Copy;
                Logging.TraceLeaveMethods();
                return;
            }

            if (e.Data.GetData(typeof(DevExpress.Xpf.Core.RecordDragDropData)) is DevExpress.Xpf.Core.RecordDragDropData data)
            {
                if (data.Records.Length == 0)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    Logging.TraceLeaveMethods();
                    return;
                }

                if (data.Records[0] is ExecutableNodeHandler)
                {
                    var handler = data.Records[0] as ExecutableNodeHandler;

                    if (handler == null)
                    {
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                        Logging.TraceLeaveMethods();
                        return;
                    }

                    // Refuses a drop onto a node inside the dragged node's own subtree, which
                    // would make the node its own ancestor.
                    if (((ExecutableNodeHandler)e.TargetRecord).IsChildOf(handler))
                    {
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                        Logging.TraceLeaveMethods();
                        return;
                    }

                    e.Effects = DragDropEffects.Move;
                    Logging.TraceLeaveMethods();
                    return;
                }

                if (data.Records[0] is TableResourceFile)
                {
                    if (data.Records[0] is not TableResourceFile ha)
                    {
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                        Logging.TraceLeaveMethods();
                        return;
                    }

                    e.Effects = DragDropEffects.Move;
                    Logging.TraceLeaveMethods();
                    return;
                }

                if (data.Records[0] is DocumentResourceFile)
                {
                    if (data.Records[0] is not DocumentResourceFile ha)
                    {
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                        Logging.TraceLeaveMethods();
                        return;
                    }

                    e.Effects = DragDropEffects.Move;
                    Logging.TraceLeaveMethods();
                    return;
                }

                e.Effects = DragDropEffects.None;
                e.Handled = true;
                Logging.TraceLeaveMethods();
                return;
            }

            e.Effects = DragDropEffects.None;
            e.Handled = true;
            Logging.TraceLeaveMethods();
        }
        catch (Exception ex)
        {
            ParentWindow.DisplayException(ex);
        }
    }

    /// <summary>
    /// A dropped node moves before, after or into the target node. Handled, so the tree list does
    /// not move the record on its own.
    /// </summary>
    private void treeListView_DropRecord(object sender, DevExpress.Xpf.Core.DropRecordEventArgs e)
    {
        e.Handled = true;
        try
        {
            // Does nothing unless the target is an executable node, record data is present and
            // non-empty, and its first record is an executable node other than the target. Only
            // that first record is moved.
            if (e.TargetRecord is not ExecutableNodeHandler target
                || e.Data.GetData(typeof(DevExpress.Xpf.Core.RecordDragDropData)) is not DevExpress.Xpf.Core.RecordDragDropData data
                || data.Records.Length == 0 || data.Records[0] is not ExecutableNodeHandler node || ReferenceEquals(node, target))
            {
                return;
            }

            // Before and After map directly, and any other drop position places the node inside
            // the target.
            NodeMovePosition position = e.DropPosition switch
            {
                DevExpress.Xpf.Core.DropPosition.Before => NodeMovePosition.Before,
                DevExpress.Xpf.Core.DropPosition.After => NodeMovePosition.After,
                _ => NodeMovePosition.Into
            };

            MoveNodeTo(node, target, position);
            SelectItem(node);
        }
        catch (Exception ex)
        {
            ParentWindow.DisplayException(ex);
        }
    }

    /// <summary>
    /// Switches references to the new parent while the node is still attached, turns off pulling
    /// the parent table layout for app nodes, and then clears the node's properties and results.
    /// MoveNodeTo rebuilds the results afterwards.
    /// </summary>
    private void PrepareNodeForMove(ExecutableNodeHandler node, ExecutableNodeHandler newParent)
    {
        TrySwitchReferences(newParent, node);

        if (node is AppNodeHandler appHandler)
        {
            appHandler.DisablePullParentTableLayout_AllResults();
        }
        
        node.ClearProperties();
        node.ClearResults();
    }

    /// <summary>
    /// Moves a node within its tree, preserving its entire subtree.
    /// </summary>
    public void MoveNodeTo(ExecutableNodeHandler node, ExecutableNodeHandler target, NodeMovePosition position)
    {
        // All checks come before any change, so a rejected move leaves the tree as it was.
        ArgumentNullException.ThrowIfNull(node);
        ArgumentNullException.ThrowIfNull(target);

        if (ReferenceEquals(node, target))
        {
            throw new ArgumentException("A node cannot be moved onto itself.", nameof(target));
        }

        // Blocks moving a node under one of its own descendants, which would cut the subtree off
        // from the tree.
        if (target.IsChildOf(node))
        {
            throw new ArgumentException("A node cannot be moved into its own subtree.", nameof(target));
        }

        // The node must be removable from somewhere: it needs a parent that actually holds it.
        if (node.ParentHandler == null || !node.ParentHandler.Children.Contains(node))
        {
            throw new ArgumentException("This node cannot be moved: it has no parent holding it.", nameof(node));
        }

        // Before/After describe the dragged node's position *relative to the target*, which is
        // necessarily among the parent's children. Into has the target itself as the parent.
        var newParent = GetNewParent(target, position);

        // For Before and After, the target must be among the new parent's children so that
        // AddAtPosition can place the node next to it.
        if (position != NodeMovePosition.Into && !newParent.Children.Contains(target))
        {
            throw new ArgumentException("The target is not among the children of the parent it names.", nameof(target));
        }

        PrepareNodeForMove(node, newParent);

        // The node is detached from its old parent before it is inserted, so it is never held by
        // two parents at once.
        node.ParentHandler.Children.Remove(node);

        AddAtPosition(newParent, node, target, position);

        // Results and the parameter tree are refreshed once, after the node has been inserted in
        // its new place.
        ParentWindow.ProjectController.UpdateResults(true);
        ParentWindow.ProjectController.ParamInfo.UpdateTree();
    }
}
