/*
 * Result type that, unlike most siblings, accepts any BaseDataObject.
 */
namespace ApplicationLogic.DataObjects.Results
{
	public class PasswordResult : BaseResult
	{
        protected PasswordResult() : base() { }
        
		public PasswordResult(string name, BaseDataObject dataObject, Project project, string functionName) : base(name, dataObject, project, functionName)
		{
		}
	}
}
