/*
 * Exposes a SystemSettings object, with a UserSettings object alongside, as get-only string
 * properties, grouped by the Category attribute into General and Directories. Every getter reads
 * from the wrapped objects at call time, so nothing is cached. Some getters prefix "(**) " based
 * on user override flags. LanguageConverter supplies a fixed drop-down of language names taken
 * from Application.LanguageHandler.AvailableLanguages.
 */
using System;
using System.ComponentModel;
using NordaRa.Settings;

namespace ApplicationLogic
{
    /// <summary>
    /// Read-only display of system settings for a property grid; booleans are shown as upper-case
    /// text.
    /// </summary>
    public class SystemSettingsPropertyWrapper
    {
        /// <summary>
        /// Set only in the constructor; no member reassigns either field, so the wrapper stays
        /// bound to the objects it was given.
        /// </summary>
        private SystemSettings _sysSettings;
        /// <summary>
        /// Read only by the getters that may add the "(**) " marker; the rest ignore the user
        /// settings.
        /// </summary>
        private UserSettings _userSettings;

        #region General
        /// <summary>
        /// Properties whose Category strings are identical are grouped under one heading, so a typo
        /// here would create a separate group.
        /// </summary>
        [Category("General")]
        public string RegisterApplicationFileExtension
        {
            // For a bool, ToString gives "True" or "False" and ToUpper turns that into "TRUE" or
            // "FALSE".
            get { return _sysSettings.RegisterApplicationFileExtension.ToString().ToUpper(); }
        }

        [Category("General")]
        public string GetUpdateBasePathURL
        {
            // Returned exactly as stored, with no trimming or case change.
            get { return _sysSettings.GetUpdateBasePathURL; }
        }

        [Category("General")]
        public string DorvitecForumUrl
        {
            get { return _sysSettings.DorvitecForumUrl; }
        }

        [Category("General")]
        public string GetUpdateSubPathURL
        {
            get { return _sysSettings.GetUpdateSubPathURL; }
        }

        [Category("General")]
        public string EnableWebfeatures
        {
            get
            {
                // Starting from an empty prefix means that with the override off only the
                // upper-cased value is returned.
                string userSetIndication = string.Empty;
                // The "(**) " prefix is shown whenever the user override is enabled, whatever the
                // value.
                if (_userSettings.EnableSystemSettingsOverride)
                {
                    userSetIndication = "(**) ";
                }

                // Example: override on and EnableWebfeatures false gives "(**) FALSE"; override
                // off gives "FALSE".
                return userSetIndication + _sysSettings.EnableWebfeatures.ToString().ToUpper();
            }
        }

        [Category("General")]
        public string AutoUpdateAppsOnStartup
        {
            get
            {
                string userSetIndication = string.Empty;
                // Same marker rule as EnableWebfeatures; only the flag being shown differs.
                if (_userSettings.EnableSystemSettingsOverride)
                {
                    userSetIndication = "(**) ";
                }

                return userSetIndication + _sysSettings.AutoUpdateAppsOnStartup.ToString().ToUpper();
            }
        }

        [Category("General")]
        public string AutoInstallAppsOnStartup
        {
            get
            {
                string userSetIndication = string.Empty;
                // The marker depends only on the override flag, not on whether this particular
                // value differs from the user's.
                if (_userSettings.EnableSystemSettingsOverride)
                {
                    userSetIndication = "(**) ";
                }

                // This reads AutoInstallAppsOnStartup, independently of the property above.
                return userSetIndication + _sysSettings.AutoInstallAppsOnStartup.ToString().ToUpper();
            }
        }

        [Category("General")]
        public string EnableCustomDatabaseRoot
        {
            get
            {
                string userSetIndication = string.Empty;
                // Unlike the directory getters below, this ignores
                // OverrideEnableCustomDatabaseRoot and checks only the general override flag.
                if (_userSettings.EnableSystemSettingsOverride)
                {
                    userSetIndication = "(**) ";
                }

                return userSetIndication + _sysSettings.EnableCustomDatabaseRoot.ToString().ToUpper();
            }
        }

        [Category("General")]
        public string RuntimeCultureInfoNamesWhiteList
        {
            // Passed through as a single string; any list separators are kept as stored.
            get { return _sysSettings.RuntimeCultureInfoNamesWhiteList; }
        }

        [Category("General")]
        public string ResourcePoolExtensionWhiteList
        {
            get { return _sysSettings.ResourcePoolExtensionWhiteList; }
        }
        #endregion General

        #region Directories
        /// <summary>
        /// Every property in this region passes a resolved path or flag through, adding a marker in
        /// at most two cases.
        /// </summary>
        [Category("Directories")]
        public string ResolvedProgramTemplateDir
        {
            get { return _sysSettings.ResolvedProgramTemplateDir; }
        }

        [Category("Directories")]
        public string ResolvedDefaultDataDir
        {
            get { return _sysSettings.ResolvedDefaultDataDir; }
        }

        [Category("Directories")]
        public string ResolvedTestDataDir
        {
            get { return _sysSettings.ResolvedTestDataDir; }
        }

        [Category("Directories")]
        public string ResolvedResourceTemplatesDir
        {
            get { return _sysSettings.ResolvedResourceTemplatesDir; }
        }

        [Category("Directories")]
        public string ResolvedApplicationTempDir
        {
            get { return _sysSettings.ResolvedApplicationTempDir; }
        }

        [Category("Directories")]
        public string ResolvedApplicationVersionFlagDir
        {
            get { return _sysSettings.ResolvedApplicationVersionFlagDir; }
        }

        [Category("Directories")]
        public string ResolvedApplicationBuildDir
        {
            get { return _sysSettings.ResolvedApplicationBuildDir; }
        }

        [Category("Directories")]
        public string ResolvedApplicationDownloadDir
        {
            get { return _sysSettings.ResolvedApplicationDownloadDir; }
        }

        [Category("Directories")]
        public string ResolvedCustomDatabaseRootDir
        {
            get
            {
                // Starting empty keeps the plain system path as the result whenever any of the
                // three conditions fails.
                string userSetIndication = string.Empty;
                // Marked only when override and custom root override are on and the user's
                // resolved path matches the system path exactly, case-sensitively.
                if (_userSettings.EnableSystemSettingsOverride && _userSettings.OverrideEnableCustomDatabaseRoot && String.Equals(_userSettings.ResolvedCustomDatabaseRootDir, _sysSettings.ResolvedCustomDatabaseRootDir))
                {
                    userSetIndication = "(**) ";
                }

                // Example: with both override flags on and both resolved paths equal to the same
                // folder, the result is "(**) " followed by that folder; if the user's path
                // differs in any character or case, only the system path is shown.
                return userSetIndication + _sysSettings.ResolvedCustomDatabaseRootDir;
            }
        }

        [Category("Directories")]
        public string ResolvedInitialProjectRootDir
        {
            get
            {
                string userSetIndication = string.Empty;
                // Same rule as ResolvedCustomDatabaseRootDir, using the initial project root
                // settings.
                if (_userSettings.EnableSystemSettingsOverride && _userSettings.OverrideEnableInitialProjectRoot && String.Equals(_userSettings.ResolvedInitialProjectRootDir, _sysSettings.ResolvedInitialProjectRootDir))
                {
                    userSetIndication = "(**) ";
                }

                // The marker is prepended to the system path, not the user path, though the two
                // are equal whenever the marker appears.
                return userSetIndication + _sysSettings.ResolvedInitialProjectRootDir;
            }
        }

        [Category("Directories")]
        public string ResolvedBackupDir
        {
            get { return _sysSettings.ResolvedBackupDir; }
        }

        [Category("Directories")]
        public string ResolvedTemplateDir
        {
            get { return _sysSettings.ResolvedTemplateDir; }
        }

        [Category("Directories")]
        public string ResolvedTemplateDirWritePermission
        {
            // Formatted like the boolean settings, so a write-permission flag shows as TRUE or
            // FALSE.
            get { return _sysSettings.ResolvedTemplateDirWritePermission.ToString().ToUpper(); }
        }

        [Category("Directories")]
        public string ResolvedTemplateDownloadDir
        {
            get { return _sysSettings.ResolvedTemplateDownloadDir; }
        }

        [Category("Directories")]
        public string ResolvedTemplateDownloadDirWritePermission
        {
            // Same formatting as ResolvedTemplateDirWritePermission, for the download directory.
            get { return _sysSettings.ResolvedTemplateDownloadDirWritePermission.ToString().ToUpper(); }
        }

        [Category("Directories")]
        public string ResolvedApplicationLicenseDir
        {
            get { return _sysSettings.ResolvedApplicationLicenseDir; }
        }

        [Category("Directories")]
        public string ResolvedTemplateLicenseDir
        {
            get { return _sysSettings.ResolvedTemplateLicenseDir; }
        }

        [Category("Directories")]
        public string ResolvedUserDir
        {
            get { return _sysSettings.ResolvedUserDir; }
        }
        #endregion Directories

        /// <summary>
        /// Both settings objects are read on every get, so values show their current state; neither
        /// may be null.
        /// </summary>
        public SystemSettingsPropertyWrapper(SystemSettings sysSet, UserSettings userSettings)
        {
            // Both settings objects are kept without any check; a null surfaces only when a getter
            // runs.
            _sysSettings = sysSet;
            _userSettings = userSettings;
        }
    }

    /// <summary>
    /// Restricts a string property to the available languages, shown trimmed and upper-case;
    /// exclusive means free text is not accepted.
    /// </summary>
    public class LanguageConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Returning true makes the grid offer the values from GetStandardValues as a
            // drop-down.
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Returning true limits input to the listed values, so the grid shows a list rather
            // than an editable text box.
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Rebuilt on every call, so the list follows the current AvailableLanguages.
            var domains = new System.Collections.Generic.List<string>();
            foreach (var language in Application.LanguageHandler.AvailableLanguages)
            {
                // Entries are not de-duplicated: "en" and " EN " both become "EN", and it would
                // appear twice.
                domains.Add(language.Trim().ToUpper());
            }
            // Values keep the order of AvailableLanguages; no sorting is done.
            return new StandardValuesCollection(domains);
        }
    }
}
