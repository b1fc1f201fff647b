
/*
 * Result for a FileReferenceDataObject that derives from TextResult, so code that accepts a
 * TextResult also accepts it.
 */
namespace ApplicationLogic.DataObjects.Results
{
    [Serializable]
    public class FileReferenceResult : TextResult
	{
        protected FileReferenceResult() : base() { }

        public FileReferenceResult(string name, FileReferenceDataObject dataObject, Project project, string functionName) 
			: base(name, dataObject, project, functionName)
		{
		}
	}
}
