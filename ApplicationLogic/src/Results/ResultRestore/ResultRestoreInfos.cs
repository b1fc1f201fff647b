using ApplicationLogic.DataObjects;

namespace ApplicationLogic.Results.ResultRestore
{
    /// <summary>
    /// Frozen table result: the table's backup file (in the database's backup location) and what the result needs.
    /// </summary>
    [Serializable]
    public class TableResultRestoreInfo : BaseResultRestoreInfo
    {
        public string BackupFile { get; set; }
        public string TableName { get; set; }
        public string FunctionName { get; set; }
        public string SourceParameter { get; set; }
        public TableLayoutDataObject Layout { get; set; }

        public TableResultRestoreInfo() { }

        public TableResultRestoreInfo(string backupFile, string nodeID, string resultName) : base(nodeID, resultName)
        {
            BackupFile = backupFile;
        }
    }

    /// <summary>
    /// Frozen text result: the text itself.
    /// </summary>
    [Serializable]
    public class TextResultRestoreInfo : BaseResultRestoreInfo
    {
        public string Text { get; set; }
        public string FunctionName { get; set; }

        public TextResultRestoreInfo() { }

        public TextResultRestoreInfo(string text, string nodeID, string resultName) : base(nodeID, resultName)
        {
            Text = text;
        }
    }

    /// <summary>
    /// Backup of a table another node's result holds and a frozen chart of this node needs (Reference); restored as
    /// table only, without a result.
    /// </summary>
    [Serializable]
    public class ShadowTableRestoreInfo : BaseResultRestoreInfo
    {
        public string BackupFile { get; set; }
        public string TableName { get; set; }
        public PropertyReference Reference { get; set; }

        public ShadowTableRestoreInfo() { }

        public ShadowTableRestoreInfo(string backupFile, string nodeID, PropertyReference reference) : base(nodeID, reference?.ToString())
        {
            BackupFile = backupFile;
            Reference = reference;
        }
    }
}
