using System.Xml.Serialization;
using NLog.Config;
using NordaRa.Handlers;
using NordaRa.Settings;

namespace HeadlessFramework
{
    /// <summary>
    /// The start the headless runner and the main program share (OpenAnalyzerX links this file): settings, language,
    /// logging and InitApplication (which stops without a program licence).
    /// </summary>
    internal static class ProgramStart
    {
        public const string SystemConfigFileName = "SystemConfig.xml";
        public const string UserConfigFileName = "UserConfig_v1_5.xml";
        public const string NLogConfigFileName = "NLog.config";

        /// <summary>
        /// Reads the system settings beside the program and the user settings, loads the language file (lang stays
        /// the texts when there is none), sets up the logging and calls InitApplication. Throws when the start
        /// fails (no or an invalid program licence).
        /// </summary>
        internal static void InitApplication(ApplicationLogic.Application application, string applicationDir, Version mainAppVersion, LanguageHandler lang)
        {
            // relative folders of the settings lie below the program folder
            Directory.SetCurrentDirectory(applicationDir);
            string systemConfigPath = Path.Combine(applicationDir, SystemConfigFileName);
            SystemSettings systemSettings = ReadXml<SystemSettings>(systemConfigPath);
            systemSettings.SetMainAppVersion(mainAppVersion);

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

        private static T ReadXml<T>(string path)
        {
            using StreamReader reader = new StreamReader(path, System.Text.Encoding.UTF8);
            return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
