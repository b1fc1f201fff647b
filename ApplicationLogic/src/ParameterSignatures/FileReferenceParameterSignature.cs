/*
 * Stores file or folder paths as file-reference data objects and checks each stored path against
 * the disk during validation. Each path is expanded for environment variables, its backslashes are
 * turned into the platform separator, and it is then tested in one of three ways: as an absolute
 * path, as a repository-token path under the startup folder, or as a relative path tried against
 * several base folders in turn. Whether the working directory may serve as a base depends on
 * IsCurrentDirectoryApplicationStartupDirectory. AcceptsValue uses the same expansion but resolves
 * context values only against the working directory.
 */
using ICSharpCode.SharpZipLib.Tar;
using NLog;
using NordaRa.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using static Database.DatabaseDataModel;


namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// File or folder reference parameter. Validation resolves relative paths against the subject
    /// repository token, the working directory, the project folders and the startup folder, in that
    /// order of preference.
    /// </summary>
    [Serializable()]
    public class FileReferenceParameterSignature : TextParameterSignature, IAssignableFromString
    {

        /// <summary>
        /// Gets/sets the file filter to be used as filter when selecting a file. <para/>
        /// Look up Microsoft docs for format of this.
        /// </summary>
        [Localizable(true)]
        public string FileFilter
        {
            get;
            set;
        }
        /// <summary>
        /// When true, ValidateAssignments requires each path to name an existing file, and
        /// AcceptsValue accepts a string only if File.Exists is true for its absolute form.
        /// AcceptsValue tests FolderOnly first, so this flag does not matter there when FolderOnly
        /// is also set.
        /// </summary>
        public bool FileHasToExist
        {
            get;
            set;
        }
        /// <summary>
        /// When true, ValidateAssignments requires each path to name an existing directory, and
        /// AcceptsValue tests only Directory.Exists on the resolved string.
        /// </summary>
        public bool FolderOnly
        {
            get;
            set;
        }
        [ExcludeFromSignature()]
        public override Type DataObjectType
        {
            // Matches the FileReferenceDataObject that AssignValue and AssignFromString create, so
            // the type check in ValidateAssignments accepts what those methods store.
            get { return typeof(DataObjects.FileReferenceDataObject); }
        }

        protected FileReferenceParameterSignature() { }

        /// <summary>
        /// FolderOnly and FileHasToExist start false and FileFilter starts null, so a new instance
        /// runs no filesystem checks until one of the flags is set.
        /// </summary>
        public FileReferenceParameterSignature(string name, long id)
            : base(name, id)
        {
        }

        [ExcludeFromSignature()]
        public override string ImageKey
        {
            get
            {
                return "page-link";
            }
        }
        /// <summary>
        /// Also checks that each referenced folder (FolderOnly) or file (FileHasToExist) exists on
        /// disk. When both flags are set, both checks run on the same value.
        /// </summary>
        public override DataTypes.Validation.ValidationStatus ValidateAssignments()
        {
            // An unassigned parameter returns here, before any disk access, so an optional empty
            // parameter never touches the filesystem.
            if (!this.IsAssigned)
            {
                if (this.IsOptional)
                    return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.NotAssignedButOptional,
                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentMissingButOptional, this.DisplayName));
                else
                    return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.NotAssigned,
                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentMissing, this.DisplayName));
            }
            // The count check also comes before any disk access. With MaxAssignments 1 and two
            // assignments, the result is TooManyAssignments even if both paths exist.
            if (this.Assignments.Count > this.MaxAssignments)
            {
                return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.TooManyAssignments,
                    string.Format(Application.LanguageHandler.AllText.Messages.Errors.T3_ParamCheck_TooManyAssignments, this.DisplayName, this.MaxAssignments, this.Assignments.Count));
            }
            // Assignments are checked in list order and the first failing one decides the result,
            // so later assignments are never looked at.
            foreach (Assignments.BaseAssignment asgnmt in this.Assignments)
            {
                // A value that is neither a FileReferenceDataObject nor a List<BaseDataObject>,
                // such as a DateDataObject, stops validation here with DataObjectTypeMissmatch.
                if (!(asgnmt.AssignedValue is DataObjects.FileReferenceDataObject) && !(asgnmt.AssignedValue is List<DataObjects.BaseDataObject>))
                {
                    return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectTypeMissmatch,
                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentPropertyTypeMissmatch, this.DisplayName));
                }
                else
                {
                    // The filesystem checks below only run after the assignment itself reports
                    // Valid or a NotAssignedButOptional that its data object accepts. The
                    // NotAssignedButOptional path continues to the next assignment before it
                    // reaches them.
                    var asgnValidStatus = asgnmt.IsValid();
                    if (asgnValidStatus.Code == DataTypes.Validation.ValidationStatus.ValidationCode.NotAssignedButOptional)
                    {
                        var refObj = asgnmt.AssignedValue as DataObjects.FileReferenceDataObject;
                        if (refObj == null) continue;
                        var dataObjValStatus = refObj.IsValid();
                        if (dataObjValStatus.Code == DataTypes.Validation.ValidationStatus.ValidationCode.Valid)
                            continue;
                        else
                            return dataObjValStatus;
                    }
                    else if (asgnValidStatus.Code != DataTypes.Validation.ValidationStatus.ValidationCode.Valid)
                        return asgnValidStatus;

                    // Subject repository root from SystemSettings
                    string subjectRoot = string.Empty;
                    // Each link of the Project.Application.SystemSettings chain is checked for
                    // null. An assignment without a project, or a blank RepositorySubDir, leaves
                    // subjectRoot empty, and that turns off both the token branch and the startup
                    // marker below.
                    if (asgnmt.Project != null && asgnmt.Project.Application != null &&
                        asgnmt.Project.Application.SystemSettings != null)
                    {
                        if (!string.IsNullOrWhiteSpace(asgnmt.Project.Application.SystemSettings.RepositorySubDir))
                        {
                            // The repository root is normalized to lower case with backslashes.
                            // Example: " ./Subjects/ " becomes "./subjects/", then "subjects"
                            // after the trims below.
                            subjectRoot = asgnmt.Project.Application.SystemSettings.RepositorySubDir
                                .Trim()
                                .ToLower()
                                .Replace("/", "\\");
                        }
                    }

                    // The trims run in this order so a leading ".\" prefix is removed first, then
                    // its backslash. ".\subjects\" becomes "subjects".
                    subjectRoot = subjectRoot.TrimStart('.').Trim();
                    subjectRoot = subjectRoot.TrimStart('\\').Trim();
                    // The trailing backslash has to go because the marker test below appends its
                    // own. With "subjects\" left in place, that test would look for
                    // ".\subjects\\".
                    subjectRoot = subjectRoot.TrimEnd('\\').Trim();

                    // Subject placeholder in paths: "{" + RepositoryPlaceholder + "}"
                    string subjectToken = null;
                    // The placeholder token only exists when a repository root is configured.
                    // Without a root, paths that start with the token fall through to the general
                    // relative-path resolution.
                    if (!string.IsNullOrWhiteSpace(subjectRoot))
                    {
                        if (asgnmt.Project?.Application?.SystemSettings != null &&
                            !string.IsNullOrWhiteSpace(asgnmt.Project.Application.SystemSettings.RepositoryPlaceholder))
                        {
                            // The placeholder is trimmed and wrapped in braces. A
                            // RepositoryPlaceholder of " SUBJ " yields "{SUBJ}", and the
                            // StartsWith tests below ignore case, so "{subj}\a" matches too.
                            subjectToken = "{" + asgnmt.Project.Application.SystemSettings.RepositoryPlaceholder.Trim() + "}";
                        }
                    }

                    // The FolderOnly and FileHasToExist blocks each rebuild the path from the
                    // stored value, so neither block sees the normalization done by the other.
                    if (this.FolderOnly)
                    {

                        // The FileReferenceDataObject cast cannot fail here. A list value would
                        // already have been rejected by the type check or caught by its own
                        // IsValid status.
                        string dirToValidate = ((DataObjects.FileReferenceDataObject)asgnmt.AssignedValue).Value.ToString();
                        // Expansion runs before the trim and before the separator swap, so
                        // backslashes inside an expanded variable value are normalized as well.
                        dirToValidate = ExpandEnvironmentVariables(dirToValidate).Trim();
                        // Backslashes are turned into the platform separator, so Windows-style
                        // relative paths can resolve on other systems.
                        dirToValidate = dirToValidate.Replace(@"\", Path.DirectorySeparatorChar.ToString());

                        // IsPathFullyQualified is false for rooted paths without a drive, such as
                        // "\data" on Windows, so those paths go through the relative resolution
                        // below.
                        var isAbsDir = Path.IsPathFullyQualified(dirToValidate);

                        if (isAbsDir)
                        {
                            // An absolute path gets a single Directory.Exists test with no
                            // fallback. The error shows the path after expansion.
                            if (!Directory.Exists(dirToValidate))
                            {
                                return new DataTypes.Validation.ValidationStatus(
                                    DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectInvalid,
                                    string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DirectoryDoesNotExist, dirToValidate));
                            }
                        }
                        else
                        {
                            // The token branch skips the project-root rule and the
                            // working-directory step. It always resolves under
                            // ApplicationStartupPath.
                            if (!string.IsNullOrWhiteSpace(subjectToken) &&
                                dirToValidate.StartsWith(subjectToken, StringComparison.OrdinalIgnoreCase))
                            {
                                // Example: with root "subjects" and token "{SUBJ}", "{SUBJ}\a\b"
                                // becomes "subjects\a\b", resolved under the startup folder.
                                var dirRemainingDirs = dirToValidate.Substring(subjectToken.Length);
                                // GetFullPath with a base path combines the two and normalizes the
                                // result, so ".." segments are collapsed. With root "subjects",
                                // "{SUBJ}\..\x" resolves to folder x directly under the startup
                                // folder.
                                var dirAbsConCat = Path.GetFullPath(
                                    (subjectRoot + dirRemainingDirs).Replace(@"\", Path.DirectorySeparatorChar.ToString()),
                                    Application.ApplicationStartupPath);

                                if (!Directory.Exists(dirAbsConCat))
                                {
                                    return new DataTypes.Validation.ValidationStatus(
                                        DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectInvalid,
                                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DirectoryDoesNotExist, dirAbsConCat));
                                }
                            }
                            else
                            {
                                // Each numbered step below runs only while dirExists is false, so
                                // the first base folder that contains the directory wins, and
                                // projectDirRef holds the last path tried. The marker test
                                // lowercases the path and turns "/" back into "\", so
                                // "./Subjects/x" still matches after the separator swap on Unix.
                                string projectDirRef = string.Empty;
                                bool dirExists = false;

                                // If current dir equals app startup dir -> do NOT allow current dir resolution
                                bool currentDirIsStartup = IsCurrentDirectoryApplicationStartupDirectory();

                                // Explicitly relative to startup (.\subject\...)
                                bool startupRelativeMarker =
                                    (!string.IsNullOrWhiteSpace(subjectRoot) &&
                                     dirToValidate.Trim().ToLower().Replace("/", "\\").StartsWith(@".\" + subjectRoot + @"\"));

                                // -------------------------
                                // Enforce "project required" for relative paths
                                // -------------------------
                                bool requiresProjectRoot =
                                    !startupRelativeMarker &&
                                    currentDirIsStartup;

                                // Example: the process runs from the startup folder, the value is
                                // "data\in", and the project has neither path set. The result is
                                // RelativePathNoProjectRoot, not DirectoryDoesNotExist.
                                if (requiresProjectRoot)
                                {
                                    // Only checks that one of the two project paths is non-blank.
                                    // Whether that path is fully qualified is decided by the
                                    // resolution steps below.
                                    bool hasProjectRoot =
                                        (asgnmt.Project != null &&
                                         (!string.IsNullOrWhiteSpace(asgnmt.Project.ProjectWorkingDirectory) ||
                                          !string.IsNullOrWhiteSpace(asgnmt.Project.ProjectSaveFilePath)));

                                    if (!hasProjectRoot)
                                    {
                                        return new DataTypes.Validation.ValidationStatus(
                                            DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectInvalid,
                                            string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_RelativePathNoProjectRoot, dirToValidate));
                                    }
                                }

                                // 1) Try current working directory ONLY if it is NOT startup
                                if (!requiresProjectRoot && !currentDirIsStartup)
                                {
                                    // GetFullPath without a base resolves against the process
                                    // working directory. This step runs only when that directory
                                    // is not the startup folder.
                                    projectDirRef = Path.GetFullPath(dirToValidate);
                                    dirExists = Directory.Exists(projectDirRef);
                                }

                                // 2) Try ProjectWorkingDirectory
                                if (!dirExists && asgnmt.Project != null &&
                                    !string.IsNullOrWhiteSpace(asgnmt.Project.ProjectWorkingDirectory) &&
                                    Path.IsPathFullyQualified(asgnmt.Project.ProjectWorkingDirectory))
                                {
                                    // Example: ProjectWorkingDirectory "C:\proj" and value
                                    // "data\in" give "C:\proj\data\in". A relative
                                    // ProjectWorkingDirectory skips this step.
                                    projectDirRef = Path.GetFullPath(dirToValidate, asgnmt.Project.ProjectWorkingDirectory);
                                    dirExists = Directory.Exists(projectDirRef);
                                }

                                // 3) Try ProjectSaveFilePath directory
                                if (!dirExists && asgnmt.Project != null &&
                                    !string.IsNullOrWhiteSpace(asgnmt.Project.ProjectSaveFilePath) &&
                                    Path.IsPathFullyQualified(asgnmt.Project.ProjectSaveFilePath))
                                {
                                    // GetDirectoryName strips the file name, so "C:\proj\my.prj"
                                    // gives "C:\proj" and the value is resolved next to the saved
                                    // project file.
                                    string projectSaveFileDir = Path.GetDirectoryName(asgnmt.Project.ProjectSaveFilePath);
                                    projectDirRef = Path.GetFullPath(dirToValidate, projectSaveFileDir);
                                    dirExists = Directory.Exists(projectDirRef);
                                }

                                // 4) Startup fallback ONLY if explicitly startup-relative (.\subject\...)
                                if (!dirExists && startupRelativeMarker)
                                {
                                    // Only values that start with ".\<root>\" reach this step.
                                    // GetFullPath drops the leading ".", so ".\subjects\a" becomes
                                    // "<startup>\subjects\a".
                                    projectDirRef = Path.GetFullPath(dirToValidate, Application.ApplicationStartupPath);
                                    dirExists = Directory.Exists(projectDirRef);
                                }

                                // The error reports the path as the user entered it, not any of
                                // the attempted absolute paths.
                                if (!dirExists)
                                {
                                    return new DataTypes.Validation.ValidationStatus(
                                        DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectInvalid,
                                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DirectoryDoesNotExist, dirToValidate));
                                }
                            }
                        }
                    }
                    // This block is independent of the FolderOnly block and repeats the same
                    // resolution order for files, using File.Exists.
                    if (this.FileHasToExist)
                    {

                        // Follows the same steps as the folder block, with File.Exists in place of
                        // Directory.Exists and T1_FileNotExist as the message. A path that names a
                        // directory fails here.
                        string fileToValidate = ((DataObjects.FileReferenceDataObject)asgnmt.AssignedValue).Value.ToString();
                        fileToValidate = ExpandEnvironmentVariables(fileToValidate).Trim();
                        fileToValidate = fileToValidate.Replace(@"\", Path.DirectorySeparatorChar.ToString());

                        var isAbsFile = Path.IsPathFullyQualified(fileToValidate);

                        if (isAbsFile)
                        {
                            // An absolute file path has no fallback. The error names the expanded
                            // path.
                            if (!File.Exists(fileToValidate))
                            {
                                return new DataTypes.Validation.ValidationStatus(
                                    DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectInvalid,
                                    string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_FileNotExist, fileToValidate));
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(subjectToken) &&
                                fileToValidate.StartsWith(subjectToken, StringComparison.OrdinalIgnoreCase))
                            {
                                var fileRemainingDirs = fileToValidate.Substring(subjectToken.Length);
                                var fileAbsConCat = Path.GetFullPath(
                                    (subjectRoot + fileRemainingDirs).Replace(@"\", Path.DirectorySeparatorChar.ToString()),
                                    Application.ApplicationStartupPath);

                                // In the token branch the error names the resolved absolute path,
                                // while the relative branch below names the value as entered.
                                if (!File.Exists(fileAbsConCat))
                                {
                                    return new DataTypes.Validation.ValidationStatus(
                                        DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectInvalid,
                                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_FileNotExist, fileAbsConCat));
                                }
                            }
                            else
                            {
                                string projectFileRef = string.Empty;
                                bool fileExists = false;

                                // If current dir equals app startup dir -> do NOT allow current dir resolution
                                bool currentDirIsStartup = IsCurrentDirectoryApplicationStartupDirectory();

                                // Explicitly relative to startup (.\subject\...)
                                bool startupRelativeMarker =
                                    (!string.IsNullOrWhiteSpace(subjectRoot) &&
                                     fileToValidate.Trim().ToLower().Replace("/", "\\").StartsWith(@".\" + subjectRoot + @"\"));

                                // -------------------------
                                // Enforce "project required" for relative paths
                                // -------------------------
                                bool requiresProjectRoot =
                                    !startupRelativeMarker &&
                                    currentDirIsStartup;

                                // Example: a relative "report.csv", run from the startup folder
                                // with no project paths, returns RelativePathNoProjectRoot before
                                // any File.Exists call.
                                if (requiresProjectRoot)
                                {
                                    bool hasProjectRoot =
                                        (asgnmt.Project != null &&
                                         (!string.IsNullOrWhiteSpace(asgnmt.Project.ProjectWorkingDirectory) ||
                                          !string.IsNullOrWhiteSpace(asgnmt.Project.ProjectSaveFilePath)));

                                    if (!hasProjectRoot)
                                    {
                                        return new DataTypes.Validation.ValidationStatus(
                                            DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectInvalid,
                                            string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_RelativePathNoProjectRoot, fileToValidate));
                                    }
                                }

                                // 1) Try current working directory ONLY if it is NOT startup
                                if (!requiresProjectRoot && !currentDirIsStartup)
                                {
                                    projectFileRef = Path.GetFullPath(fileToValidate);
                                    fileExists = File.Exists(projectFileRef);
                                }

                                // 2) Try ProjectWorkingDirectory
                                if (!fileExists && asgnmt.Project != null &&
                                    !string.IsNullOrWhiteSpace(asgnmt.Project.ProjectWorkingDirectory) &&
                                    Path.IsPathFullyQualified(asgnmt.Project.ProjectWorkingDirectory))
                                {
                                    // The working directory is tried before the save-file folder.
                                    // If "data.csv" exists in both, the working directory copy
                                    // satisfies the check.
                                    projectFileRef = Path.GetFullPath(fileToValidate, asgnmt.Project.ProjectWorkingDirectory);
                                    fileExists = File.Exists(projectFileRef);
                                }

                                // 3) Try ProjectSaveFilePath directory
                                if (!fileExists && asgnmt.Project != null &&
                                    !string.IsNullOrWhiteSpace(asgnmt.Project.ProjectSaveFilePath) &&
                                    Path.IsPathFullyQualified(asgnmt.Project.ProjectSaveFilePath))
                                {
                                    string projectSaveFileDir = Path.GetDirectoryName(asgnmt.Project.ProjectSaveFilePath);
                                    projectFileRef = Path.GetFullPath(fileToValidate, projectSaveFileDir);
                                    fileExists = File.Exists(projectFileRef);
                                }

                                // 4) Startup fallback ONLY if explicitly startup-relative (.\subject\...)
                                if (!fileExists && startupRelativeMarker)
                                {
                                    // Runs only for values with the ".\<root>\" marker. Other
                                    // relative files that are missing from the project folders
                                    // fail without a startup-folder attempt.
                                    projectFileRef = Path.GetFullPath(fileToValidate, Application.ApplicationStartupPath);
                                    fileExists = File.Exists(projectFileRef);
                                }

                                if (!fileExists)
                                {
                                    return new DataTypes.Validation.ValidationStatus(
                                        DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectInvalid,
                                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_FileNotExist, fileToValidate));
                                }
                            }
                        }
                    }
                }
            }
            // Reached only when every assignment passed its type, status and enabled disk checks.
            // The message is empty.
            return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.Valid, "");
        }

        /// <summary>
        /// Compares the two paths case-insensitively after trimming trailing separators. Any
        /// exception from a path call is treated as "not the startup folder".
        /// </summary>
        private bool IsCurrentDirectoryApplicationStartupDirectory()
        {
            try
            {
                // GetFullPath normalizes both sides before the comparison, so segments such as
                // "bin\.." in ApplicationStartupPath do not cause a mismatch.
                var cwd = Path.GetFullPath(Directory.GetCurrentDirectory());
                var appDir = Path.GetFullPath(Application.ApplicationStartupPath);

                if (!string.IsNullOrWhiteSpace(cwd) && !string.IsNullOrWhiteSpace(appDir))
                {
                    // Both separator kinds are trimmed from the end, so "C:\app\" and "C:\app"
                    // compare equal. ToLower makes the comparison ignore case even on file systems
                    // that are case-sensitive.
                    cwd = cwd.TrimEnd(Path.DirectorySeparatorChar).TrimEnd(Path.AltDirectorySeparatorChar).Trim().ToLower();
                    appDir = appDir.TrimEnd(Path.DirectorySeparatorChar).TrimEnd(Path.AltDirectorySeparatorChar).Trim().ToLower();
                    return string.Equals(cwd, appDir);
                }
            }
            catch { }

            // Blank paths and exceptions both land here. A false result lets step 1 of the
            // relative resolution use the working directory.
            return false;
        }

        /// <summary>
        /// Stores the value as given, without conversion. AcceptsValue resolved only a local copy,
        /// so relative paths and variables are resolved again during validation, against the
        /// project rather than only the working directory.
        /// </summary>
        public override ApplicationLogic.DataObjects.BaseDataObject AssignValue(object value, string tableName, string columnName, Type colType, PropertyReference reference, Project project)
        {
            DataObjects.FileReferenceDataObject obj = new DataObjects.FileReferenceDataObject
            {
                Value = value
            };
            this.AddAssignment(new Assignments.ValueAssignment(obj, project));
            return obj;
        }

        /// <summary>
        /// Unlike the date and number variants, every string is stored, including null or blank
        /// text. The culture argument is not used, and existence is checked only later in
        /// ValidateAssignments.
        /// </summary>
        public void AssignFromString(string value, Project project, CultureInfo cult = null)
        {
            DataObjects.FileReferenceDataObject obj = new DataObjects.FileReferenceDataObject
            {
                Value = value
            };
            this.AddAssignment(new Assignments.ValueAssignment(obj, project));
        }
        public void AssignFromStringList(string listValue, string listDelimiter, Project project, CultureInfo cult = null)
        {
            if ((listValue != null) && (!String.IsNullOrEmpty(listDelimiter)))
            {
                // Every piece becomes an assignment, so "a;;b" with delimiter ";" stores three
                // values, the middle one empty.
                string[] values = listValue.Split(listDelimiter);
                // Example: MaxAssignments 2 with "a;b;c" throws before any assignment is added, so
                // earlier assignments stay as they were.
                if (values.Length > this.MaxAssignments)
                    throw new Exceptions.OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ParameterMaxAssignments, this.Name, this.MaxAssignments), 1000, null);
                foreach (string v in values)
                {
                    AssignFromString(v, project, cult);
                }
            }
        }

        /// <summary>
        /// Only strings are accepted. The string is expanded and made absolute relative to the
        /// process working directory, not the project. A path that cannot be resolved is rejected.
        /// </summary>
        public override bool AcceptsValue(object value, Type colType)
        {
            //Validation check: We dont want dependencies here...
            if (this.MustBeReferenced) return false;
            if (!this.UseContextValue) return false;
            if (this.OnlyAllowValuesFromValueList) return false;

            if (value == null) return false;
            if (value == DBNull.Value) return false;

            // Values of any other type, such as a FileInfo, fall through to the final return
            // false.
            string strVal = value as string;
            if (strVal != null)
            {
                try
                {
                    // Expansion returns blank text unchanged, and GetFullPath throws on an empty
                    // string, so the catch turns that case into rejection.
                    strVal = Path.GetFullPath(ExpandEnvironmentVariables(strVal));
                }
                catch
                {
                    return false;
                }
                if (FolderOnly)
                {
                    if (System.IO.Directory.Exists(strVal))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // With neither flag set, any resolvable string is accepted, whether or not the
                    // file exists.
                    if (FileHasToExist)
                    {
                        // A missing file falls through to the final return false.
                        if (System.IO.File.Exists(strVal))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Null or blank input comes back unchanged, so later calls see the original null or
        /// whitespace.
        /// </summary>
        private string ExpandEnvironmentVariables(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return path;

            // Trimming is left to callers. ValidateAssignments trims after this call, while
            // AcceptsValue passes the result straight to GetFullPath.
            return Helper.StringHelper.ExpandEnvironmentVariablesXPlat(path);
        }

    }
}
