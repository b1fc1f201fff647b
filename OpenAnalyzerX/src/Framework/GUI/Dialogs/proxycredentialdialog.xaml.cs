/*
 * Lets the user enter proxy credentials, test them against a given address and store them. The
 * constructor fills the fields from a ProxyProvider and keeps a snapshot of the starting username
 * and password. OK stays disabled until a test through the provider reports either successful
 * authentication or a direct connection. On closing, an accepted dialog stores the credentials if
 * the save box is checked and records that choice in the user settings. A dismissed dialog whose
 * fields differ from the snapshot asks whether to store them anyway, and Reset clears both stored
 * values at once.
 */
using ApplicationLogic;
using auditAnalyzer;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using GUIToolbox.Handlers;
using priroLix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Dialogs
{
    /// <summary>
    /// Interaktionslogik für ProxyCredentialDialog.xaml
    /// </summary>
    public partial class ProxyCredentialDialog : ThemedWindow
    {
        public MainWindow ParentWindow { get; private set; }
        /// <summary>
        /// Shared provider whose Username, Password and manual proxy settings are overwritten in
        /// place by the test, Reset and the unconfirmed save on closing.
        /// </summary>
        private ProxyProvider _ProxyProvider = null;

        /// <summary>
        /// Target address each test connection is checked against.
        /// </summary>
        private Uri _Uri = null;
        /// <summary>
        /// Starting values, kept only so the closing handler can tell whether the user edited the
        /// fields.
        /// </summary>
        private string _initialUsername;
        private string _initialPassword;



        public ProxyCredentialDialog(ProxyProvider provider, Uri testUri, MainWindow parent)
        {
            InitializeComponent();
            Owner = parent;
            ParentWindow = parent;
            _ProxyProvider = provider;
            _Uri = testUri;
            // Runs last because it reads _ProxyProvider and ParentWindow, which must already be
            // assigned.
            SetupDialog();
        }

        private void SetupDialog()
        {
            NordaRa.Logging.TraceEnterMethods();
            diaProxyCredentials.Title = Application.LanguageHandler.AllText.Dialogs.T_ApplicationName + "-" + Application.LanguageHandler.AllText.Dialogs.T_ProxyCredentialsDialog;
            imgTitle.Source = GUIToolbox.Handlers.IconHandler.ImageSource("proxy-account", IconHandler.ImageSizes.large);
            txtTitle.Text = Application.LanguageHandler.AllText.Labels.T_ProxyAuth;
            txtUsername.Text = Application.LanguageHandler.AllText.Labels.T_Username + ":";
            txtPassword.Text = Application.LanguageHandler.AllText.Labels.T_Password + ":";
            btnOK.Content = Application.LanguageHandler.AllText.Labels.T_OK;
            btnCancel.Content = Application.LanguageHandler.AllText.Labels.T_Cancel;
            btnTest.Content = Application.LanguageHandler.AllText.Labels.T_Test;
            cbSave.Content = Application.LanguageHandler.AllText.Labels.T_SaveSettings;
            btnClear.Content = Application.LanguageHandler.AllText.Labels.T_Reset;
            btnClear.ToolTip = Application.LanguageHandler.AllText.ToolTips.T_ResetProxyCredentials;

            gbInfo.Header = Application.LanguageHandler.AllText.Labels.TLoginInfo;
            tbUsername.Text = _ProxyProvider.Username;
            pwPassword.Text = _ProxyProvider.Password;
            cbSave.IsChecked = ParentWindow.Application.UserSettings.SaveProxyCredentials;
            // Snapshot taken from the provider, not from the text boxes, so a null username stays
            // null here.
            _initialUsername = _ProxyProvider.Username;
            _initialPassword = _ProxyProvider.Password;
            // OK becomes available only from a successful branch in btnTest_Click.
            btnOK.IsEnabled = false;
            // Restores stored window settings; ThemedWindow_Closing writes them back with
            // SetDialogSettings.
            GUIToolbox.Handlers.DynamicSettings.RestoreDialogSettings(this);
            NordaRa.Logging.TraceLeaveMethods();
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            var infoTexts = Application.LanguageHandler.AllText.Messages.Informations;
            try
            {
                NordaRa.Logging.TraceEnterMethods();

                // Copies the current manual proxy settings so the test runs with the same
                // configuration as the application.
                _ProxyProvider.ManualProxyAddress = ParentWindow.Application.UserSettings.ManualProxyAddress;
                _ProxyProvider.ManualProxyBypassOnLocal = ParentWindow.Application.UserSettings.BypassProxyOnLocal;
                // Blank or whitespace-only input is passed as null rather than as an empty string.
                _ProxyProvider.Username = string.IsNullOrWhiteSpace(tbUsername.Text) ? null : tbUsername.Text;
                _ProxyProvider.Password = string.IsNullOrWhiteSpace(pwPassword.Text) ? null : pwPassword.Text;
                // Both controls are disabled before the test, so a failed test or an exception
                // leaves them disabled.
                btnOK.IsEnabled = false;
                cbSave.IsEnabled = false;
                txtTest.Text = "";
                txtTest.Foreground = new SolidColorBrush(Colors.Black);

                // Sicherstellen, dass vorhandene Initialisierung komplett entfernt wird
                _ProxyProvider.ResetInitialization();

                // Perform test and get proxy information (if any)
                bool isProxyUsed = _ProxyProvider.ProxyExists(_Uri, out string div, "DIALOGTEST", true);

                // IsAuthenticated and NeedsAuthentication are read on the ProxyProvider type, not
                // on the instance. Authentication is checked first, then a rejected login, then a
                // direct connection; any other result counts as a general proxy error.
                if (ProxyProvider.IsAuthenticated)
                {
                    txtTest.Foreground = new SolidColorBrush(Colors.Green);
                    txtTest.Text = string.Format("{0}{1}", div, infoTexts.T_ProxyLoginSuceeded);
                    btnOK.IsEnabled = true;
                    cbSave.IsEnabled = true;
                }
                else if (ProxyProvider.NeedsAuthentication)
                {
                    txtTest.Foreground = new SolidColorBrush(Colors.Red);
                    txtTest.Text = string.Format("{0}{1}", div, infoTexts.T_ProxyLoginFailed);
                }
                else if (!isProxyUsed)
                {
                    // Success without a proxy; the returned text is shown as is, or a standard
                    // direct-connection message if it is blank.
                    txtTest.Foreground = new SolidColorBrush(Colors.Green);
                    txtTest.Text = string.IsNullOrWhiteSpace(div) ? infoTexts.T_MaintenanceDialogProxyCheckSuccessDirect : div;
                    btnOK.IsEnabled = true;
                    cbSave.IsEnabled = true;
                }
                else
                {
                    txtTest.Foreground = new SolidColorBrush(Colors.Red);
                    // A parent-window hint is added to the provider text, giving a message such as
                    // "text / hint" inside the error template.
                    var proxyHint = ParentWindow.GetProxyHint(div, _Uri, false);
                    txtTest.Text = string.Format(infoTexts.T1_GenerellProxyErrorMsg, string.Format("{0} / {1}", div, proxyHint));
                }
                NordaRa.Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                // Only the exception message is shown; the text colour stays as set before the
                // test.
                txtTest.Text = string.Format(infoTexts.T1_GenerellProxyErrorMsg, ex.Message);
            }
            if (!string.IsNullOrWhiteSpace(txtTest.Text))
            {
                // Removes leading or trailing whitespace that the provider text may add to the
                // formatted message.
                txtTest.Text = txtTest.Text.Trim();
            }

        }

        private void ThemedWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                NordaRa.Logging.TraceEnterMethods();
                // Window settings are saved on every close, whether accepted or cancelled.
                GUIToolbox.Handlers.DynamicSettings.SetDialogSettings(this);
                // A missing DialogResult counts as false, so closing through the window frame
                // follows the cancel path.
                if (DialogResult.GetValueOrDefault())
                {
                    // When the box is unchecked, previously stored values are left untouched and
                    // only the flag below changes.
                    if (cbSave.IsChecked.GetValueOrDefault())
                    {
                        SaveCredentials(tbUsername.Text, pwPassword.Text);
                    }
                    ParentWindow.Application.UserSettings.SaveProxyCredentials = cbSave.IsChecked.GetValueOrDefault();
                }
                else
                {
                    // Vergleiche Eingabe mit dem ursprünglichen Zustand
                    var currentUsername = tbUsername.Text ?? string.Empty;
                    var currentPassword = pwPassword.Text ?? string.Empty;
                    // Null and empty are treated alike, so an initial null username with an empty
                    // text box is not a change.
                    var initialUsername = _initialUsername ?? string.Empty;
                    var initialPassword = _initialPassword ?? string.Empty;

                    var usernameChanged = !string.Equals(currentUsername, initialUsername);
                    var passwordChanged = !string.Equals(currentPassword, initialPassword);

                    if (usernameChanged || passwordChanged)
                    {
                        // Es wurden Angaben gemacht aber nicht mit Test bestätigt -> fragen ob gespeichert werden soll
                        if (ParentWindow.DisplayYesNoMessage(Application.LanguageHandler.AllText.Messages.Questions.T_SaveProxyCredentialsWithoutTest, this))
                        {
                            // Here the raw text goes to the provider, without the blank-to-null
                            // mapping the test uses.
                            _ProxyProvider.Username = tbUsername.Text;
                            _ProxyProvider.Password = pwPassword.Text;
                            SaveCredentials(tbUsername.Text, pwPassword.Text);
                            ParentWindow.Application.UserSettings.SaveProxyCredentials = true;
                        }
                    }
                }
                NordaRa.Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                // Errors are reported, and the close still goes ahead because the event is not
                // cancelled.
                ParentWindow.DisplayException(ex);
            }
        }

        private void SaveCredentials(string username, string password)
        {
            // A blank value is stored as an empty string; any other value is passed through
            // EncryptTD before it is written.
            GUIToolbox.Handlers.DynamicSettings.SetStringValue("PX", string.IsNullOrWhiteSpace(username) ? "" : NordaRa.Common.SecurityFuctions.EncryptTD(username));
            GUIToolbox.Handlers.DynamicSettings.SetStringValue("PY", string.IsNullOrWhiteSpace(password) ? "" : NordaRa.Common.SecurityFuctions.EncryptTD(password));
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NordaRa.Logging.TraceEnterMethods();

                // Setting DialogResult closes the window, which runs ThemedWindow_Closing with the
                // accepted path.
                DialogResult = true;

                NordaRa.Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                ParentWindow.DisplayException(ex);
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (ParentWindow.DisplayYesNoMessage(Application.LanguageHandler.AllText.Messages.Questions.T_ResetProxyCredentials, this))
            {
                // Clears the provider and the fields at once, without waiting for OK.
                _ProxyProvider.Username = null;
                _ProxyProvider.Password = null;
                tbUsername.Text = _ProxyProvider.Username;
                pwPassword.Text = _ProxyProvider.Password;
                // Stored values are emptied immediately. The snapshot is not updated, so
                // cancelling after a reset of non-empty credentials brings up the save question.
                GUIToolbox.Handlers.DynamicSettings.SetStringValue("PX", "");
                GUIToolbox.Handlers.DynamicSettings.SetStringValue("PY", "");
            }
        }
    }
}
