/*
 * Builds the main window around an already created application object and gives other classes its
 * services: message boxes, file dialogs, a timed status strip, the wait cursor, ribbon page
 * selection and the one project view. The constructor sets the settings store, builds the
 * ProjectController and the UserView, and starts a UI heartbeat. The Loaded handler restores the
 * layout, starts the MCP server when it is switched on, shows the project, opens the startup file
 * and then runs the start jobs once: licence warnings, proxy detection and the version check.
 * Closing asks to save and stores the layout; Closed stops the server, closes the project and
 * saves the settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Tree;
using auditAnalyzer.Data;
using auditAnalyzer.Views;
using CBClient;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Ribbon;
using Framework.GUI.Dialogs;
using Framework.Handlers;
using GUIToolbox.Handlers;
using NordaRa;
using NordaRa.Handlers;
using priroLix;

namespace auditAnalyzer
{
    /// <summary>
    /// Priority of an entry of the status-info strip: a background entry does not replace a progress entry of
    /// another owner while that one is shown.
    /// </summary>
    public enum StatusInfoPriority
    {
        /// <summary>
        /// The numeric order matters because ShowStatusInfo compares priorities with "&lt;":
        /// Background (0) yields to Progress (1), so swapping the values would swap which entry
        /// wins.
        /// </summary>
        Background = 0,
        Progress = 1
    }

    /// <summary>
    /// The core of the main window: construction, the services other classes call (messages, file dialogs, status
    /// strip, wait cursor, ribbon page, view), the start jobs after the window opened (proxy, update check, licence
    /// warnings, MCP server) and the window events.
    /// </summary>
    public partial class MainWindow : ThemedWindow
    {
        /// <summary>
        /// Pack URIs with siteoforigin resolve against the folder the program runs from, so the
        /// icons are loose files under repository/icons and not embedded resources.
        /// </summary>
        public const string McpReleaseLevelIconOn = "pack://siteoforigin:,,,/repository/icons/16x16/ok.png";
        public const string McpReleaseLevelIconOff = "pack://siteoforigin:,,,/repository/icons/16x16/delete.png";

        /// <summary>
        /// Target name of the proxy detection at the start (log suffix).
        /// </summary>
        private const string ProxyTargetName = "Main";

        /// <summary>
        /// Stays null unless IsMcpEnabled was true when the window loaded; ThemedWindow_Closed
        /// calls Stop through "?." for that reason.
        /// </summary>
        private McpServerController _McpServerController;
        /// <summary>
        /// Readonly and created with the window, so the list object is never swapped for another.
        /// </summary>
        private readonly List<McpPendingSelection> _mcpPendingSelections = new List<McpPendingSelection>();
        private DispatcherTimer _mcpActivityTimer;
        private DispatcherTimer _mcpSelectTimer;

        /// <summary>
        /// Owner of the entry shown in the status strip; null means the strip is empty and any next
        /// entry is accepted. The timer tick resets it.
        /// </summary>
        private object _statusInfoOwner;
        /// <summary>
        /// Priority of the shown entry; it only counts while _statusInfoOwner is not null.
        /// </summary>
        private StatusInfoPriority _statusInfoPriority;
        /// <summary>
        /// Created on the first ShowStatusInfo call and reused; each accepted entry restarts it.
        /// </summary>
        private DispatcherTimer _statusInfoTimer;

        /// <summary>
        /// Makes RunStartJobsAsync a one-time job for this window even if Loaded fires again.
        /// </summary>
        private bool _startJobsDone;

        /// <summary>
        /// Set once in the constructor and never null after it, so members dereference it freely.
        /// </summary>
        public ApplicationLogic.Application Application { get; private set; }

        /// <summary>
        /// Created in the constructor after InitializeComponent; it needs this window and builds
        /// its views into UserView.
        /// </summary>
        public ProjectController ProjectController { get; private set; }

        /// <summary>
        /// The only content ever put into userViewHost, both at construction and in SetView.
        /// </summary>
        public UserView UserView { get; private set; }

        /// <summary>
        /// Project file given to the program (file association); opened once the window is shown.
        /// </summary>
        public string StartupProjectFile { get; set; }

        /// <summary>
        /// The order of the steps matters: settings and directories are set first so that controls
        /// built by InitializeComponent and by the controller read the right values.
        /// </summary>
        public MainWindow(ApplicationLogic.Application application)
        {
            // Failing here on null lets every other member use Application without checking it.
            Application = application ?? throw new ArgumentNullException(nameof(application));
            // the dialogs keep their bounds and the proxy credentials in the session settings of the application
            // (read at the start, saved when the window closes)
            if (Application.SessionSettings != null)
            {
                // When the application has no session settings, DynamicSettings keeps the store it
                // already had.
                DynamicSettings.Settings = Application.SessionSettings;
            }
            // the reviews of custom apps are the user's
            ApplicationLogic.Licensing.CustomAppReviews.Directory = Application.SystemSettings.ResolvedUserDir;
            // Creates the named XAML elements (userViewHost, ribbon, status strip controls) that
            // the next lines and all other members use, so nothing named can be touched before it.
            InitializeComponent();

            // CreateViews needs both the controller and the view, so it runs only after both exist
            // and the view is placed in its host.
            ProjectController = new ProjectController(this);
            UserView = new UserView(this);
            userViewHost.Content = UserView;
            ProjectController.CreateViews(UserView);

            // signs of life of the UI thread for the MCP instance tool (ExecutionHeartbeat.UiIdleMs)
            var uiBeat = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(500) };
            // Background priority means the tick only runs when the dispatcher has no more urgent
            // work, so a blocked or busy UI thread stops the beats every 500 ms. A started
            // DispatcherTimer is held by its dispatcher, so the local variable is enough to keep
            // it running.
            uiBeat.Tick += (_, _) => ApplicationLogic.Tasks.ExecutionHeartbeat.BeatUi();
            uiBeat.Start();
        }

        #region MCP flags

        /// <summary>
        /// The MCP server is switched on in the system settings (in force only with its licence).
        /// </summary>
        public bool IsMcpEnabled => Application?.SystemSettings?.Mcp?.EnableMcpServer == true;

        /// <summary>
        /// The MCP server also registers at the MCP service (instance id, selection requests).
        /// </summary>
        public bool IsMcpServiceEnabled => IsMcpEnabled && Application.SystemSettings.Mcp.EnableMcpServiceRegistration;

        #endregion

        #region Messages

        /// <summary>
        /// Read on every access, so each message uses the texts of the language handler as they are
        /// at that moment.
        /// </summary>
        private static LanguageHandler.C_AllText Texts => ApplicationLogic.Application.LanguageHandler.AllText;

        /// <summary>
        /// The caller's owner wins; without one the main window owns the dialog only once it is
        /// loaded, because WPF refuses a window that was never shown as an owner. Before loading
        /// the dialog has no owner.
        /// </summary>
        private Window GetOwner(Window owner)
        {
            return owner ?? (IsLoaded ? this : null);
        }

        /// <summary>
        /// Shows the message box of the program; the button that closed it. A null title gives the title of the
        /// message type.
        /// </summary>
        private MessageBoxDialog.MessageBoxButtonID ShowMessage(string message, string title, MessageBoxDialog.MessageBoxType type, MessageBoxDialog.MessageBoxButtons buttons,
            Window owner, MessageBoxDialog.MessageBoxButtonID defaultButton = MessageBoxDialog.MessageBoxButtonID.None)
        {
            // ShowDialog blocks until the box is closed, so Result is the button chosen by then.
            MessageBoxDialog dialog = new MessageBoxDialog(message, type, buttons, GetOwner(owner), title, defaultButton);
            dialog.ShowDialog();
            return dialog.Result;
        }

        public void LogException(Exception exception)
        {
            // A null exception gives a null log message instead of throwing here.
            _Logger.Error(exception, exception?.Message);
        }

        /// <summary>
        /// Logs the exception and shows its message (with the messages of its inner exceptions).
        /// </summary>
        public void DisplayException(Exception exception, Window owner = null)
        {
            // A null exception is neither logged nor shown.
            if (exception == null)
            {
                return;
            }
            LogException(exception);
            // Clears any wait cursor left by the failed operation so the error box is not shown
            // under it.
            ResetCursor();

            // Walks the InnerException chain and keeps each non-blank message once, in order.
            // Example: "Load failed" wrapping "Load failed" wrapping "File missing" shows two
            // paragraphs, "Load failed" and "File missing".
            List<string> messages = new List<string>();
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (!string.IsNullOrWhiteSpace(e.Message) && !messages.Contains(e.Message))
                {
                    messages.Add(e.Message);
                }
            }
            // A null title lets the box use the title of the Error type.
            ShowMessage(string.Join("\r\n\r\n", messages), null, MessageBoxDialog.MessageBoxType.Error, MessageBoxDialog.MessageBoxButtons.OK, owner);
        }

        public void DisplayErrorMessage(string message, Window owner = null)
        {
            DisplayErrorMessageWithTitle(message, null, owner);
        }

        public void DisplayErrorMessageWithTitle(string message, string title, Window owner = null)
        {
            ShowMessage(message, title, MessageBoxDialog.MessageBoxType.Error, MessageBoxDialog.MessageBoxButtons.OK, owner);
        }

        public void DisplayInfoMessage(string message, Window owner = null)
        {
            DisplayInfoMessageWithTitle(message, null, owner);
        }

        public void DisplayInfoMessageWithTitle(string message, string title, Window owner = null)
        {
            ShowMessage(message, title, MessageBoxDialog.MessageBoxType.Information, MessageBoxDialog.MessageBoxButtons.OK, owner);
        }

        /// <summary>
        /// Yes is the preselected button by default; only Yes gives true, so any other way of
        /// closing the box counts as no.
        /// </summary>
        public bool DisplayYesNoMessage(string message, Window owner = null, MessageBoxDialog.MessageBoxButtonID defaultButton = MessageBoxDialog.MessageBoxButtonID.Yes)
        {
            return DisplayYesNoMessageWithTitle(message, null, owner, defaultButton);
        }

        public bool DisplayYesNoMessageWithTitle(string message, string title, Window owner = null, MessageBoxDialog.MessageBoxButtonID defaultButton = MessageBoxDialog.MessageBoxButtonID.Yes)
        {
            return ShowMessage(message, title, MessageBoxDialog.MessageBoxType.Question, MessageBoxDialog.MessageBoxButtons.YesNo, owner, defaultButton) == MessageBoxDialog.MessageBoxButtonID.Yes;
        }

        /// <summary>
        /// True for yes, false for no, null for cancel.
        /// </summary>
        public bool? DisplayYesNoCancelMessage(string message, Window owner = null)
        {
            return DisplayYesNoCancelMessageWithTitle(message, null, owner);
        }

        public bool? DisplayYesNoCancelMessageWithTitle(string message, string title, Window owner = null)
        {
            // Any result other than Yes or No, cancel included, maps to null.
            return ShowMessage(message, title, MessageBoxDialog.MessageBoxType.Question, MessageBoxDialog.MessageBoxButtons.YesNoCancel, owner) switch
            {
                MessageBoxDialog.MessageBoxButtonID.Yes => true,
                MessageBoxDialog.MessageBoxButtonID.No => false,
                _ => null
            };
        }

        #endregion

        #region File dialogs

        /// <summary>
        /// Adds the dot when it is missing, so ("Project", "xyz") and ("Project", ".xyz") both give
        /// "Project (*.xyz)|*.xyz". The extension must not be null.
        /// </summary>
        private static string GetFilter(string title, string extension)
        {
            string ext = extension.StartsWith(".") ? extension : "." + extension;
            return $"{title} (*{ext})|*{ext}";
        }

        /// <summary>
        /// Asks for a file of the given extension to open; null when cancelled.
        /// </summary>
        public string ShowOpenFileDialog(string title, string extension, string initialDirectory = null)
        {
            // CheckFileExists keeps the dialog open until an existing file is picked, so a
            // returned name points to a file that existed at that moment.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = title,
                Filter = GetFilter(title, extension),
                CheckFileExists = true
            };
            // A blank or missing initial directory is ignored and the dialog picks its own start
            // folder.
            if (!string.IsNullOrWhiteSpace(initialDirectory) && Directory.Exists(initialDirectory))
            {
                dialog.InitialDirectory = initialDirectory;
            }
            // ShowDialog returns a nullable bool; only true counts as a choice, so both false and
            // null give null.
            return dialog.ShowDialog(this) == true ? dialog.FileName : null;
        }

        /// <summary>
        /// Asks for a file of the given extension to save to; null when cancelled.
        /// </summary>
        public string ShowSaveFileDialog(string title, string extension, string defaultName = null, string initialDirectory = null)
        {
            // AddExtension with DefaultExt appends the extension when the user types a name
            // without one.
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = title,
                Filter = GetFilter(title, extension),
                DefaultExt = extension,
                AddExtension = true,
                FileName = defaultName ?? string.Empty
            };
            // Same rule as the open dialog: only an existing folder is used as the start folder.
            if (!string.IsNullOrWhiteSpace(initialDirectory) && Directory.Exists(initialDirectory))
            {
                dialog.InitialDirectory = initialDirectory;
            }
            return dialog.ShowDialog(this) == true ? dialog.FileName : null;
        }

        /// <summary>
        /// Save dialog with a filter of the caller ("Name|*.ext"); null when cancelled.
        /// </summary>
        public string ShowSaveFileDialogGeneric(string filter, string defaultName, string initialDirectory)
        {
            // The filter is passed on unchanged and no title or default extension is set, so the
            // caller's filter string alone decides which file types are offered.
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = filter,
                AddExtension = true,
                FileName = defaultName ?? string.Empty
            };
            if (!string.IsNullOrWhiteSpace(initialDirectory) && Directory.Exists(initialDirectory))
            {
                dialog.InitialDirectory = initialDirectory;
            }
            return dialog.ShowDialog(this) == true ? dialog.FileName : null;
        }

        #endregion

        #region Status strip, cursor, ribbon, view

        /// <summary>
        /// Shows a message with an icon in the status strip for the given time. An entry of another owner with a
        /// lower priority does not replace a shown one; the entry is removed after the time unless replaced.
        /// </summary>
        public void ShowStatusInfo(string message, string icon, StatusInfoPriority priority, object owner, TimeSpan duration)
        {
            // Rejected only when another owner's entry is shown with a higher priority. Example: a
            // Progress entry of owner A is shown; a Background entry of B is dropped, a Progress
            // entry of B replaces it, and any entry of A replaces its own. A dropped call leaves
            // the running timer alone.
            if (_statusInfoOwner != null && !ReferenceEquals(owner, _statusInfoOwner) && priority < _statusInfoPriority)
            {
                return;
            }
            _statusInfoOwner = owner;
            _statusInfoPriority = priority;
            txtStatusInfo.Text = message ?? string.Empty;
            // A blank icon shows the message without an image.
            imgStatusInfo.Source = string.IsNullOrWhiteSpace(icon) ? null : IconHandler.ImageSource(icon);
            statusInfo.Visibility = Visibility.Visible;

            if (_statusInfoTimer == null)
            {
                // Background priority means the strip is cleared only when the UI thread is not
                // busy with more urgent work.
                _statusInfoTimer = new DispatcherTimer(DispatcherPriority.Background);
                _statusInfoTimer.Tick += StatusInfoTimer_Tick;
            }
            // Stopping before setting Interval restarts the countdown, so each accepted entry gets
            // its full time. A zero or negative duration becomes one second.
            _statusInfoTimer.Stop();
            _statusInfoTimer.Interval = duration <= TimeSpan.Zero ? TimeSpan.FromSeconds(1) : duration;
            _statusInfoTimer.Start();
        }

        /// <summary>
        /// Stopping makes the timer one-shot, and clearing the owner lets any next entry in,
        /// whatever its priority.
        /// </summary>
        private void StatusInfoTimer_Tick(object sender, EventArgs e)
        {
            _statusInfoTimer.Stop();
            _statusInfoOwner = null;
            txtStatusInfo.Text = string.Empty;
            imgStatusInfo.Source = null;
            statusInfo.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application and does not count calls, so one
        /// ResetCursor ends any number of ShowWaitCursor calls.
        /// </summary>
        public void ShowWaitCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void ResetCursor()
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Selects the ribbon page "page&lt;name&gt;" (e.g. "Edit").
        /// </summary>
        public void SelectRibbonPage(string name)
        {
            // FindName looks the name up in the window's XAML names, so "Edit" finds "pageEdit".
            // An unknown name, or a named element that is not a RibbonPage, leaves the selection
            // as it is.
            if (FindName("page" + name) is RibbonPage page)
            {
                ribbon.SelectedPage = page;
            }
        }

        /// <summary>
        /// Shows the project view (the only view there is) with the given node selected.
        /// </summary>
        public void SetView(BaseNodeHandler node)
        {
            // Puts the single UserView back into the host first; a node that is not an
            // ExecutableNodeHandler leaves the selected node unchanged.
            userViewHost.Content = UserView;
            if (node is ExecutableNodeHandler executable)
            {
                ProjectController.SelectedNodeHandler = executable;
            }
        }

        public static Brush CreateFrozenBrush(string color)
        {
            // ConvertFromString takes color names and hex forms such as "#FF0000" and throws on a
            // string it cannot read. Freezing makes the brush read-only, so it can be shared and
            // used from any thread.
            SolidColorBrush brush = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(color));
            brush.Freeze();
            return brush;
        }

        #endregion

        #region Proxy and update check

        /// <summary>
        /// A hint for a failed proxy or update server request, read from the status in the result message of the
        /// proxy check; empty when there is none. isUpdateNotifier: a timeout points at the update server instead of
        /// the proxy.
        /// </summary>
        public string GetProxyHint(string resultMessage, Uri testUri, bool isUpdateNotifier)
        {
            // The first matching check wins, so a message holding both "{403}" and "timeout" gives
            // the 403 hint. A null message is treated as empty and yields an empty hint.
            var infos = Texts.Messages.Informations;
            string message = resultMessage ?? string.Empty;
            string target = testUri?.ToString() ?? string.Empty;

            // The status text is matched as written in the message, either the code in braces or
            // the .NET status name.
            if (message.Contains("{403}") || message.Contains("Forbidden"))
            {
                return string.Format(infos.T1_ProxyHint_403, target);
            }
            if (message.Contains("{404}") || message.Contains("NotFound"))
            {
                return string.Format(infos.T1_ProxyHint_404, target);
            }
            // This hint takes no target and is returned as it stands.
            if (message.Contains("11001"))
            {
                return infos.T_ProxyHint_11001;
            }
            if (message.Contains("{4}"))
            {
                return string.Format(infos.T1_ProxyHint_4, target);
            }
            // Matched without regard to case, so "Timeout", "TIMEOUT" and "timed out" all count.
            if (message.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) >= 0 || message.IndexOf("timed out", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (isUpdateNotifier)
                {
                    return string.Format(infos.T1_TimeOutHint_UPDATENOTIFIER, testUri?.Host);
                }
                // The hint for the other callers names the host and port of the proxy that
                // HttpClient would use for the test address; a null proxy leaves both places empty
                // in the formatted text.
                Uri proxy = testUri == null ? null : HttpClientDefaultProxyOf(testUri);
                return string.Format(infos.T2_TimeOutHint_PROXY, proxy?.Host, proxy?.Port);
            }
            return string.Empty;
        }

        private static Uri HttpClientDefaultProxyOf(Uri testUri)
        {
            // Any failure while asking for the default proxy gives null, so building a hint never
            // throws from here.
            try
            {
                return System.Net.Http.HttpClient.DefaultProxy?.GetProxy(testUri);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the proxy to the update server (the user's manual address or the system proxy), asks for
        /// credentials when the proxy wants them and hands the proxy in force to the update client and to the app
        /// scripts. False when the update server cannot be reached through it.
        /// </summary>
        private async Task<bool> InitProxyAsync()
        {
            var messages = Texts.Messages;
            // Built from BaseHandler.ProxyTestUrl; a malformed address throws, and
            // RunStartJobsAsync catches that and shows the proxy warning.
            Uri testUri = new Uri(BaseHandler.ProxyTestUrl);
            ProxyProvider provider = new ProxyProvider
            {
                ManualProxyAddress = Application.UserSettings.ManualProxyAddress,
                ManualProxyBypassOnLocal = Application.UserSettings.BypassProxyOnLocal
            };
            // Stored credentials are only read when the user chose to save them; otherwise the
            // provider gets none.
            if (Application.UserSettings.SaveProxyCredentials)
            {
                provider.Username = ReadStoredCredential("PX");
                provider.Password = ReadStoredCredential("PY");
            }

            (bool proxyUsed, string result) = await Task.Run(() =>
            {
                // The proxy check runs on a thread-pool thread so the network wait does not freeze
                // the window; the tuple carries the out message back.
                bool used = provider.ProxyExists(testUri, out string message, ProxyTargetName, true);
                return (used, message);
            });

            // The static flags of ProxyProvider hold the outcome of the check just made. Three
            // cases follow: a login is needed, a proxy is used but not authenticated, or the proxy
            // is taken as it is.
            if (ProxyProvider.NeedsAuthentication && !ProxyProvider.IsAuthenticated)
            {
                // Declining the login ends the proxy setup with false, so RunStartJobsAsync skips
                // the version check and BaseHandler.Proxy is not set.
                if (!DisplayYesNoMessage(string.Format(messages.Questions.T1_UpdateNotifierProxyLogin, Environment.NewLine)))
                {
                    DisplayInfoMessage(messages.Informations.T_UpdateNotifierProxyLoginRejected);
                    return false;
                }
                // the dialog tests the credentials against the update server
                ProxyCredentialDialog dialog = new ProxyCredentialDialog(provider, testUri, this);
                // A cancelled dialog fails, and so does a confirmed one whose credentials were
                // still not accepted.
                if (dialog.ShowDialog() != true || !ProxyProvider.IsAuthenticated)
                {
                    DisplayInfoMessage(messages.Informations.T_UpdateNotifierProxyLoginFailed);
                    return false;
                }
            }
            else if (proxyUsed && !ProxyProvider.IsAuthenticated)
            {
                // a proxy is set but the update server did not answer through it
                _Logger.Warn("Proxy check failed: " + result);
                // The wording depends on whether the user gave a manual proxy address, and the
                // variant with a hint is used only when GetProxyHint found one.
                bool manual = !string.IsNullOrWhiteSpace(Application.UserSettings.ManualProxyAddress);
                string hint = GetProxyHint(result, testUri, true);
                string text = string.IsNullOrWhiteSpace(hint)
                    ? string.Format(manual ? messages.Informations.T1_UpdateNotifierManualProxyErrorNoResult : messages.Informations.T1_UpdateNotifierSystemProxyErrorNoResult, result)
                    : string.Format(manual ? messages.Informations.T2_UpdateNotifierManualProxyError : messages.Informations.T2_UpdateNotifierSystemProxyError, result, hint);
                DisplayInfoMessage(text);
                // The false return makes RunStartJobsAsync skip the version check, and
                // BaseHandler.Proxy is left as it was.
                provider.PublishNoProxySnapshot();
                return false;
            }

            // the proxy in force: the fixed proxy found for the update server, else the default (direct or system)
            BaseHandler.Proxy = provider.Proxy;
            // Published only after BaseHandler.Proxy has been set, on the success path.
            provider.PublishProxySnapshot(testUri);
            return true;
        }

        private static string ReadStoredCredential(string key)
        {
            // Reads the value under the given key with an empty default; a blank value gives null,
            // otherwise the result of DecryptTD.
            string stored = DynamicSettings.Settings.GetStringValue(key, string.Empty);
            return string.IsNullOrWhiteSpace(stored) ? null : NordaRa.Common.SecurityFuctions.DecryptTD(stored);
        }

        /// <summary>
        /// Asks the update server for a newer program version; a newer one is shown, a failure only logged.
        /// </summary>
        private async Task CheckProgramVersionAsync()
        {
            try
            {
                // Runs on a thread-pool thread; an empty or blank result means there is nothing to
                // show.
                string message = await Task.Run(() => Application.CheckProgramVersion(ApplicationLogic.Application.ApplicationVersion));
                if (!string.IsNullOrWhiteSpace(message))
                {
                    DisplayInfoMessage(message);
                }
            }
            catch (Exception exception)
            {
                // An error from showing the message is caught here too, so the version check never
                // ends the start jobs with an exception.
                LogException(exception);
            }
        }

        /// <summary>
        /// The jobs of the start that need the open window: licence warnings, proxy and update check.
        /// </summary>
        private async Task RunStartJobsAsync()
        {
            // Checked and set before the first await, so a second call made while the first is
            // still waiting returns at once.
            if (_startJobsDone)
            {
                return;
            }
            _startJobsDone = true;

            // the warnings InitApplication collected (template licences, vendor certificates), shown once
            if (ApplicationLogic.Application.InitLicenseErrors.Count > 0)
            {
                // Each collected warning becomes one paragraph of a single box.
                DisplayInfoMessage(string.Join("\r\n\r\n", ApplicationLogic.Application.InitLicenseErrors));
            }

            // InitApplication has put the user's override into the system settings
            if (!Application.SystemSettings.EnableWebfeatures)
            {
                // With web features off, neither the proxy setup nor the version check runs.
                return;
            }
            try
            {
                // A false result skips the version check; the proxy setup has already told the
                // user why.
                if (!await InitProxyAsync())
                {
                    return;
                }
            }
            catch (Exception exception)
            {
                // the start goes on without web features
                LogException(exception);
                // Shown for ten seconds with Progress priority and the window as owner, so
                // background entries of other owners cannot hide it meanwhile.
                ShowStatusInfo(Texts.Messages.Warnings.T_ProxyCheckFailed, "warning_danger", StatusInfoPriority.Progress, this, TimeSpan.FromSeconds(10));
                return;
            }
            // Reached only when the proxy setup succeeded.
            await CheckProgramVersionAsync();
        }

        #endregion

        #region Window events

        /// <summary>
        /// Errors are only logged, so a missing text or a failing ribbon update does not stop the
        /// window from opening.
        /// </summary>
        private void ThemedWindow_Initialized(object sender, EventArgs e)
        {
            try
            {
                Title = Texts.Dialogs.T_ApplicationName + " " + ApplicationLogic.Application.ApplicationVersion;
                ApplicationModeNameUser = Texts.ToolTips.T_ChangeApplicationModeUser;
                ApplicationModeNameDeveloper = Texts.ToolTips.T_ChangeApplicationModeDeveloper;
                SetupRibbonToolTips();
                UpdateModeItems();
            }
            catch (Exception exception)
            {
                LogException(exception);
            }
        }

        private void SetupRibbonToolTips()
        {
            var tips = Texts.ToolTips;
            // Each pair gives a ribbon item its localised tool tip; a new ribbon item needs its
            // own pair here, and the field must be a FrameworkContentElement for the tuple to
            // accept it.
            foreach ((FrameworkContentElement item, string tip) in new (FrameworkContentElement, string)[]
                     {
                         (btnNew, tips.T_New), (btnOpen, tips.T_Open), (btnSave, tips.T_Save), (btnSaveAs, tips.T_SaveAs),
                         (btnLock, tips.T_LockProject), (btnUnLock, tips.T_UnLockProject), (btnExportAsVersion, tips.T_ExportForVersion),
                         (btnWriteBatch, tips.T_ExportBatchFile), (btnArchive, tips.T_CreateArchive), (btnRun, tips.T_Run),
                         (btnRunBranch, tips.T_RunBranch), (btnRunDebugger, tips.T_RunDebugger), (btnAssignParameters, tips.T_AssignParameters),
                         (btnCopyElement, tips.T_Copy), (btnPasteElement, tips.T_Paste), (btnParameterDefine, tips.T_ParameterDefine),
                         (btnAssemblyReferences, tips.T_AssemblyReferences), (btnColors, tips.T_Colors), (btnSettings, tips.T_Settings),
                         (btnSaveApp, tips.T_ExportApp), (btnExtractApps, tips.T_ExtractAppsTree), (btnImportApp, tips.T_ImportApp),
                         (btnRefresh, tips.T_Refresh), (btnExcelExport, tips.T_ExcelExport), (btnPdfImport, tips.T_PdfImport), (btnMaintenanceModeOff, tips.T_MaintenanceModeOff),
                         (checkChangeModeUser, tips.T_CurrentApplicationModeUser), (checkChangeModeDev, tips.T_CurrentApplicationModeDeveloper)
                     })
            {
                // Assigned on each run, so calling the method again after a language change would
                // refresh all listed tips.
                item.ToolTip = tip;
            }
        }

        /// <summary>
        /// Layout, MCP server, project and start jobs each fail on their own, so the start jobs always run.
        /// </summary>
        private async void ThemedWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A layout that fails to restore is reported, and loading goes on with the default
                // layout.
                UserView.RestoreLayout();
            }
            catch (Exception exception)
            {
                DisplayException(exception);
            }
            try
            {
                // The controller is created and started before the label, badge and PIN display
                // are set up, since those read from it.
                if (IsMcpEnabled)
                {
                    _McpServerController = new McpServerController(this);
                    _McpServerController.Start();
                    McpPinLabel = Texts.Labels.T_McpPin;
                    InitialiseMcpStatusBadge();
                    UpdateMcpPinDisplay();
                    if (_McpServerController.PinGate != null)
                    {
                        // BeginInvoke queues the refresh onto the UI thread, whichever thread
                        // raises Changed.
                        _McpServerController.PinGate.Changed += (_, _) => Dispatcher.BeginInvoke(new Action(UpdateMcpPinDisplay));
                    }
                }
            }
            catch (Exception exception)
            {
                DisplayException(exception);
            }
            try
            {
                // the app store; the apps of the project are checked against it when it is read
                _ = ProjectController.ReloadTemplatesAsync(Application.UserSettings.MaxTemplateLoadingTasks, true, true);

                // The template reload just above is not awaited, so the project is shown and the
                // startup file opened while templates are still loading, and its errors are not
                // caught by this block.
                ProjectController.ShowProject();
                AfterProjectChanged();
                // The startup file is opened only after the current project is shown and
                // AfterProjectChanged has run.
                if (!string.IsNullOrWhiteSpace(StartupProjectFile))
                {
                    OpenProject(StartupProjectFile);
                }
            }
            catch (Exception exception)
            {
                DisplayException(exception);
            }
            try
            {
                // Awaited last, in its own block, so it runs even when the layout, MCP or project
                // steps failed.
                await RunStartJobsAsync();
            }
            catch (Exception exception)
            {
                DisplayException(exception);
            }
        }

        private void ThemedWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Returning false from AskSaveChanges cancels the close; the layout is only saved
                // when the window really closes.
                if (!AskSaveChanges())
                {
                    e.Cancel = true;
                    return;
                }
                UserView.SaveLayout();
            }
            catch (Exception exception)
            {
                // An exception leaves e.Cancel unset, so the window still closes after the error
                // is shown.
                DisplayException(exception);
            }
        }

        private void ThemedWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                // Closed cannot be cancelled, so errors are only logged; the MCP server is stopped
                // before the project it could reach is closed, and the settings are saved last.
                _McpServerController?.Stop();
                ProjectController.CloseProject();
                // the user settings and the session settings (dialog bounds, saved proxy credentials) for the next start
                Application.SaveUserSettings();
                Application.Save();
            }
            catch (Exception exception)
            {
                LogException(exception);
            }
        }

        private void ThemedWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Modifiers must match exactly, so Ctrl+S saves but Ctrl+Shift+S does not; Handled
                // stops the key from reaching the focused control.
                if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    e.Handled = true;
                    SaveProject(false);
                }
                else if (e.Key == Key.F5 && Keyboard.Modifiers == ModifierKeys.None)
                {
                    // F5 counts only with no modifier held, so Shift+F5 or Ctrl+F5 passes through.
                    e.Handled = true;
                    RunSelectedNode(false);
                }
            }
            catch (Exception exception)
            {
                DisplayException(exception);
            }
        }

        private void ribbonBar_SelectedPageChanged(object sender, RibbonPropertyChangedEventArgs e)
        {
            try
            {
                // Refreshes the ribbon items for the new page; a failure is only logged, so page
                // switching never shows an error box.
                UpdateRibbonItems();
            }
            catch (Exception exception)
            {
                LogException(exception);
            }
        }

        #endregion

        #region Dependency property wrappers

        public string ApplicationModeNameUser
        {
            // CLR wrapper over a dependency property registered elsewhere in the class; XAML
            // bindings read and write the property directly, so the wrappers must do nothing
            // beyond GetValue and SetValue.
            get => (string)GetValue(ApplicationModeNameUserProperty);
            set => SetValue(ApplicationModeNameUserProperty, value);
        }

        public string ApplicationModeImageSourceUser
        {
            get => (string)GetValue(ApplicationModeImageSourceUserProperty);
            set => SetValue(ApplicationModeImageSourceUserProperty, value);
        }

        public string ApplicationModeNameDeveloper
        {
            get => (string)GetValue(ApplicationModeNameDeveloperProperty);
            set => SetValue(ApplicationModeNameDeveloperProperty, value);
        }

        public string ApplicationModeImageSourceDeveloper
        {
            get => (string)GetValue(ApplicationModeImageSourceDeveloperProperty);
            set => SetValue(ApplicationModeImageSourceDeveloperProperty, value);
        }

        public string McpRunThroughImageSource
        {
            get => (string)GetValue(McpRunThroughImageSourceProperty);
            set => SetValue(McpRunThroughImageSourceProperty, value);
        }

        public bool McpRunThroughBadgeVisible
        {
            // The cast unboxes the stored value, so the property must always hold a bool.
            get => (bool)GetValue(McpRunThroughBadgeVisibleProperty);
            set => SetValue(McpRunThroughBadgeVisibleProperty, value);
        }

        public string McpRunThroughBadgeToolTip
        {
            get => (string)GetValue(McpRunThroughBadgeToolTipProperty);
            set => SetValue(McpRunThroughBadgeToolTipProperty, value);
        }

        public string McpReleaseImageSource
        {
            get => (string)GetValue(McpReleaseImageSourceProperty);
            set => SetValue(McpReleaseImageSourceProperty, value);
        }

        public string McpReleaseLevelImageSourceParameterValues
        {
            get => (string)GetValue(McpReleaseLevelImageSourceParameterValuesProperty);
            set => SetValue(McpReleaseLevelImageSourceParameterValuesProperty, value);
        }

        public string McpReleaseLevelImageSourceColumnNames
        {
            get => (string)GetValue(McpReleaseLevelImageSourceColumnNamesProperty);
            set => SetValue(McpReleaseLevelImageSourceColumnNamesProperty, value);
        }

        public string McpReleaseLevelImageSourceNodeNames
        {
            get => (string)GetValue(McpReleaseLevelImageSourceNodeNamesProperty);
            set => SetValue(McpReleaseLevelImageSourceNodeNamesProperty, value);
        }

        public string McpReleaseLevelImageSourceAppTexts
        {
            get => (string)GetValue(McpReleaseLevelImageSourceAppTextsProperty);
            set => SetValue(McpReleaseLevelImageSourceAppTextsProperty, value);
        }

        public string McpReleaseLevelImageSourceNodeComments
        {
            get => (string)GetValue(McpReleaseLevelImageSourceNodeCommentsProperty);
            set => SetValue(McpReleaseLevelImageSourceNodeCommentsProperty, value);
        }

        public string McpReleaseLevelImageSourceResourcePool
        {
            get => (string)GetValue(McpReleaseLevelImageSourceResourcePoolProperty);
            set => SetValue(McpReleaseLevelImageSourceResourcePoolProperty, value);
        }

        public string McpReleaseLevelImageSourceStatisticValues
        {
            get => (string)GetValue(McpReleaseLevelImageSourceStatisticValuesProperty);
            set => SetValue(McpReleaseLevelImageSourceStatisticValuesProperty, value);
        }

        public string McpReleaseLevelImageSourceExecution
        {
            get => (string)GetValue(McpReleaseLevelImageSourceExecutionProperty);
            set => SetValue(McpReleaseLevelImageSourceExecutionProperty, value);
        }

        public string McpInstanceIdLabel
        {
            get => (string)GetValue(McpInstanceIdLabelProperty);
            set => SetValue(McpInstanceIdLabelProperty, value);
        }

        public string McpInstanceIdDisplay
        {
            get => (string)GetValue(McpInstanceIdDisplayProperty);
            set => SetValue(McpInstanceIdDisplayProperty, value);
        }

        public string McpInstanceIdToolTip
        {
            get => (string)GetValue(McpInstanceIdToolTipProperty);
            set => SetValue(McpInstanceIdToolTipProperty, value);
        }

        public string McpInstanceIdCopyToolTip
        {
            get => (string)GetValue(McpInstanceIdCopyToolTipProperty);
            set => SetValue(McpInstanceIdCopyToolTipProperty, value);
        }

        public bool McpInstanceIdVisible
        {
            get => (bool)GetValue(McpInstanceIdVisibleProperty);
            set => SetValue(McpInstanceIdVisibleProperty, value);
        }

        public string McpPinLabel
        {
            get => (string)GetValue(McpPinLabelProperty);
            set => SetValue(McpPinLabelProperty, value);
        }

        public string McpPinDisplay
        {
            get => (string)GetValue(McpPinDisplayProperty);
            set => SetValue(McpPinDisplayProperty, value);
        }

        public string McpPinToolTip
        {
            get => (string)GetValue(McpPinToolTipProperty);
            set => SetValue(McpPinToolTipProperty, value);
        }

        public string McpPinRegenerateToolTip
        {
            get => (string)GetValue(McpPinRegenerateToolTipProperty);
            set => SetValue(McpPinRegenerateToolTipProperty, value);
        }

        public string McpPinCopyToolTip
        {
            get => (string)GetValue(McpPinCopyToolTipProperty);
            set => SetValue(McpPinCopyToolTipProperty, value);
        }

        public bool McpPinCopyEnabled
        {
            get => (bool)GetValue(McpPinCopyEnabledProperty);
            set => SetValue(McpPinCopyEnabledProperty, value);
        }

        public bool McpStatusVisible
        {
            get => (bool)GetValue(McpStatusVisibleProperty);
            set => SetValue(McpStatusVisibleProperty, value);
        }

        public bool McpActivityVisible
        {
            get => (bool)GetValue(McpActivityVisibleProperty);
            set => SetValue(McpActivityVisibleProperty, value);
        }

        public string McpStatusToolTip
        {
            get => (string)GetValue(McpStatusToolTipProperty);
            set => SetValue(McpStatusToolTipProperty, value);
        }

        public Brush McpStatusBorderBrush
        {
            // Brushes from CreateFrozenBrush are frozen, so they can be assigned here and shared
            // between several properties.
            get => (Brush)GetValue(McpStatusBorderBrushProperty);
            set => SetValue(McpStatusBorderBrushProperty, value);
        }

        public Brush McpStatusBackground
        {
            get => (Brush)GetValue(McpStatusBackgroundProperty);
            set => SetValue(McpStatusBackgroundProperty, value);
        }

        public Brush McpStatusForeground
        {
            get => (Brush)GetValue(McpStatusForegroundProperty);
            set => SetValue(McpStatusForegroundProperty, value);
        }

        public Brush McpActivityStroke
        {
            get => (Brush)GetValue(McpActivityStrokeProperty);
            set => SetValue(McpActivityStrokeProperty, value);
        }
        #endregion
    }
}
