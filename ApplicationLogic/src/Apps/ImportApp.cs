/*
 * Runs an import app's script functions, each time through a new ImportDataProvider built from the
 * node handler, the app's Project and the task. Execute runs "Run" and records how long it took,
 * PreLoad runs "PreLoad" to get a preview table, and Test compiles both functions without a real
 * run.
 */
using ApplicationLogic.DatabaseWrapper.TableUtility;
using ApplicationLogic.Licensing;
using ApplicationLogic.Scripting.ScriptTemplates;

namespace ApplicationLogic.Apps
{
    [Serializable]
    public class ImportApp : BaseApp
    {
        /// <summary>
        /// Not for use for others
        /// </summary>
        protected ImportApp() : base()
        {
        }

        public ImportApp(string name, byte[] bytesLarge, byte[] bytesSmall, string description, SourceCodeLanguage language, BaseApp.Categories category, TemplateVendorInfo licenseInfo, Project project) :
            base(name, bytesLarge, bytesSmall, description, language, category, licenseInfo, project)
        {
            // A new import app starts with one script, named "Main", in the chosen language.
            Scripts = new() { new ImportScript("Main", language) };
        }

        /// <summary>
        /// Executes the apps runscript
        /// </summary>
        /// <param name="nodeHandler"></param>
        /// <param name="task"></param>
        public override void Execute(ApplicationLogic.Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task)
        {
            DateTime t1 = DateTime.Now;
            Execute("Script", "Run", new DataProviders.ImportDataProvider(nodeHandler, Project, task));
            DateTime t2 = DateTime.Now;

            // Runtime is stored in seconds: a run from 10:00:00.000 to 10:00:02.500 takes 2500 ms,
            // and 2500 / 1000 gives 2.5.
            Runtime = t2.Subtract(t1).TotalMilliseconds / 1000;
        }

        public override Results.FunctionCallResult CallDrilldownFunction(string functionName, List<object> functionParams, Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task, string tablePrefix)
        {
            return CallDrilldownFunction(new DataProviders.ImportDataProvider(nodeHandler, Project, task), functionName, functionParams, tablePrefix);
        }

        public PreviewTable? PreLoad(ApplicationLogic.Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task)
        {
            // The `as` cast yields null when the script returns null or anything other than a
            // PreviewTable, so callers must handle a null preview.
            return Execute("Script", "PreLoad", new DataProviders.ImportDataProvider(nodeHandler, Project, task)) as PreviewTable;
        }

        /// <summary>
        /// This function calls all script functions to test them. A silent execution with neither calling ui interactions nor actions related to a run instance.
        /// </summary>
        public override void Test(ApplicationLogic.Tree.AppNodeHandler nodeHandler, Tasks.BaseCancelableTask task)
        {
            // Each function gets its own provider instance. PreLoad is tested as well as Run
            // because PreLoad is called on its own and not through Execute.
            TestCompileAssembly("Script", "Run", new DataProviders.ImportDataProvider(nodeHandler, Project, task));
            TestCompileAssembly("Script", "PreLoad", new DataProviders.ImportDataProvider(nodeHandler, Project, task));
        }
    }
}
