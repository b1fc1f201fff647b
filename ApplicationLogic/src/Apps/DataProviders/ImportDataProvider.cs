/*
 * Defines a serializable BaseDataProvider subclass with no members of its own, so all its behavior
 * comes from the base class.
 */
using System;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;

namespace ApplicationLogic.Apps.DataProviders
{
    [Serializable]
    public class ImportDataProvider : BaseDataProvider
    {
        /// <summary>
        /// Forwards the handler, project and task unchanged to the base constructor.
        /// </summary>
        public ImportDataProvider(AppNodeHandler nodeHandler, Project project, BaseCancelableTask task)
            : 
            base(nodeHandler, project, task)            
        {
        }
    }
}
