/*
 * Hosts the main work panes as a WPF user control, giving each a caption from the language
 * handler's labels and an icon, and keeps their docking layout in an XML file under the user's
 * directory. The owning MainWindow is stored as the DataContext at construction. The layout and
 * event methods reach the window back through that property and do nothing when it is not a
 * MainWindow. Exceptions in the event handlers go to the window's DisplayException instead of
 * escaping. SaveLayout and RestoreLayout share one file name, so the layout that was last saved is
 * the one restored.
 */
using ApplicationLogic.Scripting.ScriptTemplates;
using GUIToolbox.Handlers;
using System.Windows.Controls;

namespace auditAnalyzer.Views
{
    /// <summary>
    /// Interaction logic for UserView.xaml
    /// </summary>
    public partial class UserView : UserControl
    {
        /// <summary>
        /// Null means no tutorial is set, and the tutorial button then does nothing.
        /// </summary>
        private string _videoTutorialURL = null;

        public UserView(MainWindow parent)
        {
            InitializeComponent();
            // The DataContext doubles as the back-reference to the parent window, and later
            // methods cast it to reach the window.
            DataContext = parent;
            // Runs after InitializeComponent because the panes it labels are created there.
            SetupControl();
        }

        public void SetVideoTutorialURL(string url)
        {
            // Blank or whitespace-only input clears the URL rather than storing it; for example, "
            // a  " is stored as "a".
            if (string.IsNullOrWhiteSpace(url))
            {
                _videoTutorialURL = null;
                return;
            }
            _videoTutorialURL = url.Trim();
        }

        private void SetupControl()
        {
            // Captions are read once here from the language handler's current labels.
            lopResults.Caption = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Results;
            lopProperties.Caption = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Properties;
            lopParameters.Caption = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Parameters;
            lopTree.Caption = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ProjectTree;
            lopExport.Caption = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_ExportResults;
            lopScripts.Caption = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Scripts;

            lopResults.CaptionImage = IconHandler.ImageSource("results");
            lopProperties.CaptionImage = IconHandler.ImageSource("properties");
            lopParameters.CaptionImage = IconHandler.ImageSource("field");
            lopTree.CaptionImage = IconHandler.ImageSource("tree");
            lopExport.CaptionImage = IconHandler.ImageSource("manually_scheduled_green");
            lopScripts.CaptionImage = IconHandler.ImageSource("script");
        }

        public void SetScriptCaption(SourceCodeLanguage lang)
        {
            try
            {
                // Appends a short tag to the Scripts label, so VB gives the label followed by "
                // [VB]", while any other language gets the bare label.
                switch (lang)
                {
                    case SourceCodeLanguage.VB:
                        lopScripts.Caption = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Scripts + string.Format(" [{0}]", "VB");
                        break;
                    case SourceCodeLanguage.CSharp:
                        lopScripts.Caption = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Scripts + string.Format(" [{0}]", "CS");
                        break;
                    default:
                        lopScripts.Caption = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Scripts;
                        break;
                }
            }
            catch
            {
                // If building the tagged caption throws, the plain label is used instead.
                lopScripts.Caption = ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Scripts;
            }
        }

        public void SaveLayout()
        {
            MainWindow window = this.DataContext as MainWindow;
            if (window != null)
            {
                // Uses the same file name that RestoreLayout reads.
                string layoutPath = System.IO.Path.Combine(window.Application.SystemSettings.ResolvedUserDir, "UserViewLayout.xml");
                dlm.SaveLayoutToXml(layoutPath);
            }
        }

        public void RestoreLayout()
        {
            MainWindow window = this.DataContext as MainWindow;
            if (window != null)
            {
                string layoutPath = System.IO.Path.Combine(window.Application.SystemSettings.ResolvedUserDir, "UserViewLayout.xml");
                // When no saved file exists yet, the layout defined in XAML stays in place.
                if (System.IO.File.Exists(layoutPath))
                {
                    dlm.RestoreLayoutFromXml(layoutPath);
                }
            }
        }

        private void btnTutorial_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(_videoTutorialURL))
                {
                    // UseShellExecute lets the shell open the URL with its default handler instead
                    // of treating it as an executable path.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_videoTutorialURL.Trim()) { UseShellExecute = true });
                }
            }
            catch (System.Exception ex)
            {
                MainWindow window = this.DataContext as MainWindow;
                if (window != null)
                {
                    window.DisplayException(ex);
                }
            }
        }

        private void RunThroughBadge_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Only a double click ends the run-through, and single clicks pass through
                // unhandled.
                if (e.ClickCount != 2) return;
                MainWindow window = this.DataContext as MainWindow;
                if (window == null) return;
                // The event is marked handled before the call so the click does not bubble up to
                // enclosing elements.
                e.Handled = true;
                window.EndMcpRunThroughFromBadge();
            }
            catch (System.Exception ex)
            {
                MainWindow window = this.DataContext as MainWindow;
                if (window != null) window.DisplayException(ex);
            }
        }

        private void RunThroughBadge_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.FrameworkElement fe = sender as System.Windows.FrameworkElement;
                if (fe != null)
                {
                    MainWindow window = this.DataContext as MainWindow;
                    // A fresh menu is built from the window on each right-button release and
                    // attached to the clicked element.
                    if (window != null) fe.ContextMenu = window.BuildMcpRunThroughBadgeMenu();
                }
            }
            catch (System.Exception ex)
            {
                MainWindow window = this.DataContext as MainWindow;
                if (window != null) window.DisplayException(ex);
            }
        }
    }
}
