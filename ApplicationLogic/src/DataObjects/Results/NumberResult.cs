/*
 * Result for a NumberDataObject; it adds nothing beyond the narrowed constructor type.
 */
namespace ApplicationLogic.DataObjects.Results
{
    [Serializable]
    public class NumberResult : BaseResult
	{
        protected NumberResult() : base() { }

        public NumberResult(string name, NumberDataObject dataObject, Project project, string functionName) : base(name, dataObject, project, functionName)
		{
		}
	}
}
