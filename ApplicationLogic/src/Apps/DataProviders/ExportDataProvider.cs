/*
 * Defines a serializable BaseDataProvider subclass with no members of its own, so every behavior
 * comes from the base class.
 */
using System;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;


namespace ApplicationLogic.Apps.DataProviders
{
    [Serializable]
    public class ExportDataProvider : BaseDataProvider
    {
        /// <summary>
        /// Forwards the handler, project and task to the base constructor in the same order.
        /// </summary>
        public ExportDataProvider(AppNodeHandler nodeHandler, Project project, BaseCancelableTask task)
            : 
            base(nodeHandler, project, task)            
        {
        }
    }
}
