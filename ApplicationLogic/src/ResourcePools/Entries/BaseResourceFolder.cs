using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ApplicationLogic.ResourcePools.Entries
{
    /// <summary>
    /// Folder or file of a resource pool.
    /// </summary>
    public abstract class BaseResourceEntry
    {
        [XmlIgnore]
        public abstract string Name { get; }
    }

    /// <summary>
    /// Folder of a resource pool with its sub folders and the files the pool accepts.
    /// </summary>
    [Serializable]
    public class BaseResourceFolder : BaseResourceEntry
    {
        /// <summary>
        /// Full path of the folder.
        /// </summary>
        public string ResourcePath { get; set; }

        [XmlIgnore]
        public override string Name
        {
            get { return string.IsNullOrEmpty(ResourcePath) ? string.Empty : Path.GetFileName(ResourcePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)); }
        }

        [XmlIgnore]
        public BaseResourceFolder Parent { get; protected set; }

        [XmlIgnore]
        public ObservableCollection<BaseResourceFolder> Folders { get; } = new ObservableCollection<BaseResourceFolder>();

        [XmlIgnore]
        public ObservableCollection<BaseResourceFile> Files { get; } = new ObservableCollection<BaseResourceFile>();

        public BaseResourceFolder()
        {
        }

        public BaseResourceFolder(string directory, BaseResourceFolder parent)
        {
            ResourcePath = directory;
            Parent = parent;
        }

        /// <summary>
        /// Reads sub folders and accepted files again from disk.
        /// </summary>
        public virtual void ReloadEntries()
        {
            Folders.Clear();
            Files.Clear();
            if (string.IsNullOrEmpty(ResourcePath) || !Directory.Exists(ResourcePath))
            {
                return;
            }

            try
            {
                foreach (string dir in Directory.GetDirectories(ResourcePath).OrderBy(d => d, StringComparer.CurrentCultureIgnoreCase))
                {
                    BaseResourceFolder folder = new BaseResourceFolder(dir, this);
                    folder.ReloadEntries();
                    Folders.Add(folder);
                }
                foreach (string file in Directory.GetFiles(ResourcePath).OrderBy(f => f, StringComparer.CurrentCultureIgnoreCase))
                {
                    BaseResourceFile entry = BaseResourceFile.CreateResourceFile(file, this);
                    if (entry != null)
                    {
                        Files.Add(entry);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // folders without read permission stay empty
            }
            catch (IOException)
            {
                // folders that vanished or are not reachable stay empty
            }
        }

        /// <summary>
        /// Adds this folder and all sub folders to the list.
        /// </summary>
        public void GetFolderStructure(ref List<BaseResourceFolder> result)
        {
            result ??= new List<BaseResourceFolder>();
            result.Add(this);
            foreach (BaseResourceFolder folder in Folders)
            {
                folder.GetFolderStructure(ref result);
            }
        }

        /// <summary>
        /// True if the directory is this folder or lies below it.
        /// </summary>
        public bool ContainsDirectory(ref string directory)
        {
            if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(ResourcePath))
            {
                return false;
            }
            StringComparison cmp = OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            string own = Path.GetFullPath(ResourcePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string other = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(own, other, cmp) || other.StartsWith(own + Path.DirectorySeparatorChar, cmp);
        }
    }
}
