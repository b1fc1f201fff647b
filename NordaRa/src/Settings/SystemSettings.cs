/*
 * Holds serializable system configuration: directory templates with environment-variable syntax,
 * update and support URLs, feature switches, and semicolon-separated whitelists. Raw paths stay as
 * configured. Each Resolved property turns its raw path into an absolute, platform-specific path
 * on every read. It first substitutes {OAxAppVersion} (which requires SetMainAppVersion first),
 * then expands environment variables, then normalizes the separators. At startup, CheckDirectories
 * removes the build folder and creates missing folders. CheckWritePermissionForKeyDirectories
 * probes each key folder by writing a temporary file, and decides whether the custom database root
 * is used; only after it runs does GetCustomDatabaseRootDir return a value. Fields marked
 * XmlIgnore are runtime state and start as false after loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace NordaRa.Settings
{
    [Serializable()]
    public class SystemSettings
    {
        //Arbeitsverzeichnis
        public string UserDir = @"%AppData%\hfp\openAnalyzerX";
        public string DefaultDataDir = @"%AppData%\hfp\openAnalyzerX\Temp\Data";
        public string ApplicationLicenseDir = @"%AppData%\hfp\openAnalyzerX\License\Application";
        public string TemplateLicenseDir = @"%AppData%\hfp\openAnalyzerX\License\Template";
        public string VendorCertificatesDir = @"%AppData%\hfp\openAnalyzerX\License\Certificates";
        public string VendorLicenseDir = @"%AppData%\hfp\openAnalyzerX\License\Vendor";

        public string TemplateDir = @"%ProgramData%\hfp\openAnalyzerX\Apps\Installed";
        public string TemplateDownloadDir = @"%ProgramData%\hfp\openAnalyzerX\Apps\Download";

        /// <summary>
        /// Paths beginning with ".\" are resolved by Path.GetFullPath against the process's current
        /// directory, not the executable's folder.
        /// </summary>
        public string TestDataDir = @".\repository\Testdaten";
        public string ResourceTemplatesDir = @".\repository\ResourceTemplates";

        public string ProgramTemplateDir = @".\repository\apps";
        public string ApplicationTempDir = @"%AppData%\hfp\openAnalyzerX\Temp";
        public string ApplicationVersionFlagDir = @"%AppData%\hfp\openAnalyzerX\Temp\Ver";
        public string ApplicationBuildDir = @"%AppData%\hfp\openAnalyzerX\Temp\Build";
        public string ApplicationDownloadDir = @"%AppData%\hfp\openAnalyzerX\Downloads";
        public bool RegisterApplicationFileExtension = true;

        public string RepositorySubDir = "repository";
        public string RepositoryPlaceholder = "OAXRepository";

        public string GetUpdateBasePathURL = "https://swupd.vendor.example/public/photon";

        public string DorvitecForumUrl = "https://support.suite.example";
        public string GetUpdateSubPathURL = "/contentbroker/dorvitec/";

        // DeepL translation of app texts (localization editor): address of the DeepL API server and the
        // user's DeepL API key. Empty address: the DeepL client picks DeepL's server from the key.
        public string DeepLServerUrl = "";
        public string DeepLAuthKey = "";

        public string CustomDatabaseRootDir = @"%AppData%\hfp\openAnalyzerX\Temp\Data";
        public string InitialProjectRootDir = @"%AppData%\hfp\openAnalyzerX\Projects";
        public string BackupDir = @"%AppData%\hfp\openAnalyzerX\Backup";
        public string DefaultLanguageFile = "DE";
        public string DefaultFeatureFile = "User";

        public bool AutoUpdateAppsOnStartup;
        public bool AutoInstallAppsOnStartup;

        /// <summary>
        /// Runtime-only flag. It is not written to or read from the XML, so it is always false
        /// right after deserialization.
        /// </summary>
        [XmlIgnore]
        public bool WebfeaturesDisabledByProxyError;
        /// <summary>
        /// When false, CheckWritePermissionForKeyDirectories leaves out the template and
        /// template-download folders.
        /// </summary>
        public bool EnableWebfeatures = true;
        /// <summary>
        /// CheckWritePermissionForKeyDirectories can switch this to false when the custom root
        /// fails its check. Since the field is serialized, saving the settings afterwards stores
        /// false.
        /// </summary>
        public bool EnableCustomDatabaseRoot;
        [XmlIgnore]
        public bool ResolvedTemplateDirWritePermission;
        [XmlIgnore]
        public bool ResolvedTemplateDownloadDirWritePermission;

        public int KeepProjectBackupFilesMaxDays = 30;
        public int DeleteCustomDBFoldersOlderThanMinDays = 3;

        /// <summary>
        /// GetRuntimeCultureInfoNamesWhiteList splits this at ';' and keeps only names that .NET
        /// recognizes as cultures.
        /// </summary>
        public string RuntimeCultureInfoNamesWhiteList = "de-DE;de-AT;de-CH;en-US;en-GB;it-IT;it-CH;fr-FR"; // Decimalseparator is relevant for number conversion!
        /// <summary>
        /// GetResourcePoolExtensionWhiteList splits this at ';'. Entries carry no leading dot.
        /// </summary>
        public string ResourcePoolExtensionWhiteList = "hfpf;txt;csv;xlsx;xls;xlsm;doc;docx;pdf;zip;pptx;ppt;html;htm;shtml;shtm;xml;chm;rtf;odt;ods;odp;odg"; // hfpf: own application file, all in lower case

        // MCP-Server
        public string McpInstanceDir = @"%AppData%\hfp\openAnalyzerX\Mcp\Instances";
        public string AppDocsDir = @".\repository\docs\apps";
        public string ConceptDocsDir = @".\repository\docs\concepts";
        public McpSettings Mcp = new McpSettings();

        #region Create resolved paths

        /// <summary>
        /// Each resolved property recomputes on every read. A change to the raw field, to the
        /// environment, or to the app version shows up at once, and each read calls
        /// Path.GetFullPath again.
        /// </summary>
        public string ResolvedProgramTemplateDir => ExpandAndReplace(ProgramTemplateDir);
        public string ResolvedVendorCertificatesDir => ExpandAndReplace(VendorCertificatesDir);
        public string ResolvedDefaultDataDir => ExpandAndReplace(DefaultDataDir);
        public string ResolvedTestDataDir => ExpandAndReplace(TestDataDir);
        public string ResolvedResourceTemplatesDir => ExpandAndReplace(ResourceTemplatesDir);
        public string ResolvedApplicationTempDir => ExpandAndReplace(ApplicationTempDir);
        public string ResolvedApplicationVersionFlagDir => ExpandAndReplace(ApplicationVersionFlagDir);
        public string ResolvedApplicationBuildDir => ExpandAndReplace(ApplicationBuildDir);
        public string ResolvedApplicationDownloadDir => ExpandAndReplace(ApplicationDownloadDir);
        public string ResolvedCustomDatabaseRootDir => ExpandAndReplace(CustomDatabaseRootDir);
        public string ResolvedInitialProjectRootDir => ExpandAndReplace(InitialProjectRootDir);
        public string ResolvedBackupDir => ExpandAndReplace(BackupDir);
        public string ResolvedTemplateDir => ExpandAndReplace(TemplateDir);
        public string ResolvedTemplateDownloadDir => ExpandAndReplace(TemplateDownloadDir);
        public string ResolvedApplicationLicenseDir => ExpandAndReplace(ApplicationLicenseDir);
        public string ResolvedVendorLicenseDir => ExpandAndReplace(VendorLicenseDir);
        public string ResolvedTemplateLicenseDir => ExpandAndReplace(TemplateLicenseDir);
        public string ResolvedUserDir => ExpandAndReplace(UserDir);
        public string ResolvedMcpInstanceDir => ExpandAndReplace(McpInstanceDir);
        public string ResolvedAppDocsDir => ExpandAndReplace(AppDocsDir);
        public string ResolvedConceptDocsDir => ExpandAndReplace(ConceptDocsDir);

        [XmlIgnore]
        private Version MainAppVersion;
        public void SetMainAppVersion(Version ver)
        {
            // A null argument is ignored and the previously set version is kept.
            if (ver == null)
                return;
            MainAppVersion = ver;
        }
        #endregion

        #region Expand environment variables

        /// <summary>
        /// Order: version placeholder, then environment variables, then backslashes become the
        /// platform separator, then the path is made absolute, then trailing separators are
        /// removed. For example, on Linux with HOME=/home/u, "${HOME}\data\" becomes
        /// "/home/u\data\", then "/home/u/data/", then "/home/u/data". Null or blank input is
        /// returned unchanged. Exceptions from Path.GetFullPath reach the caller.
        /// </summary>
        private string ExpandAndReplace(string input)
        {
            if (!string.IsNullOrWhiteSpace(input))
            {
                string expandedVarStr = ExpandEnvVarsXPlat(ReplaceOAxPlaceholder(input));

                // On Windows the separator is already '\', so the Replace has no effect there.
                return Path.GetFullPath(expandedVarStr
                        .Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }

            return input;
        }

        /// <summary>
        /// %NAME% syntax is expanded on every platform. ${NAME} and $NAME are also expanded only
        /// when the OS is not Windows. Variables that are not set keep their original text. If
        /// anything throws, the value from the last completed step is returned.
        /// </summary>
        internal static string ExpandEnvVarsXPlat(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return input;

            try
            {
                // Windows expandieren (inkl. xPlat Syntax)
                input = Environment.ExpandEnvironmentVariables(input);

                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // ${NAME} takes every character up to the first '}', e.g.
                    // "${XDG_DATA_HOME}/x".
                    input = Regex.Replace(input, @"\$\{([^}]+)\}",
                        m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);

                    // $NAME must start with a letter or underscore, so "$HOME/x" is expanded while
                    // "$1" is left as is.
                    input = Regex.Replace(input, @"\$([A-Za-z_][A-Za-z0-9_]*)",
                        m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);
                }

                return input;
            }
            catch
            {
                return input;
            }
        }

        private string ReplaceOAxPlaceholder(string input)
        {
            // Replacement is exact and case-sensitive. With version 3.2.1, "{OAxAppVersion}"
            // becomes "3_2"; build and revision are not used.
            if (!string.IsNullOrWhiteSpace(input) && input.Contains(@"{OAxAppVersion}") && MainAppVersion != null)
            {
                try
                {
                    input = input.Replace(@"{OAxAppVersion}", string.Format(@"{0}_{1}", MainAppVersion.Major, MainAppVersion.Minor));
                }
                catch { }
            }
            return input;
        }
        #endregion

        #region Application Start / Check conditions

        /// <summary>
        /// Returns null until CheckWritePermissionForKeyDirectories has accepted the custom root. A
        /// value set by an earlier call stays after later calls, because that method never clears
        /// it before checking.
        /// </summary>
        public string GetCustomDatabaseRootDir()
        {
            return _useCustomDatabaseRootDir;
        }
        private string _useCustomDatabaseRootDir;

        /// <summary>
        /// Entries are trimmed, lower-cased and de-duplicated, and blank entries are skipped. The
        /// string must contain at least one ';', so a single entry such as "pdf" gives an empty
        /// set, while "pdf;" gives { "pdf" }.
        /// </summary>
        public HashSet<string> GetResourcePoolExtensionWhiteList()
        {
            HashSet<string> ret = new HashSet<string>();
            if (!string.IsNullOrWhiteSpace(ResourcePoolExtensionWhiteList) && ResourcePoolExtensionWhiteList.Contains(';'))
            {
                foreach (var ext in ResourcePoolExtensionWhiteList.Split(';'))
                {
                    if (!string.IsNullOrWhiteSpace(ext))
                    {
                        ret.Add(ext.Trim().ToLower());
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Names that GetCultureInfo rejects are silently dropped. As with the extension list, a
        /// string without any ';' gives an empty set. The set compares case-sensitively, so "de-de"
        /// and "de-DE" are separate entries.
        /// </summary>
        public HashSet<string> GetRuntimeCultureInfoNamesWhiteList()
        {
            HashSet<string> ret = new HashSet<string>();
            if (!string.IsNullOrWhiteSpace(RuntimeCultureInfoNamesWhiteList) && RuntimeCultureInfoNamesWhiteList.Contains(';'))
            {
                foreach (var item in RuntimeCultureInfoNamesWhiteList.Split(';'))
                {
                    if (!string.IsNullOrWhiteSpace(item))
                    {
                        try
                        {
                            System.Globalization.CultureInfo.GetCultureInfo(item); // throws exception if not valid
                            ret.Add(item.Trim());
                        }
                        catch { }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Creates each key folder if it is missing and probes it with a temporary write. The list
        /// is the six core folders, plus the custom database root when enabled, plus the two
        /// template folders when web features are on. A blank sessionMD5 makes every probe fail.
        /// logErr is appended to, not cleared, so entries already in it make the result false.
        /// Returns true only when logErr ends up empty.
        /// </summary>
        public bool CheckWritePermissionForKeyDirectories(string sessionMD5, ref HashSet<string> logErr)
        {
            List<string> checkList = new List<string>();
            checkList.Add(ResolvedUserDir);
            checkList.Add(ResolvedApplicationTempDir);
            checkList.Add(ResolvedDefaultDataDir);
            checkList.Add(ResolvedApplicationBuildDir);
            checkList.Add(ResolvedApplicationVersionFlagDir);
            checkList.Add(ResolvedBackupDir);
            if (EnableCustomDatabaseRoot)
            {
                checkList.Add(ResolvedCustomDatabaseRootDir);
            }
            if (EnableWebfeatures)
            {
                checkList.Add(ResolvedTemplateDir);
                checkList.Add(ResolvedTemplateDownloadDir);
            }

            if (logErr == null)
                logErr = new HashSet<string>();

            foreach (var item in checkList)
            {
                var chkErr = Check_FolderWritePermission(item, sessionMD5, true);
                if (chkErr != null)
                {
                    logErr.Add($"Dir: {item}, EXCEPTION: {chkErr.ToString()}");
                }
                else if (EnableCustomDatabaseRoot && !string.IsNullOrWhiteSpace(ResolvedCustomDatabaseRootDir) &&
                    Directory.Exists(ResolvedCustomDatabaseRootDir.Trim()) && item.Trim().ToLower().Equals(ResolvedCustomDatabaseRootDir.Trim().ToLower()))
                {
                    // The custom root is accepted only if its own probe passed and it exists. The
                    // path comparison is trimmed and case-insensitive.
                    _useCustomDatabaseRootDir = ResolvedCustomDatabaseRootDir;
                }
            }

            // try fallback
            if (EnableCustomDatabaseRoot && string.IsNullOrEmpty(_useCustomDatabaseRootDir))
            {
                // If the custom root was enabled but not accepted, the switch is turned off and an
                // error is logged. With the switch off, CheckDirectories no longer creates that
                // folder.
                EnableCustomDatabaseRoot = false;
                _useCustomDatabaseRootDir = null;
                logErr.Add($"CustomDB_DirectoryError - Directory does not exist, or missing write permission");
            }

            return logErr.Count == 0;
        }

        /// <summary>
        /// Returns true without checking logErr when no folder is missing. Otherwise the result
        /// reflects every entry in logErr, including entries passed in by the caller.
        /// </summary>
        public bool CheckDirectories(bool pbCreateIfMissing, ref Dictionary<string, Exception> logErr)
        {
            if (logErr == null)
                logErr = new Dictionary<string, Exception>();

            // remove stale build dir
            if (Directory.Exists(ResolvedApplicationBuildDir))
            {
                // Any failure to delete, such as a locked file, is ignored. The old build folder
                // then still exists and is not recreated below.
                try { Directory.Delete(ResolvedApplicationBuildDir, true); } catch { }
            }

            // make fresh again
            List<string> checkList = new List<string>();
            if (!Directory.Exists(ResolvedUserDir))
            {
                checkList.Add(ResolvedUserDir);
            }
            if (!Directory.Exists(ResolvedTemplateLicenseDir))
            {
                checkList.Add(ResolvedTemplateLicenseDir);
            }
            if (!Directory.Exists(ResolvedTemplateDir))
            {
                checkList.Add(ResolvedTemplateDir);
            }
            if (!Directory.Exists(ResolvedTemplateDownloadDir))
            {
                checkList.Add(ResolvedTemplateDownloadDir);
            }
            if (!Directory.Exists(ResolvedVendorLicenseDir))
            {
                checkList.Add(ResolvedVendorLicenseDir);
            }
            if (!Directory.Exists(ResolvedApplicationLicenseDir))
            {
                checkList.Add(ResolvedApplicationLicenseDir);
            }
            if (!Directory.Exists(ResolvedApplicationTempDir))
            {
                checkList.Add(ResolvedApplicationTempDir);
            }
            if (!Directory.Exists(ResolvedDefaultDataDir))
            {
                checkList.Add(ResolvedDefaultDataDir);
            }
            if (!Directory.Exists(ResolvedApplicationBuildDir))
            {
                checkList.Add(ResolvedApplicationBuildDir);
            }
            if (!Directory.Exists(ResolvedApplicationDownloadDir))
            {
                checkList.Add(ResolvedApplicationDownloadDir);
            }
            if (!Directory.Exists(ResolvedInitialProjectRootDir))
            {
                checkList.Add(ResolvedInitialProjectRootDir);
            }
            if (EnableCustomDatabaseRoot && !Directory.Exists(ResolvedCustomDatabaseRootDir))
            {
                checkList.Add(ResolvedCustomDatabaseRootDir);
            }

            if (!Directory.Exists(ResolvedVendorCertificatesDir))
            {
                checkList.Add(ResolvedVendorCertificatesDir);
            }
            if (!Directory.Exists(ResolvedTestDataDir))
            {
                checkList.Add(ResolvedTestDataDir);
            }
            if (!Directory.Exists(ResolvedResourceTemplatesDir))
            {
                checkList.Add(ResolvedResourceTemplatesDir);
            }
            if (!Directory.Exists(ResolvedApplicationVersionFlagDir))
            {
                checkList.Add(ResolvedApplicationVersionFlagDir);
            }
            if (!Directory.Exists(ResolvedBackupDir))
            {
                checkList.Add(ResolvedBackupDir);
            }

            if (checkList.Count > 0)
            {
                foreach (var item in checkList)
                {
                    // Every missing folder is first entered with a null value. A successful
                    // creation removes it; a failure replaces the null with the exception.
                    logErr[item] = null;
                }

                if (pbCreateIfMissing)
                {
                    foreach (var item in checkList)
                    {
                        try
                        {
                            Directory.CreateDirectory(item);
                            logErr.Remove(item);
                        }
                        catch (Exception e)
                        {
                            logErr[item] = e;
                        }
                    }
                    return logErr.Count == 0;
                }
                foreach (var item in checkList)
                {
                    // Without permission to create, every missing folder gets an explanatory
                    // exception and the result is false.
                    logErr[item] = new Exception(String.Format("Directory '{0}' does not exist and no permission for creation was granted.", item));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null on success, otherwise the exception that describes the failure. A missing
        /// folder is created only when allowCreate is true.
        /// </summary>
        private Exception Check_FolderWritePermission(string checkDirPath, string sessionMD5, bool allowCreate = false)
        {
            // check directory exists
            if (!Directory.Exists(checkDirPath))
            {
                if (allowCreate)
                {
                    try
                    {
                        Directory.CreateDirectory(checkDirPath);
                    }
                    catch (Exception e)
                    {
                        return new Exception(string.Format("Check_FolderWritePermission(): Directory '{0}' could not be created.", checkDirPath), e);
                    }
                }
                else
                {
                    return new Exception(string.Format("Check_FolderWritePermission(): Directory '{0}' does not exist.", checkDirPath));
                }
            }
            // check write permission
            if (!string.IsNullOrWhiteSpace(checkDirPath) && !string.IsNullOrWhiteSpace(sessionMD5) && Directory.Exists(checkDirPath))
            {
                // The session-specific name keeps probes from different sessions from colliding.
                // File.Create overwrites any leftover file with the same name.
                string path = Path.Combine(checkDirPath, $"chkWrPerm_{sessionMD5.Trim()}.txt");
                try
                {
                    // DeleteOnClose removes the probe file when the stream is disposed, which
                    // happens as the return inside the using block runs.
                    using (FileStream fs = File.Create(
                        path,
                        1, // pufferGröße
                        FileOptions.DeleteOnClose))
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    return e;
                }
            }
            // Reached when the path or sessionMD5 is blank, or when the folder no longer exists at
            // the probe step.
            return new Exception("Check_FolderWritePermission(): Check could not be performed.");
        }

        #endregion
    }
}
