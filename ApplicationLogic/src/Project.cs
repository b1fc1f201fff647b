using System.Globalization;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using ApplicationLogic.Exceptions;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Results.ResultRestore;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using NordaRa.Common;
using NordaRa.GeneralTypes;

namespace ApplicationLogic
{
    /// <summary>
    /// An openAnalyzerX project (.oapx): the node tree with its apps, the project parameters
    /// (ordered; the command line's -parN indexes them), result layouts, project and export
    /// results, the table layout store and the result restore infos. Saved with XmlSerializer;
    /// a file of an older version is converted by ProjectConverter after a backup of it is
    /// written. The tables live in a working database (DatabaseWrapper) beside the project.
    /// </summary>
    [Serializable]
    [XmlRoot("Project")]
    public class Project
    {
        /// <summary>
        /// Version of the project file format written by this program (last converter step).
        /// </summary>
        public static readonly string ProjectVersion = "1.2";

        public const string BackupRegisterFileName = "ProjectBackupFileRegister.xml";

        #region Saved

        /// <summary>
        /// File format version, written by Save.
        /// </summary>
        public string Version { get; set; } = ProjectVersion;

        /// <summary>
        /// Program version that wrote the file.
        /// </summary>
        public string ApplicationVersion { get; set; }

        public RootNodeHandler RootNode { get; set; }

        /// <summary>
        /// Working directory of the runs; empty for the folder of the project file.
        /// </summary>
        public string ProjectWorkingDirectory { get; set; }

        /// <summary>
        /// Culture the apps run under (e.g. "de-DE"); empty for the current culture.
        /// </summary>
        public string ExecutionCultureName { get; set; }

        /// <summary>
        /// Folder of the working database.
        /// </summary>
        public string WorkingDatabaseDir { get; set; }

        public List<ParameterReference> ProjectParameters { get; set; } = new List<ParameterReference>();

        public List<PropertyReference> ProjectResults { get; set; } = new List<PropertyReference>();

        public List<ProjectResultExportSetupBase> ExportResults { get; set; } = new List<ProjectResultExportSetupBase>();

        /// <summary>
        /// Result layouts (display names) by the trimmed lower-case text of the result's reference.
        /// </summary>
        public SerializableDictionary<string, ResultLayoutDataObject> ProjectResultLayoutDict { get; set; } = new SerializableDictionary<string, ResultLayoutDataObject>();

        public TableLayoutStore TableLayoutStore { get; set; } = new TableLayoutStore();

        public ResultRestoreHandler ResultRestore { get; set; } = new ResultRestoreHandler();

        /// <summary>
        /// Further string data of the project by key.
        /// </summary>
        public SerializableDictionary<string, string[]> ProjectData { get; set; } = new SerializableDictionary<string, string[]>();

        #endregion

        #region Session

        [XmlIgnore]
        public Application Application { get; set; }

        [XmlIgnore]
        public DatabaseWrapper.DatabaseWrapper Database { get; set; }

        [XmlIgnore]
        public string ProjectSaveFilePath { get; set; }

        [XmlIgnore]
        public string ProjectName
        {
            get { return string.IsNullOrWhiteSpace(ProjectSaveFilePath) ? string.Empty : Path.GetFileNameWithoutExtension(ProjectSaveFilePath); }
        }

        /// <summary>
        /// App nodes by LocalID (filled by AppNodeHandler.RegisterNode).
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, AppNodeHandler> AppNodes { get; private set; } = new Dictionary<string, AppNodeHandler>();

        /// <summary>
        /// Changes whenever the set of registered app nodes changes.
        /// </summary>
        [XmlIgnore]
        public int NodeSetVersion
        {
            get
            {
                HashCode hash = new HashCode();
                hash.Add(AppNodes.Count);
                foreach (string id in AppNodes.Keys.OrderBy(k => k, StringComparer.Ordinal))
                {
                    hash.Add(id, StringComparer.Ordinal);
                }
                return hash.ToHashCode();
            }
        }

        /// <summary>
        /// Set when the loaded file was converted from an older version.
        /// </summary>
        [XmlIgnore]
        public ProjectConversionInfo ProjConvInfo { get; set; }

        [XmlIgnore]
        public NodeHighlight Highlight { get; set; }

        [XmlIgnore]
        public NodeHighlight HighlightTarget { get; set; }

        [XmlIgnore]
        public NodeHighlight FocusHighlight { get; set; }

        /// <summary>
        /// Undo data of app take-overs by LocalID.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> AppTakeOverUndo { get; private set; } = new Dictionary<string, string>();

        #endregion

        #region Constructing

        /// <summary>
        /// Only for loading.
        /// </summary>
        public Project()
        {
        }

        /// <summary>
        /// A new, empty project with its root node and working database.
        /// </summary>
        public Project(Application application)
        {
            Application = application;
            RootNode = new RootNodeHandler(this);
            OpenWorkingDatabase();
        }

        #endregion

        #region Load / Save

        /// <summary>
        /// Loads a project file. A file of an older version is backed up and converted; newer
        /// versions are refused. The tree is rebuilt (app nodes registered) and the working
        /// database opened.
        /// </summary>
        public static Project Load(string path, Application application, BaseNonCancelableTask task = null)
        {
            string fullPath = Path.GetFullPath(path);
            string xml = File.ReadAllText(fullPath, Encoding.UTF8);

            XElement root = XDocument.Parse(xml).Root;
            string fileVersion = root?.Element("Version")?.Value?.Trim();
            if (string.IsNullOrWhiteSpace(fileVersion))
            {
                fileVersion = "1.0";
            }

            ProjectConversionInfo conversionInfo = null;
            if (!string.Equals(fileVersion, ProjectVersion))
            {
                if (ProjectConverter.GetRequiredConversionSteps(fileVersion, ProjectVersion) <= 0)
                {
                    throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ConverterFromToDoesNotExist, fileVersion, ProjectVersion), 100);
                }

                conversionInfo = new ProjectConversionInfo
                {
                    Path = fullPath,
                    ProjectVersionFrom = fileVersion,
                    ProjectVersionTo = ProjectVersion,
                    CreatedUnderOAxVersion = root?.Element("ApplicationVersion")?.Value ?? string.Empty
                };
                xml = ProjectConverter.Convert(xml, fileVersion, ProjectVersion, task ?? new NonCancelableTask());
            }

            Project project = XMLFunctions.StringToObject(xml, typeof(Project), Application.EXTRA_TYPES) as Project;
            project.Application = application;
            project.ProjectSaveFilePath = fullPath;
            project.ProjConvInfo = conversionInfo;

            if (conversionInfo != null)
            {
                project.Version = ProjectVersion;
                project.WriteConversionBackup(fullPath);
            }

            project.RebuildNodesAfterLoad();
            project.OpenWorkingDatabase();
            return project;
        }

        /// <summary>
        /// Writes the project file (to the given path, else to the path it was loaded from or last
        /// saved to) and saves the working database.
        /// </summary>
        public void Save(string path = null)
        {
            string targetPath = Path.GetFullPath(string.IsNullOrWhiteSpace(path) ? ProjectSaveFilePath : path);

            Version = ProjectVersion;
            ApplicationVersion = ApplicationLogic.Application.ApplicationVersion;

            string xml = XMLFunctions.ObjectToString(this, typeof(Project), Application.EXTRA_TYPES);
            string tmpPath = targetPath + ".tmp";
            File.WriteAllText(tmpPath, xml, Encoding.UTF8);
            File.Move(tmpPath, targetPath, true);

            ProjectSaveFilePath = targetPath;
            Database?.Save();
        }

        /// <summary>
        /// Copies the unconverted file into the backup folder as "&lt;MD5&gt;_BAK.oapx", adds it to the
        /// backup register there and deletes backups older than the configured number of days.
        /// </summary>
        private void WriteConversionBackup(string originalPath)
        {
            string backupDir = Application?.SystemSettings?.ResolvedBackupDir;
            if (string.IsNullOrWhiteSpace(backupDir))
            {
                backupDir = Path.GetDirectoryName(originalPath);
            }
            Directory.CreateDirectory(backupDir);

            ProjectBackupFile backupFile = new ProjectBackupFile(new FileInfo(originalPath), this);
            File.Copy(originalPath, Path.Combine(backupDir, $"{backupFile.MD5_Fingerprint}_BAK{ApplicationLogic.Application.ProjectFileExtension}"), true);

            string registerPath = Path.Combine(backupDir, BackupRegisterFileName);
            ProjectBackupFileRegister register = null;
            if (File.Exists(registerPath))
            {
                try
                {
                    register = XMLFunctions.StringToObject(File.ReadAllText(registerPath, Encoding.UTF8), typeof(ProjectBackupFileRegister)) as ProjectBackupFileRegister;
                }
                catch (Exception exception)
                {
                    ApplicationLogic.Application.ApplicationLogger.Warn(exception, $"Backup register '{registerPath}' could not be read");
                }
            }
            register ??= new ProjectBackupFileRegister();
            register.AddBackup(backupFile);

            int maxDays = Application?.SystemSettings?.KeepProjectBackupFilesMaxDays ?? 0;
            if (maxDays > 0)
            {
                foreach (Tuple<string, string> obsolete in register.GetObsoleteBackupFileMD5(maxDays, backupDir))
                {
                    try
                    {
                        File.Delete(Path.Combine(backupDir, $"{obsolete.Item1}_BAK{ApplicationLogic.Application.ProjectFileExtension}"));
                    }
                    catch (Exception exception)
                    {
                        ApplicationLogic.Application.ApplicationLogger.Warn(exception, $"Obsolete project backup {obsolete.Item1} could not be deleted");
                    }
                }
            }

            File.WriteAllText(registerPath, XMLFunctions.ObjectToString(register, typeof(ProjectBackupFileRegister), Array.Empty<Type>()), Encoding.UTF8);
        }

        /// <summary>
        /// Links the loaded tree to this project: parents, apps, assignments; registers the app
        /// nodes and rebuilds the result restore infos.
        /// </summary>
        public void RebuildNodesAfterLoad()
        {
            AppNodes.Clear();
            RootNode ??= new RootNodeHandler(this);
            RootNode.RebuildNodesAfterLoad(this, true);

            ProjectParameters ??= new List<ParameterReference>();
            ProjectResults ??= new List<PropertyReference>();
            ExportResults ??= new List<ProjectResultExportSetupBase>();
            ProjectResultLayoutDict ??= new SerializableDictionary<string, ResultLayoutDataObject>();
            ProjectData ??= new SerializableDictionary<string, string[]>();
            TableLayoutStore ??= new TableLayoutStore();
            ResultRestore ??= new ResultRestoreHandler();
            ResultRestore.RebuildAfterLoad(this);
        }

        /// <summary>
        /// Opens the working database of the project if its folder holds one, else creates a new
        /// one under the custom database root (if enabled, remembered for the cleanup) or the
        /// default data folder.
        /// </summary>
        public void OpenWorkingDatabase()
        {
            Database = new DatabaseWrapper.DatabaseWrapper();

            if (!string.IsNullOrWhiteSpace(WorkingDatabaseDir) && Directory.Exists(WorkingDatabaseDir)
                && Directory.GetFiles(WorkingDatabaseDir, "*.database").Length > 0)
            {
                Database.Load(WorkingDatabaseDir);
                return;
            }

            string rootDir;
            bool isCustomRoot = Application?.SystemSettings != null && Application.SystemSettings.EnableCustomDatabaseRoot
                                && !string.IsNullOrWhiteSpace(Application.SystemSettings.ResolvedCustomDatabaseRootDir);
            if (isCustomRoot)
            {
                rootDir = Application.SystemSettings.ResolvedCustomDatabaseRootDir;
            }
            else if (!string.IsNullOrWhiteSpace(Application?.SystemSettings?.ResolvedDefaultDataDir))
            {
                rootDir = Application.SystemSettings.ResolvedDefaultDataDir;
            }
            else
            {
                rootDir = Path.Combine(Path.GetTempPath(), "openAnalyzerX");
            }

            string name = "OA_" + Guid.NewGuid().ToString("N");
            WorkingDatabaseDir = Path.GetFullPath(Path.Combine(rootDir, name));
            Database.CreateDatabase(name, WorkingDatabaseDir);

            if (isCustomRoot)
            {
                Application.CustDBFolderHistory?.AddFolderPath(WorkingDatabaseDir);
            }
        }

        #endregion

        #region Nodes

        public AppNodeHandler GetAppNode(string localID)
        {
            if (localID != null && AppNodes.TryGetValue(localID, out AppNodeHandler node))
            {
                return node;
            }
            return null;
        }

        public void RemoveAppTakeOverUndo(string localID)
        {
            if (localID != null)
            {
                AppTakeOverUndo.Remove(localID);
            }
        }

        /// <summary>
        /// The culture the project's apps run under, null for the current one.
        /// </summary>
        public CultureInfo GetCultureForExecution()
        {
            if (string.IsNullOrWhiteSpace(ExecutionCultureName))
            {
                return null;
            }
            try
            {
                return CultureInfo.GetCultureInfo(ExecutionCultureName.Trim());
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }

        #endregion

        #region Project parameters

        public void AddProjectParameter(ParameterReference reference)
        {
            if (reference != null && !Is_ProjectParameter(reference))
            {
                ProjectParameters.Add(reference);
            }
        }

        public void RemoveProjectParameter(ParameterReference reference)
        {
            ProjectParameters.RemoveAll(p => Equals(p, reference));
        }

        public bool Is_ProjectParameter(ParameterReference reference)
        {
            return reference != null && ProjectParameters.Any(p => Equals(p, reference));
        }

        public bool Is_ProjectParameter(BaseParameterSignature parameterSignature)
        {
            return parameterSignature != null && ProjectParameters.Any(p => ReferenceEquals(p.GetParameterSignature(this), parameterSignature));
        }

        #endregion

        #region Result layouts

        private static string GetLayoutKey(PropertyReference reference)
        {
            return reference.ToString().Trim().ToLower();
        }

        public ResultLayoutDataObject GetResultLayout(PropertyReference reference)
        {
            if (reference is null || reference.IsNullReference)
            {
                return null;
            }
            return ProjectResultLayoutDict.TryGetValue(GetLayoutKey(reference), out ResultLayoutDataObject layout) ? layout : null;
        }

        public void AddOrReplaceResultLayout(PropertyReference reference, ResultLayoutDataObject layout)
        {
            if (reference is null || reference.IsNullReference)
            {
                return;
            }
            ProjectResultLayoutDict[GetLayoutKey(reference)] = layout;
        }

        public void RemoveResultLayout(PropertyReference reference)
        {
            if (reference is null || reference.IsNullReference)
            {
                return;
            }
            ProjectResultLayoutDict.Remove(GetLayoutKey(reference));
        }

        public string GetResultLayoutDisplayName(PropertyReference reference)
        {
            return GetResultLayout(reference)?.DisplayName;
        }

        #endregion

        #region Project and export results

        public bool IsProjectResult(PropertyReference reference)
        {
            return reference is not null && ProjectResults.Any(r => Equals(r, reference));
        }

        /// <summary>
        /// The project results whose app node exists in the project.
        /// </summary>
        public List<PropertyReference> GetAvailableProjectResults()
        {
            return ProjectResults.Where(r => r is not null && GetAppNode(r.NodeID) != null).ToList();
        }

        public bool IsExportResult(PropertyReference reference)
        {
            return GetExportResultSetup(reference) != null;
        }

        public ProjectResultExportSetupBase GetExportResultSetup(PropertyReference reference)
        {
            if (reference is null)
            {
                return null;
            }
            return ExportResults.FirstOrDefault(s => s?.ResultReference is not null && Equals(s.ResultReference, reference));
        }

        /// <summary>
        /// Switches the export of the result on (with an export setup for its kind) or off.
        /// </summary>
        public void ToogleExportResult(PropertyReference reference, BaseResult result)
        {
            ProjectResultExportSetupBase existing = GetExportResultSetup(reference);
            if (existing != null)
            {
                ExportResults.Remove(existing);
                return;
            }

            ProjectResultExportSetupBase setup = result switch
            {
                TableReferenceResult => new ProjectResultExportSetupTable(),
                ChartResult => new ProjectResultExportSetupChart(),
                FileReferenceResult => new ProjectResultExportSetupFile(),
                _ => new ProjectResultExportSetupText()
            };
            setup.ResultReference = reference.Clone();
            ExportResults.Add(setup);
        }

        #endregion

        #region Result restore

        public Task<bool> WaitForResultStoreIdle(int jobCount, BaseTask task)
        {
            return ResultRestore.WaitForJobsAsync(jobCount, task);
        }

        /// <summary>
        /// Drops the project data kept for a backup file of the node.
        /// </summary>
        public void DiscardProjectData(string localID, string backupFile)
        {
            if (string.IsNullOrEmpty(backupFile))
            {
                return;
            }
            foreach (string key in ProjectData.Keys.ToList())
            {
                string[] values = ProjectData[key];
                if (string.Equals(key, backupFile)
                    || (values != null && values.Contains(backupFile) && (localID == null || key.Contains(localID))))
                {
                    ProjectData.Remove(key);
                }
            }
        }

        #endregion
    }
}
