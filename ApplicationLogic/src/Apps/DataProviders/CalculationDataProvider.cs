/*
 * Declares a serializable BaseDataProvider subclass with no fields or methods of its own, so all
 * its behavior comes from the base class.
 */
using System;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;


namespace ApplicationLogic.Apps.DataProviders
{
    [Serializable]
    public class CalculationDataProvider : BaseDataProvider
    {
        /// <summary>
        /// Passes all three arguments unchanged to the base constructor and does nothing more.
        /// </summary>
        public CalculationDataProvider(AppNodeHandler nodeHandler, Project project, BaseCancelableTask task)
            : 
            base(nodeHandler, project, task)            
        {
        }
    }
}
