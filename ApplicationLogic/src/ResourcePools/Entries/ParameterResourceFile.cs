/*
 * Resource-file entry that hands construction to the base class and always reports the "field"
 * image key.
 */
namespace ApplicationLogic.ResourcePools.Entries
{
    public class ParameterResourceFile : BaseResourceFile
    {
        public ParameterResourceFile(string file, BaseResourceFolder parent) : base(file, parent)
        {
        }

       

        public override string GetImageKey()
        {

            return "field";
        }
    }
}
