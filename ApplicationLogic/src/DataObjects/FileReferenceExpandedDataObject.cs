/*
 * File reference whose Value getter turns the stored text into a full path on every read, while
 * the setter stores the raw text. The constructor captures from the project a normalized
 * repository subdirectory, a "{...}" placeholder token for it, and a root directory. That root is
 * the working directory if it exists, else the save file's folder. GetExpandedValue expands
 * environment variables, then resolves relative paths. Placeholder-prefixed paths resolve against
 * the application startup path and other paths against the root. Paths under ".\<repo>\" fall back
 * to the startup path when missing from the root. A relative path with no usable root throws.
 */
using ApplicationLogic.Exceptions;
using ApplicationLogic.Helper;
using System;
using System.IO;

namespace ApplicationLogic.DataObjects;

public class FileReferenceExpandedDataObject : FileReferenceDataObject
{
    private string useRootPath;
    private string repositoryDir;
    private string repositoryPlaceholderStr;
    public FileReferenceExpandedDataObject(Project project) : base()
    {
        repositoryDir = string.Empty;
        if (project != null &&
            project.Application != null &&
            project.Application.SystemSettings != null &&
            !string.IsNullOrWhiteSpace(project.Application.SystemSettings.RepositorySubDir))
        {
            // The subdirectory is lowercased and uses backslashes, so the prefix test in
            // GetExpandedValue can compare against one fixed form.
            repositoryDir = project.Application.SystemSettings.RepositorySubDir.Trim().ToLower().Replace("/", "\\");
        }
        // Example: "./Repo/" becomes ".\repo\", then "\repo\", then "repo\", and finally "repo"
        // after the three trims.
        repositoryDir = repositoryDir.TrimStart('.').Trim();
        repositoryDir = repositoryDir.TrimStart('\\').Trim();
        repositoryDir = repositoryDir.TrimEnd('\\').Trim();
        if (!string.IsNullOrWhiteSpace(repositoryDir))
        {
            // The placeholder is only set when there is a repository subdirectory, so an unset
            // subdirectory disables placeholder paths entirely.
            if (project.Application?.SystemSettings != null &&
                !string.IsNullOrWhiteSpace(project.Application.SystemSettings.RepositoryPlaceholder))
            {
                repositoryPlaceholderStr = "{" + project.Application.SystemSettings.RepositoryPlaceholder.Trim() + "}";
            }
        }
        // Each candidate root must be fully qualified and exist at construction time. If neither
        // qualifies, useRootPath stays null.
        if( project != null &&
            !string.IsNullOrEmpty(project.ProjectWorkingDirectory) &&
            Path.IsPathFullyQualified(project.ProjectWorkingDirectory.Trim()) &&
            Directory.Exists(project.ProjectWorkingDirectory.Trim()))
        {
            useRootPath = project.ProjectWorkingDirectory.Trim();
        }
        else
        {
            if( project != null &&
                !string.IsNullOrEmpty(project.ProjectSaveFilePath) &&
                Path.IsPathFullyQualified(project.ProjectSaveFilePath.Trim()) &&
                Directory.Exists(Path.GetDirectoryName(project.ProjectSaveFilePath.Trim())))
            {
                useRootPath = Path.GetDirectoryName(project.ProjectSaveFilePath.Trim());
            }
        }
    }

    /// <summary>
    /// The getter and setter are deliberately asymmetric: reads return the expanded path, while
    /// writes store exactly what is given.
    /// </summary>
    public override object Value
    {
        get => GetExpandedValue();
        set => base.Value = value;
    }
    private object GetExpandedValue()
    {
        // Non-string and blank values give null.
        if (base.Value is string strVal && !string.IsNullOrWhiteSpace(strVal))
        {
            strVal = StringHelper.ExpandEnvironmentVariablesXPlat(strVal).Trim();
            strVal = strVal.Replace('\\', Path.DirectorySeparatorChar);

            // A fully qualified path is returned as expanded, without any existence check.
            if (!Path.IsPathFullyQualified(strVal))
            {
                if (!string.IsNullOrWhiteSpace(repositoryPlaceholderStr))
                {
                    // The match ignores case. Example: placeholder setting "REPO" with
                    // subdirectory "repo" turns "{repo}\lib\a.xml" into "repo\lib\a.xml", resolved
                    // under the startup path.
                    if (strVal.StartsWith(repositoryPlaceholderStr, StringComparison.OrdinalIgnoreCase))
                    {
                        string restStr = strVal.Substring(repositoryPlaceholderStr.Length);
                        string restStrFinal = repositoryDir + restStr;
                        return Path.GetFullPath(restStrFinal.Replace('\\', Path.DirectorySeparatorChar), Application.ApplicationStartupPath);
                    }
                }
                bool wasPathPrefixed = false;
                if (!string.IsNullOrWhiteSpace(repositoryDir))
                {
                    // The prefix is tested on a lowercased, backslash form, so ".\REPO\x" and
                    // "./repo/x" both count when the subdirectory is "repo".
                    if (strVal.Trim().ToLower().Replace("/", "\\").StartsWith(@".\" + repositoryDir + @"\"))
                    {
                        wasPathPrefixed = true;
                    }
                }
                if (!string.IsNullOrEmpty(useRootPath))
                {
                    string expanded3Val = Path.GetFullPath(strVal, useRootPath);
                    // A path without the repository prefix is returned from the root whether or
                    // not it exists. A prefixed path is returned from the root only if a file or
                    // directory is there.
                    if (!wasPathPrefixed ||
                        File.Exists(expanded3Val) ||
                        Directory.Exists(expanded3Val))
                    {
                        return expanded3Val;
                    }
                }
                if (wasPathPrefixed)
                {
                    return Path.GetFullPath(strVal, Application.ApplicationStartupPath);
                }
                // Reached only when there is no root and the path lacks the repository prefix.
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_RelativePathNoProjectRoot, strVal));
            }
            return strVal;
        }
        return null;
    }
}
