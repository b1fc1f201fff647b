using System;
using System.IO;

namespace NordaRa.Settings
{
    /// <summary>
    /// Settings of the current user, kept as UserConfig_v1_5.xml in SystemSettings.ResolvedUserDir.
    /// The Override* values replace the matching SystemSettings values when
    /// EnableSystemSettingsOverride is set. Empty LanguageFile/FeatureFile mean the system default.
    /// </summary>
    [Serializable()]
    public class UserSettings
    {
        public string LanguageFile = "";
        public string FeatureFile = "";

        public bool EnableSystemSettingsOverride;
        public bool OverrideEnableWebfeatures = true;
        public bool OverrideAutoInstallAppsOnStartup;
        public bool OverrideAutoUpdateAppsOnStartup;
        public bool OverrideEnableInitialProjectRoot;
        public string OverrideInitialProjectRootDir = "";
        public bool OverrideEnableCustomDatabaseRoot;
        public string OverrideCustomDatabaseRootDir = "";

        public int TableSearchMaxDataRows = 100_000;
        public int TableSearchFetchRowPageSize = 10_000;

        public bool ActivateTraceLog;
        public string DeveloperVendorKeyFilename = "";

        public string ManualProxyAddress = "";
        public bool BypassProxyOnLocal = true;
        public bool SaveProxyCredentials;

        public int NodeDepthMuliplier = 10;
        public int MaxTemplateLoadingTasks = 4;
        public int ChartMaxPiePoints = 20;

        public string ResolvedInitialProjectRootDir => Resolve(OverrideInitialProjectRootDir);
        public string ResolvedCustomDatabaseRootDir => Resolve(OverrideCustomDatabaseRootDir);

        /// <summary>
        /// Expands environment variables as SystemSettings does and makes the path absolute;
        /// blank stays as it is.
        /// </summary>
        private static string Resolve(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return input;

            return Path.GetFullPath(SystemSettings.ExpandEnvVarsXPlat(input)
                    .Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
