/*
 * Result for a TextDataObject; XmlInclude registers FileReferenceResult so that derived file
 * results serialize through this type.
 */
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.Results
{
    [Serializable]
    [XmlInclude(typeof(FileReferenceResult))]
    public class TextResult : BaseResult
	{
        protected TextResult() : base() { }
        
		public TextResult(string name, TextDataObject dataObject, Project project, string functionName) : base(name, dataObject, project, functionName)
		{
		}
	}
}
