using Database._01_Interfaces_And_Base;
using Database._02_4Levels._00_FileAndFolder;
using Database._02_4Levels._04_Lowest;
namespace ApplicationLogic.ResourcePools.Entries
{
    public class TableResourceFile : BaseResourceFile
    {
        public TableResourceFile(string file, BaseResourceFolder parent) : base(file, parent)
        {
        }

      

        /// <summary>
        /// This is also the fallback key in DocumentResourceFile, so tables and unrecognized
        /// documents show the same icon.
        /// </summary>
        public override string GetImageKey()
        {
            return "table";
        }

       
    }
}
