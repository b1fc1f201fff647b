/*
 * Result for a ColumnMappingDataObject; it adds no behavior beyond narrowing the data object type.
 */
namespace ApplicationLogic.DataObjects.Results
{
    [Serializable]
    public class ColumnMappingResult : BaseResult
	{
        protected ColumnMappingResult() : base() { }
        
		public ColumnMappingResult(string name, ColumnMappingDataObject dataObject, Project project, string functionName) 
			: base(name, dataObject, project, functionName)
		{
		}
	}
}
