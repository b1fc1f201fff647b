
namespace ApplicationLogic;

/// <summary>
///  Holds the information about a backup of an OA project that might be converted
///  during a version upgrade process. Because the initial versions of OA did not
///  properly implement the .oapx data structure, older implementations cannot simply
///  be serialized to a ProjectData data structure but first have to be converted into
///  a serializable ProjectData data structure. As these changes in implmentation are
///  tightly coupled to versioning, ProjectConversionInfo adapts itself to the given
///  file it is supposed to point to.
/// </summary>
[Serializable]
public class ProjectBackupFile
{
    #region Serializable Properties
    public string Path { get; set; } = string.Empty;

    public long Size { get; set; }

    public string ProjectVersionFrom { get; set; } = string.Empty;

    public string ProjectVersionTo { get; set; } = string.Empty;
    
    public string ApplicationVersion { get; set; } = string.Empty;

    public DateTime OrgFileLastWriteTimeUtc { get; set; } = DateTime.MinValue;

    public DateTime BackupFileCreatedTimeUtc { get; set; } = DateTime.MinValue;

    /// <summary>
    ///  The <see cref ="MD5_Fingerprint"/> is a MD5 hash that is used
    ///  as an identifier of file content identity when looking at the
    ///  <see cref ="Path"/>, <see cref ="Size"/>,
    ///  <see cref ="OrgFileLastWriteTimeUtc"/>,
    ///  <see cref ="ProjectVersionFrom"/> and <see cref ="ProjectVersionTo"/>
    ///  properties.
    ///  After several version upgrades it was identified that using the simple
    ///  <see cref ="Path"/> property as file identifier was not sufficiently
    ///  precise if one of the aforementioned file properties changed. This is
    ///  especially true when the backup dir is used to store the backup files.
    ///  To obsolete older backups copies, it is necessary to have a better
    ///  indentity for each backup file. Therefore, MD5_Fingerprint comes into
    ///  play.
    ///  Please note: If data is deserialized from JSON, the property has to be
    ///  set, otherwise calling <see cref ="Ensure_MD5_Fingerprint"/> will
    ///  re-create the MD5 hash. The fingerprint <see cref ="MD5_Fingerprint"/>
    ///  was introduced in OA v2.8.
    /// </summary>
    public string MD5_Fingerprint { get; set; } = string.Empty;
    #endregion

    #region Constructors
    public ProjectBackupFile()
    {
    }

    public ProjectBackupFile(FileInfo? fi, Project project)
    {
        // If the file info, the project or its conversion info is missing, the object keeps its
        // defaults: empty strings, MinValue times and no fingerprint.
        if (fi != null && project != null && project.ProjConvInfo != null)
        {
            Path = fi.FullName;
            Size = fi.Length;
            OrgFileLastWriteTimeUtc = fi.LastWriteTimeUtc;
            BackupFileCreatedTimeUtc = DateTime.UtcNow;

            ProjectVersionFrom = project.ProjConvInfo.ProjectVersionFrom;
            ProjectVersionTo = project.ProjConvInfo.ProjectVersionTo;
            ApplicationVersion = project.ProjConvInfo.CreatedUnderOAxVersion;

            // Runs last because the hash reads every property assigned above.
            Ensure_MD5_Fingerprint();
        }
    }
    #endregion

    #region Public Properties
    [System.Xml.Serialization.XmlIgnore]
    public TimeSpan BackupFileAge
    {
        get
        {
            // Ticks are subtracted directly, so a creation time later than now, for example from a
            // clock change, gives a negative age. With the MinValue default, the age runs to
            // roughly the whole span since year one.
            return new TimeSpan(DateTime.UtcNow.Ticks - BackupFileCreatedTimeUtc.Ticks);
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Keeps a fingerprint that came from deserialized data. Only an empty or whitespace value is
    /// recomputed from the current properties.
    /// </summary>
    public void Ensure_MD5_Fingerprint()
    {
        if (string.IsNullOrWhiteSpace(this.MD5_Fingerprint))
        {
            Set_MD5_Fingerprint();
        }
    }

    /// <summary>
    /// The fingerprint covers path, size, original write time, both project versions and
    /// application version, joined with '|'. Changing any of them after the hash is set does not
    /// update it, because Ensure_MD5_Fingerprint only fills an empty value.
    /// </summary>
    private void Set_MD5_Fingerprint()
    {
        List<string> data = [];
        data.Add(this.Path);
        data.Add(this.Size.ToString());
        data.Add(this.OrgFileLastWriteTimeUtc.Ticks.ToString());
        data.Add(this.ProjectVersionFrom);
        data.Add(this.ProjectVersionTo);
        data.Add(this.ApplicationVersion);
        // The '|' separator keeps adjacent fields apart, so "a"+"bc" and "ab"+"c" hash
        // differently, unless a field itself contains '|'.
        this.MD5_Fingerprint = ApplicationLogic.Helper.StringHelper.GetMD5HashString(string.Join("|", data));
    }

    #endregion
}

/// <summary>
/// Serves as a support data structure during the loading (i.e. deserialization) of
/// a project that might have to be converted into the format of the currently running
/// version of OA. The <see cref="ProjectConversionInfo"/> object is created in the
/// deserialization process of a project with outdated version numbers and then handed
/// to a <see cref="ProjectConverter"/> to initiate the conversion steps.
/// </summary>
public class ProjectConversionInfo
{
    #region Auto-generated Properties

    public string Path { get; set; } = string.Empty;

    public string ProjectVersionFrom { get; set; } = string.Empty;

    public string ProjectVersionTo { get; set; } = string.Empty;

    public string CreatedUnderOAxVersion { get; set; } = string.Empty;

    #endregion
}
