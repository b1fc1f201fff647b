using Database._01_Interfaces_And_Base;
using Database._02_4Levels._03_Parameter;
using Database._02_4Levels._04_Lowest;
namespace ApplicationLogic.ResourcePools.Entries
{
    public class ParameterResourceFile : BaseResourceFile
    {
        public ParameterResourceFile(string file, BaseResourceFolder parent) : base(file, parent)
        {
        }

       

        /// <summary>
        /// Parameter files always map to the "field" image key, whatever their extension.
        /// </summary>
        public override string GetImageKey()
        {

            return "field";
        }
    }
}
