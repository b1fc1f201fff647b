/*
 * Wires the main window's window, ribbon, drop-down and status-bar controls to their event
 * handlers in a single pass when the window is initialized. OnInitialized runs the wiring first
 * and only then hands control to the base class. Several controls share one handler, so those
 * handlers must tell the triggering item apart themselves. No subscription is removed in this
 * code.
 */
using System;
using System.Windows.Controls.Primitives;

namespace auditAnalyzer
{
  public partial class MainWindow : DevExpress.Xpf.Core.ThemedWindow
  {
    protected override void OnInitialized(EventArgs e)
    {
      // Wiring must come before the base call, because base.OnInitialized raises the Initialized
      // event; with the order swapped, ThemedWindow_Initialized would never run.
      ConnectLayoutEvents();
      base.OnInitialized(e);
    }

    /// <summary>
    /// Each += adds a new subscription, so calling this a second time would run every handler twice
    /// per event.
    /// </summary>
    private void ConnectLayoutEvents()
    {
      // window
      OAx_MainWin.Closing += ThemedWindow_Closing;
      OAx_MainWin.Closed += ThemedWindow_Closed;
      // This subscription works only because it is made inside OnInitialized before the base call
      // raises Initialized.
      OAx_MainWin.Initialized += ThemedWindow_Initialized;
      OAx_MainWin.Loaded += ThemedWindow_Loaded;
      OAx_MainWin.KeyDown += ThemedWindow_KeyDown;

      // ribbon
      ribbon.SelectedPageChanged += ribbonBar_SelectedPageChanged;

      // page "File", group "Project"
      btnNew.ItemClick += btnNew_ItemClick;
      btnOpen.ItemClick += btnOpen_ItemClick;
      btnSave.ItemClick += btnSave_ItemClick;
      btnSaveAs.ItemClick += btnSaveAs_ItemClick;
      btnLock.ItemClick += btnLock_ItemClick;
      btnUnLock.ItemClick += btnUnLock_ItemClick;
      btnExportAsVersion.ItemClick += btnExportAsVersion_ItemClick;
      btnWriteBatch.ItemClick += btnWriteBatch_ItemClick;
      btnArchive.ItemClick += btnArchive_ItemClick;

      // page "Edit", group "Project"
      btnRun.ItemClick += btnRun_ItemClick;
      btnRunBranch.ItemClick += btnRunBranch_ItemClick;
      btnRunDebugger.ItemClick += btnRunDebugger_ItemClick;
      btnAssignParameters.ItemClick += btnAssignParameters_ItemClick;
      btnCopyElement.ItemClick += btnCopyElement_ItemClick;
      btnPasteElement.ItemClick += btnPasteElement_ItemClick;
      // The Opened handler is attached only when the snapshot button's PopupControl is a WPF
      // Popup; with any other control type or null, opening the snapshot drop-down triggers no
      // handler.
      if (btnSnapshot.PopupControl is Popup snapshotPopup)
        snapshotPopup.Opened += popupSnapshot_Opened;
      btnSnapshotCapture.ItemClick += btnSnapshotCapture_ItemClick;
      btnSnapshotRestore.ItemClick += btnSnapshotRestore_ItemClick;
      btnParameterDefine.ItemClick += btnParameterDefine_ItemClick;
      btnAssemblyReferences.ItemClick += btnAssemblyReferences_ItemClick;

      // group "Settings"
      btnColors.ItemClick += btnColors_ItemClick;
      btnSettings.ItemClick += btnSettings_ItemClick;
      btnLogViewer.ItemClick += btnLogViewer_ItemClick;

      // MCP release
      popupMcpReleaseLevels.Opened += popupMcpReleaseLevels_Opened;
      btnMcpReleaseToggle.ItemClick += btnMcpReleaseProject_ItemClick;
      itemMcpReleaseLevels.Popup += itemMcpReleaseLevels_Popup;
      // All eight release-level buttons share btnMcpReleaseLevel_ItemClick, so that handler has to
      // work out from the clicked item which level was chosen.
      btnMcpLevelParameterValues.ItemClick += btnMcpReleaseLevel_ItemClick;
      btnMcpLevelColumnNames.ItemClick += btnMcpReleaseLevel_ItemClick;
      btnMcpLevelNodeNames.ItemClick += btnMcpReleaseLevel_ItemClick;
      btnMcpLevelAppTexts.ItemClick += btnMcpReleaseLevel_ItemClick;
      btnMcpLevelNodeComments.ItemClick += btnMcpReleaseLevel_ItemClick;
      btnMcpLevelResourcePool.ItemClick += btnMcpReleaseLevel_ItemClick;
      btnMcpLevelStatisticValues.ItemClick += btnMcpReleaseLevel_ItemClick;
      btnMcpLevelExecution.ItemClick += btnMcpReleaseLevel_ItemClick;
      btnMcpRunThrough.ItemClick += btnMcpRunThrough_ItemClick;
      // The PIN item of the drop-down copies the PIN like the copy button of the status bar.
      btnMcpPinMenuCopy.ItemClick += btnMcpPinCopy_Click;

      // group "Apps"
      btnSaveApp.ItemClick += btnSaveApp_ItemClick;
      btnExtractApps.ItemClick += btnExtractApps_ItemClick;
      btnImportApp.ItemClick += btnImportApp_ItemClick;
      btnRefresh.ItemClick += btnRefresh_ItemClick;

      // group "Extras"
      btnExcelExport.ItemClick += btnExcelExport_ItemClick;

      // group "Mode"
      checkChangeModeUser.ItemClick += checkChangeModeUser_ItemClick;
      checkChangeModeDev.ItemClick += checkChangeModeDev_ItemClick;

      // group "Maintenance mode"
      btnMaintenanceModeOff.ItemClick += btnMaintenanceModeOff_ItemClick;

      // status bar
      statusMcpBadge.MouseLeftButtonDown += McpBadge_MouseLeftButtonDown;
      statusMcpCoupled.MouseRightButtonUp += McpCoupled_MouseRightButtonUp;
      // The activity indicator reuses the badge handler, so a left click on either status-bar item
      // has the same effect.
      statusMcpActivity.MouseLeftButtonDown += McpBadge_MouseLeftButtonDown;
      statusMcpSelect.MouseLeftButtonDown += McpSelectBadge_MouseLeftButtonDown;
    }
  }
}
