/*
 * Builds a WPF dialog that writes a signed legacy list of the customer's custom apps that the
 * project controller marks as reviewed. The constructor fetches the reviewable apps once and shows
 * them as text, split into reviewed and not reviewed; the copy button puts that text on the
 * clipboard. A key file loaded through LegacyListWriter.LoadMasterKey, together with its path, is
 * the shared state read by the tooltip and by Create, and it is cleared on close. Create checks
 * the inputs, then Write queries the apps again, builds signature entries and metadata, and passes
 * them to LegacyListWriter.Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.Licensing;
using ApplicationLogic.Tree;
using auditAnalyzer;
using DevExpress.Xpf.Core;
using GUIToolbox.Handlers;
using dorlaVik;
using Microsoft.Win32;
using NordaRa.Handlers;
using NordaRa.Licensing;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Dialogs
{
    /// <summary>
    /// Erzeugt ein Legacy-Freigabeverzeichnis für geprüfte Custom-Apps eines Kunden.
    /// Die Liste wird mit einem registrierten Vendorkey signiert.
    /// </summary>
    public partial class CustomerLegacyListDialog : ThemedWindow
    { 
        public MainWindow ParentWindow { get; private set; }

        /// <summary>
        /// Snapshot taken at construction and used only for the on-screen summary; Write queries
        /// the controller again, so the file reflects the review state at the moment Create is
        /// clicked.
        /// </summary>
        private readonly List<(AppNodeHandler App, List<AppNodeHandler> Scripts, bool Reviewed)> _apps;
        /// <summary>
        /// Path and key are set together after a successful load and are both null otherwise, which
        /// the tooltip relies on when it formats the file name.
        /// </summary>
        private string _masterKeyPath;
        private VendorKey _masterKey;

        /// <summary>
        /// Characters Windows rejects in file names; control characters and whitespace are handled
        /// separately in CustomerFileNamePart.
        /// </summary>
        private static readonly char[] WindowsForbiddenFileNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// Erzeugt ein neues Dialog zum Erzeugen eines Legacy-Freigabeverzeichnisses für Kunden-Custom-Apps.
        /// </summary>
        /// <param name="parentWindow"></param>
        public CustomerLegacyListDialog(MainWindow parentWindow)
        {
            this.InitializeComponent();

            Owner = parentWindow;
            ParentWindow = parentWindow;

            // Must run before SetupDialog, because DescribeApps reads _apps.
            _apps = ParentWindow.ProjectController.GetReviewableCustomApps();
            SetupDialog();
        }

        private void SetupDialog()
        {
            var t = Application.LanguageHandler.AllText;

            diaCustomerLegacyList.Title = t.Dialogs.T_ApplicationName + "-" + t.Dialogs.T_CustomerLegacyListDialog;
            diaCustomerLegacyList.Icon = IconHandler.ImageSource("remove_button_ok");

            imgDialogIcon.Source = IconHandler.ImageSource("remove_button_ok");
            txtDialogLabel.Text = t.Dialogs.T_CustomerLegacyListDialog;
            txtMasterKey.Text = t.Labels.T_CustomerLegacyListMasterKey;
            txtCustomer.Text = t.Labels.T_CustomerLegacyListCustomer;
            txtTarget.Text = t.Labels.T_CustomerLegacyListTarget;

            btnCreate.Content = t.Labels.T_Create;
            btnCancel.Content = t.Labels.T_Cancel;
            btnCopy.Content = t.Labels.T_Copy;

            btnCopy.ToolTip = t.ToolTips.T_CustomerLegacyListCopy;

            btnMasterKey.Glyph = IconHandler.ImageSource("folder");
            btnTarget.Glyph = IconHandler.ImageSource("save");

            ShowMasterKeyState();
            txtApps.Text = DescribeApps();
        }

        private string DescribeApps()
        {
            var t = Application.LanguageHandler.AllText;
            var reviewed = _apps.Where(a => a.Reviewed).ToList();
            var notReviewed = _apps.Where(a => !a.Reviewed).ToList();

            var text = new StringBuilder();
            var headingReviewed = string.Format(t.Labels.T1_CustomerLegacyListCountReviewed, reviewed.Count);
            var headingNotReviewed = string.Format(t.Labels.T1_CustomerLegacyListCountNotReviewed, notReviewed.Count);

            text.AppendLine(headingReviewed);
            text.AppendLine(headingNotReviewed);
            // The separator is as long as the longer heading; for example, headings of 22 and 26
            // characters give a line of 26 '=' signs.
            text.AppendLine(new string('=', Math.Max(headingReviewed.Length, headingNotReviewed.Length)));
            text.AppendLine();

            Add(text, string.Format(t.Labels.T1_CustomerLegacyListReviewed, reviewed.Count), reviewed);
            Add(text, string.Format(t.Labels.T1_CustomerLegacyListNotReviewed, notReviewed.Count), notReviewed);

            // TrimEnd drops the blank line that Add appends after the last group.
            return text.ToString().TrimEnd();
        }

        internal static void Add(StringBuilder text, string heading, List<(AppNodeHandler App, List<AppNodeHandler> Scripts, bool Reviewed)> apps)
        {
            // An empty group gets no heading at all, so the summary shows only the groups that
            // contain apps.
            if (apps.Count == 0)
            {
                return;
            }

            text.AppendLine(heading);

            foreach (var x in apps)
            {
                // Each app line shows version, name and global ID, and its script names follow on
                // lines indented further.
                text.AppendLine($"  [{x.App.App.VersionString}] {x.App.App.Name} ({x.App.App.GlobalID})");

                foreach (var script in x.Scripts)
                {
                    text.AppendLine($"      {script.DisplayName}");
                }
            }

            text.AppendLine();
        }

        private void btnMasterKey_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Filter = "vKey|*.vkey",
            };

            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            // Clearing first means a failed load leaves no key at all rather than the previous
            // one, and the catch block then shows the question-mark state.
            _masterKey = null;
            _masterKeyPath = null;
            txtBoxMasterKey.Text = string.Empty;

            try
            {
                _masterKey = LegacyListWriter.LoadMasterKey(
                    dialog.FileName,
                    Path.GetFileName(dialog.FileName),
                    VendorKeyRegistry.IsRegisteredVendorKey);
            }
            catch (Exception ex)
            {
                ShowMasterKeyState();
                ParentWindow.DisplayException(ex);
                return;
            }

            // The path is stored only after a successful load, so the key and its path never
            // disagree.
            _masterKeyPath = dialog.FileName;
            txtBoxMasterKey.Text = Path.GetFileName(_masterKeyPath);

            ShowMasterKeyState();
        }

        private void ShowMasterKeyState()
        {
            var t = Application.LanguageHandler.AllText;
            var loaded = _masterKey != null;
            imgMasterKeyState.Source = IconHandler.ImageSource(loaded ? "ok" : "questionmark");

            // The tooltip shows the key file name, its GUID, the owner's company, or "-" when
            // there is no owner, and its creation date in the current culture.
            imgMasterKeyState.ToolTip = loaded
                ? string.Format(
                    t.ToolTips.T4_CustomerLegacyListMasterKeyLoaded,
                    Path.GetFileName(_masterKeyPath),
                    _masterKey.Guid.ToString("D"),
                    _masterKey.Owner?.Company ?? "-",
                    _masterKey.CreatedAt.ToString("d", System.Globalization.CultureInfo.CurrentCulture))
                : t.ToolTips.T_CustomerLegacyListNoMasterKey;
        }

        private void btnTarget_Click(object sender, RoutedEventArgs e)
        {
            var projectFile = ParentWindow.ProjectController?.Project?.ProjectSaveFilePath;
            // The save dialog starts in the project's folder; an unsaved project gives null, which
            // lets the dialog choose its own folder.
            var folder = string.IsNullOrWhiteSpace(projectFile) ? null : Path.GetDirectoryName(projectFile);
            var customerPart = CustomerFileNamePart(txtBoxCustomer.Text);
            // The name is a timestamp in yyyyMMddHHmmss form, then _OATX_Signatures_Custom, then
            // "_" and the cleaned customer name if one is left, for example
            // ..._Custom_North_Shop.leg for "North Shop".
            var defaultName = $"{DateTime.Now:yyyyMMddHHmmss}_OATX_Signatures_Custom"
                + (customerPart.Length > 0 ? "_" + customerPart : string.Empty) + ".leg";
            var path = ParentWindow.ShowSaveFileDialogGeneric("Legacy|*.leg", defaultName, folder);

            // A cancelled save dialog leaves the previously chosen target in place.
            if (!string.IsNullOrWhiteSpace(path))
            {
                txtBoxTarget.Text = path;
            }
        }

        /// <summary>
        /// Bereinigt den Kundennamen zu einem Dateinamensteil, ohne Windows-verbotene Zeichen.
        /// Der angezeigte Kundenname selbst bleibt dabei unveraendert.
        /// </summary>
        private static string CustomerFileNamePart(string customer)
        {
            if (string.IsNullOrWhiteSpace(customer))
            {
                return string.Empty;
            }

            const int maximumLength = 40;
            var text = new StringBuilder();
            var gap = false;

            // Trimming happens before the loop, so leading and trailing spaces never become
            // underscores.
            foreach (var c in customer.Trim())
            {
                // Unerlaubte, steuernde und leerzeichenartige Zeichen werden zu "_" zusammengefasst.
                var allowed = char.IsWhiteSpace(c) || c < 32 || WindowsForbiddenFileNameChars.Contains(c) ? '_' : c;

                // Runs of replaced characters collapse into one underscore; for example, "A / B"
                // becomes "A_B", because the space, slash and space map to '_' and only the first
                // is kept.
                if (allowed == '_' && gap)
                {
                    continue;
                }

                text.Append(allowed);
                gap = allowed == '_';
            }

            var part = text.ToString();

            // Truncation to 40 characters happens before the final trim, so the result can be
            // shorter than 40 characters, or empty.
            if (part.Length > maximumLength)
            {
                part = part[..maximumLength];
            }

            // Underscores, dots and spaces at either end are removed, so a name made only of
            // forbidden characters yields an empty part, and the file name then gets no customer
            // suffix.
            return part.Trim('_', '.', ' ');
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty summary is not copied, and clipboard failures are reported instead of
                // being thrown.
                if (!string.IsNullOrEmpty(txtApps.Text))
                {
                    Clipboard.SetText(txtApps.Text);
                }
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            var t = Application.LanguageHandler.AllText;
            var customer = txtBoxCustomer.Text?.Trim();
            var target = txtBoxTarget.Text?.Trim();

            // Die Liste soll nicht krachen, wenn nicht alle Pflichtangaben gesetzt wurden.
            if (_masterKey == null || string.IsNullOrEmpty(customer) || string.IsNullOrEmpty(target))
            {
                // The dialog stays open so the user can fill in the missing key, customer or
                // target.
                ParentWindow.DisplayInfoMessage(t.Messages.Informations.T_CustomerLegacyListInputMissing, this);
                return;
            }

            try
            {
                var count = Write(customer, target);

                ParentWindow.DisplayInfoMessage(
                    string.Format(t.Messages.Informations.T3_CustomerLegacyListCreated, customer, count, target),
                    this);
                // The dialog closes only after a successful write; on an exception it stays open
                // with all inputs kept.
                Close();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        private int Write(string customer, string target)
        {
            // The target is checked before any apps are collected.
            LegacyListWriter.CheckTarget(target);

            var apps = ParentWindow.ProjectController.GetReviewableCustomApps()
                .Where(x => x.Reviewed)
                .ToList();

            // Caught in btnCreate_Click and shown to the user; no file is written.
            if (apps.Count == 0)
            {
                throw new InvalidOperationException("Es ist keine Custom-App als geprüft markiert.");
            }

            var entries = new List<AppSignatureEntry>();
            var meta = LegacyListMeta.Common($"openAnalyzerX {Application.ApplicationVersion}", "OaxReviewed", DateTime.Now.ToString("yyyyMMddHHmmss"));

            // Only the first tuple element, the app node, is used; the script list and the review
            // flag are discarded.
            foreach (var (script, _, _) in apps)
            {
                var app = script.App;
                var guid = app.VendorInfo?.VendorGuid;

                // A single app without a vendor GUID aborts the whole write, so a partial list is
                // never produced.
                if (guid is null || guid.Value == Guid.Empty)
                {
                    throw new InvalidDataException($"Die App {app.GlobalID} v{app.VersionString} hat keine Hersteller-GUID.");
                }

                // The normalized form of the signature is stored; the second value returned is
                // ignored.
                var (signature, _) = SignatureListFormat.NormalizeSignature(app.Signature);
                entries.Add(new AppSignatureEntry(app.GlobalID, app.VersionString, guid.Value, signature));

                // Review details are added only for apps found in CustomAppReviews, keyed by
                // signature hash, with the value holding ID and version, reviewer, UTC time and
                // channel separated by semicolons.
                if (CustomAppReviews.TryGet(script.SignatureHash, out var entry))
                {
                    meta[$"Review|{entry.SignatureHash}"] = $"{entry.GlobalId} {entry.Version}; {entry.ReviewedBy}; {entry.ReviewedAtUtc:yyyy-MM-ddTHH:mm:ssZ}; {entry.Via}";
                }
            }

            // Set after the loop, so these keys overwrite any entry of the same name.
            meta["Kind"] = "Custom";
            meta["Customer"] = customer;

            var projectFile = ParentWindow.ProjectController?.Project?.ProjectSaveFilePath;

            if (!string.IsNullOrWhiteSpace(projectFile))
            {
                // The project file is recorded as a source only once the project has been saved.
                meta["SourceFiles"] = LegacyListMeta.FileNames(new[] { projectFile });
            }

            LegacyListMeta.AddAppVersions(meta, entries);

            // The null-forgiving operators hold because btnCreate_Click returns early when
            // _masterKey is null.
            LegacyListWriter.Write(target,
                entries,
                VendorKeyRegistry.LegacyKeys,
                _masterKey!,
                LegacyListWriter.KeyNameOf(_masterKeyPath, _masterKey!),
                meta);

            // Returns the number of apps written, which the success message reports.
            return entries.Count;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Drops the key reference when the window closes, so a closed dialog no longer holds
            // the loaded key.
            _masterKey = null;
            _masterKeyPath = null;
            base.OnClosed(e);
        }
    }
}
