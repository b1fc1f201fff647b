/*
 * Time-of-day result; it derives from DateResult, so code handling DateResult accepts it too.
 */
namespace ApplicationLogic.DataObjects.Results
{
	public class TimeResult : DateResult
	{
		protected TimeResult() : base() { }

		public TimeResult(string name, TimeDataObject dataObject, Project project, string functionName) : base(name, dataObject, project, functionName)
		{
		}
	}
}
