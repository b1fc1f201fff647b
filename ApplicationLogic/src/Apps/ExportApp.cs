using ApplicationLogic.Licensing;
using ApplicationLogic.Scripting.ScriptTemplates;

namespace ApplicationLogic.Apps
{
    [Serializable]
    public class ExportApp : BaseApp
    {
        /// <summary>
        /// Not for use for others
        /// </summary>
        protected ExportApp() : base()
        {
        }

        public ExportApp(string name, byte[] bytesLarge, byte[] bytesSmall, string description, SourceCodeLanguage language, BaseApp.Categories category, TemplateVendorInfo licenseInfo, Project project) :
            base(name, bytesLarge, bytesSmall, description, language, category, licenseInfo, project)
        {
            // Every export app starts with one script named "Main" in the chosen source language.
            Scripts = new() { new ExportScript("Main", language) };
        }


        /// <summary>
        /// Executes the apps runscript
        /// </summary>
        /// <param name="nodeHandler"></param>
        /// <param name="task"></param>
        public override void Execute(ApplicationLogic.Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task)
        {
            DateTime t1 = DateTime.Now;
            // Timing covers only the script call; building the data provider inside the argument
            // also falls within the window.
            Execute("Script", "Run", new DataProviders.ExportDataProvider(nodeHandler, Project, task));
            DateTime t2 = DateTime.Now;

            // Runtime is stored in seconds, for example 1200 ms gives 1.2.
            Runtime = t2.Subtract(t1).TotalMilliseconds / 1000;
        }

        /// <summary>
        /// Calls a drilldown function of the apps script
        /// </summary>
        /// <param name="nodeHandler"></param>
        /// <param name="task"></param>
        public override Results.FunctionCallResult CallDrilldownFunction(string functionName, List<object> functionParams, Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task, string tablePrefix)
        {
            // The export data provider is used so drilldown functions reach the same API as the
            // run script.
            return CallDrilldownFunction(new DataProviders.ExportDataProvider(nodeHandler, Project, task), functionName, functionParams, tablePrefix);
        }

        /// <summary>
        /// This function calls all script functions to test them. A silent execution with neither calling ui interactions nor actions related to a run instance.
        /// </summary>
        public override void Test(ApplicationLogic.Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task)
        {
            // Only the "Run" entry point is compiled for this app type.
            TestCompileAssembly("Script", "Run", new DataProviders.ExportDataProvider(nodeHandler, Project, task));
        }
    }
}
