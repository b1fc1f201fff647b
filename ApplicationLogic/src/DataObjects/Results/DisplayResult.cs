
/*
 * Result for a DisplayDataObject; the optional drilldownFunction argument, null by default, is
 * stored as FunctionName.
 */
namespace ApplicationLogic.DataObjects.Results
{
    [Serializable]
    public class DisplayResult : BaseResult
    {
        protected DisplayResult() : base() { }
        
	    public DisplayResult(string name, DisplayDataObject dataObject, Project project, string drilldownFunction = null) : base(name, dataObject, project, drilldownFunction)
	    {
	    }
    }
}
