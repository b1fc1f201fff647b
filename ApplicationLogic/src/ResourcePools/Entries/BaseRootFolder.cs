using System.Xml.Serialization;

namespace ApplicationLogic.ResourcePools.Entries
{
    /// <summary>
    /// Root directory of a resource pool (a user folder); saved in ResourcePools.xml by its path.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ReadonlyRootFolder))]
    [XmlInclude(typeof(NetworkRootFolder))]
    public class BaseRootFolder : BaseResourceFolder
    {
        public BaseRootFolder()
        {
        }

        public BaseRootFolder(string directory) : base(directory, null)
        {
            ReloadEntries();
        }

        /// <summary>
        /// Whether the directory can be reached now.
        /// </summary>
        [XmlIgnore]
        public bool Available => !string.IsNullOrEmpty(ResourcePath) && Directory.Exists(ResourcePath);

        /// <summary>
        /// Root folder for the directory: a NetworkRootFolder for UNC paths and network drives.
        /// </summary>
        public static BaseRootFolder CreateRootFolder(string directory)
        {
            if (IsNetworkPath(directory))
            {
                return new NetworkRootFolder(directory);
            }
            return new BaseRootFolder(directory);
        }

        private static bool IsNetworkPath(string directory)
        {
            if (directory.StartsWith(@"\\") || directory.StartsWith("//"))
            {
                return true;
            }
            if (!OperatingSystem.IsWindows())
            {
                return false;
            }
            try
            {
                string root = Path.GetPathRoot(Path.GetFullPath(directory));
                return !string.IsNullOrEmpty(root) && new DriveInfo(root).DriveType == DriveType.Network;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Root folder whose content the user cannot change (e.g. the test data shipped with the program).
    /// </summary>
    [Serializable]
    public class ReadonlyRootFolder : BaseRootFolder
    {
        public ReadonlyRootFolder()
        {
        }

        public ReadonlyRootFolder(string directory) : base(directory)
        {
        }
    }

    /// <summary>
    /// Root folder on a network share.
    /// </summary>
    [Serializable]
    public class NetworkRootFolder : BaseRootFolder
    {
        public NetworkRootFolder()
        {
        }

        public NetworkRootFolder(string directory) : base(directory)
        {
        }
    }
}
