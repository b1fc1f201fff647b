using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using NLog.Config;
using NordaRa.Handlers;
using NordaRa.Settings;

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
        public const string SystemConfigFileName = "SystemConfig.xml";
        public const string UserConfigFileName = "UserConfig_v1_5.xml";
        public const string NLogConfigFileName = "NLog.config";

        private void App_Startup(object sender, StartupEventArgs e)
        {
            string applicationDir = AppContext.BaseDirectory;
            // the texts until the language file is read
            LanguageHandler lang = new LanguageHandler();
            ApplicationLogic.Application application = new ApplicationLogic.Application();
            try
            {
                // relative folders of the settings lie below the program folder
                Directory.SetCurrentDirectory(applicationDir);
                string systemConfigPath = Path.Combine(applicationDir, SystemConfigFileName);
                SystemSettings systemSettings = ReadXml<SystemSettings>(systemConfigPath);
                systemSettings.SetMainAppVersion(typeof(App).Assembly.GetName().Version);

                string userConfigPath = Path.Combine(systemSettings.ResolvedUserDir, UserConfigFileName);
                UserSettings userSettings = File.Exists(userConfigPath) ? ReadXml<UserSettings>(userConfigPath) : new UserSettings();

                string language = string.IsNullOrWhiteSpace(userSettings.LanguageFile) ? systemSettings.DefaultLanguageFile : userSettings.LanguageFile;
                string languagePath = Path.Combine(applicationDir, systemSettings.RepositorySubDir, ApplicationLogic.Application.LanguageSubDir, language + ".xml");
                if (File.Exists(languagePath))
                {
                    lang = ApplicationLogic.Application.LoadLanguage(languagePath, language);
                }

                NLog.LogManager.Configuration = new XmlLoggingConfiguration(Path.Combine(applicationDir, NLogConfigFileName));

                application.InitApplication(applicationDir, systemConfigPath, systemSettings, userSettings, lang);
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

        private static T ReadXml<T>(string path)
        {
            using StreamReader reader = new StreamReader(path, System.Text.Encoding.UTF8);
            return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
