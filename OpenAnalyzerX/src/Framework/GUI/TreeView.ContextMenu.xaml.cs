using ApplicationLogic;
using ApplicationLogic.Apps;
using Application = ApplicationLogic.Application;
using static ApplicationLogic.Application;
using ApplicationLogic.Licensing;
using ApplicationLogic.Tree;
using Framework.GUI.Dialogs;
using GUIToolbox;
using GUIToolbox.Handlers;
using NordaRa;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using auditAnalyzer;
using System.ComponentModel;
using System.Runtime.CompilerServices;

#nullable enable

namespace Framework.GUI {
    /// <summary>
    /// Interaction logic for TreeView.xaml
    /// </summary>
    public partial class TreeView : UserControl {  
        /*  ****************************************************************
            CONTEXT MENU event handler
            ****************************************************************
        */        
        /// <summary> 
        /// opens the parameter assignment dialog for the enclosing project
        /// </summary>
        private void MI_MenPrCtx_ProjectParameterOrder_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                treeListControl.GetRow(node.RowHandle) is ApplicationLogic.Tree.RootNodeHandler handle)
            {
                // The dialog opens only when the clicked row is a RootNodeHandler; the handler
                // found here is not passed on.
                DoJob(() => OpenProjectParameterOrderDialog(), this);
            }
        }


        /*  ****************************************************************
         *  APP HANDLE 
         *  ****************************************************************
         */
        private sealed record AppNodeSignatureSource(
            string? NodeName,
            string? GlobalId,
            string? Version,
            Guid? VendorGuid,
            string? Signature);

        /// <summary>
        /// This has the same five fields as AppNodeSignatureSource plus signature data, license
        /// binding and scripts. As a record it compares by value, but Scripts is compared by list
        /// reference, not by its contents.
        /// </summary>
        private sealed record CustomAppSignatureSource(
            string? NodeName,
            string? GlobalId,
            string? Version,
            Guid? VendorGuid,
            string? Signature,
            string? SignatureData,
            string? LicenseBinding,
            IReadOnlyList<CustomAppScript> Scripts);

        /// <summary> 
        /// opens the assignment dialog (P63) for project parameters 
        /// </summary>
        private void MI_MenApp_ParameterAssignment_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle)
            {
                // this opens the corresponding dialog 
                DoJob(() => OpenParameterAssignmentDialog(handle), this);
            }
        }

        /// <summary> 
        /// opens an url in a new tab of the standard web browser 
        /// </summary>
        private void MI_MenAppVideoTutorial_Click(object? sender, RoutedEventArgs e) {
            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                try {
                    // The URL is the first element of the returned tuple, with surrounding
                    // whitespace trimmed. UseShellExecute must be true so the shell opens the URL
                    // in the default browser; without it, .NET tries to start the URL as an
                    // executable. An empty or invalid URL makes Process.Start throw, which the
                    // catch below reports.
                    Process.Start(new ProcessStartInfo(VideoTutorialHandler.GetTutorialVideoURL(handle.App, "VID").Item1.Trim()) {
                        UseShellExecute = true
                    });
                }
                catch (Exception ex) {
                    // Errors are shown to the user instead of propagating out of the click
                    // handler.
                    ParentWindow.DisplayException(ex);
                }
            }
        }

        /// <summary> 
        /// Executes the app after checking for existing child results 
        /// </summary>
        private void MI_MenApp_ExecuteApp_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh && 
                treeListControl.GetNodeByRowHandle(rh) is TreeListNode node && 
                treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {
                // The pre-check for existing child results runs before the app itself, inside
                // DoJob.
                DoJob(() => ExecuteApp_PreCheckForChildResults(handle), this);
            }
        }

        /// <summary>
        /// Executes the app within the current node and all nodes below it within the tree based on the focused item.
        /// This method identifies the focused item, retrieves details from the project tree,
        /// and recursively triggers the execution of the branch.
        /// </summary>
        private void MI_MenAppBranch_ExecuteBranch_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle)
            {
                // Start the execution of the branch dynamically
                DoJob(() => ExecuteBranch(handle), this);
            }
        }

        /// <summary> 
        /// Freeze the app 
        /// </summary>
        private void MI_MenApp_ToggleFreezeApp_Click(object? sender, RoutedEventArgs e) {
            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                // records the current isfrozen status 
                bool isFrozen = handle.App.IsFrozen;

                // toggles the frozen state of the app
                DoJob(() => ToggleFreezeApp(handle, isFrozen), this);
            }
        }

        /// <summary> 
        /// Replaces the handle from the odx 
        /// </summary>
        private void MI_MenApp_NewItemFromFile_New_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                // shows a message box and waits for the user to answer the question 
                if (ParentWindow.DisplayYesNoMessageWithTitle(string.Format(LanguageHandler.AllText.Messages.Questions.T1_ReplaceWithTemplate, handle.DisplayName), LanguageHandler.AllText.Labels.T_ReplaceWithTemplate)) {

                    // This is filled by the ref call below and only shown in the follow-up
                    // question. The default Version is just a starting value until the call sets
                    // it.
                    var templateVersion = new Version();

                    // The && makes the second question appear only when the node's version is
                    // higher than the template's. In that case the message shows the node version,
                    // the template version filled in by the call, and the global ID. Answering No
                    // returns before both the reset and the tree rebuild.
                    if (IsAppNodeVersionHigherThanAppTemplate(handle, ref templateVersion) && !ParentWindow.DisplayYesNoMessageWithTitle(string.Format(LanguageHandler.AllText.Messages.Questions.T4_ReplaceWithTemplateHigherAppVersion, handle.DisplayName, handle.App.AppVersion, templateVersion, handle.App.GlobalID), LanguageHandler.AllText.Labels.T_ReplaceWithTemplate))
                        return;

                    // The reset runs only after the user has confirmed, and, for a newer node
                    // version, also confirmed overwriting it.
                    DoJob(() => ResetNode(handle), this);
                }

                // ------------------ TreeView rebuild ------------------ //
                SelectItem(null);
                // Clearing the selection first makes this call a real change of selection, which
                // rebuilds the view even though the same node was selected before. This rebuild
                // also runs when the user answers No to the first question, but not when the
                // version question is declined, because that path returns early.
                SelectItem(handle);
                // The reset handler is an AppNodeHandler. The project controller is only updated
                // when it is also an ExecutableNodeHandler; otherwise only the tree selection is
                // restored.
                var selected = handle as ExecutableNodeHandler;
                if (selected != null)
                {
                    // Setting null first makes the next assignment a change, so the selected node
                    // is pushed to the project controller again after the reset.
                    ParentWindow.ProjectController.SelectedNodeHandler = null;
                    ParentWindow.ProjectController.SelectedNodeHandler = selected;
                }
            }
        }

        /// <summary> 
        /// Replaces the handle from the odx, temporarily dropping the xls data.
        /// This is intended for testing and data update purposes
        /// </summary>
        private void MI_MenApp_NewItemFromFileOnlySchema_New_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                // Unlike the template reset, this path asks no confirmation. The last argument is
                // the inverse of IsForceUpdateRequested, so a requested forced update passes
                // false.
                DoJob(() => ResetNodeByFile(handle, true, !IsForceUpdateRequested()), this); 
                
                // ------------------ TreeView rebuild ------------------ //
                SelectItem(null);
                // Clearing first makes the second SelectItem a real change, so the tree view is
                // rebuilt around the reset node.
                SelectItem(handle);
                var selected = handle as ExecutableNodeHandler;
                // Only an ExecutableNodeHandler is pushed back to the project controller; for
                // other handler types only the tree selection is restored.
                if (selected != null) {
                    ParentWindow.ProjectController.SelectedNodeHandler = null;
                    ParentWindow.ProjectController.SelectedNodeHandler = selected;
                }
            }
        }

        /// <summary> 
        /// Replaces all odx from file 
        /// </summary>
        private void MI_MenApp_ResetAll_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle) {

                // shows a message box and waits for the user to answer the question 
                if (ParentWindow.DisplayYesNoMessageWithTitle(string.Format(LanguageHandler.AllText.Messages.Questions.T1_ReplaceWithTemplateBranch, handle.DisplayName), LanguageHandler.AllText.Labels.T_ReplaceWithTemplateBranch)) {

                    // The branch reset runs only after the user confirms; the file-based variant
                    // below asks nothing.
                    DoJob(() => ResetAll(handle), this);
                }
            }
        }

        /// <summary> 
        /// Replaces all odx including child nodes from file 
        /// </summary>
        private void MI_MenApp_ResetAllFromFile_New_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle) {

                // No confirmation here. The argument is the inverse of IsForceUpdateRequested, as
                // in the single-node file reset.
                DoJob(() => ResetAllByFile(handle, !IsForceUpdateRequested()), this);
            }
        }

        /// <summary>
        /// Switches to the application analysis view.
        /// </summary>
        private void MenApp_Analysis_Click(object? sender, RoutedEventArgs e) {

            // Analysis applies only to app rows; group and root rows do nothing here.
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                try {
                    // The view switch gets the clicked app handler as its context. Any error is
                    // reported rather than thrown out of the menu handler.
                    ParentWindow.SetView(handle);
                } catch (Exception ex) {
                    ParentWindow.DisplayException(ex);
                }
            }
        }

        /// <summary>
        /// Initiates a refresh process for the selected branch in the tree view, including child nodes,
        /// and re-selects the branch after a temporarily unselect.
        /// This method identifies the selected branch and invokes the `RefreshBranch` and `SelectItem` method within a safe operation context.
        /// </summary>
        private void MI_MenAppBranch_RefreshBranch_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle) {
                // The refresh runs directly in the click handler, not through DoJob, so its errors
                // are caught here.
                try {

                    // initializes the refresh the proper data controller instance method
                    RefreshBranch(handle);

                    // reselects the node 
                    SelectItem(null);
                    // Clearing and then reselecting forces a tree update, so the refreshed branch
                    // is shown.
                    SelectItem(handle);
                }
                catch (Exception ex) {

                    // display an exception dialog 
                    ParentWindow.DisplayException(ex);
                }
            }
        }

        /// <summary>
        /// Refreshes only the currently selected node.
        /// </summary>
        private void MenAppBranch_RefreshViewNode_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle) {
                // Only the clicked node is refreshed, through the project controller, not its
                // children.
                try {

                    // initializes the refresh the proper data controller instance method
                    FindAndRefreshNode(handle, ParentWindow.ProjectController);

                    // reselects the node 
                    SelectItem(null);
                    // Clearing first makes this a real reselection, so the refreshed node is shown
                    // again.
                    SelectItem(handle);
                }
                catch (Exception ex) {

                    // display an exception dialog 
                    ParentWindow.DisplayException(ex);
                }
            }  
        }

        /// <summary>
        /// Initiates an analysis for the selected branch in the tree view, including child nodes,
        /// and re-selects the branch after a temporarily unselect.
        /// This method identifies the selected branch and invokes the `AnalyzeBranch` and `SelectItem` method within a safe operation context.
        /// </summary>
        private void MI_MenAppBranch_AnalyzeBranch_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle) {
                // The analysis runs directly, not through DoJob. Failures are caught here and
                // shown, and the selection is not restored afterwards.
                try {

                    // initializes the(re) analysis of the current tree branch analysis 
                    AnalyzeBranch(handle);
                }
                catch (Exception ex) {                    
                    // display an exception dialog 
                    ParentWindow.DisplayException(ex);
                }
            }
        }

        /// <summary> 
        /// Adds the currently selected (handle of the) element and all child
        /// (and their child) elements to the clipboard
        /// </summary>
        private void MI_MenApp_CopyToClipboard_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle)

                // pass the current selection to the clipboard and create a branch copy
                DoJob(() => CopyToClipboard(handle), this);
        }

        /// <summary> 
        /// Opens a context dialog to save the app analysis  
        /// </summary>
        private void MenApp_SaveAnalysis_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle)
                DoJob(() => SaveAnalysis(handle), this);
        }

        /// <summary>  
        /// Sets a new custom icon to an ODX 
        /// </summary>
        private void MenApp_NewIcon_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                // This call runs outside DoJob and without a catch, so any exception it raises
                // leaves this handler.
                SetAppIcon(handle);
            }
        }

        /// <summary> 
        /// Removes the custom icon, and uses the standard treeview icons 
        /// </summary>
        private void MenApp_RemoveIcon_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node && 
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                // Both the small and the large icon are cleared; if either stayed set, the custom
                // icon could still appear instead of the standard tree icons.
                handle.App.EncodedSmallImage = null;
                handle.App.EncodedLargeImage = null;
                // The changed metadata is written back to the project before the node is
                // reselected, so the reselection shows the node without its icon.
                ParentWindow.ProjectController.UpdateSelectedAppInProject();
                // Reassigning the selected node refreshes the views bound to the selection after
                // the icon change.
                ParentWindow.ProjectController.SelectedNodeHandler = handle;
            }                        
        }

        /// <summary> 
        /// Saves the icon as a custom file 
        /// </summary>
        private void MenApp_SaveIconAs_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle)
                SaveAppIconAs(handle, false);
        }

        /// <summary> 
        /// Saves the theme icon as a custom file 
        /// </summary>
        private void MenApp_SaveThemeIconAs_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle)
                SaveAppIconAs(handle, true);
        }

        /// <summary>
        /// Event triggered on the menu click of an element in the tree, initializing the editing and testing of localized application texts.
        /// </summary>
        private void MI_LocalizeApp_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {
                // Localization editing runs through DoJob like the other app actions, with this
                // control passed as the owner.
                DoJob(() => {
                    EditLocalization(handle);
                }, this);
            }
        }

        /// <summary>
        /// Event triggered on the menu click of an element in the tree, initializing the localization dictionary export.
        /// </summary>
        private void MI_ExportLocalizationDictionary_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                // The export applies only to the clicked app row.
                DoJob(() => {
                    ExportLocalizationDictionary(handle);
                }, this);
            }
        }

        /// <summary>
        /// Event triggered on the menu click of an element in the tree, initializing the localization dictionary import.
        /// </summary>
        private void MI_ImportLocalizationDictionary_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                // The import applies only to the clicked app row.
                DoJob(() => {
                    ImportLocalizationDictionary(handle);
                }, this);
            }
        }

        /// <summary>
        /// Resets the localization meta data for the app.
        /// </summary>
        private void MI_ResetLocalization_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                // The reset applies only to the clicked app row.
                DoJob(() => {
                    ResetLocalization(handle);
                }, this);

            }
        }

        /// <summary>
        /// Toggles the Release (candidate) flag of the app.
        /// </summary>
        private void MI_ToggleReleaseCandidateFlag_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                // Each click flips the current flag, so a second click restores it.
                DoJob(() => {
                    ToggleReleaseCandidateFlag(handle);
                }, this);
            }
        }

        /// <summary>
        /// Resigns the ODX/HDX file.
        /// </summary>
        private void MI_ResignOdx_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                // Re-signing applies only to the clicked app row.
                DoJob(() => {
                    SignAppAgain(handle);
                }, this);
            }
        }

        /// <summary>
        /// Undoes the take over of the app. Only executable if the file was taken over beforehand.
        /// </summary>
        private void MI_UndoAppTakeOver_Click(object? sender, RoutedEventArgs e) {
            
            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                // Only an app row can start the undo.
                DoJob(() => {
                    UndoAppTakeOver(handle);
                }, this);
            }
        }

        /// <summary>
        /// Initiates a process to take over the app as a custom app
        /// </summary>
        private void MI_TakeOverApp_Click(object? sender, RoutedEventArgs e) {
            // Only an app row opens this action; the take-over itself runs through DoJob.
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                // The take-over covers only the clicked app; the next handler covers all apps.
                DoJob(() => {
                    TakeOverApp(handle);
                }, this);
            }
        }

        /// <summary>
        /// Initiates a process to take over all non-system apps as custom apps
        /// </summary>
        private void MI_TakeOverAllApps_Click(object? sender, RoutedEventArgs e) {
            // The clicked app row is required, even though the take-over is meant for all
            // non-system apps.
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                // The clicked handler is passed along; which apps count as non-system is decided
                // inside TakeOverAllApps.
                DoJob(() => {                    
                    TakeOverAllApps(handle);                    
                }, this);
            }
        }

        /// <summary>
        /// Marks a new custom app as reviewed
        /// </summary>
        private void MI_SetAppAsReviewed_Click(object? sender, RoutedEventArgs e) {
            // Only an app row can be marked as reviewed.
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                DoJob(() => {
                    // This handler passes false, and the not-reviewed handler passes true. Keep
                    // both in step if the argument's meaning changes.
                    SetCustomAppReviewed(handle, false);
                }, this);
            }
        }

        /// <summary>
        /// Removes the reviewed attribute from a custom app
        /// </summary>
        private void MI_SetAppAsNotReviewed_Click(object? sender, RoutedEventArgs e) {
            // Only an app row can lose the reviewed mark.
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle) {

                DoJob(() => {
                    // This passes true, the opposite of the reviewed handler.
                    SetCustomAppReviewed(handle, true);
                }, this);
            }
        }

        /// <summary> 
        /// Removes the (handle of the) element and all child (and their child) elements from the treeview 
        /// </summary>
        private void MI_MenAppBranch_Delete_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is AppNodeHandler handle)
                DoJob(() => DeleteSelectedNode(), this);
        }



        /*  ****************************************************************
            GROUP HANDLE
            ****************************************************************
        */
        /// <summary> 
        /// Replaces the (handle of the) element from an odx template 
        /// </summary>
        private void MI_MenGrpBranch_NewItemFromFile_New_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle) {

                // shows a message box and waits for the user to answer the question 
                if (ParentWindow.DisplayYesNoMessageWithTitle(string.Format(LanguageHandler.AllText.Messages.Questions.T1_ReplaceWithTemplateBranchGroup, handle.DisplayName), LanguageHandler.AllText.Labels.T_ReplaceWithTemplateBranch)) {

                    // remove the groups content
                    DoJob(() => ResetAll(handle), this);
                }
            }
        }

        /// <summary> 
        /// Replaces all odx from a template 
        /// </summary>
        private void MI_MenGrpBranch_ResetAll_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle) {

                // Unlike the template reset above, this group reset asks no confirmation.
                DoJob(() => ResetAll(handle), this);
            }
        }

        /// <summary> 
        /// Replaces all odx from file 
        /// </summary>
        private void MI_MenGrpBranch_ResetAllFromFile_New_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle) {
                // No confirmation here. The argument is the inverse of IsForceUpdateRequested, so
                // a requested forced update passes false.
                DoJob(() => ResetAllByFile(handle, !IsForceUpdateRequested()), this);                 
            }
        }

        /// <summary>
        /// Initiates the refresh of the complete tree, using the currently selected view as reference
        /// </summary>
        private void MI_MenGrpBranch_RefreshBranch_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle) {

                // The refresh runs directly, not through DoJob, so its errors are reported by this
                // catch.
                try {
                    // invokes a refresh of the selected branch
                    RefreshBranch(handle);

                    // reselects the node. This call initiates a complete UpdateTree
                    SelectItem(null);
                    // Together with SelectItem(null) this forces a complete tree update around the
                    // group.
                    SelectItem(handle);
                }
                catch (Exception ex) {
                    // A failed refresh is reported, and the selection may then stay cleared.
                    ParentWindow.DisplayException(ex);
                }
            }
        }

        /// <summary>
        /// Initiates an analysis for the selected branch in the tree view, including child nodes,
        /// and re-selects the branch after a temporarily unselect.
        /// This method identifies the selected branch and invokes the `AnalyzeBranch` and `SelectItem` method within a safe operation context.
        /// </summary>
        private void MI_MenGrpBranch_AnalyzeBranch_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle) {

                // initializes the(re) analysis of the current tree branch analysis 
                AnalyzeBranch(handle);
            }
        }

        /// <summary> 
        /// Renames the element without resetting any data - affects all or only the selected node
        /// </summary>
        private void MI_MenGrpr_Rename_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle) {

                // Renaming runs directly, outside DoJob and without a catch.
                RenameNode(handle);
            }
        }

        /// <summary>  
        /// Adds the current clipboard to the selected branch
        /// </summary>
        private void MI_MenGrpBranch_PasteContent_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle)
                DoJob(() => PasteFromClipboard(handle), this);
        }

        /// <summary> 
        /// Adds the text of the selected node to the clipboard 
        /// </summary>
        private void MI_MenGrpBranch_Copy_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle)
                DoJob(() => CopyToClipboard(handle), this);
        }

        /// <summary> 
        /// Edits the handle-belonging internal note 
        /// </summary>
        private void MI_MenGrpBranch_Edit_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle)
                DoJob(() => EditNote(handle), this);
        }

        /// <summary> 
        /// Removes the internal not from the handle
        /// </summary>
        private void MI_MenGrpBranch_Remove_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle)
                DoJob(() => DeleteNote(handle), this);
        }

        /// <summary> 
        /// Adds a child (Group) Element of Compute Handle Type(!) 
        /// </summary>
        private void MI_MenGrpBranch_AddGrpChild_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is GroupNodeHandler handle) {

                // The new group is created for the current Project and added under the clicked
                // group.
                DoJob(() => {
                    handle.AddChild(new GroupNodeHandler(Project));
                    // Expanding the parent makes the new, empty child visible right away.
                    handle.Expanded = true;
                }, this);
            }
        }

        /// <summary> 
        /// Executes the handle and the handle below 
        /// </summary>
        private void MI_MenGrpBranch_ExecuteBranch_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is GroupNodeHandler handle)
                DoJob(() => ExecuteBranch(handle), this);
        }

        /// <summary> 
        /// Opens a dialog to select an odx file from an external source 
        /// and loads the file into a template set 
        /// </summary>
        private void MI_MenGrpBranch_TemplateHandler_New_Click(object? sender, RoutedEventArgs e) {
            // This action does not look at the clicked row; it works the same from any row.
            DoJob(() => LoadAndAddTemplateItemFromFile(), this);
        }

        /// <summary> 
        /// Removes the element 
        /// </summary>
        private void MenGrpBranch_Delete_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is GroupNodeHandler handle)
                DoJob(() => DeleteSelectedNode(), this);
        }

        /// <summary> 
        /// Exports the found apps and both (editable and read only) filter criteria as a csv file 
        /// </summary>
        private void MI_MenPrCtx_ExportFilterCriteria_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is RootNodeHandler handle)
                DoJob(() => ExportFilterCriteriaList(handle), this);
        }

        /// <summary> 
        /// Exports app signatures and analysis metadata as compact JSON 
        /// </summary>
        private void MI_MenPrCtx_ExportAppSignatures_Click(object? sender, RoutedEventArgs e) {
            // Only the root row offers the signature export; the root handler is passed to the
            // export.
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is RootNodeHandler handle)
                DoJob(() => ExportAppSignatures(handle), this);
        }

        /// <summary> 
        /// Finds all custom Apps 
        /// </summary>
        private void MI_MenPrCtx_CustomApps_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is RootNodeHandler handle)
                DoJob(() => FindCustomApps(), this);
        }

        /// <summary> 
        /// Create Customer Legacy List 
        /// </summary>
        private void MI_MenPrCtx_CustomerLegacyRules_Click(object? sender, RoutedEventArgs e) {
            
            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh) {
                // Any row under the mouse is enough; the clicked row's type is not checked.
                DoJob(() => CreateCustomerLegacyList(), this);
            }
        }


        /// <summary>
        /// Saves the export report file
        /// </summary>
        private void MI_MenPrCtx_SaveExportFile_Click(object? sender, RoutedEventArgs e) {
            
            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh) {
                // Any row under the mouse is enough; the saved report does not depend on the
                // clicked row.
                DoJob(() => SaveExportResultReportFile(), this);
            }
        }

        /// <summary>
        /// Saves the export report file and all exported files
        /// </summary>
        private void MI_MenPrCtx_SaveAllExportFiles_Click(object? sender, RoutedEventArgs e) {
            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh) {
                // Any row under the mouse is enough; the report and all exported files are saved.
                DoJob(() => SaveAllExportResultFiles(), this);
            }
        }
        
        
        /*  ****************************************************************
            ITEM ROOT
            ****************************************************************
        */
        /// <summary> 
        /// Replaces an odx element from an External Source 
        /// </summary>
        private void MI_MenRootBranch_NewItemFromFile_New_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is RootNodeHandler handle) {

                // shows a warning dialog and waits for the user to answer the question 
                if (ParentWindow.DisplayYesNoMessageWithTitle(LanguageHandler.AllText.Messages.Questions.T_ReplaceWithTemplateBranchRoot, LanguageHandler.AllText.Labels.T_ReplaceWithTemplateRoot)) {

                    // removes the roots content 
                    DoJob(() => ResetAll(handle), this);
                }
            }
        }

        /// <summary> 
        /// Adds a child element Of Compute Handle Type 
        /// </summary>
        private void MI_MenRootBranch_AddGrpChild_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is RootNodeHandler handle) {
                // The new group is created for the current Project and added directly under the
                // root.
                DoJob(() => {
                    handle.AddChild(new GroupNodeHandler(Project));
                    // Expanding the root makes the new group visible at once.
                    handle.Expanded = true;
                }, this);
            }
        }

        /// <summary>
        /// Replaces a Root (child) element of an odx with the original 
        /// </summary>
        private void MI_MenRootBranch_ResetAll_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is RootNodeHandler handle) {

                // shows a message box and waits for the user to answer the question 
                if (ParentWindow.DisplayYesNoMessageWithTitle(LanguageHandler.AllText.Messages.Questions.T_ReplaceWithTemplateBranchRoot, LanguageHandler.AllText.Labels.T_ReplaceWithTemplateRoot)) {
                    // The root content is only replaced after the user confirms.
                    DoJob(() => ResetAll(handle), this);
                }
            }
        }

        /// <summary> 
        /// Replaces an odx element from an External Source 
        /// </summary>
        private void MI_MenRootBranch_ResetAllFromFile_New_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is RootNodeHandler handle) {

                // No confirmation here. The argument is the inverse of IsForceUpdateRequested, as
                // for app and group rows.
                DoJob(() => ResetAllByFile(handle, !IsForceUpdateRequested()), this);
            }
        }

        /// <summary>
        /// Refreshs the view of the complete tree, using the current selection as reference for the view state 
        /// </summary>
        private void MI_MenRootBranch_RefreshBranch_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is RootNodeHandler handle) {

                // For the root, only the grid's data source is refreshed; RefreshBranch is not
                // called.
                try {
                    // refreshes the complete data source in the ui 
                    treeListControl.RefreshData();

                    // restore the view         
                    SelectItem(null);
                    // Clearing first makes reselecting the root a real change, so the tree view is
                    // restored after the data refresh.
                    SelectItem(handle);
                }
                catch (Exception ex) {
                    // A failed refresh is reported, and the selection may then stay cleared.
                    ParentWindow.DisplayException(ex);
                }
            }
        }

        /// <summary>
        /// Initiates an analysis for the selected branch in the tree view, including child nodes,
        /// and re-selects the branch after a temporarily unselect.
        /// This method identifies the selected branch and invokes the `AnalyzeBranch` and `SelectItem` method within a safe operation context.
        /// </summary>
        private void MI_MenRootBranch_AnalyzeBranch_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is RootNodeHandler handle) {

                // initializes the(re) analysis of the current tree branch analysis 
                DoJob(() => {
                    // For the root the analysis runs through DoJob, while the app handler calls it
                    // directly and the group handler calls it with no catch.
                    AnalyzeBranch(handle);
                }, this);
            }
        }

        /// <summary>  
        /// Adds the current clipboard to the selected root 
        /// </summary>
        private void MI_MenRootBranch_PasteContent_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is RootNodeHandler handle)
                DoJob(() => PasteFromClipboard(handle), this);
        }
        #region method calls

        /// <summary> 
        /// Saves an image to the last selected directory or the default directory 
        /// </summary>
        private void MI_MenApp_SaveImageAs_Click(object? sender, RoutedEventArgs e) {

            // get the selected row handle
            if (treeListControl.GetRowHandleByMouseEventArgs(e) is RowHandle rh &&
                    treeListControl.GetNodeByRowHandle(rh) is TreeListNode node &&
                        treeListControl.GetRow(node.RowHandle) is BaseNodeHandler handle)
                SaveIconAs(handle);
        }
        #endregion method calls

    }

    /// <summary>
    /// Template Selector of Data Templates for PG references column
    /// </summary>
    public class ReferenceColumnDataTemplateSelector : DataTemplateSelector {
    
        /// <summary>
        /// Selects the data template based on the item to be displayed. 
        /// Two templates are available
        /// 1. regular editor template with ExpandableTagsEditor within DXTagBox for display and linking related items
        /// 2. custom badge editor template, providing custom reference badges of the form "appName vX.X"
        /// </summary>
        public override DataTemplate? SelectTemplate(object? item, DependencyObject container) {
            // Any exception here, including a missing "refBadge_control" resource, which
            // FindResource reports by throwing, is swallowed and ends in null. A broken resource
            // therefore shows the default editor instead of failing the grid.
            try {
                if (container is FrameworkElement element && item != null) {
                    // Only grid cell data is examined. Any other item type or container gets null,
                    // which leaves the choice to WPF's default template handling.
                    if (item is DevExpress.Xpf.Grid.EditGridCellData data) {
                        if (data.Value != null) {
                            // The badge template applies only when the cell value is an
                            // ObservableCollection<ReferenceBadgeData> or a subclass of it. Other
                            // collection types, such as a plain list of badges, fall through to
                            // null.
                            if (data.Value is ObservableCollection<ReferenceBadgeData>)
                                return element.FindResource("refBadge_control") as DataTemplate;
                        }
                    }
                }
            }
            catch (Exception) { }
            // Null means no template is picked here, so the regular editor template of the column
            // is used.
            return null;
        }
    }
}
