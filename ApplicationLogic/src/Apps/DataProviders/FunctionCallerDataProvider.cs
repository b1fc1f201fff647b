/*
 * Declares a serializable BaseDataProvider subclass that adds no members, so every call resolves
 * to behavior defined in the base class.
 */
using System;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;

namespace ApplicationLogic.Apps.DataProviders
{
    [Serializable]
    public class FunctionCallerDataProvider : BaseDataProvider
    {
        /// <summary>
        /// Passes all three arguments unchanged to the base constructor and runs no code of its
        /// own.
        /// </summary>
        public FunctionCallerDataProvider(AppNodeHandler nodeHandler, Project project, BaseCancelableTask task)
            : 
            base(nodeHandler, project, task)            
        {
        }
    }
}
