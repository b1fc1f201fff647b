using System;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using ApplicationLogic.Expressions.Conversion;
using ApplicationLogic.Expressions;
using ApplicationLogic.Database;


namespace ApplicationLogic.Apps.DataProviders
{
    [Serializable]
    public class ExportDataProvider : BaseDataProvider
    {
        /// <summary>
        /// Passes all three arguments to the base unchanged; this type adds no state of its own.
        /// </summary>
        public ExportDataProvider(AppNodeHandler nodeHandler, Project project, BaseCancelableTask task)
            : 
            base(nodeHandler, project, task)            
        {
        }
    }
}
