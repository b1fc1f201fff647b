using System.Collections.Generic;
using System.IO;

namespace ApplicationLogic
{
    /// <summary>
    ///  Holds a list of instances of the class <see cref ="ProjectBackupFile"/>
    ///  to keep track of such backup files when they are crated during the
    ///  project conversion process. The list should be serialized to a file
    ///  (currently a CSV formatted file is created) in the backup folder as other
    ///  applications could use climp the capability of distinguishing between "old"
    ///  project fiels and converted or current project files.
    /// </summary>
    [Serializable]
    public class ProjectBackupFileRegister
    {
        #region Auto-Generated Properties

        public System.Collections.Generic.List<ProjectBackupFile> BackupFileList { get; set; } = new List<ProjectBackupFile>();

        #endregion

        #region Constructors
        public ProjectBackupFileRegister()
        {
        }
        #endregion

        #region Methods
        public void AddBackup(ProjectBackupFile bakFile)
        {
            if (bakFile != null)
            {
                this.BackupFileList.Add(bakFile);
                CleanupBackupFileList();
            }
        }

        /// <summary>
        /// Collapses entries that share a fingerprint down to one, keeping the one with the latest
        /// BackupFileCreatedTimeUtc. On equal times the first one seen stays. The resulting order
        /// follows dictionary enumeration.
        /// </summary>
        private void CleanupBackupFileList()
        {
            List<ProjectBackupFile> bakFiles = new List<ProjectBackupFile>();

            Dictionary<string, ProjectBackupFile> uniqueBackupFiles = new Dictionary<string, ProjectBackupFile>();

            foreach (ProjectBackupFile backupFile in this.BackupFileList)
            {
                // Older entries may lack a fingerprint, and it must be filled before it can be
                // used as the dictionary key.
                backupFile.Ensure_MD5_Fingerprint();

                if (!uniqueBackupFiles.ContainsKey(backupFile.MD5_Fingerprint))
                {
                    uniqueBackupFiles.TryAdd(backupFile.MD5_Fingerprint, backupFile);
                }
                else if (backupFile.BackupFileCreatedTimeUtc > uniqueBackupFiles[backupFile.MD5_Fingerprint].BackupFileCreatedTimeUtc)
                {
                    uniqueBackupFiles[backupFile.MD5_Fingerprint] = backupFile;
                }
            }

            foreach (ProjectBackupFile backupFile in uniqueBackupFiles.Values)
            {
                bakFiles.Add(backupFile);
            }

            this.BackupFileList = bakFiles;
        }

        /// <summary>
        /// Returns one (fingerprint, age in days as "F4" text) pair per backup whose age is at
        /// least maxFileAgeDays. With 0 days, every existing backup is returned. The list is
        /// rebuilt to hold only the younger backups, and entries whose file is absent are dropped
        /// from it entirely.
        /// </summary>
        public List<Tuple<string, string>> GetObsoleteBackupFileMD5 (int maxFileAgeDays, string backupDir)
        {
            List<Tuple<string, string>> filesMarkedForObsoletion = [];

            List<ProjectBackupFile> bakFiles = [];

            Dictionary<string, ProjectBackupFile> uniqueBackupFiles = [];

            foreach (ProjectBackupFile backupFile in this.BackupFileList)
            {
                backupFile.Ensure_MD5_Fingerprint();

                //If the file does not exist in the file system, it shouldn't be in the file list ...
                if (File.Exists(Path.Combine(backupDir, string.Format("{0}_BAK.oapx", backupFile.MD5_Fingerprint))))
                {
                    if (!uniqueBackupFiles.ContainsKey(backupFile.MD5_Fingerprint))
                    {
                        uniqueBackupFiles.TryAdd(backupFile.MD5_Fingerprint, backupFile);
                    }
                    else if (backupFile.BackupFileCreatedTimeUtc > uniqueBackupFiles[backupFile.MD5_Fingerprint].BackupFileCreatedTimeUtc)
                    {
                        uniqueBackupFiles[backupFile.MD5_Fingerprint] = backupFile;
                    }
                }
            }

            foreach (ProjectBackupFile backupFile in uniqueBackupFiles.Values)
            {
                if (backupFile.BackupFileAge.TotalDays >= maxFileAgeDays)
                {
                    filesMarkedForObsoletion.Add(new Tuple<string, string>(backupFile.MD5_Fingerprint, string.Format("{0}", backupFile.BackupFileAge.TotalDays.ToString("F4"))));
                }
                else
                {
                    bakFiles.Add(backupFile);
                }
            }

            this.BackupFileList = bakFiles;

            return filesMarkedForObsoletion;
        }
        #endregion
    }
}
