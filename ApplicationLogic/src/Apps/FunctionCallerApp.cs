using ApplicationLogic.Licensing;
using ApplicationLogic.Scripting.ScriptTemplates;

namespace ApplicationLogic.Apps
{
    [Serializable]
    public class FunctionCallerApp : BaseApp
    {
        /// <summary>
        /// Not for use for others
        /// </summary>
        protected FunctionCallerApp() : base()
        {
        }

        public FunctionCallerApp(string name, byte[] bytesLarge, byte[] bytesSmall, string description, SourceCodeLanguage language, BaseApp.Categories category, TemplateVendorInfo licenseInfo, Project project) :
            base(name, bytesLarge, bytesSmall, description, language, category, licenseInfo, project)
        {
            // Every function caller app starts with one script named "Main" in the chosen source
            // language.
            Scripts = new() { new FunctionCallerScript("Main", language) };
        }

        /// <summary>
        /// Executes the apps runscript
        /// </summary>
        /// <param name="nodeHandler"></param>
        /// <param name="task"></param>
        public override void Execute(ApplicationLogic.Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task)
        {
            DateTime t1 = DateTime.Now;
            Execute("Script", "Run", new DataProviders.FunctionCallerDataProvider(nodeHandler, Project, task));
            DateTime t2 = DateTime.Now;

            // Runtime is stored in seconds, for example 750 ms gives 0.75.
            Runtime = t2.Subtract(t1).TotalMilliseconds / 1000;
        }


        /// <summary>
        /// Forwards to the base overload with a function caller data provider built for this node
        /// and task.
        /// </summary>
        public override Results.FunctionCallResult CallDrilldownFunction(string functionName, List<object> functionParams, Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task, string tablePrefix)
        {
            return CallDrilldownFunction(new DataProviders.FunctionCallerDataProvider(nodeHandler, Project, task), functionName, functionParams, tablePrefix);
        }

        /// <summary>
        /// This function calls all script functions to test them. A silent execution with neither calling ui interactions nor actions related to a run instance.
        /// </summary>
        public override void Test(ApplicationLogic.Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task)
        {
            // Only "Run" is compiled; function caller apps expose no further entry points here.
            TestCompileAssembly("Script", "Run", new DataProviders.FunctionCallerDataProvider(nodeHandler, Project, task));
        }
    }
}
