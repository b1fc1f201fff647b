/*
 * Resource-file entry that always reports "table", the same key that unlisted document extensions
 * fall back to.
 */
namespace ApplicationLogic.ResourcePools.Entries
{
    public class TableResourceFile : BaseResourceFile
    {
        public TableResourceFile(string file, BaseResourceFolder parent) : base(file, parent)
        {
        }

      

        public override string GetImageKey()
        {
            return "table";
        }

       
    }
}
