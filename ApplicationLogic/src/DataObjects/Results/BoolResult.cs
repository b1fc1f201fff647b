/*
 * Result for a BoolDataObject; the constructor only narrows the accepted data object type.
 */
namespace ApplicationLogic.DataObjects.Results
{
    [Serializable]
    public class BoolResult : BaseResult
	{
        protected BoolResult() : base() { }
        
		public BoolResult(string resultID, BoolDataObject dataObject, Project project, string functionName) : base(resultID, dataObject, project, functionName)
		{
		}
	}
}
