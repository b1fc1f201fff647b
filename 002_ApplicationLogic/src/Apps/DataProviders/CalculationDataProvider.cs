using System;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using ApplicationLogic.Expressions.Conversion;
using ApplicationLogic.Expressions;
using ApplicationLogic.Database;


namespace ApplicationLogic.Apps.DataProviders
{
    /// <summary>
    /// SerializableAttribute is not inherited, so every derived provider must repeat it to be
    /// serializable.
    /// </summary>
    [Serializable]
    public class CalculationDataProvider : BaseDataProvider
    {
        public CalculationDataProvider(AppNodeHandler nodeHandler, Project project, BaseCancelableTask task)
            : 
            base(nodeHandler, project, task)            
        {
        }
    }
}
