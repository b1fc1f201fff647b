using ApplicationLogic.Licensing;
using ApplicationLogic.Scripting.ScriptTemplates;

namespace ApplicationLogic.Apps
{
    [Serializable]
    public class CalculationApp : BaseApp
    {
        /// <summary>
        /// Not for use for others
        /// </summary>
        protected CalculationApp() : base()
        {
        }

        public CalculationApp(string name, byte[] bytesLarge, byte[] bytesSmall, string description, SourceCodeLanguage language, BaseApp.Categories category, TemplateVendorInfo licenseInfo, Project project) :
            base(name, bytesLarge, bytesSmall, description, language, category, licenseInfo, project)
        {
            // Every calculation app starts with one script named "Main" in the chosen source
            // language.
            Scripts = new() { new CalculationScript("Main", language) };
        }

        /// <summary>
        /// Executes the apps runscript
        /// </summary>
        /// <param name="nodeHandler"></param>
        /// <param name="task"></param>
        public override void Execute(ApplicationLogic.Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task)
        {
            // DateTime.Now is wall-clock time, so a clock change during the run distorts the
            // measured runtime.
            DateTime t1 = DateTime.Now;
            Execute("Script", "Run", new DataProviders.CalculationDataProvider(nodeHandler, Project, task));
            DateTime t2 = DateTime.Now;

            // Runtime is stored in seconds, for example 2500 ms gives 2.5.
            Runtime = t2.Subtract(t1).TotalMilliseconds / 1000;
        }

        /// <summary>
        /// Calls a drilldown function of the apps script
        /// </summary>
        /// <param name="nodeHandler"></param>
        /// <param name="task"></param>
        public override Results.FunctionCallResult CallDrilldownFunction(string functionName, List<object> functionParams, Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task, string tablePrefix)
        {
            // A fresh data provider is built for each call, so drilldown functions see the same
            // node, project and task as a normal run.
            return CallDrilldownFunction(new DataProviders.CalculationDataProvider(nodeHandler, Project, task), functionName, functionParams, tablePrefix);
        }

        /// <summary>
        /// This function calls all script functions to test them. A silent execution with neither calling ui interactions nor actions related to a run instance.
        /// </summary>
        public override void Test(ApplicationLogic.Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task)
        {
            // Only "Run" is compiled and checked here; this app type has no other entry point.
            TestCompileAssembly("Script", "Run", new DataProviders.CalculationDataProvider(nodeHandler, Project, task));
        }
    }
}
