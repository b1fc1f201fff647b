using ApplicationLogic.ResourcePools.Entries;
using System.Collections.ObjectModel;

namespace ApplicationLogic.ResourcePools
{
    /// <summary>
    /// Handles the ResourcePools of the App.
    /// </summary>
    [Serializable]
    public class ResourcePoolHandler
    {       
        /// <summary>
        /// All root directories of the pools
        /// </summary>
        public ObservableCollection<BaseRootFolder> Pools { get; set; }            

        public ResourcePoolHandler()
        {
            // Starts empty; the collection is observable so bindings see adds and removals.
            Pools = new ObservableCollection<BaseRootFolder>();
        }

        /// <summary>
        /// Re-builds all linking after loading!!!!
        /// </summary>
        internal void SetupAfterLoad()
        {
            // Runs after deserialization to rebuild each root's entries, which are not restored
            // directly.
            foreach (BaseRootFolder folder in this.Pools)
            {
                folder.ReloadEntries();
            }
        }

        /// <summary>
        /// Creates a new RootFolder instance
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public BaseResourceFolder AddRootDirectory(string directory)
        {
            // Check if the directory exists
            if (!Directory.Exists(directory))
            {
                // Existence is checked before normalizing, so a relative path resolves against the
                // current working directory.
                throw new DirectoryNotFoundException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DirectoryDoesNotExist, directory));
            }

            // Preprocess the root string
            directory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // If the dir already exist in a pool, throw a message
            if (DirectoryInPool(ref directory))
            {
                // Rejects any directory a root already contains, which also covers subfolders of
                // existing pools when the roots check that.
                throw new Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DataPoolAlreadyExists, directory));
            }

            // Create and add the new root folder
            BaseRootFolder rootFolder = BaseRootFolder.CreateRootFolder(directory);
            this.Pools.Add(rootFolder);
            return rootFolder;
        }

        /// <summary>
        /// Creates a new ReadonlyRootFolder instance
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public ReadonlyRootFolder AddReadonlyRootFolder(string directory)
        {
            // Check if the directory exists
            if (!Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DirectoryDoesNotExist, directory));
            }

            // Preprocess the root string
            directory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // If the dir already exist in a pool, throw a message
            if (DirectoryInPool(ref directory))
            {
                throw new Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DataPoolAlreadyExists, directory));
            }

            // Create and add the new readonly root folder
            ReadonlyRootFolder rootFolder = new ReadonlyRootFolder(directory);
            this.Pools.Add(rootFolder);
            return rootFolder;
        }

        /// <summary>
        /// Gets all folders of all pools
        /// </summary>
        /// <returns></returns>
        public void GetAllFolders(ref List<BaseResourceFolder> result)
        {
            foreach (BaseRootFolder root in Pools)
            {
                root.GetFolderStructure(ref result);
            }
        }

        /// <summary>
        /// Check if the dir entry exist in a pool
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        private bool DirectoryInPool(ref string directory)
        {
            bool isFolderInPool = false;            

            // Check if the directory already exists in a data pool
            foreach (BaseRootFolder root in Pools)
            {                
                // Stops at the first root that claims the directory; later roots are not asked.
                if (root.ContainsDirectory(ref directory))
                {
                    isFolderInPool = true;
                    break;
                }
            }

            return isFolderInPool;
        }

        /// <summary>
        /// Remove a root dir from pools
        /// </summary>
        /// <param name="dir"></param>
        public void RemoveRootDir(BaseRootFolder dir)
        {
            // Removes by reference; an instance that is not in the pool is ignored.
            this.Pools.Remove(dir);
        }

        /// <summary>
        /// Check if a resource folder is a root dir
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public bool IsRootDirectory(BaseResourceFolder dir)
        {
            // Reference membership: only a root folder instance held in Pools counts, not a
            // subfolder with the same path.
            return this.Pools.Contains(dir);
        }
    
        /// <summary>
        /// Folders and files below the root (root itself excluded) as shown: folders first, depth first; the path is
        /// relative to the root.
        /// </summary>
        public static IEnumerable<(string path, BaseResourceEntry entry)> EnumerateInDisplayOrder(BaseRootFolder root)
        {
            if (root == null)
            {
                yield break;
            }
            Stack<BaseResourceFolder> todo = new Stack<BaseResourceFolder>();
            todo.Push(root);
            while (todo.Count > 0)
            {
                BaseResourceFolder folder = todo.Pop();
                if (!ReferenceEquals(folder, root))
                {
                    yield return (Path.GetRelativePath(root.ResourcePath, folder.ResourcePath), folder);
                }
                foreach (BaseResourceFile file in folder.Files)
                {
                    yield return (Path.GetRelativePath(root.ResourcePath, file.FilePath), file);
                }
                for (int i = folder.Folders.Count - 1; i >= 0; i--)
                {
                    todo.Push(folder.Folders[i]);
                }
            }
        }

        /// <summary>
        /// True if the path lies in the application's repository folder (program folder / repositorySubDir).
        /// </summary>
        public static bool IsInApplicationRepository(string path, string repositorySubDir)
        {
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(repositorySubDir))
            {
                return false;
            }
            string appDir = string.IsNullOrEmpty(Application.ApplicationStartupPath) ? AppContext.BaseDirectory : Application.ApplicationStartupPath;
            string repository = Path.GetFullPath(Path.Combine(appDir, repositorySubDir));
            BaseResourceFolder repositoryFolder = new BaseResourceFolder(repository, null);
            return repositoryFolder.ContainsDirectory(ref path);
        }
    }
}
