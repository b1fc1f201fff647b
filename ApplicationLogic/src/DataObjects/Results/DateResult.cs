/*
 * Result for a DateDataObject; TimeResult derives from it and inherits this shape.
 */
namespace ApplicationLogic.DataObjects.Results
{
    [Serializable]
    public class DateResult : BaseResult
	{
        protected DateResult() : base() { }
        
		public DateResult(string name, DateDataObject dataObject, Project project, string functionName) : base(name, dataObject, project, functionName)
		{
		}
	}
}
