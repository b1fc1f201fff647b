/*
 * Result for an ExceptionDataObject; it only narrows the accepted data object type.
 */
namespace ApplicationLogic.DataObjects.Results
{
	[Serializable]
	public class ExceptionResult : BaseResult
	{
		protected ExceptionResult() : base() { }
        
		public ExceptionResult(string name, ExceptionDataObject dataObject, Project project, string functionName) : base(name, dataObject, project, functionName)
		{
		}
	}
}
