/*
 * Holds the process-wide state of the program: paths, settings, language texts, licences,
 * histories and resource pools. Most of it is static and shared by every instance. InitApplication
 * must run before the other members are used. It checks the startup folder, applies the given
 * settings and any user overrides, and verifies the system folders and their write permissions. It
 * then restores the XML-persisted histories, session settings and resource pools from the user
 * folder, writes them back through Save, and finally requires exactly one application licence
 * before loading template licences. The Save methods each serialize one object over its own file
 * in the user folder and pass any error on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects.ChartData.DataPoints;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Helper;
using ApplicationLogic.Licensing;
using ApplicationLogic.ResourcePools;
using CBClient;
using NLog;
using NordaRa;
using NordaRa.Common;
using NordaRa.GeneralTypes;
using NordaRa.Handlers;
using NordaRa.Settings;
using LogLevel = NLog.LogLevel;

namespace ApplicationLogic
{
    /// <summary>
    /// Description of Application.
    /// </summary>
    [Serializable]
    public class Application
    {
        /// <summary>
        /// AppGUID for temporary table backup handling
        /// </summary>
        [XmlIgnore]
        public const string GlobalAppID_ImportTableBackup = "import_table_backup_5a45b892-8bde-4911-af6a-67b2a409a67d";

        /// <summary>
        /// AppGUID for Excel reading app
        /// </summary>
        [XmlIgnore]
        public const string GlobalAppID_ImportExcel = "excel_einlesen_c46dc2ea-3584-440a-b5f5-6ab9fa932704";

        /// <summary>
        /// AppGUID for Textfile reading app
        /// </summary>
        [XmlIgnore]
        public const string GlobalAppID_ImportText = "textdatei_einlesen_9728f7ba-b94a-4d14-adbe-62cb7a37104a";

        /// <summary>
        /// AppGUID for booking import
        /// </summary>
        [XmlIgnore]
        public const string GlobalAppID_ImportHFP = "hfp_buchungen_einlesen_e92dbfbe-d557-4a27-ae18-ecf5d5767820";

        /// <summary>
        /// AppGUID for OARS resource table import
        /// </summary>
        [XmlIgnore]
        public const string GlobalAppID_ImportOARS = "import_oax_table_container_32810e4d-13a4-4ec1-929e-d9a51db7eb81";

        /// <summary>
        /// AppGUID for Function call 
        /// </summary>
        [XmlIgnore]
        public const string GlobalAppID_FunctionCall = "funktionsaufruf_a9945995-493d-471c-8907-faaaf281c53d";

        /// <summary>
        /// AppGUID for Table sort app
        /// </summary>
        [XmlIgnore]
        public const string GlobalAppID_Sort = "sortieren_a572bea0-6975-4982-b48c-9b8d372bbca7";

        /// <summary>
        /// AppGUID for Table filter app
        /// </summary>
        [XmlIgnore]
        public const string GlobalAppID_Filter = "filtern_5f5fcb62-79a6-4e05-8fbf-c11a0381c034";

        /// <summary>
        /// AppGUID for Table free text filter app
        /// </summary>
        [XmlIgnore]
        public const string GlobalAppID_FilterFreeText = "filtern_freitext_66f2606d-5db6-4d00-b9e9-3fbabbfd09ad";
  
        /// <summary>
        /// Key-Prefix for table filter's auto-search condition format
        /// </summary> 
        [XmlIgnore]
        public const string PrefixAutoSearchCondFormat = "AutoSearchFormat__";

        /// <summary>
        /// Used during Windows file association as the full name of the association and, with "
        /// Project" appended, as its proper name.
        /// </summary>
        public const string ApplicationName                 = "Contoso openAnalyzerX";
        /// <summary>
        /// Subfolder name under the repository folder; the Windows file association takes
        /// Application.ico from it.
        /// </summary>
        public const string IconsSubDir                     = "icons";
        /// <summary>
        /// Subfolder under the repository folder that holds the per-language XML files;
        /// InitApplication copies every language except the loaded one from there into the temp
        /// folder.
        /// </summary>
        public const string LanguageSubDir                  = "languages";
        public const string AppSubDir                       = "apps";

        /// <summary>
        /// InitApplication searches the startup folder, then the application licence folder, for
        /// files ending in this extension and requires exactly one match.
        /// </summary>
        public const string ApplicationLicenseFileExtension = ".oaalx";
        public const string TemplateLicenseFileExtension    = ".oatlx";

        public const string TemplatePackageExtension        = ".oatxp";
        public const string TemplateFileExtension           = ".oatx";

        /// <summary>
        /// Extension that Do_WindowsFileAssociation registers so that project files open with the
        /// executable in the startup folder.
        /// </summary>
        public const string ProjectFileExtension            = ".oapx";
        public const string BackupFileExtension             = ".oabk";
        public const string ParameterFileExtension          = ".oaap";
        public const string AnalysisFileExtension           = ".oaan";
        /// <summary>
        /// InitApplication adds this extension to the resource-pool whitelist without its dot and
        /// in lower case, so "oars" is added and the list stays dot-free like the settings' own
        /// entries.
        /// </summary>
        public const string ResourceTableFileExtension      = ".oars";

        public const string TableLayoutStoreExtension       = ".oalys";
        public const string TableLayoutContainerExtension   = ".oalyc";
        public const string VisualTableCoordsContainerExtension = ".oatt";
        


        /// <summary>
        /// The static ApplicationLogger.
        /// </summary>
        public static Logger ApplicationLogger = NLog.LogManager.GetLogger("OA");

        /// <summary>
        /// All errors that could not be logged using "ApplicationLogger" on application startup.
        /// </summary>
        public static List<string> InitLicenseErrors { get; private set; } = new List<string>();
        
        /// <summary>
        /// Initial project root folder
        /// </summary>
        [XmlIgnore]
        public string InitialProjectFolder = string.Empty;
        
        /// <summary>
        /// Backing counter for GetNextID. It starts at zero, so the first ID handed out is 1; it is
        /// not saved, so numbering restarts with every process.
        /// </summary>
        private static long _CurrentID = 0;


        /// <summary>
        /// Application version
        /// </summary>
        public static string ApplicationVersion = "1.0.0";

        /// <summary>
        /// Application version and (revision)
        /// </summary>
        public static string ApplicationVersionRevision = "1.0.0 (0)";

        /// <summary>
        /// Developer Info (tag)
        /// </summary>
        [XmlIgnore]
        public static string DevInfoTag = "-";

        /// <summary>
        /// Developer Info (available)
        /// </summary>
        [XmlIgnore]
        public static bool HasDevInfoTag = !string.IsNullOrWhiteSpace(DevInfoTag) && !DevInfoTag.Equals("-");

        /// <summary>
        /// Filename-extensions that can be added to resource pools
        /// </summary>
        [XmlIgnore]
        public static HashSet<string> ResourcePoolExtWhiteList { get; private set; } = new HashSet<string>();

        /// <summary>
        /// Session GUID
        /// </summary>
        public static Guid SessionID = Guid.NewGuid();

        /// <summary>
        /// Session GUID for debug logging
        /// </summary>
        public static Guid DebugSessionID = Guid.NewGuid();

        /// <summary>
        /// UI synchronization context anchor
        /// </summary>
        public static readonly System.Threading.SynchronizationContext SYNCCONTEXT = System.Threading.SynchronizationContext.Current;

        /// <summary>
        /// extra types for serializing various containers
        /// </summary>
        public static readonly Type[] EXTRA_TYPES = new Type[] {typeof(ListContainer<object>), 
                                                                typeof(ListContainer<LabeledValue>),
                                                                typeof(BaseDataPoint),
                                                                typeof(DrilldownParameterContainer)
                                                               };

        /// <summary>
        /// Selects what the current session may do. InitApplication resets it to User on every
        /// start, and the Is...Mode properties below compare against it.
        /// </summary>
        public enum ApplicationMode
        {
            User = 0,
            Developer = 1,
            Maintenance = 2
        }

        /// <summary>
        /// Gets the application's startup path.
        /// </summary>
        public static string ApplicationStartupPath { get; private set; }

        /// <summary>
        /// Gets the system configuration path.
        /// </summary>
        public static string SystemConfigPath { get; private set; }

        /// <summary>
        /// Assembly related information
        /// </summary>
        public static AssemblyInfo AssemblyInfo { get; private set; }

        /// <summary>
        /// Environment related information
        /// </summary>
        public static SystemInfo SystemInfo { get; private set; }


        /// <summary>
        /// System and user settings come from the caller of InitApplication and are written back by
        /// SaveSystemSettingsNew and SaveUserSettings; SetUserSettingsByXML can later replace
        /// UserSettings entirely.
        /// </summary>
        public UserSettings UserSettings { get; private set; }
		public SystemSettings SystemSettings { get; private set; }
        public FeatureSettings FeatureSettings { get; private set; }
        /// <summary>
        /// Read from SessionSettingsFileName in the user folder during InitApplication. A missing
        /// or unreadable file yields a new empty object, so the property is non-null after startup;
        /// SaveSessionSettings writes it back.
        /// </summary>
        public SessionSettings SessionSettings { get; private set; }

        /// <summary>
        /// File of the session settings in the user folder.
        /// </summary>
        public const string SessionSettingsFileName = "SessionSettings.xml";

        /// <summary>
        /// Static so every component reads the same texts. InitApplication sets it from its
        /// argument, and its message texts fill the licence, association and update errors thrown
        /// here.
        /// </summary>
        public static LanguageHandler LanguageHandler { get; private set; }
        /// <summary>
        /// Deep clone kept by SetLanguageHandlerOriginal. InitApplication writes it (or the live
        /// handler when it is null) to the temp folder, then clears it, so it is used at most once
        /// per start.
        /// </summary>
        [XmlIgnore] public static LanguageHandler LanguageHandlerOrg { get; private set; }
        /// <summary>
        /// Created in InitApplication from the single licence file found. HasEditRights and
        /// IsDeveloperWithKey read its developer flag, so both need InitApplication to have
        /// finished.
        /// </summary>
        public ApplicationLicenseHandler ApplicationLicense { get; private set; }
        public TemplateLicenseHandler TemplateLicenses { get; private set; }

        /// <summary>
        /// Determines if the currently logged in user has the rights to edit the current app
        /// depending on the current app's vendor license and the user credentials used to login into the application.<br/>
        /// Depends on
        /// <li><see cref="IsInDeveloperOrMaintenanceMode"/></li>
        /// <li><see cref="TemplateLicenseHandler.HasEditRights"/></li>
        /// </summary>
        public bool HasEditRights(BaseApp app)
        {
            // A null app always grants rights. Otherwise the mode must be Developer or
            // Maintenance, and only then do the template licences decide; for example, in User
            // mode any non-null app gives false without the licences being consulted, because &&
            // stops early.
            return (app == null) ? true : IsInDeveloperOrMaintenanceMode && TemplateLicenses.HasEditRights(app, ApplicationLicense.IsCurrentUserDeveloper, IsInMaintenanceMode);
        }

        public void SetLanguageHandlerOriginal(LanguageHandler langHandler)
        {
            // A null argument leaves any clone stored earlier untouched.
            if (langHandler == null)
            {
                return;
            }

            try
            {
                // A clone rather than the reference is kept, so later edits to the live handler do
                // not reach this copy. A failed clone clears the field, and InitApplication then
                // falls back to the live handler.
                LanguageHandlerOrg = CloneFactory<LanguageHandler>.GetClone(langHandler);
            }
            catch
            {
                LanguageHandlerOrg = null;
            }
        }

        /// <summary>
        /// Checks if a developer (in developer mode) has uploaded a development vendor key.
        /// </summary>
        /// <returns>Returns true if some key is available. False otherwise.</returns>
        public bool IsDeveloperWithKey()
        {
            // True only with a loaded vendor key container and a developer user. Both handlers
            // must exist, which only holds after InitApplication has passed its licence step.
            return TemplateLicenses.VendorKeyContainer != null && ApplicationLicense.IsCurrentUserDeveloper;
        }


        /// <summary>
        /// Restored from AppHistory.xml in the user folder during InitApplication, otherwise
        /// created empty, and written back by SaveAppHistory.
        /// </summary>
        public AppHistoryHandler AppHistory { get; private set; }
        /// <summary>
        /// Same lifecycle as AppHistory, using CustomDBFolderHistory.xml. It also names the folders
        /// that CleanupCustomDBFolders deletes at startup.
        /// </summary>
        public CustomDBFolderHistoryHandler CustDBFolderHistory { get; private set; }
        /// <summary>
        /// Restored from ResourcePools.xml. When that file is absent, a new handler gets the
        /// test-data folder as a read-only root. When the file exists but fails to load, the
        /// replacement handler gets no root.
        /// </summary>
        public ResourcePoolHandler PoolHandler { get; private set; }
        /// <summary>
        /// Publicly settable. InitApplication sets it to User, and callers switch it afterwards.
        /// </summary>
        public ApplicationMode Mode { get; set; }
        public bool IsInMaintenanceMode { get { return Mode == ApplicationMode.Maintenance; } }
        public bool IsInUserMode { get { return Mode == ApplicationMode.User; } }
        public bool IsInDeveloperMode { get { return Mode == ApplicationMode.Developer; } }
        /// <summary>
        /// Maintenance counts alongside Developer here, so HasEditRights lets either mode reach the
        /// licence check.
        /// </summary>
        public bool IsInDeveloperOrMaintenanceMode { get { return Mode == ApplicationMode.Maintenance || Mode == ApplicationMode.Developer; } }

        /// <summary>
        /// Returns application startup culture information.
        /// </summary>
        [XmlIgnore] public CultureInfo CultureInfoStartup { get; private set; }


        public void SetUserSettingsByXML(string xml)
        {
            // Blank or whitespace XML keeps the current settings instead of clearing them.
            if (!string.IsNullOrWhiteSpace(xml))
            {
                // The property now points to the deserialized object, so code that kept the
                // previous UserSettings reference still sees the old instance.
                UserSettings = CloneFactory<UserSettings>.GetCloneFromXML(xml);
            }
        }
        
        
        /// <summary>
        /// Indicate if we are in Debug mode
        /// </summary>
        public bool IsInDebugMode;


        /// <summary>
        /// The order of steps matters. Static paths and handlers come first, then settings and
        /// overrides, folder and permission checks, restored user-folder state, a full Save,
        /// licences, and finally the Windows association. Every failure surfaces as an exception,
        /// so a call that returns always returns true.
        /// </summary>
        public bool InitApplication(string applicationDir, string systemConfigPath, SystemSettings sysSet, UserSettings usrSet, LanguageHandler langHandler)
        {
            #region Preparation

            // Only an existing folder is accepted. It becomes the static startup path that later
            // SetCurrentDirectory calls and licence lookups rely on, and it is also copied into
            // the handler's static startup folder.
            if (Directory.Exists(applicationDir))
            {
                ApplicationStartupPath = applicationDir;
                SystemConfigPath = systemConfigPath;
                // The licence handler (NordaRa) reads the startup folder from its own handler.
                Handler.ApplicationStartupDir = applicationDir;
                ApplicationLogger.Info($"{nameof(ApplicationStartupPath)}: " + ApplicationStartupPath);
            }
            else
            {
                throw new Exception($"{nameof(InitApplication)}(): Directory '{applicationDir}' could not be found.");
            }
			
            // Code pages such as windows-1252 that the readers and writers name.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            // The settings and language objects are used as given, not copied. The update base
            // path and sub path from the system settings are copied into static handler fields.
            SystemSettings = sysSet;
            UserSettings = usrSet;
            LanguageHandler = langHandler;
            BaseHandler.BasePath = SystemSettings.GetUpdateBasePathURL;
            BaseHandler.SubPath = SystemSettings.GetUpdateSubPathURL;
            // A fixed snapshot taken by culture name, so later changes to CurrentCulture do not
            // change this value.
            CultureInfoStartup = CultureInfo.GetCultureInfo(CultureInfo.CurrentCulture.Name);

            ApplicationLogger.Info($"CultureInfo.{nameof(CultureInfo.CurrentCulture)} (Startup): {CultureInfoStartup}");
            
            Tuple<string, string, string> runtimeInfo = EnvironmentHelper.GetCurrentOSPlatformFrameworkInfo();
            ApplicationLogger.Info($"Current OS Platform: {runtimeInfo.Item1}");
            ApplicationLogger.Info($"Current OS Description: {runtimeInfo.Item2}");
            ApplicationLogger.Info($"Current Framework Description: {runtimeInfo.Item3}");

            // Every start begins in User mode, whatever mode an earlier session used.
            Mode = ApplicationMode.User;

            // From here on, relative paths in the settings resolve against the startup folder.
            Directory.SetCurrentDirectory(ApplicationStartupPath);

            // The user folder must exist before any settings or history file is written there. A
            // failed create is swallowed on purpose, and the re-check below turns it into a
            // startup exception.
            if (!Directory.Exists(SystemSettings.ResolvedUserDir))
            {
                try
                {
                    Directory.CreateDirectory(SystemSettings.ResolvedUserDir);
                }
                catch
                {

                }

                if (!Directory.Exists(SystemSettings.ResolvedUserDir))
                {
                    throw new Exception($"{nameof(InitApplication)}(): User-Directory '{SystemSettings.ResolvedUserDir}' does not exist / could not be created.");
                }
            }

            // Writes SystemConfig.xml.new before the user overrides below change SystemSettings,
            // so the file holds the system settings as they were passed in.
            SaveSystemSettingsNew();
            // Replaces the static whitelist with the list from the settings, then always adds the
            // resource-table extension, so an empty configured list still allows "oars".
            ResourcePoolExtWhiteList = SystemSettings.GetResourcePoolExtensionWhiteList();
            ResourcePoolExtWhiteList.Add(ResourceTableFileExtension.TrimStart('.').ToLower());

            // Saved before the language and feature file defaults below are filled in, so those
            // fallbacks stay in memory and are not written by this call.
            SaveUserSettings();

            // An empty language or feature file name falls back to the system default for this
            // session.
            if (string.IsNullOrWhiteSpace(UserSettings.LanguageFile))
            {
                UserSettings.LanguageFile = SystemSettings.DefaultLanguageFile;
            }

            if (string.IsNullOrWhiteSpace(UserSettings.FeatureFile))
            {
                UserSettings.FeatureFile = SystemSettings.DefaultFeatureFile;
            }

            // User values replace system values only when the user enables overrides. Each value
            // is logged before it is applied.
            if (UserSettings.EnableSystemSettingsOverride)
            {
                // ---- START usr-override data ----

                ApplicationLogger.Info($"[==== START: UserConfig.Overrides ====]");

                ApplicationLogger.Info($"<UserConfig.EnableSystemSettingsOverride> = TRUE");

                ApplicationLogger.Info<string>("<UserConfig.OverrideEnableWebfeatures> = {0}", UserSettings.OverrideEnableWebfeatures.ToString().ToUpper());
                // Boolean overrides apply unconditionally once overrides are enabled, so a false
                // user value also switches the system feature off.
                SystemSettings.EnableWebfeatures = UserSettings.OverrideEnableWebfeatures;

                ApplicationLogger.Info<string>("<UserConfig.OverrideAutoInstallAppsOnStartup> = {0}", UserSettings.OverrideAutoInstallAppsOnStartup.ToString().ToUpper());
                SystemSettings.AutoInstallAppsOnStartup = UserSettings.OverrideAutoInstallAppsOnStartup;

                ApplicationLogger.Info<string>("<UserConfig.OverrideAutoUpdateAppsOnStartup> = {0}", UserSettings.OverrideAutoUpdateAppsOnStartup.ToString().ToUpper());
                SystemSettings.AutoUpdateAppsOnStartup = UserSettings.OverrideAutoUpdateAppsOnStartup;

                // A path override needs its enable flag, a non-blank value, a resolved path that
                // differs from the system one, and an existing folder. The comparison uses
                // resolved paths, but the raw override string is what gets stored.
                if (UserSettings.OverrideEnableInitialProjectRoot && !string.IsNullOrWhiteSpace(UserSettings.OverrideInitialProjectRootDir))
                {
                    if (!string.Equals(SystemSettings.ResolvedInitialProjectRootDir, UserSettings.ResolvedInitialProjectRootDir) && Directory.Exists(UserSettings.ResolvedInitialProjectRootDir))
                    {
                        ApplicationLogger.Info<string>("<UserConfig.OverrideInitialProjectRootDir> = {0}", UserSettings.ResolvedInitialProjectRootDir);
                        SystemSettings.InitialProjectRootDir = UserSettings.OverrideInitialProjectRootDir;
                    }
                }

                ApplicationLogger.Info<string>("<UserConfig.OverrideEnableCustomDatabaseRoot> = {0}", UserSettings.OverrideEnableCustomDatabaseRoot.ToString().ToUpper());
                // The enable flag is copied before the path is checked, so a custom database root
                // can end up switched on while still using the system's path when the user path
                // fails the checks.
                SystemSettings.EnableCustomDatabaseRoot = UserSettings.OverrideEnableCustomDatabaseRoot;

                if (UserSettings.OverrideEnableCustomDatabaseRoot && !string.IsNullOrWhiteSpace(UserSettings.OverrideCustomDatabaseRootDir))
                {
                    if (!string.Equals(SystemSettings.ResolvedCustomDatabaseRootDir, UserSettings.ResolvedCustomDatabaseRootDir) && Directory.Exists(UserSettings.ResolvedCustomDatabaseRootDir))
                    {
                        ApplicationLogger.Info<string>("<UserConfig.OverrideCustomDatabaseRootDir> = {0}", UserSettings.ResolvedCustomDatabaseRootDir);
                        SystemSettings.CustomDatabaseRootDir = UserSettings.OverrideCustomDatabaseRootDir;
                    }
                }
            
                ApplicationLogger.Info($"[==== END: UserConfig.Overrides ====]");

                // ---- END usr-override data ----
            }

            // ---- Setup Other Stuff ----
            string permissionCheckFlag = StringHelper.GetMD5HashString(SessionID.ToString());

            // Collects every folder that could not be created, with its exception. All of them are
            // logged, and their names are joined line by line into the inner exception that is
            // thrown.
            Dictionary<string, Exception> errorList = new Dictionary<string, Exception>();
			if (!SystemSettings.CheckDirectories(true, ref errorList))
			{
				foreach (var item in errorList)
				{
                    ApplicationLogger.Error(item.Value, $"{nameof(SystemSettings.CheckDirectories)}: could not create '{item.Key}'");
                }

				throw new AppFrameException($"{nameof(InitApplication)}(): Some of the openAnalyzerX system directories could not be found (and not being created).", $"Please check file '{SystemConfigPath}'.",
				                            new Exception(string.Join("\r\n", errorList.Keys).Trim()));
			}

            HashSet<string> missingPermissionList = new HashSet<string>();
            // The MD5 hash of this session's GUID is passed to the write-permission check. Folders
            // that fail are gathered in the set and reported together in one exception.
            if (!SystemSettings.CheckWritePermissionForKeyDirectories(permissionCheckFlag, ref missingPermissionList))
            {
                throw new AppFrameException($"{nameof(InitApplication)}(): {nameof(SystemSettings)}.{nameof(SystemSettings.CheckWritePermissionForKeyDirectories)}", $"Please check file '{SystemConfigPath}'.", 
                                            new Exception(string.Join("\r\n", missingPermissionList).Trim()));
            }

            // Takes the resolved root after any user override has been applied above.
            InitialProjectFolder = SystemSettings.ResolvedInitialProjectRootDir;


            // ---- Setup Other Stuff ----

            ConfigureTraceLogging();

            // Prefers the original clone kept by SetLanguageHandlerOriginal, so the backup holds
            // the unmodified texts. The clone is cleared afterwards, so it is written only once
            // per start.
            LanguageHandler languageToBackup = LanguageHandlerOrg ?? LanguageHandler;
            // The backup name is the language file name plus ".xml.new"; for example, a language
            // file "EN" gives "EN.xml.new" in the temp folder.
            SaveLanguage(languageToBackup, Path.Combine(SystemSettings.ResolvedApplicationTempDir, UserSettings.LanguageFile + ".xml.new"));
            // Copies every other two-letter language file from the repository language folder into
            // the temp folder, skipping the loaded language.
            SaveOtherLanguages(LanguageHandler.LoadedLanguage, SystemSettings.ResolvedApplicationTempDir, Path.Combine(ApplicationStartupPath, SystemSettings.RepositorySubDir, LanguageSubDir));

            LanguageHandlerOrg = null;

            StreamReader reader = null;
            string xml;

            // A missing or unreadable history file leaves AppHistory null, and the check below
            // then creates an empty history.
            if (File.Exists(Path.Combine(SystemSettings.ResolvedUserDir, "AppHistory.xml")))
            {
                // we found a history file, let's restore it!
                try
                {
                    reader = new StreamReader(Path.Combine(SystemSettings.ResolvedUserDir, "AppHistory.xml"));
                    using (reader)
                    {
                        xml = reader.ReadToEnd();
                        // Deserialized with EXTRA_TYPES so that containers holding those types can
                        // be read. A result of another type becomes null through 'as' and is
                        // replaced below.
                        AppHistory = XMLFunctions.StringToObject(xml, typeof(AppHistoryHandler), EXTRA_TYPES) as AppHistoryHandler;
                    }
                }
                catch
                {
                    // ignore
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }
                }
            }

            if (AppHistory == null)
            {
                // no history, look who's the new fresh guy!
                AppHistory = new AppHistoryHandler();
            }


            // Same restore-or-create pattern as the app history, using its own file name and
            // handler type.
            if (File.Exists(Path.Combine(SystemSettings.ResolvedUserDir, "CustomDBFolderHistory.xml")))
            {
                // we found a history file, let's restore it!
                try
                {
                    reader = new StreamReader(Path.Combine(SystemSettings.ResolvedUserDir, "CustomDBFolderHistory.xml"));
                    using (reader)
                    {
                        xml = reader.ReadToEnd();
                        CustDBFolderHistory = XMLFunctions.StringToObject(xml, typeof(CustomDBFolderHistoryHandler), EXTRA_TYPES) as CustomDBFolderHistoryHandler;
                    }
                }
                catch
                {
                    // ignore
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }
                }
            }

            if (CustDBFolderHistory == null)
            {
                // no history, look who's the new fresh guy!
                CustDBFolderHistory = new CustomDBFolderHistoryHandler();
            }

            // The values the dialogs keep between sessions (their bounds, the saved proxy credentials, encrypted);
            // an unreadable file starts an empty store.
            try
            {
                string sessionFile = Path.Combine(SystemSettings.ResolvedUserDir, SessionSettingsFileName);
                if (File.Exists(sessionFile))
                {
                    // Read without EXTRA_TYPES. The ??= below covers both a missing file and one
                    // that fails to parse.
                    SessionSettings = XMLFunctions.StringToObject(File.ReadAllText(sessionFile), typeof(SessionSettings)) as SessionSettings;
                }
            }
            catch
            {
                // ignore
            }
            SessionSettings ??= new SessionSettings();

            // Must follow the folder-history restore, because it takes its candidates from that
            // history.
            CleanupCustomDBFolders();

            #region Resource Pool Loading

            if (File.Exists(Path.Combine(SystemSettings.ResolvedUserDir, "ResourcePools.xml")))
            {
                try
                {
                    reader = new StreamReader(Path.Combine(SystemSettings.ResolvedUserDir, "ResourcePools.xml"));
                    xml = reader.ReadToEnd();
                    reader.Close();
                    // SetupAfterLoad runs on the loaded handler. If deserialization yields null,
                    // the call throws and the catch installs an empty handler.
                    PoolHandler = XMLFunctions.StringToObject(xml, typeof(ResourcePoolHandler)) as ResourcePoolHandler;
                    PoolHandler.SetupAfterLoad();
                }
                catch
                {
                    PoolHandler = new ResourcePoolHandler();
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }
                }
            }

            // Reached only when no pool file exists, because the load path above always leaves a
            // handler.
            if (PoolHandler == null)
            {
                PoolHandler = new ResourcePoolHandler();
                PoolHandler.AddReadonlyRootFolder(SystemSettings.ResolvedTestDataDir);
            }

            #endregion

            // Writes the histories, pools and session settings, so every file exists on disk
            // before the licence step, which may throw.
            Save();

            #endregion Preparation

            #region License

            // Now try to read a program license file, at least oaalx
            // First check in the application's startup dir
            // If no license can be found, try the application license dir
            string[] aofiles = Directory.GetFiles(ApplicationStartupPath, $"*{ApplicationLicenseFileExtension}");
            // The licence folder is searched only when the startup folder holds no licence file at
            // all.
            if (aofiles.Length == 0)
            {
                // check again
                aofiles = Directory.GetFiles(SystemSettings.ResolvedApplicationLicenseDir, $"*{ApplicationLicenseFileExtension}");
            }

            // Zero files and more than one file both stop startup. For example, two licence files
            // in the startup folder throw even if the licence folder is empty, because that folder
            // is never searched in this case.
            if (aofiles.Length == 0)
            {
                throw new NoLicenseException(LanguageHandler.AllText.Messages.Errors.T_NoProgramLicense, 0, null);
            }

            if (aofiles.Length > 1)
            {
                throw new MultipleLicenseException(LanguageHandler.AllText.Messages.Errors.T_MultipleProgramLicenses, 0, null);
            }

            // Any failure in the licence constructor is rethrown as OAException carrying only the
            // original message.
            try
            {
                ApplicationLicense = new ApplicationLicenseHandler(aofiles[0], LanguageHandler);
            }
            catch (System.Exception e)
            {
                throw new OAException(e.Message, 100, null);
            }

            // Receives this instance together with the developer vendor key file from the user
            // settings and the resolved template licence and vendor certificate folders.
            TemplateLicenses = new TemplateLicenseHandler(this, UserSettings.DeveloperVendorKeyFilename, SystemSettings.ResolvedTemplateLicenseDir, SystemSettings.ResolvedVendorCertificatesDir);

            // Missing vendor certificates or template licence keys do not stop startup. They are
            // stored as localized text in InitLicenseErrors, with the folder's full path inserted,
            // for display later.
            if (TemplateLicenses.VendorCertificates == null || TemplateLicenses.VendorCertificates.Count == 0)
            {
                InitLicenseErrors.Add(string.Format(LanguageHandler.AllText.Messages.Warnings.T1_StartupVendorCertIssues, Path.GetFullPath(SystemSettings.ResolvedVendorCertificatesDir)) + "\r\n" + LanguageHandler.AllText.Messages.Warnings.T1_StartupVendorCertIssues2);
            }

            if (TemplateLicenses.LicenseKey == null || TemplateLicenses.LicenseKey.Count == 0)
            {
                InitLicenseErrors.Add(string.Format(LanguageHandler.AllText.Messages.Warnings.T1_StartupAppLicenseIssues, Path.GetFullPath(SystemSettings.ResolvedTemplateLicenseDir)));
            }

            #endregion


            // The association is attempted only on Windows. It is the last step, and a failure
            // there still aborts startup through OAException.
            if (EnvironmentHelper.IsOSPlatform_Windows)
            { 
                Do_WindowsFileAssociation();
            }
            

            return true;
        }

        private void Do_WindowsFileAssociation()
        {
            // Ties the project extension to the executable in the startup folder, passing the
            // opened file as "%1", with the icon taken from repository/icons.
            FileAssociationHandler fileAssociation = new FileAssociationHandler();
            fileAssociation.Extension = ProjectFileExtension;
            fileAssociation.FullName = ApplicationName;
            fileAssociation.ProperName = $"{ApplicationName} Project";
            fileAssociation.IconPath = Path.Combine(ApplicationStartupPath, "repository", IconsSubDir, "Application.ico");
            fileAssociation.AddCommand("open", Path.Combine(ApplicationStartupPath, "OpenAnalyzerX.exe") + " \"%1\"");

            try
            {
                ApplicationLogger.Info($"{nameof(Do_WindowsFileAssociation)}(): CHECK...");
                // Create runs only when the existing registration is not current. Any exception
                // from the check or the creation becomes OAException with the localized message.
                if (!fileAssociation.IsUpToDate())
                {
                    ApplicationLogger.Info($"{nameof(Do_WindowsFileAssociation)}() CREATE...");
                    
                    fileAssociation.Create();
                }
            }
            catch
            {
                throw new OAException(LanguageHandler.AllText.Messages.Errors.T_CouldNotRegisterExtension, 100, null);
            }
        }

        /// <summary>
        /// Removes the folders that the history reports as due for cleanup after the minimum number
        /// of days set in the system settings. Every failure is logged as a warning and never stops
        /// startup.
        /// </summary>
        private void CleanupCustomDBFolders()
        {
            try
            {
                List<string> cleanupCustomDBFolders = CustDBFolderHistory.GetCleanupCustomDBFolders(SystemSettings.DeleteCustomDBFoldersOlderThanMinDays);
                if (cleanupCustomDBFolders == null || cleanupCustomDBFolders.Count == 0)
                {
                    return;
                }

                foreach (string customDBDir in cleanupCustomDBFolders)
                {
                    try
                    {
                        // Folders that are already gone are skipped without logging.
                        if (!Directory.Exists(customDBDir))
                        {
                            continue;
                        }

                        ApplicationLogger.Info($"CleanupCustomDBFolder... {customDBDir}");

                        // Rename first, then delete the renamed folder recursively
                        string renamedDir = Path.Combine(Path.GetDirectoryName(customDBDir), "__" + Path.GetFileName(customDBDir));
                        // The folder is first renamed with a "__" prefix in the same parent, for
                        // example "data\run1" to "data\__run1", and only the renamed copy is
                        // deleted. If the move throws, nothing is deleted.
                        Directory.Move(customDBDir, renamedDir);

                        if (Directory.Exists(renamedDir))
                        {
                            Directory.Delete(renamedDir, true);
                        }
                    }
                    catch (Exception e)
                    {
                        ApplicationLogger.Warn(e, $"CleanupCustomDBFolder failed for '{customDBDir}'");
                    }
                }
            }
            catch (Exception e)
            {
                ApplicationLogger.Warn(e, $"{nameof(CleanupCustomDBFolders)} failed to load cleanup candidates");
            }
        }

        /// <summary>
        /// Deserializes a language file and tags it with languageID. It then adds each upper-case
        /// two-letter file name beside it to AvailableLanguages in lower case: "DE.xml" adds "de",
        /// while "de.xml" and "EN_US.xml" are ignored. Read errors reach the caller, but errors in
        /// the folder scan are swallowed.
        /// </summary>
        public static LanguageHandler LoadLanguage(string languagePath, string languageID)
        {
            StreamReader streamReader = null;

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof (LanguageHandler));

                streamReader = new StreamReader(languagePath, System.Text.Encoding.UTF8);
                LanguageHandler newHandler = xmlSerializer.Deserialize(streamReader) as LanguageHandler;

                streamReader.Close();
                streamReader.Dispose();

                // The loaded language comes from the argument, not from the file contents.
                newHandler.LoadedLanguage = languageID;


                if (File.Exists(languagePath) && Directory.Exists(Path.GetDirectoryName(languagePath)))
                {
                    try
                    {
                        // No IgnoreCase option, so only upper-case names count here, unlike the
                        // case-insensitive check in SaveOtherLanguages.
                        Regex langRegEx = new Regex("^[A-Z]{2}$");
                        DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(languagePath));
                        foreach (FileInfo fi in di.GetFiles("*.xml", SearchOption.TopDirectoryOnly))
                        {
                            string lang = Path.GetFileNameWithoutExtension(fi.FullName).Trim();
                            if (langRegEx.IsMatch(lang))
                            {
                                newHandler.AvailableLanguages.Add(lang.ToLower());
                            }
                        }
                    }
                    catch
                    {
                    }
                }


                return newHandler;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                }
            }
        }

        /// <summary>
        /// Returns 1, 2, 3 and so on in call order. The IDs are unique only within this process,
        /// because the counter starts again at zero.
        /// </summary>
        public static long GetNextID()
        {
            return ++_CurrentID;
        }

        /// <summary>
        /// Serializes the current system settings over SystemConfig.xml.new in the user folder. Any
        /// error reaches the caller; during InitApplication that aborts startup.
        /// </summary>
        public void SaveSystemSettingsNew()
        {
            // Resets the working directory so that any relative part of the user folder path
            // resolves against the startup folder.
            Directory.SetCurrentDirectory(ApplicationStartupPath);

            StreamWriter streamWriter = null;

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof (SystemSettings));
                streamWriter = new StreamWriter(Path.Combine(SystemSettings.ResolvedUserDir, "SystemConfig.xml.new"), false, System.Text.Encoding.UTF8);
                xmlSerializer.Serialize(streamWriter, SystemSettings);
                streamWriter.Close();
                return;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter = null;
                }
            }
        }

        /// <summary>
        /// Serializes the user settings over UserConfig_v1_5.xml in the user folder. Errors reach
        /// the caller, and persisted changes such as SetVendorKeyPath depend on this call.
        /// </summary>
        public void SaveUserSettings()
        {
            Directory.SetCurrentDirectory(ApplicationStartupPath);

            StreamWriter streamWriter = null;

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(UserSettings));
                streamWriter = new StreamWriter(Path.Combine(SystemSettings.ResolvedUserDir, "UserConfig_v1_5.xml"), false, System.Text.Encoding.UTF8);
                xmlSerializer.Serialize(streamWriter, UserSettings);
                streamWriter.Close();
                return;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter = null;
                }
            }
        }

        /// <summary>
        /// Saves in a fixed order. An exception stops the sequence, so if pool saving throws, the
        /// session settings are not written. It returns true only when all four succeed.
        /// </summary>
        public bool Save()
        {
            Directory.SetCurrentDirectory(ApplicationStartupPath);

            SaveAppHistory();
            SaveCustomDBFolderHistory();
            SaveResourcePools();
            SaveSessionSettings();

            return true;
        }

        /// <summary>
        ///  This will return true on the first app start of a new version.
        /// </summary>
        public bool IsFirstVersionLaunch()
        {
            if (string.IsNullOrWhiteSpace(SystemSettings.ResolvedApplicationVersionFlagDir) || string.IsNullOrWhiteSpace(ApplicationVersion))
            {
                return false;
            }

            string workDir = SystemSettings.ResolvedApplicationVersionFlagDir.Trim();
            try
            {
                if (!Directory.Exists(workDir))
                {
                    Directory.CreateDirectory(workDir);
                }
            }
            catch
            {
            }

            if (!Directory.Exists(workDir))
            {
                return false;
            }
            
            // For example, version "1.0.0" gives the flag file "OA_VersionFlag_1.0.0".
            string newFlagName = string.Format("OA_VersionFlag_{0}", ApplicationVersion.Trim());
            string newFlag = System.IO.Path.Combine(workDir, newFlagName);

            #region Delete expired flags

            // Do a little housekeeping, clean old flags 
            DirectoryInfo di = new DirectoryInfo(workDir);
            FileInfo[] versionFlags = di.GetFiles("OA_VersionFlag_*", SearchOption.TopDirectoryOnly);
            // Cleanup runs only when more than three flag files exist. Then every other version's
            // flag last written over 30 days ago is deleted, ignoring errors. With four flags, two
            // of them 40 days old, both old ones go unless one belongs to the current version.
            if (versionFlags.Length > 3)
            {
                foreach (FileInfo versionFlag in versionFlags)
                {
                    try
                    {
                        if (newFlagName.Equals(versionFlag.Name))
                        {
                            continue;
                        }

                        TimeSpan span = new TimeSpan(DateTime.Now.Ticks - versionFlag.LastWriteTime.Ticks);
                        if (span.TotalDays > 30.0)
                        {
                            File.Delete(versionFlag.FullName);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            #endregion Delete expired flags


            // An existing flag means this version has already started on this machine.
            if (File.Exists(newFlag))
            {
                return false;
            }

            // The file records the time and the version, but only its existence matters to the
            // check above.
            using (StreamWriter sw = new StreamWriter(newFlag, false))
            {
                sw.WriteLine($"Timestamp: {DateTime.Now.ToString()}");
                sw.WriteLine($"Version: {ApplicationVersion.Trim()}");
            }
            
            return true;
        }


        /// <summary>
        /// The history's folder dictionary is refreshed first, then the whole handler is serialized
        /// over CustomDBFolderHistory.xml. Errors reach the caller.
        /// </summary>
        public void SaveCustomDBFolderHistory()
        {
            CustDBFolderHistory.RefreshCustomDBFolderDict();

            StreamWriter streamWriter = null;

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(CustomDBFolderHistoryHandler));
                streamWriter = new StreamWriter(Path.Combine(SystemSettings.ResolvedUserDir, "CustomDBFolderHistory.xml"), false, System.Text.Encoding.UTF8);
                xmlSerializer.Serialize(streamWriter, CustDBFolderHistory);
                streamWriter.Close();
                return;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter = null;
                }
            }
        }

        /// <summary>
        /// Unlike the settings savers, this does not reset the working directory; Save does that
        /// before calling it.
        /// </summary>
        public void SaveAppHistory()
        {
            StreamWriter streamWriter = null;

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(AppHistoryHandler));
                streamWriter = new StreamWriter(Path.Combine(SystemSettings.ResolvedUserDir, "AppHistory.xml"), false, System.Text.Encoding.UTF8);
                xmlSerializer.Serialize(streamWriter, AppHistory);
                streamWriter.Close();
                return;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter = null;
                }
            }
        }

        /// <summary>
        /// Overwrites the session file on each call, and any serialization error reaches the
        /// caller. InitApplication guarantees a non-null object to write.
        /// </summary>
        public void SaveSessionSettings()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(SessionSettings));
            using (StreamWriter streamWriter = new StreamWriter(Path.Combine(SystemSettings.ResolvedUserDir, SessionSettingsFileName), false, System.Text.Encoding.UTF8))
            {
                xmlSerializer.Serialize(streamWriter, SessionSettings);
            }
        }

        /// <summary>
        /// Serialized without EXTRA_TYPES, matching how InitApplication reads the pool file back.
        /// </summary>
        public void SaveResourcePools()
        {
            StreamWriter streamWriter = null;

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof (ResourcePoolHandler));
                streamWriter = new StreamWriter(Path.Combine(SystemSettings.ResolvedUserDir, "ResourcePools.xml"), false, System.Text.Encoding.UTF8);
                xmlSerializer.Serialize(streamWriter, PoolHandler);
                streamWriter.Close();
                return;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter = null;
                }
            }
        }

        /// <summary>
        /// A blank argument or a missing folder makes this a no-op. Names are trimmed, and the
        /// loaded language is upper-cased for the comparison below.
        /// </summary>
        private static void SaveOtherLanguages(string loadedLanguage, string targetFolder, string languageFolder)
        {
            if (string.IsNullOrWhiteSpace(loadedLanguage) || string.IsNullOrWhiteSpace(targetFolder) || !Directory.Exists(targetFolder.Trim()) || 
                string.IsNullOrWhiteSpace(languageFolder) || !Directory.Exists(languageFolder.Trim()))
            {
                return;
            }

            loadedLanguage = loadedLanguage.Trim().ToUpper();
            targetFolder   = targetFolder.Trim();
            languageFolder = languageFolder.Trim();

            DirectoryInfo di = new DirectoryInfo(languageFolder);
            // Matches two-letter names in either case, so "de.xml" qualifies here even though
            // LoadLanguage would not list it.
            Regex langRegEx = new Regex(@"^[A-Za-z]{2}\.xml$", RegexOptions.IgnoreCase);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(LanguageHandler));

            foreach (FileInfo fi in di.GetFiles("*.xml", SearchOption.TopDirectoryOnly))
            {
                if (langRegEx.IsMatch(fi.Name))
                {
                    string lang = Path.GetFileNameWithoutExtension(fi.FullName).Trim().ToUpper();

                    // Both sides are upper case, so "de.xml" equals the loaded language "DE" and
                    // is skipped.
                    if (!string.Equals(loadedLanguage, lang))
                    {
                        LanguageHandler newHandler = null;
                        using (StreamReader streamReader = new StreamReader(fi.FullName, System.Text.Encoding.UTF8))
                        {
                            // Each file passes through the serializer, so the copy written is the
                            // serializer's output rather than the raw file. A read error escapes
                            // the loop and aborts InitApplication.
                            newHandler = xmlSerializer.Deserialize(streamReader) as LanguageHandler;
                        }

                        if (newHandler != null)
                        {
                            using (StreamWriter streamWriter = new StreamWriter(Path.Combine(targetFolder, lang + ".xml.new"), false, System.Text.Encoding.UTF8))
                            {
                                xmlSerializer.Serialize(streamWriter, newHandler);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the handler over the given path. It returns true on success and otherwise
        /// throws.
        /// </summary>
        private static bool SaveLanguage(LanguageHandler poMLHandler, string psFilename)
        {
            StreamWriter streamWriter = null;

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof (LanguageHandler));
                streamWriter = new StreamWriter(psFilename, false, System.Text.Encoding.UTF8);
                xmlSerializer.Serialize(streamWriter, poMLHandler);
                streamWriter.Close();
                return true;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter = null;
                }
            }
        }

        /// <summary>
        /// Stores the path and loads that vendor key at once. The path is persisted only when
        /// SaveUserSettings runs next.
        /// </summary>
        public void SetVendorKeyPath(string path)
        {
            UserSettings.DeveloperVendorKeyFilename = path;
            TemplateLicenses.LoadVendorKey(UserSettings.DeveloperVendorKeyFilename);
        }
        
        /// <summary>
        /// Same overwrite-or-throw pattern as SaveLanguage, applied to feature settings.
        /// </summary>
        private static bool SaveFeatures(FeatureSettings poFeatureHandler, string psFilename)
        {
            StreamWriter streamWriter = null;

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof (FeatureSettings));
                streamWriter = new StreamWriter(psFilename, false, System.Text.Encoding.UTF8);
                xmlSerializer.Serialize(streamWriter, poFeatureHandler);
                streamWriter.Close();
                return true;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter = null;
                }
            }
        }
        
        /// <summary>
        /// Returns a localized message with the newer version number when an "app" element exists
        /// and reports a version newer than currentVersion; otherwise it returns null. Any failure
        /// becomes OAException with the original exception inside.
        /// </summary>
        public string CheckProgramVersion(string currentVersion)
        {
            OAXMasterHandler ma = new OAXMasterHandler();

            try
            {
                if (ma.ElementExists("app") && ma.IsNewVersionAvailable("app", currentVersion))
                {
                    string newVersion = ma.GetCurrentVersionNumber("app");
                    return string.Format(LanguageHandler.AllText.Messages.Informations.T1_NewApplicationVersionAvailable, newVersion);
                }
            }
            catch (Exception exception)
            {
                throw new OAException(LanguageHandler.AllText.Messages.Errors.T_ApplicationUpdateCheckFailed, 100, exception);
            }

            return null;
        }

        /// <summary>
        /// Sets method tracing from the user settings and switches the "OA" rule between the
        /// Trace–Fatal and Info–Fatal ranges. ReconfigExistingLoggers makes loggers that already
        /// exist, such as ApplicationLogger, pick up the change.
        /// </summary>
        public void ConfigureTraceLogging()
        {
            NordaRa.Logging.ActivateMethodTrace = UserSettings.ActivateTraceLog;
            
            if (UserSettings.ActivateTraceLog)
            {
                // enable trace level logging only for "OA" related logging
                if (LogManager.Configuration.FindTargetByName("InfoLog") is NLog.Targets.Wrappers.AutoFlushTargetWrapper iTarget)
                {
                    // With tracing on, the auto-flush wrapper named "InfoLog" flushes only for
                    // Info and above, so trace entries do not each force a flush.
                    iTarget.Condition = NLog.Conditions.ConditionParser.ParseExpression("level >= LogLevel.Info");
                }

                LogManager.Configuration.FindRuleByName("OA").EnableLoggingForLevels(LogLevel.Trace, LogLevel.Fatal);
            }
            else
            {
                LogManager.Configuration.FindRuleByName("OA").EnableLoggingForLevels(LogLevel.Info, LogLevel.Fatal);
            }

            LogManager.ReconfigExistingLoggers();
        }
    }
}
