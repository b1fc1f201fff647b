/*
 * Presents a UserSettings object as editable properties with categories and localized names and
 * descriptions, for editors that read component-model attributes. Every property reads and writes
 * straight through to the wrapped UserSettings, so edits take effect on that instance at once. The
 * directory setters store blank input as empty and silently ignore paths that do not exist. The
 * row-count setters clamp input to a range and round it to a fixed step. Changing
 * EnableSystemSettingsOverride raises PropertyChanged for IsOverrideDisabled so bound views can
 * refresh its read-only state.
 */
using ApplicationLogic.Attributes;
using NordaRa.Settings;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ApplicationLogic
{
    public class UserSettingsPropertyWrapper :
        INotifyPropertyChanged
    {
        /// <summary>
        /// Every getter and setter dereferences this reference, so it must be set before any
        /// property is used.
        /// </summary>
        private UserSettings _userSettings;
        private SystemSettings _sysSettings;
        /// <summary>
        /// Each minimum also serves as the rounding step in its setter, so stored values are
        /// multiples of 1,000. Both bounds are passed to LocalizedDescription so the shown text can
        /// state the allowed range.
        /// </summary>
        private const int _minTableSearchMaxDataRows = 1_000;
        private const int _maxTableSearchMaxDataRows = 1_000_000;
        private const int _minTableSearchFetchRowPageSize = 1_000;
        private const int _maxTableSearchFetchRowPageSize = 100_000;
        /// <summary>
        /// Will be set to readonly when useroptions not enabled
        /// </summary>
        [Browsable(false)]
        public bool IsOverrideDisabled => !_userSettings.EnableSystemSettingsOverride;


        [Category("SystemSettingsOverride")]
        [LocalizedDisplayName("T_EnableSystemSettingsOverride")]
        [LocalizedDescription("T_EnableSystemSettingsOverride")]
        [Localizable(true)]
        public bool EnableSystemSettingsOverride
        {
            get { return _userSettings.EnableSystemSettingsOverride; }
            // Only IsOverrideDisabled is announced, because it is computed from this flag and the
            // editor cannot otherwise tell that it changed. No notification is raised for this
            // property itself.
            set { _userSettings.EnableSystemSettingsOverride = value; NotifyPropertyChanged(nameof(IsOverrideDisabled)); }
        }

        /// <summary>
        /// RefreshProperties.All tells the editor to re-query every property after this flag
        /// changes.
        /// </summary>
        [Category("SystemSettingsOverride_CustomDB")]
        [LocalizedDisplayName("T_OverrideEnableCustomDatabaseRoot")]
        [LocalizedDescription("T_OverrideEnableCustomDatabaseRoot")]
        [Localizable(true)]
        [RefreshProperties(RefreshProperties.All)]
        public bool OverrideEnableCustomDatabaseRoot
        {
            get { return _userSettings.OverrideEnableCustomDatabaseRoot; }
            set { _userSettings.OverrideEnableCustomDatabaseRoot = value; }
        }

        [Category("SystemSettingsOverride_CustomDB")]
        [LocalizedDisplayName("T_OverrideCustomDatabaseRootDir")]
        [LocalizedDescription("T_OverrideCustomDatabaseRootDir")]
        [Localizable(true)]
        public string OverrideCustomDatabaseRootDir
        {
            get { return _userSettings.OverrideCustomDatabaseRootDir; }
            set
            {
                // Null, empty or whitespace-only input clears the stored path instead of keeping
                // the old value.
                if (string.IsNullOrWhiteSpace(value))
                {
                    // Set to Empty cause default is set on use
                    _userSettings.OverrideCustomDatabaseRootDir = string.Empty;
                    return;
                }

                // Environment variables are expanded only for this existence check; the unexpanded
                // text is stored, so a value such as %USERPROFILE%\db is kept as typed. A missing
                // directory leaves the previous value unchanged and raises no error.
                if (System.IO.Directory.Exists(Environment.ExpandEnvironmentVariables(value)) == false)
                {
                    // Ungültige Pfadangaben verbieten
                    return;
                }
                _userSettings.OverrideCustomDatabaseRootDir = value;
            }
        }

        [Category("SystemSettingsOverride_ProjectDir")]
        [LocalizedDisplayName("T_OverrideEnableInitialProjectRoot")]
        [LocalizedDescription("T_OverrideEnableInitialProjectRoot")]
        [Localizable(true)]
        [RefreshProperties(RefreshProperties.All)]
        public bool OverrideEnableInitialProjectRoot
        {
            get { return _userSettings.OverrideEnableInitialProjectRoot; }
            set { _userSettings.OverrideEnableInitialProjectRoot = value; }
        }

        [Category("SystemSettingsOverride_ProjectDir")]
        [LocalizedDisplayName("T_OverrideInitialProjectRootDir")]
        [LocalizedDescription("T_OverrideInitialProjectRootDir")]
        [Localizable(true)]

        public string OverrideInitialProjectRootDir
        {
            get { return _userSettings.OverrideInitialProjectRootDir; }
            set
            {
                // Works like the database path setter: blank input clears the value, and a path
                // that does not exist is dropped without an error.
                if (string.IsNullOrWhiteSpace(value))
                {
                    // Set to Empty cause default is set on use
                    _userSettings.OverrideInitialProjectRootDir = string.Empty;
                    return;
                }
                // The check resolves environment variables, but the text stored below is the
                // unexpanded input.
                if (System.IO.Directory.Exists(Environment.ExpandEnvironmentVariables(value)) == false)
                {
                    // Ungültige Pfadangaben verbieten
                    return;
                }
                _userSettings.OverrideInitialProjectRootDir = value;
            }
        }

        [Category("SystemSettingsOverride_Web")]
        [LocalizedDisplayName("T_OverrideEnableWebfeatures")]
        [LocalizedDescription("T_OverrideEnableWebfeatures")]
        [Localizable(true)]
        public bool OverrideEnableWebfeatures
        {
            get { return _userSettings.OverrideEnableWebfeatures; }
            set { _userSettings.OverrideEnableWebfeatures = value; }
        }

        [Category("SystemSettingsOverride_Web")]
        [LocalizedDisplayName("T_OverrideAutoInstallAppsOnStartup")]
        [LocalizedDescription("T_OverrideAutoInstallAppsOnStartup")]
        [Localizable(true)]
        public bool OverrideAutoInstallAppsOnStartup
        {
            get { return _userSettings.OverrideAutoInstallAppsOnStartup; }
            set { _userSettings.OverrideAutoInstallAppsOnStartup = value; }
        }

        [Category("SystemSettingsOverride_Web")]
        [LocalizedDisplayName("T_OverrideAutoUpdateAppsOnStartup")]
        [LocalizedDescription("T_OverrideAutoUpdateAppsOnStartup")]
        [Localizable(true)]
        public bool OverrideAutoUpdateAppsOnStartup
        {
            get { return _userSettings.OverrideAutoUpdateAppsOnStartup; }
            set { _userSettings.OverrideAutoUpdateAppsOnStartup = value; }
        }

        [Category("TableSearch")]
        [DisplayFormat(DataFormatString = "N0", ApplyFormatInEditMode = true)]
        [LocalizedDescription("T2_TableSearchMaxDataRows", _minTableSearchMaxDataRows, _maxTableSearchMaxDataRows)]
        [LocalizedDisplayName("T_TableSearchMaxDataRows")]
        [Localizable(true)]
        public int TableSearchMaxDataRows
        {
            get { return _userSettings.TableSearchMaxDataRows; }
            set
            {
                // For example, 0 is clamped up to 1,000 and 5,000,000 down to 1,000,000. A value
                // of 2,499 gives 2.499, which rounds to 2 and is stored as 2,000. A value of 2,500
                // gives 2.5, which rounds away from zero to 3,000.
                const decimal roundToNearest = _minTableSearchMaxDataRows;
                var numToClamp = (decimal)value;
                decimal[] myMinMax = { _minTableSearchMaxDataRows, _maxTableSearchMaxDataRows };
                if (numToClamp < myMinMax[0]) numToClamp = myMinMax[0];
                if (numToClamp > myMinMax[1]) numToClamp = myMinMax[1];
                // Both bounds are multiples of the step, so rounding after clamping cannot push
                // the result outside the range.
                decimal rounded = (int)Math.Round(numToClamp / roundToNearest, 0, MidpointRounding.AwayFromZero) * roundToNearest;
                _userSettings.TableSearchMaxDataRows = (int)rounded;
            }
        }

        [Category("TableSearch")]
        [DisplayFormat(DataFormatString = "N0", ApplyFormatInEditMode = true)]
        [LocalizedDescription("T2_TableSearchFetchRowPageSize", _minTableSearchFetchRowPageSize, _maxTableSearchFetchRowPageSize)]
        [LocalizedDisplayName("T_TableSearchFetchRowPageSize")]
        [Localizable(true)]
        public int TableSearchFetchRowPageSize
        {
            get { return _userSettings.TableSearchFetchRowPageSize; }
            set
            {
                // Same clamp-and-round as the row limit, with a 1,000 to 100,000 range. For
                // example, 150,000 becomes 100,000, 1,499 becomes 1,000, and 1,500 becomes 2,000.
                const decimal roundToNearest = _minTableSearchFetchRowPageSize;
                var numToClamp = (decimal)value;
                decimal[] myMinMax = { _minTableSearchFetchRowPageSize, _maxTableSearchFetchRowPageSize };
                if (numToClamp < myMinMax[0]) numToClamp = myMinMax[0];
                if (numToClamp > myMinMax[1]) numToClamp = myMinMax[1];
                decimal rounded = (int)Math.Round(numToClamp / roundToNearest, 0, MidpointRounding.AwayFromZero) * roundToNearest;
                _userSettings.TableSearchFetchRowPageSize = (int)rounded;
            }
        }

        /// <summary>
        /// The value is stored in LanguageFile without any checks. The type converter controls how
        /// the editor offers and converts the choices.
        /// </summary>
        [Category("Misc")]
        [LocalizedDisplayName("T_Language")]
        [LocalizedDescription("T_Language")]
        [Localizable(true)]
        [TypeConverter(typeof(LanguageConverter))]
        public string Language
        {
            get { return _userSettings.LanguageFile; }
            set { _userSettings.LanguageFile = value; }
        }


        /// <summary>
        /// The wrapper keeps both references rather than copies, so edits made through it change
        /// the caller's UserSettings.
        /// </summary>
        public UserSettingsPropertyWrapper(UserSettings userSet, SystemSettings sysSet)
        {
            _userSettings = userSet;
            _sysSettings = sysSet;
        }


        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. It is public, so other code can
        /// signal that a property has changed.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
