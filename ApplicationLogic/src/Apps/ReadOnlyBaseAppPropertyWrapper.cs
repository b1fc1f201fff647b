/*
 * Gives a read-only snapshot of a BaseApp's metadata for a property view. The constructor copies
 * and formats the app's values into private string fields once. The getter-only properties then
 * expose those fields, grouped by their Category attributes and labelled through localized
 * display-name keys. Later changes to the app do not show until a new wrapper is built.
 */
using ApplicationLogic.Attributes;
using NordaRa.Attributes;
using System.ComponentModel;

namespace ApplicationLogic.Apps
{
    public class ReadOnlyBaseAppPropertyWrapper
    {
        /// <summary>
        /// Every field starts as an empty string, so a wrapper built from a null app shows blank
        /// values for all properties.
        /// </summary>
        private string _name = string.Empty;
        private string _desc = string.Empty;
        private string _OSInfo = string.Empty;
        private string _globalID = string.Empty;
        private string _version = string.Empty;
        private string _versionDesc = string.Empty;
        private string _minOAxVersion = string.Empty;
        private string _group = string.Empty;
        private string _keywords = string.Empty;
        private string _lic = string.Empty;
        private string _locLangIDs = string.Empty;
        private string _signature = string.Empty;

        [Category("General"),
            LocalizedDisplayName("T_CurrDisplayName"),
            Localizable(true)]
        public string Name
        {
            get { return _name; }
        }

        [Category("General"),
            LocalizedDisplayName("T_Description"),
            Localizable(true)]
        public string Description
        {
            get { return _desc; }
        }

        [Category("General"),
            LocalizedDisplayName("T_OSCompatibility"),
            Localizable(true)]
        public string OS_Compatibility
        {
            get { return _OSInfo; }
        }

        /// <summary>
        /// Only GlobalID and License carry IncludeInSignature.
        /// </summary>
        [Category("General"),
            LocalizedDisplayName("T_ID"),
            IncludeInSignature]
        public string GlobalID
        {
            get { return _globalID; }
        }

        [Category("Version"),
            LocalizedDisplayName("T_SettingsVersion")]
        public string Version
        {
            get { return _version; }
        }

        [Category("Version"),
            LocalizedDisplayName("T_SettingsVersionDescription")]
        public string VersionDescription
        {
            get { return _versionDesc; }
        }

        [Category("Version"),
            LocalizedDisplayName("T_SettingsMinRequiredApplicationVersion")]
        public string MinOAxVersion
        {
            get { return _minOAxVersion; }
        }

        [Category("Template"),
            LocalizedDisplayName("T_Groups"),
            Localizable(true)]
        public string Group
        {
            get { return _group; }
        }

        [Category("Template"),
            LocalizedDisplayName("T_Keywords"),
            Localizable(true)]
        public string KeywordsMultiLine
        {
            get { return _keywords; }
        }

        [Category("Template"),
            LocalizedDisplayName("T_LocalizationLanguageIDs"),
            Localizable(true)]
        public string LocalizationLanguageIDs
        {
            get { return _locLangIDs; }
        }

        [Category("License"),
            LocalizedDisplayName("T_LicenseBinding"),
            Localizable(false),
            IncludeInSignature]
        public string License
        {
            get { return _lic; }
        }

        /// <summary>
        /// The app's signature as shown (and copied) in the property view.
        /// </summary>
        [Category("License"),
            LocalizedDisplayName("T_Signature"),
            Localizable(false)]
        public string SignatureDisplay
        {
            get { return _signature; }
        }

        public ReadOnlyBaseAppPropertyWrapper(BaseApp app)
        {
            if (app != null)
            {
                this._name = app.LocalizedDisplayName;
                this._desc = app.LocalizedDescription;
                // A missing compatibility object becomes an empty string. Otherwise the flags enum
                // text is shown, so Win | Linux appears as "Win, Linux".
                this._OSInfo = app.OS_Compatibilty?.DisplayString ?? string.Empty;
                this._globalID = app.GlobalID;
                this._version = app.VersionString;
                // A null or whitespace-only description becomes empty. Any other description loses
                // its leading and trailing whitespace, so "  v2 fixes " becomes "v2 fixes".
                this._versionDesc = !string.IsNullOrWhiteSpace(app.VersionDescription) ?
                                     app.VersionDescription.Trim() : string.Empty;
                this._minOAxVersion = app.MinRequiredApplicationVersion;
                // The group shows the enum member name of the app's category.
                this._group = app.Category.ToString();
                List<string> keywordList = app.GetLocalizedAppKeywords();
                // Keywords are shown one per line: ["alpha", "beta"] becomes "alpha\r\nbeta". An
                // empty list gives an empty string, and Trim only strips whitespace from the ends
                // of the joined text.
                this._keywords = keywordList.Count > 0 ? string.Join("\r\n", keywordList).Trim() : string.Empty;
                this._lic = app.LicenseBinding;
                this._locLangIDs = app.LocalizationLanguageIDs;
                // A null signature is shown as empty, so the text that is displayed and copied is
                // never null.
                this._signature = app.Signature ?? string.Empty;
            }
        }
    }
}
