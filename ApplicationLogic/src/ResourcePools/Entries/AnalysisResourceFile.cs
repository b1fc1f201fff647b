/*
 * Resource-file entry that hands construction to the base class and always reports the "tree"
 * image key.
 */
namespace ApplicationLogic.ResourcePools.Entries
{
    public class AnalysisResourceFile : BaseResourceFile
    {

        public AnalysisResourceFile(string file, BaseResourceFolder folder) : base(file, folder)
        {
        }

        
        /// <summary>
        /// Ignores the extension, so every analysis file shows the same icon.
        /// </summary>
        public override string GetImageKey()
        {

            return "tree";

        }
    }
}
