using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Helper;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using auditAnalyzer.Views;
using Framework.GUI.ViewComponents;
using lanvaRix.Engine;
using lanvaRix.Engine.Renderer;
using NordaRa.Common;
using OAXMcpTools;

namespace auditAnalyzer.Data
{
    /// <summary>
    /// The project of the main window and its views: lifecycle (new, open, save, save as, lock, export as version,
    /// start file, result export, archive), the selected node, the installed app templates (import, reload, version
    /// check), the custom apps of the project and the MCP release of the project.
    /// </summary>
    public class ProjectController
    {
        /// <summary>
        /// Keys of the project data (Project.ProjectData) the controller keeps.
        /// </summary>
        public const string McpReleaseLevelsKey = "McpReleaseLevels";
        public const string McpProjectStructureReleasedKey = "McpProjectStructureReleased";
        public const string ProjectLockKey = "ProjectLock";

        /// <summary>
        /// Name of the command-line program the start file calls.
        /// </summary>
        public const string HeadlessProgramFileName = "openAnalyzerXCL.exe";

        private readonly MainWindow _window;
        private ExecutableNodeHandler _selectedNodeHandler;

        /// <summary>
        /// The project as last saved or loaded (XML), to tell unsaved changes.
        /// </summary>
        private string _savedProjectXml;

        /// <summary>
        /// Starts with a new, empty project; the views follow with CreateViews (they read the controller's project
        /// when they are built).
        /// </summary>
        public ProjectController(MainWindow window)
        {
            _window = window ?? throw new ArgumentNullException(nameof(window));
            Project = new Project(window.Application);
            _savedProjectXml = GetProjectXml();
        }

        /// <summary>
        /// Builds the views of the project and puts them into the panels of the project view.
        /// </summary>
        public void CreateViews(UserView userView)
        {
            TreeView = new Framework.GUI.TreeView(_window);
            ResultView = new ResultView(_window);
            PropertyEditor = new PropertyEditor(_window);
            ParamInfo = new ParameterInfoView(_window);
            TableLayoutStoreView = new TableLayoutStoreView(_window);

            userView.lopTree.Content = TreeView;
            userView.lopResults.Content = ResultView;
            userView.propEdit.Content = PropertyEditor;
            userView.contentParam.Content = ParamInfo;
            userView.controlBar.Content = TableLayoutStoreView;
        }

        #region Views and state

        public Project Project { get; private set; }

        /// <summary>
        /// The installed app templates (app store), one per GlobalID (the highest version).
        /// </summary>
        public List<BaseApp> Apps { get; private set; } = new List<BaseApp>();

        public Framework.GUI.TreeView TreeView { get; private set; }

        public ResultView ResultView { get; private set; }

        public PropertyEditor PropertyEditor { get; private set; }

        public ParameterInfoView ParamInfo { get; private set; }

        public TableLayoutStoreView TableLayoutStoreView { get; private set; }

        public bool TemplatesReloading { get; private set; }

        /// <summary>
        /// The node selected in the tree; setting it shows its properties and results.
        /// </summary>
        public ExecutableNodeHandler SelectedNodeHandler
        {
            get { return _selectedNodeHandler; }
            set
            {
                _selectedNodeHandler = value;
                if (value is AppNodeHandler appNode)
                {
                    PropertyEditor.SetGridContent(appNode.App);
                }
                else if (value is RootNodeHandler)
                {
                    PropertyEditor.SetGridContent(new ProjectPropertyWrapper(Project));
                }
                else
                {
                    PropertyEditor.SetGridContentEmpty();
                }
                UpdateResults(false);
            }
        }

        /// <summary>
        /// Shows the results of the selected node again (isUpdate: the panels of the node are updated in place).
        /// </summary>
        public void UpdateResults(bool isUpdate)
        {
            if (_selectedNodeHandler == null)
            {
                return;
            }
            _ = UpdateResultsAsync(_selectedNodeHandler, isUpdate);
        }

        private async Task UpdateResultsAsync(ExecutableNodeHandler node, bool isUpdate)
        {
            try
            {
                await ResultView.BuildResultsAsync(node, isUpdate);
            }
            catch (Exception exception)
            {
                _window.DisplayException(exception);
            }
        }

        /// <summary>
        /// Writes the properties of the selected app back to its node and refreshes the node in the tree.
        /// </summary>
        public void UpdateSelectedAppInProject()
        {
            if (_selectedNodeHandler is AppNodeHandler appNode)
            {
                appNode.UpdateAll();
                TreeView.FindAndRefreshNode(appNode, this);
            }
        }

        /// <summary>
        /// Shows the expanded file parameter path of the node the tree marks as running (ExpParameterPath) in the
        /// status strip.
        /// </summary>
        public void ShowExpParameterPath(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                _window.ShowStatusInfo(path, "folder_open", StatusInfoPriority.Background, this, TimeSpan.FromSeconds(10));
            }
        }

        #endregion

        #region Project lifecycle

        private void SetProject(Project project)
        {
            CloseProject();
            Project = project;
            _savedProjectXml = GetProjectXml();
            ShowProject();
        }

        /// <summary>
        /// Shows the project in the views: tree, parameters, table layouts, the root node selected.
        /// </summary>
        public void ShowProject()
        {
            Project project = Project;
            TreeView.ShowProjectTree();
            ParamInfo.BuildTree();
            TableLayoutStoreView.RefreshItemSource();
            SelectedNodeHandler = project.RootNode;
            CheckTemplateVersion(project.RootNode, false);
        }

        private string GetProjectXml()
        {
            return Project == null ? null : XMLFunctions.ObjectToString(Project, typeof(Project), ApplicationLogic.Application.EXTRA_TYPES);
        }

        /// <summary>
        /// The project differs from its saved (or loaded) state.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            return Project != null && !string.Equals(_savedProjectXml, GetProjectXml(), StringComparison.Ordinal);
        }

        public void NewProject()
        {
            SetProject(new Project(_window.Application));
        }

        /// <summary>
        /// Loads a project file; a locked project asks for its password first. Loading opens the project's working
        /// database (exclusively): the open project of the same file is closed first (a new one follows when the
        /// file then does not open), a refused project lets go of its database again.
        /// </summary>
        public bool OpenProject(string path, Func<string> askPassword)
        {
            if (!string.IsNullOrWhiteSpace(Project?.ProjectSaveFilePath) && string.Equals(Path.GetFullPath(path), Path.GetFullPath(Project.ProjectSaveFilePath), StringComparison.OrdinalIgnoreCase))
            {
                CloseProject();
            }
            try
            {
                Project project = Project.Load(path, _window.Application);
                if (IsLocked(project) && !CheckPassword(project, askPassword()))
                {
                    project.Database?.Close();
                    throw new OAException(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T_ProjectLockedInvalidPassword, 100);
                }
                SetProject(project);
            }
            catch when (Project == null)
            {
                NewProject();
                throw;
            }
            return true;
        }

        /// <summary>
        /// Puts the project back to a snapshot (its XML); it keeps the file it was saved to.
        /// </summary>
        public void RestoreSnapshot(string snapshotXml)
        {
            string savePath = Project?.ProjectSaveFilePath;
            string tempFile = Path.Combine(_window.Application.SystemSettings.ResolvedApplicationTempDir, Guid.NewGuid().ToString("N") + ApplicationLogic.Application.ProjectFileExtension);
            Directory.CreateDirectory(Path.GetDirectoryName(tempFile));
            File.WriteAllText(tempFile, snapshotXml, Encoding.UTF8);
            try
            {
                // the working database of the project is opened again by the restored one
                CloseProject();
                Project project = Project.Load(tempFile, _window.Application);
                project.ProjectSaveFilePath = savePath;
                string savedXml = _savedProjectXml;
                SetProject(project);
                _savedProjectXml = savedXml;
            }
            finally
            {
                File.Delete(tempFile);
            }
        }

        public void SaveProject(string path = null)
        {
            Project.Save(path);
            _savedProjectXml = GetProjectXml();
        }

        /// <summary>
        /// Lets go of the project: its results panels and its working database.
        /// </summary>
        public void CloseProject()
        {
            if (Project == null)
            {
                return;
            }
            _selectedNodeHandler = null;
            Project.Database?.Close();
            Project = null;
        }

        #endregion

        #region Lock

        public static bool IsLocked(Project project)
        {
            return project?.ProjectData != null && project.ProjectData.ContainsKey(ProjectLockKey);
        }

        /// <summary>
        /// Salted SHA-256 of the password ("salt:hash", both Base64).
        /// </summary>
        private static string HashPassword(string password, byte[] salt)
        {
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, 100_000, HashAlgorithmName.SHA256, 32);
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
        }

        private static bool CheckPassword(Project project, string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }
            string stored = project.ProjectData[ProjectLockKey].FirstOrDefault() ?? string.Empty;
            string[] parts = stored.Split(':');
            if (parts.Length != 2)
            {
                return false;
            }
            byte[] expected = Encoding.ASCII.GetBytes(stored);
            byte[] actual = Encoding.ASCII.GetBytes(HashPassword(password, Convert.FromBase64String(parts[0])));
            return CryptographicOperations.FixedTimeEquals(expected, actual);
        }

        /// <summary>
        /// Sets the password the project asks for when it is opened.
        /// </summary>
        public void LockProject(string password)
        {
            Project.ProjectData[ProjectLockKey] = new[] { HashPassword(password, RandomNumberGenerator.GetBytes(16)) };
        }

        /// <summary>
        /// Removes the password; false when the given one is wrong.
        /// </summary>
        public bool UnLockProject(string password)
        {
            if (!IsLocked(Project))
            {
                return true;
            }
            if (!CheckPassword(Project, password))
            {
                return false;
            }
            Project.ProjectData.Remove(ProjectLockKey);
            return true;
        }

        #endregion

        #region Export as version, start file, results, archive

        /// <summary>
        /// Saves a copy of the project that names the given (lower) program version as its writer, so the older
        /// program opens it.
        /// </summary>
        public void ExportAsVersion(string targetPath, string version)
        {
            var errors = ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors;
            if (string.Equals(Path.GetFullPath(targetPath), Project.ProjectSaveFilePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new OAException(errors.T_ExportForVersionTargetFileError, 100);
            }
            if (string.IsNullOrWhiteSpace(version))
            {
                throw new OAException(errors.T_ExportForVersionEmptyVersionError, 100);
            }
            if (!System.Text.RegularExpressions.Regex.IsMatch(version.Trim(), @"^\d+\.\d+\.\d+$") || !Version.TryParse(version.Trim(), out Version target))
            {
                throw new OAException(errors.T_ExportForVersionVersionPatternError, 100);
            }
            if (!Version.TryParse(ApplicationLogic.Application.ApplicationVersion, out Version current) || target >= current)
            {
                throw new OAException(string.Format(errors.T1_ExportForVersionVersionNumberError, ApplicationLogic.Application.ApplicationVersion), 100);
            }

            string xml = GetProjectXml();
            System.Xml.Linq.XDocument document = System.Xml.Linq.XDocument.Parse(xml);
            document.Root.SetElementValue("ApplicationVersion", version.Trim());
            File.WriteAllText(targetPath, document.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// The command line that runs the saved project with the command-line program and its current parameter
        /// values (-parN).
        /// </summary>
        public string GetBatchCommand()
        {
            string program = Path.Combine(ApplicationLogic.Application.ApplicationStartupPath ?? AppContext.BaseDirectory, HeadlessProgramFileName);
            StringBuilder command = new StringBuilder();
            command.Append('"').Append(program).Append("\" EXECUTE -p \"").Append(Project.ProjectSaveFilePath).Append('"');
            for (int i = 0; i < Project.ProjectParameters.Count; i++)
            {
                var signature = Project.ProjectParameters[i].GetParameterSignature(Project);
                string value = signature == null ? string.Empty : string.Join(";", signature.Assignments.Select(a => a.DataObject?.GetValueDisplayString()));
                command.Append(" -par").Append(i).Append(signature?.Assignments.Count > 1 ? "L" : string.Empty).Append(" \"").Append(value.Replace("\"", "\"\"")).Append('"');
            }
            return command.ToString();
        }

        /// <summary>
        /// Writes the start file (*.bat) of the saved project.
        /// </summary>
        public void WriteBatchFile(string targetPath)
        {
            var texts = ApplicationLogic.Application.LanguageHandler.AllText;
            if (Project == null || string.IsNullOrWhiteSpace(Project.ProjectSaveFilePath) || Project.RootNode.Children.Count == 0)
            {
                throw new OAException(texts.Messages.Errors.T_ExportBatchFileProjectEmptyNotSaved, 100);
            }
            if (string.IsNullOrWhiteSpace(targetPath) || !targetPath.EndsWith(".bat", StringComparison.OrdinalIgnoreCase))
            {
                throw new OAException(texts.Messages.Errors.T_ExportBatchFileInvalidPath, 100);
            }
            try
            {
                // cmd reads a start file in the OEM code page of the console
                File.WriteAllText(targetPath, "@echo off\r\n" + GetBatchCommand() + "\r\nexit /b %ERRORLEVEL%\r\n", Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage));
            }
            catch (Exception exception)
            {
                throw new OAException(string.Format(texts.Messages.Errors.T1_ExportBatchFileExportFailed, exception.Message), 100, exception);
            }
        }

        /// <summary>
        /// Writes every export result of the project (batch mode); charts go to PNG through the WPF chart renderer
        /// or to chart container files. The task's result lists the written files or the errors.
        /// </summary>
        public CancelableFunctionTask<List<string>> GetExportResultsTask()
        {
            List<ProjectResultExportSetupBase> setups = Project.ExportResults.Where(s => s != null).ToList();
            return ExportResultWriter_BatchMode.GetTask(setups, Project, WriteChartPng, HeadlessFramework.ChartContainerFileExporter.Write);
        }

        /// <summary>
        /// A chart as PNG: its container (template and data, as the container exporter builds it) rendered by the
        /// WPF chart renderer.
        /// </summary>
        private static string WriteChartPng(ChartResult chartResult, ProjectResultExportSetupChart setup, string targetFile)
        {
            string containerFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                HeadlessFramework.ChartContainerFileExporter.Write(chartResult, setup, containerFile);
                string written = null;
                // the renderer builds WPF controls: on the window's thread
                MainWindow.UIDispatcher.Invoke(() =>
                {
                    ChartEngine engine = new ChartEngine();
                    engine.RenderAsPng(targetFile, engine.LoadContainerFile(containerFile), new DevExpressChartRenderer());
                    written = targetFile;
                });
                return written;
            }
            finally
            {
                if (File.Exists(containerFile))
                {
                    File.Delete(containerFile);
                }
            }
        }

        /// <summary>
        /// Writes an archive (.zip): an archive report and every table of the project as csv file.
        /// </summary>
        public void WriteArchive(string targetPath, CancellationToken token)
        {
            string tempDir = Path.Combine(_window.Application.SystemSettings.ResolvedApplicationTempDir, "archive_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
            try
            {
                StringBuilder report = new StringBuilder();
                report.AppendLine(ApplicationLogic.Application.ApplicationName + " " + ApplicationLogic.Application.ApplicationVersion);
                report.AppendLine(Project.ProjectSaveFilePath);
                report.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                report.AppendLine();

                foreach (AppNodeHandler node in Project.AppNodes.Values)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    report.AppendLine($"{node.DisplayName} [{node.App.GlobalID} {node.App.VersionString}] {node.App.ExecutionStatus}");
                    foreach (BaseResult result in node.App.Results)
                    {
                        if (result is TableReferenceResult table)
                        {
                            string file = Path.Combine(tempDir, StringHelper.CleanFileName($"{node.LocalID}_{result.Name}") + ".csv");
                            ExportResultWriter_Table.WriteTableFile_Text(table, Project, file, null, out _, out _);
                            report.AppendLine("  " + result.Name + " -> " + Path.GetFileName(file));
                        }
                    }
                }
                File.WriteAllText(Path.Combine(tempDir, "ArchiveReport.txt"), report.ToString(), Encoding.UTF8);
                if (File.Exists(targetPath))
                {
                    File.Delete(targetPath);
                }
                ZipFile.CreateFromDirectory(tempDir, targetPath);
            }
            finally
            {
                Directory.Delete(tempDir, true);
            }
        }

        #endregion

        #region Templates

        /// <summary>
        /// Reads an app template file (*.oatx).
        /// </summary>
        public static BaseApp LoadTemplateFile(string path)
        {
            return XMLFunctions.StringToObject(File.ReadAllText(path, Encoding.UTF8), typeof(BaseApp), ApplicationLogic.Application.EXTRA_TYPES) as BaseApp;
        }

        /// <summary>
        /// Reads a template file; install copies it into the template folder and puts it into the app store (an
        /// older one than the installed only with overwriteOlder). Returns whether it was installed and the template.
        /// </summary>
        public Tuple<bool, BaseApp> ImportTemplate(string path, bool install, bool overwriteOlder, bool showMessages, bool checkProgramVersion)
        {
            BaseApp template = LoadTemplateFile(path);
            if (template == null)
            {
                return new Tuple<bool, BaseApp>(false, null);
            }
            if (checkProgramVersion && !string.IsNullOrWhiteSpace(template.MinRequiredApplicationVersion)
                && Version.TryParse(template.MinRequiredApplicationVersion, out Version required)
                && Version.TryParse(ApplicationLogic.Application.ApplicationVersion, out Version current) && required > current)
            {
                throw new OAException(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Informations.T2_NewerProgramVersionRequiredForInstall, template.Name, template.MinRequiredApplicationVersion), 100);
            }
            if (!install)
            {
                return new Tuple<bool, BaseApp>(false, template);
            }

            BaseApp installed = GetAppTemplate(template.GlobalID);
            if (installed != null && installed.AppVersion > template.AppVersion && !overwriteOlder
                && !(showMessages && _window.DisplayYesNoMessage(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Questions.T3_OverwriteWithOlderVersion, template.Name, installed.VersionString, template.VersionString))))
            {
                return new Tuple<bool, BaseApp>(false, template);
            }

            string templateDir = _window.Application.SystemSettings.ResolvedTemplateDir;
            Directory.CreateDirectory(templateDir);
            string target = Path.Combine(templateDir, StringHelper.CleanFileName(template.GlobalID) + ApplicationLogic.Application.TemplateFileExtension);
            if (!string.Equals(Path.GetFullPath(path), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(path, target, true);
            }
            Apps.RemoveAll(app => string.Equals(app.GlobalID, template.GlobalID, StringComparison.OrdinalIgnoreCase));
            Apps.Add(template);
            if (Project != null)
            {
                CheckTemplateVersion(Project.RootNode, false);
            }
            return new Tuple<bool, BaseApp>(true, template);
        }

        /// <summary>
        /// Writes an app as template file (*.oatx).
        /// </summary>
        public static void SaveTemplateFile(BaseApp app, string path)
        {
            File.WriteAllText(path, XMLFunctions.ObjectToString(app, typeof(BaseApp), ApplicationLogic.Application.EXTRA_TYPES), Encoding.UTF8);
        }

        /// <summary>
        /// Writes the release candidates whose version is higher than the installed template (or that have none)
        /// as template files into the folder; returns how many were written.
        /// </summary>
        public int ExtractReleaseCandidates(IEnumerable<AppNodeHandler> candidates, string folder)
        {
            int count = 0;
            foreach (AppNodeHandler node in candidates)
            {
                BaseApp installed = GetAppTemplate(node.App.GlobalID);
                if (installed != null && installed.AppVersion >= node.App.AppVersion)
                {
                    continue;
                }
                SaveTemplateFile(node.App, Path.Combine(folder, StringHelper.CleanFileName(node.App.GlobalID + "_" + node.App.VersionString) + ApplicationLogic.Application.TemplateFileExtension));
                count++;
            }
            return count;
        }

        /// <summary>
        /// The installed template of the app, null when none is installed.
        /// </summary>
        public BaseApp GetAppTemplate(string globalID)
        {
            return Apps.Where(app => string.Equals(app?.GlobalID, globalID, StringComparison.OrdinalIgnoreCase))
                       .OrderByDescending(app => app.AppVersion)
                       .FirstOrDefault();
        }

        /// <summary>
        /// A template carrying another vendor key than the app of the project: it must not replace the app.
        /// </summary>
        public static bool IsTemplateOfEarlierKey(BaseApp app, BaseApp template)
        {
            Guid appVendor = app?.VendorInfo?.VendorGuid ?? Guid.Empty;
            Guid templateVendor = template?.VendorInfo?.VendorGuid ?? Guid.Empty;
            return appVendor != Guid.Empty && templateVendor != Guid.Empty && appVendor != templateVendor;
        }

        /// <summary>
        /// Marks the app nodes of the branch whose installed template is newer (the tree shows the mark; no
        /// message is shown, whatever showMessage says).
        /// </summary>
        public void CheckTemplateVersion(BaseNodeHandler handler, bool showMessage)
        {
            if (handler == null)
            {
                return;
            }
            if (handler is AppNodeHandler appNode && appNode.App != null)
            {
                BaseApp template = GetAppTemplate(appNode.App.GlobalID);
                bool newer = template != null && template.AppVersion > appNode.App.AppVersion && !IsTemplateOfEarlierKey(appNode.App, template);
                if (newer != appNode.IsTemplateNewer)
                {
                    appNode.IsTemplateNewer = newer;
                    appNode.UpdateAll();
                }
            }
            if (handler.HasChildren)
            {
                foreach (BaseNodeHandler child in handler.Children)
                {
                    CheckTemplateVersion(child, showMessage);
                }
            }
        }

        /// <summary>
        /// Reads the templates of the program folder and the installed ones (at most maxTasks files at a time),
        /// keeps the highest version of each app and checks the project's apps against them. showErrors shows the
        /// files that could not be read; checkProgramVersion leaves out templates needing a newer program.
        /// </summary>
        public async Task ReloadTemplatesAsync(int maxTasks, bool showErrors, bool checkProgramVersion)
        {
            if (TemplatesReloading)
            {
                return;
            }
            TemplatesReloading = true;
            try
            {
                var settings = _window.Application.SystemSettings;
                // the folders are searched off the window's thread (the start calls this from Loaded)
                List<string> files = await Task.Run(() =>
                {
                    List<string> found = new List<string>();
                    foreach (string dir in new[] { settings.ResolvedProgramTemplateDir, settings.ResolvedTemplateDir })
                    {
                        if (!string.IsNullOrWhiteSpace(dir) && Directory.Exists(dir))
                        {
                            found.AddRange(Directory.GetFiles(dir, "*" + ApplicationLogic.Application.TemplateFileExtension, SearchOption.AllDirectories));
                        }
                    }
                    return found;
                });

                List<string> errors = new List<string>();
                List<BaseApp> loaded = new List<BaseApp>();
                using (SemaphoreSlim gate = new SemaphoreSlim(Math.Max(1, maxTasks)))
                {
                    await Task.WhenAll(files.Select(async file =>
                    {
                        await gate.WaitAsync();
                        try
                        {
                            BaseApp app = await Task.Run(() => LoadTemplateFile(file));
                            lock (loaded)
                            {
                                if (app != null)
                                {
                                    loaded.Add(app);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            ApplicationLogic.Application.ApplicationLogger.Warn(exception, $"Template '{file}' could not be read");
                            lock (errors)
                            {
                                errors.Add(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T1_AppLoadingError, file));
                            }
                        }
                        finally
                        {
                            gate.Release();
                        }
                    }));
                }

                Version current = Version.TryParse(ApplicationLogic.Application.ApplicationVersion, out Version v) ? v : null;
                Apps = loaded.Where(app => !checkProgramVersion || current == null || string.IsNullOrWhiteSpace(app.MinRequiredApplicationVersion)
                                           || !Version.TryParse(app.MinRequiredApplicationVersion, out Version required) || required <= current)
                             .GroupBy(app => app.GlobalID ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                             .Select(group => group.OrderByDescending(app => app.AppVersion).First())
                             .ToList();

                if (Project != null)
                {
                    CheckTemplateVersion(Project.RootNode, false);
                }
                if (showErrors && errors.Count > 0)
                {
                    _window.DisplayErrorMessage(string.Join("\r\n", errors));
                }
            }
            finally
            {
                TemplatesReloading = false;
            }
        }

        #endregion

        #region Custom apps

        /// <summary>
        /// An app of the project that no installed template and no vendor certificate backs: made by the customer.
        /// ErrorCode 0 = signed, 1 = without signature; only signed ones can be exported.
        /// </summary>
        public sealed record CustomAppFinding(BaseApp App, List<AppNodeHandler> Nodes, int ErrorCode, bool Exportable);

        private bool IsCustomApp(BaseApp app)
        {
            if (app == null || GetAppTemplate(app.GlobalID) != null)
            {
                return false;
            }
            Guid vendor = app.VendorInfo?.VendorGuid ?? Guid.Empty;
            return vendor == Guid.Empty || !_window.Application.TemplateLicenses.VendorCertificates.ContainsKey(vendor);
        }

        public List<CustomAppFinding> FindCustomApps()
        {
            if (Project == null)
            {
                return new List<CustomAppFinding>();
            }
            return Project.AppNodes.Values
                .Where(node => IsCustomApp(node.App))
                .GroupBy(node => (node.App.GlobalID ?? string.Empty) + "|" + node.App.VersionString)
                .Select(group =>
                {
                    BaseApp app = group.First().App;
                    bool signed = !string.IsNullOrWhiteSpace(app.Signature);
                    return new CustomAppFinding(app, group.ToList(), signed ? 0 : 1, signed);
                })
                .ToList();
        }

        /// <summary>
        /// A custom app that can be marked as reviewed (it carries a signature the review refers to).
        /// </summary>
        public bool IsReviewableCustomApp(AppNodeHandler node)
        {
            return node?.App != null && IsCustomApp(node.App) && !string.IsNullOrEmpty(node.SignatureHash);
        }

        /// <summary>
        /// The reviewable custom apps: the first node of each, all its nodes, and whether it is marked reviewed.
        /// </summary>
        public List<(AppNodeHandler App, List<AppNodeHandler> Scripts, bool Reviewed)> GetReviewableCustomApps()
        {
            return FindCustomApps()
                .Select(finding => finding.Nodes.Where(IsReviewableCustomApp).ToList())
                .Where(nodes => nodes.Count > 0)
                .Select(nodes => (nodes[0], nodes, ApplicationLogic.Licensing.CustomAppReviews.TryGet(nodes[0].SignatureHash, out _)))
                .ToList();
        }

        #endregion

        #region MCP release

        /// <summary>
        /// The release levels of the project's content for MCP clients (kept in the project).
        /// </summary>
        public OaxReleaseLevel McpReleaseLevels
        {
            get
            {
                return Project?.ProjectData != null && Project.ProjectData.TryGetValue(McpReleaseLevelsKey, out string[] value)
                       && value?.Length > 0 && Enum.TryParse(value[0], out OaxReleaseLevel levels)
                    ? levels
                    : OaxReleaseLevel.None;
            }
            set
            {
                Project.ProjectData[McpReleaseLevelsKey] = new[] { value.ToString() };
            }
        }

        /// <summary>
        /// The project structure is released for MCP clients (kept in the project).
        /// </summary>
        public bool McpProjectStructureReleased
        {
            get
            {
                return Project?.ProjectData != null && Project.ProjectData.TryGetValue(McpProjectStructureReleasedKey, out string[] value)
                       && value?.Length > 0 && bool.TryParse(value[0], out bool released) && released;
            }
            set
            {
                Project.ProjectData[McpProjectStructureReleasedKey] = new[] { value.ToString() };
            }
        }

        public bool IsMcpReleaseLevelSet(OaxReleaseLevel level)
        {
            return level != OaxReleaseLevel.None && (McpReleaseLevels & level) == level;
        }

        #endregion
    }
}
