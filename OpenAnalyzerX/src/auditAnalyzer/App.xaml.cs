using System;
using System.IO;
using System.Linq;
using System.Windows;
using NordaRa.Handlers;

namespace auditAnalyzer
{
    /// <summary>
    /// The start of OpenAnalyzerX (the program the launcher starts): settings, language, logging and InitApplication
    /// like the headless runner; a failing InitApplication (no or an invalid program licence) shows its message and
    /// ends the program. Then the main window opens; a project file given as argument (file association) is opened
    /// there.
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            ApplicationLogic.Application application = new ApplicationLogic.Application();
            try
            {
                // the texts until the language file is read: a new LanguageHandler
                HeadlessFramework.ProgramStart.InitApplication(application, AppContext.BaseDirectory, typeof(App).Assembly.GetName().Version, new LanguageHandler());
            }
            catch (Exception exception)
            {
                // without a program licence the start ends here
                ApplicationLogic.Application.ApplicationLogger.Error(exception, "Start failed");
                MessageBox.Show(exception.Message, ApplicationLogic.Application.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(1);
                return;
            }

            auditAnalyzer.MainWindow window = new auditAnalyzer.MainWindow(application);
            window.StartupProjectFile = e.Args.FirstOrDefault(a => a.EndsWith(ApplicationLogic.Application.ProjectFileExtension, StringComparison.OrdinalIgnoreCase) && File.Exists(a));
            MainWindow = window;
            window.Show();
        }
    }
}
