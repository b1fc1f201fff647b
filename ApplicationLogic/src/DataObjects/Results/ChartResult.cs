
/*
 * Result for a ChartDataObject that also keeps a separate chart layout in Layout, a property the
 * base class does not have.
 */
namespace ApplicationLogic.DataObjects.Results
{
    [Serializable]
    public class ChartResult : BaseResult
	{
		public ChartLayoutDataObject Layout { get; set; }

        protected ChartResult() : base() { }

        public ChartResult(string name, ChartDataObject dataObject, ChartLayoutDataObject layout, 
		                   Project project, string functionName) 
			: base(name, dataObject, project, functionName)
		{
		    Layout = layout;
		}
	}
}
