namespace ApplicationLogic.ResourcePools.Entries
{
    /// <summary>
    /// File of a resource pool. The subclass tells what kind of node the file becomes when it is inserted.
    /// </summary>
    public abstract class BaseResourceFile : BaseResourceEntry
    {
        public string FilePath { get; }

        public BaseResourceFolder Parent { get; }

        public override string Name => Path.GetFileNameWithoutExtension(FilePath);

        public string Extension => Path.GetExtension(FilePath);

        public string ExtensionDisplay => Extension.TrimStart('.').ToUpperInvariant();

        public long SizeBytes
        {
            get
            {
                try
                {
                    return new FileInfo(FilePath).Length;
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// What inserting the file creates: "Table", "Document", "Parameter" or "Analysis".
        /// </summary>
        public string InsertKind => GetType().Name.Replace("ResourceFile", string.Empty);

        protected BaseResourceFile(string file, BaseResourceFolder parent)
        {
            FilePath = file;
            Parent = parent;
        }

        public abstract string GetImageKey();

        /// <summary>
        /// Entry for a file whose extension is on Application.ResourcePoolExtWhiteList; null otherwise.
        /// </summary>
        internal static BaseResourceFile CreateResourceFile(string file, BaseResourceFolder parent)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (!Application.ResourcePoolExtWhiteList.Contains(ext.TrimStart('.')))
            {
                return null;
            }
            switch (ext)
            {
                case Application.ResourceTableFileExtension:
                case Application.BackupFileExtension:
                    return new TableResourceFile(file, parent);
                case Application.ParameterFileExtension:
                    return new ParameterResourceFile(file, parent);
                case Application.AnalysisFileExtension:
                    return new AnalysisResourceFile(file, parent);
                default:
                    return new DocumentResourceFile(file, parent);
            }
        }
    }
}
