using ApplicationLogic.Licensing;
using ApplicationLogic.Scripting.ScriptTemplates;

namespace ApplicationLogic.Apps
{
    [Serializable]
    public class SwitchApp : BaseApp
    {
        /// <summary>
        /// Not for use for others
        /// </summary>
        protected SwitchApp() : base()
        {
        }

        public SwitchApp(string name, byte[] bytesLarge, byte[] bytesSmall, string description, SourceCodeLanguage language, BaseApp.Categories category, TemplateVendorInfo licenseInfo, Project project) :
            base(name, bytesLarge, bytesSmall, description, language, category, licenseInfo, project)
        {
            // Every switch app starts with one script named "Main" in the chosen source language.
            Scripts = new() { new SwitchScript("Main", language) };
        }

        /// <summary>
        /// Executes the apps runscript
        /// </summary>
        /// <param name="nodeHandler"></param>
        /// <param name="task"></param>
        public override void Execute(ApplicationLogic.Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task)
        {
            DateTime t1 = DateTime.Now;
            // Run executes first, then Evaluate, each with its own provider; Evaluate's result is
            // discarded here and only counted in the runtime.
            Execute("Script", "Run", new DataProviders.CalculationDataProvider(nodeHandler, Project, task));
            Execute("Script", "Evaluate", new DataProviders.CalculationDataProvider(nodeHandler, Project, task));
            DateTime t2 = DateTime.Now;

            // Runtime is stored in seconds and covers both Run and Evaluate.
            Runtime = (t2.Subtract(t1).TotalMilliseconds / 1000);
        }

        /// <summary>
        /// Executes the apps evaluate script and returns its boolean result.
        /// </summary>
        public bool Evaluate(ApplicationLogic.Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task)
        {
            // Evaluate is executed again here without updating Runtime.
            object result = Execute("Script", "Evaluate", new DataProviders.CalculationDataProvider(nodeHandler, Project, task));

            // Unboxes directly, so a non-bool or null script result throws InvalidCastException or
            // NullReferenceException.
            return (bool)result;
        }

        public override Results.FunctionCallResult CallDrilldownFunction(string functionName, List<object> functionParams, Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task, string tablePrefix)
        {
            return CallDrilldownFunction(new DataProviders.CalculationDataProvider(nodeHandler, Project, task), functionName, functionParams, tablePrefix);
        }

        /// <summary>
        /// This function calls all script functions to test them. A silent execution with neither calling ui interactions nor actions related to a run instance.
        /// </summary>
        public override void Test(ApplicationLogic.Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task)
        {
            TestCompileAssembly("Script", "Run", new DataProviders.CalculationDataProvider(nodeHandler, Project, task));
            // Both entry points are compiled because Execute and Evaluate depend on each.
            TestCompileAssembly("Script", "Evaluate", new DataProviders.CalculationDataProvider(nodeHandler, Project, task));
        }
    }
}
