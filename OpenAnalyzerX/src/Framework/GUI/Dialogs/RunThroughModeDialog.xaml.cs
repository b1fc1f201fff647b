/*
 * Builds a modal confirmation window for switching on Run Through mode for a paired client. The
 * constructor fills every text from the language handler's labels, builds the list of effects from
 * the client's release-level flags, and preselects a package size and a snapshot choice. The
 * caller reads CaptureSnapshot and PackageSize after the window closes. Both are set only by the
 * switch-on button, so after cancel they keep false and the default of 10. Exceptions in either
 * button handler are passed to the owner window's exception display.
 */
using ApplicationLogic;
using auditAnalyzer;
using DevExpress.Xpf.Core;
using GUIToolbox.Handlers;
using NordaRa.Handlers;
using OAXMcpTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static NordaRa.Handlers.LanguageHandler.C_AllText;
using static NordaRa.Handlers.LanguageHandler.C_AllText.C_AllMessages;
using static NordaRa.Handlers.LanguageHandler.C_AllText.C_AllLabels;
using static NordaRa.Handlers.LanguageHandler.C_AllText.C_ToolTips;

namespace Framework.GUI.Dialogs
{
    /// <summary>
    /// Confirmation dialog (ICON-SPEC §8.6) that opens the paired client's
    /// interface for Run Through mode. Lists what will happen and offers a
    /// snapshot checkbox (default on, disabled with an empty project; note
    /// when an active snapshot exists).
    /// </summary>
    public partial class RunThroughModeDialog : DevExpress.Xpf.Core.ThemedWindow
    {
        public const int DefaultPackageSize = 10;

        /// <summary>
        /// Only these sizes are offered in the combo box; a remembered size outside this set falls
        /// back to the default.
        /// </summary>
        private static readonly int[] PackageSizes = new[] { 5, 10, 20 };

        public bool CaptureSnapshot { get; private set; }
        public int PackageSize { get; private set; } = DefaultPackageSize;

        /// <summary>
        /// Kept so the button handlers can report exceptions through the main window, which is also
        /// set as the dialog's owner.
        /// </summary>
        private readonly MainWindow _parent;

        public RunThroughModeDialog(MainWindow parent, string client, DateTime? pairedAt, OaxReleaseLevel levels, bool executionServed, bool hasSnapshot, bool canCapture, int lastPackageSize)
        {
            InitializeComponent();
            _parent = parent;
            base.Owner = parent;
            SetupDialog(client, pairedAt, levels, executionServed, hasSnapshot, canCapture, lastPackageSize);
        }

        private void SetupDialog(string client, DateTime? pairedAt, OaxReleaseLevel levels, bool executionServed, bool hasSnapshot, bool canCapture, int lastPackageSize)
        {
            C_AllLabels labels = ApplicationLogic.Application.LanguageHandler.AllText.Labels;

            Title = labels.T_McpRunThroughDialogTitle;
            txtHeader.Text = labels.T_McpRunThroughDialogTitle;
            imgHeader.Source = GUIToolbox.Handlers.IconHandler.ImageSource("manufacturing_process_2_gears-update", IconHandler.ImageSizes.Size32x32);
            // The pairing time is shown in short time format ("t"); a missing time shows "-" and a
            // null client shows as empty text.
            txtFor.Text = string.Format(labels.T2_McpRunThroughFor, client ?? string.Empty, pairedAt?.ToString("t") ?? "-");
            txtListHeader.Text = labels.T_McpRunThroughListHeader;

            BuildRows(levels, executionServed);

            txtPackage.Text = labels.T_McpRunThroughPackage;
            txtPackageHint.Text = labels.T_McpRunThroughPackageHint;
            foreach (int size in PackageSizes)
                cmbPackageSize.Items.Add(size);
            // For example, a remembered size of 20 preselects 20, while 15 or 0 preselects 10.
            cmbPackageSize.SelectedItem = PackageSizes.Contains(lastPackageSize) ? lastPackageSize : DefaultPackageSize;

            chkSnapshot.Content = labels.T_McpRunThroughSnapshot;
            chkSnapshot.IsEnabled = canCapture;
            // Needed so the empty-project tooltip still appears while the checkbox is disabled.
            ToolTipService.SetShowOnDisabled(chkSnapshot, true);
            chkSnapshot.ToolTip = canCapture ? null : ApplicationLogic.Application.LanguageHandler.AllText.ToolTips.T_SnapshotCaptureEmptyProject;
            // Starts checked only when capture is possible and no active snapshot exists; with an
            // existing snapshot it starts unchecked and the replace note below is shown instead.
            chkSnapshot.IsChecked = canCapture && !hasSnapshot;
            txtSnapshotReplaces.Text = hasSnapshot ? labels.T_McpRunThroughSnapshotReplaces : string.Empty;

            txtAgentic.Text = labels.T_McpRunThroughAgentic;
            txtWaysOut.Text = labels.T_McpRunThroughWaysOut;

            btnSwitchOn.Content = labels.T_McpRunThroughSwitchOn;
            btnCancel.Content = labels.T_Cancel;
        }

        private void BuildRows(OaxReleaseLevel levels, bool executionServed)
        {
            // A level counts only when all of its bits are present in levels, so a partial match
            // of a combined flag value counts as absent.
            bool Has(OaxReleaseLevel level) => (levels & level) == level;
            C_AllLabels labels = ApplicationLogic.Application.LanguageHandler.AllText.Labels;

            List<string> excluded = new List<string>();
            // Collects the names of the missing levels for the mappings row; with both levels
            // present the list stays empty and the row shows as included with no suffix.
            if (!Has(OaxReleaseLevel.ParameterValues)) { excluded.Add(labels.T_McpReleaseLevelParameterValues); }
            if (!Has(OaxReleaseLevel.ColumnNames)) { excluded.Add(labels.T_McpReleaseLevelColumnNames); }

            // Most results are always included. Mappings are listed always, with a
            // marker when the client's mapping level drops them from full results.
            AddRow(included: true, text: labels.T_McpRunThroughRowInsert);
            AddRow(included: true, text: labels.T_McpRunThroughRowParameters);
            AddRow(included: excluded.Count == 0,
                text: labels.T_McpRunThroughRowMappings
                + (excluded.Count == 0 ? string.Empty : string.Format(labels.T1_McpRunThroughLevelOff, string.Join(", ", excluded))));
            // Rename stays included even without the node-names level; the suffix then adds the
            // groups-only note naming that level.
            AddRow(included: true,
                text: labels.T_McpRunThroughRowRename
                + (Has(OaxReleaseLevel.NodeNames) ? string.Empty : string.Format(labels.T1_McpRunThroughRenameGroupsOnly, labels.T_McpReleaseLevelNodeNames)));
            AddRow(included: true, text: labels.T_McpRunThroughRowShow);
            // Execute is included only when the feature is served and the Execution level is
            // granted; if the feature is not served, the not-enabled note takes precedence over
            // the level-off note.
            AddRow(included: executionServed && Has(OaxReleaseLevel.Execution),
                text: labels.T_McpRunThroughRowExecute
                + (!executionServed ? labels.T_McpRunThroughFeatureNotEnabled
                    : Has(OaxReleaseLevel.Execution) ? string.Empty : string.Format(labels.T1_McpRunThroughLevelOff, labels.T_McpReleaseLevelExecution)));
            // Statistics is always listed as not included, with a question-mark icon in place of
            // the cross.
            AddRow(included: false, text: labels.T_McpRunThroughRowStatistics, iconKey: "questionmark");
        }

        private void AddRow(bool included, string text, string iconKey = null)
        {
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 1, 0, 1) };
            row.Children.Add(new Image
            {
                Source = GUIToolbox.Handlers.IconHandler.ImageSource(iconKey ?? (included ? "ok" : "delete"), IconHandler.ImageSizes.Size16x16),
                Width = 16,
                Height = 16,
                VerticalAlignment = VerticalAlignment.Center,
            });
            row.Children.Add(new TextBlock { Text = text, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
            panelRows.Children.Add(row);
        }

        private void btnSwitchOn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Falls back to the default size when nothing is selected in the combo box.
                PackageSize = cmbPackageSize.SelectedItem is int size ? size : DefaultPackageSize;
                // Checks IsEnabled as well, so no snapshot is requested when capture is
                // unavailable for an empty project.
                CaptureSnapshot = chkSnapshot.IsEnabled && (chkSnapshot.IsChecked ?? false);
                // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
                DialogResult = true;
            }
            catch (Exception ex) { _parent.DisplayException(ex); }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes with false; CaptureSnapshot and PackageSize keep their initial values.
                DialogResult = false;
            }
            catch (Exception ex) { _parent.DisplayException(ex); }
        }
    }
}
