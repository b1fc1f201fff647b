using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Helper;

namespace ApplicationLogic;

/// <summary>
/// Kinds of table export files.
/// </summary>
public enum ProjectResultExportSetupTableType
{
    OATable,
    CSV,
    JSON
}

/// <summary>
/// Kinds of chart export files.
/// </summary>
public enum ProjectResultExportSetupChartType
{
    PNG,
    ContainerFile
}

/// <summary>
/// Setup of one export result: which result (ResultReference) is written where (custom name/directory,
/// else the result's display name in the project's working directory or the project file's directory).
/// </summary>
[Serializable]
[XmlInclude(typeof(ProjectResultExportSetupTable))]
[XmlInclude(typeof(ProjectResultExportSetupText))]
[XmlInclude(typeof(ProjectResultExportSetupChart))]
[XmlInclude(typeof(ProjectResultExportSetupFile))]
public abstract class ProjectResultExportSetupBase
{
    public PropertyReference ResultReference { get; set; }

    public bool CompressAfterExport { get; set; }

    public string CustomExportTarget_Name { get; set; }

    public string CustomExportTarget_Directory { get; set; }

    public string Description { get; set; }

    public string LastModified_User { get; set; }

    public DateTime LastModified_TimeStamp { get; set; }

    public string FileWrittenPath { get; set; }

    public long FileWritten_Size { get; set; }

    public DateTime? FileWritten_TimeStamp { get; set; }

    public string ExportError { get; set; }

    protected ProjectResultExportSetupBase()
    {
        LastModified_User = Environment.UserName;
        LastModified_TimeStamp = DateTime.Now;
    }

    /// <summary>
    /// Extension of the written file, with leading dot (and ".zip" when compressed).
    /// </summary>
    public abstract string GetExtension();

    /// <summary>
    /// Name shown for this setup: custom target name, else the result's display name, else the item ID.
    /// </summary>
    public virtual string GetDisplayName(Project project)
    {
        if (!string.IsNullOrWhiteSpace(CustomExportTarget_Name))
        {
            return CustomExportTarget_Name.Trim();
        }
        return GetResultName(project, null);
    }

    private string GetResultName(Project project, BaseResult res)
    {
        if (res != null && !string.IsNullOrWhiteSpace(res.DisplayName))
        {
            return res.DisplayName.Trim();
        }
        if (project != null && ResultReference is not null && !ResultReference.IsNullReference)
        {
            string name = project.GetResultLayoutDisplayName(ResultReference);
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name.Trim();
            }
        }
        return ResultReference?.ItemID;
    }

    /// <summary>
    /// Folder the export file goes to: the given (custom) directory with environment variables expanded; a relative
    /// one lies below the project's working directory, else below the project file's directory.
    /// </summary>
    public string GetResolvedTargetFolderPath(Project project, string customDirectory)
    {
        string dir = customDirectory;
        if (!string.IsNullOrWhiteSpace(dir))
        {
            dir = StringHelper.ExpandEnvironmentVariablesXPlat(dir.Trim()).Replace('\\', Path.DirectorySeparatorChar).Trim();
            if (!string.IsNullOrWhiteSpace(dir) && Path.IsPathFullyQualified(dir))
            {
                return dir;
            }
        }

        string baseDir = null;
        if (project != null)
        {
            if (!string.IsNullOrWhiteSpace(project.ProjectWorkingDirectory) && Path.IsPathFullyQualified(project.ProjectWorkingDirectory.Trim()))
            {
                baseDir = project.ProjectWorkingDirectory.Trim();
            }
            else if (!string.IsNullOrWhiteSpace(project.ProjectSaveFilePath) && Path.IsPathFullyQualified(project.ProjectSaveFilePath.Trim()))
            {
                baseDir = Path.GetDirectoryName(project.ProjectSaveFilePath.Trim());
            }
        }
        if (baseDir == null)
        {
            return null;
        }
        return string.IsNullOrWhiteSpace(dir) ? baseDir : Path.GetFullPath(Path.Combine(baseDir, dir));
    }

    /// <summary>
    /// Full path of the export file for the given result; null when no folder or name can be worked out.
    /// </summary>
    public string GetResolvedTargetFilePath(Project project, BaseResult res)
    {
        string folder = GetResolvedTargetFolderPath(project, CustomExportTarget_Directory);
        string name = !string.IsNullOrWhiteSpace(CustomExportTarget_Name) ? CustomExportTarget_Name.Trim() : GetResultName(project, res);
        if (string.IsNullOrWhiteSpace(folder) || string.IsNullOrWhiteSpace(name))
        {
            return null;
        }
        return Path.Combine(folder, StringHelper.CleanFileName(name) + GetExtension());
    }

    /// <summary>
    /// Remembers path, size and time of the file written last.
    /// </summary>
    public void SetWrittenFileInfo(string path)
    {
        FileWrittenPath = path;
        if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
        {
            FileInfo fi = new FileInfo(path);
            FileWritten_Size = fi.Length;
            FileWritten_TimeStamp = fi.LastWriteTime;
        }
        else
        {
            FileWritten_Size = 0;
            FileWritten_TimeStamp = DateTime.Now;
        }
    }

    /// <summary>
    /// Description and the information about the file written last.
    /// </summary>
    public virtual string GetMetaDataInfo(Project project, BaseResult res)
    {
        List<string> strList = new List<string>();
        if (!string.IsNullOrWhiteSpace(Description))
        {
            strList.Add(Description.Trim());
        }
        if (!string.IsNullOrWhiteSpace(FileWrittenPath))
        {
            if (strList.Count > 0)
            {
                strList.Add(string.Empty);
            }
            strList.Add(Application.LanguageHandler.AllText.ToolTips.T_ProjectResultExportFileWrittenInfo);
            strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportFileWrittenInfoPath, FileWrittenPath));
            strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportFileWrittenInfoTimestamp, FileWritten_TimeStamp));
            strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportFileWrittenInfoSize, StringHelper.GetFileSizeString(FileWritten_Size)));
        }
        return string.Join("\r\n", strList).Trim();
    }
}

/// <summary>
/// Export setup of a chart result.
/// </summary>
[Serializable]
public class ProjectResultExportSetupChart : ProjectResultExportSetupBase
{
    public ProjectResultExportSetupChartType Type { get; set; }

    /// <summary>
    /// Picture size of a PNG export.
    /// </summary>
    public System.Drawing.Size Size { get; set; } = new System.Drawing.Size(1024, 768);

    public ProjectResultExportSetupChart()
    { }

    public override string GetExtension()
    {
        string ext = Type == ProjectResultExportSetupChartType.PNG ? ".png" : ".hcxd";
        return ext + (CompressAfterExport ? ".zip" : string.Empty);
    }

    public override string GetMetaDataInfo(Project project, BaseResult res)
    {
        List<string> strList = new List<string>();
        string defaultInfo = base.GetMetaDataInfo(project, res);
        if (!string.IsNullOrWhiteSpace(defaultInfo))
        {
            strList.Add(defaultInfo);
        }
        strList.Add(string.Empty);
        strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoExtension, GetExtension()));
        strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoType, Type));
        if (Type == ProjectResultExportSetupChartType.PNG)
        {
            strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoPNGSize, Size));
        }
        string targetFilePath = GetResolvedTargetFilePath(project, res);
        if (!string.IsNullOrWhiteSpace(targetFilePath))
        {
            strList.Add(string.Empty);
            strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoTargetPath, targetFilePath));
        }
        return string.Join("\r\n", strList).Trim();
    }
}

/// <summary>
/// Export setup of a file reference result: the referenced file is copied (and compressed if set).
/// </summary>
[Serializable]
public class ProjectResultExportSetupFile : ProjectResultExportSetupBase
{
    /// <summary>
    /// File to be copied.
    /// </summary>
    public string FilePath { get; set; }

    public ProjectResultExportSetupFile()
    { }

    public override string GetExtension()
    {
        string ext = string.IsNullOrWhiteSpace(FilePath) ? string.Empty : Path.GetExtension(FilePath.Trim());
        bool compress = CompressAfterExport && !ext.Equals(".zip", StringComparison.OrdinalIgnoreCase);
        return ext + (compress ? ".zip" : string.Empty);
    }
}
