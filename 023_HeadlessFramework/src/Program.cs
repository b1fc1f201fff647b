using System.Xml.Serialization;
using ApplicationLogic;
using ApplicationLogic.Helper;
using NLog.Config;
using NordaRa.Handlers;
using NordaRa.Settings;

namespace HeadlessFramework
{
    /// <summary>
    /// openAnalyzerXCL: runs projects without the main window (commands and options: see PrintHelp).
    /// </summary>
    public static class Program
    {
        public const string SystemConfigFileName = "SystemConfig.xml";
        public const string UserConfigFileName = "UserConfig_v1_5.xml";
        public const string NLogConfigFileName = "NLog.config";

        public static int Main(string[] args)
        {
            return Run(args, AppContext.BaseDirectory);
        }

        /// <summary>
        /// Start-up like the main window's: settings, language, logging and InitApplication (which stops without a
        /// program licence), then the command. The exit code is 0 on success.
        /// </summary>
        internal static int Run(string[] args, string applicationDir)
        {
            // the texts until the language file is read
            LanguageHandler lang = new LanguageHandler();
            if (args.Length == 0 || args.Any(a => a.Equals("-h", StringComparison.OrdinalIgnoreCase)))
            {
                PrintHelp(lang);
                return 0;
            }

            HeadlessArguments arguments;
            try
            {
                arguments = HeadlessArguments.Parse(args, lang);
            }
            catch (ArgumentException e)
            {
                WriteLine(e.Message);
                return 1;
            }

            Application application = new Application();
            try
            {
                // relative folders of the settings lie below the program folder
                Directory.SetCurrentDirectory(applicationDir);
                string systemConfigPath = Path.Combine(applicationDir, SystemConfigFileName);
                SystemSettings systemSettings = ReadXml<SystemSettings>(systemConfigPath);
                systemSettings.SetMainAppVersion(typeof(Program).Assembly.GetName().Version);

                string userConfigPath = Path.Combine(systemSettings.ResolvedUserDir, UserConfigFileName);
                UserSettings userSettings = File.Exists(userConfigPath) ? ReadXml<UserSettings>(userConfigPath) : new UserSettings();

                string language = string.IsNullOrWhiteSpace(userSettings.LanguageFile) ? systemSettings.DefaultLanguageFile : userSettings.LanguageFile;
                string languagePath = Path.Combine(applicationDir, systemSettings.RepositorySubDir, Application.LanguageSubDir, language + ".xml");
                if (File.Exists(languagePath))
                {
                    lang = Application.LoadLanguage(languagePath, language);
                }

                NLog.LogManager.Configuration = new XmlLoggingConfiguration(Path.Combine(applicationDir, NLogConfigFileName));

                application.InitApplication(applicationDir, systemConfigPath, systemSettings, userSettings, lang);
            }
            catch (Exception e)
            {
                // without a program licence the start ends here
                WriteLine(e.Message);
                return 1;
            }

            if (application.ApplicationLicense == null || !application.ApplicationLicense.IsCommandLineEnabled())
            {
                WriteLine(Application.LanguageHandler.AllText.Messages.Errors.T_NoProgramLicense);
                return 1;
            }

            return CommandRunner.Run(application, arguments);
        }

        private static T ReadXml<T>(string path)
        {
            using StreamReader reader = new StreamReader(path, System.Text.Encoding.UTF8);
            return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        internal static void PrintHelp(LanguageHandler lang)
        {
            var labels = lang.AllText.Labels;
            // the help lines keep their layout
            Console.WriteLine(labels.T_HeadlessModeHelpRequested);
            Console.WriteLine(string.Format(labels.T1_HeadlessModeHelpHeader, Application.ApplicationVersion));
            foreach (string line in new[]
                     {
                         labels.T_HeadlessModeHelpParamHelp, labels.T_HeadlessModeHelpExecuteProject, labels.T_HeadlessModeHelpGetParamInfo,
                         labels.T_HeadlessModeHelpGetResultInfo, labels.T_HeadlessModeHelpGetExportCatalog, labels.T_HeadlessModeHelpProjectFile,
                         labels.T_HeadlessModeHelpProjectCulture, labels.T_HeadlessModeHelpProjectExecuteWorkDir, labels.T_HeadlessModeHelpParamAndValues,
                         labels.T_HeadlessModeHelpListParam, labels.T_HeadlessModeHelpListParamCustomDelimiter, labels.T_HeadlessModeHelpListParamCulture,
                         labels.T_HeadlessModeHelpListParamFormat
                     })
            {
                Console.WriteLine(line);
            }
        }

        internal static void WriteLine(string message)
        {
            Console.WriteLine(ConsolePrintHelper.GetConsoleReadyMessageLine(message, true));
        }
    }
}
