/*
 * Each instance creates its own temp root and a real Application. The constructor runs
 * InitApplication with every configured folder placed under that root and no licence file, and it
 * asserts the start-up stops with NoLicenseException. The other helpers rely on the Application
 * left in that state: projects are created against it, apps are built by reflection and attached
 * as registered nodes, and tasks are run by blocking on their end events. Dispose removes the
 * whole root.
 */
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.Exceptions;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using NLog.Config;
using NLog.Targets;
using NordaRa.Handlers;
using NordaRa.Settings;
using Xunit;

namespace OpenAnalyzerX.Tests.ApplicationLogic;

/// <summary>
/// Shared helpers: an Application in the state after InitApplication stopped at the missing
/// program licence (all folders in a temp root), projects and app nodes built through the API,
/// and a synchronous run of a task.
/// </summary>
public sealed class TestProjectBuilder : IDisposable
{
    /// <summary>
    /// Every instance gets a new directory with the "oax-core-" prefix, so parallel test classes
    /// never share files.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("oax-core-").FullName;
    public Application Application { get; }

    public TestProjectBuilder()
    {
        // Logging is set up before InitApplication so the start-up has a configuration to log
        // into.
        EnsureLogging();
        // Only the app folder is created here; the data paths are simply handed to InitApplication
        // through the settings.
        string appDir = Directory.CreateDirectory(Path.Combine(Root, "app")).FullName;
        string data = Path.Combine(Root, "data");
        var settings = new SystemSettings
        {
            UserDir = Path.Combine(data, "user"),
            DefaultDataDir = Path.Combine(data, "db"),
            CustomDatabaseRootDir = Path.Combine(data, "customdb"),
            ApplicationLicenseDir = Path.Combine(data, "lic", "app"),
            TemplateLicenseDir = Path.Combine(data, "lic", "tmpl"),
            VendorCertificatesDir = Path.Combine(data, "lic", "cert"),
            VendorLicenseDir = Path.Combine(data, "lic", "vendor"),
            TemplateDir = Path.Combine(data, "apps"),
            TemplateDownloadDir = Path.Combine(data, "appsdl"),
            TestDataDir = Path.Combine(data, "testdata"),
            ResourceTemplatesDir = Path.Combine(data, "restmpl"),
            ProgramTemplateDir = Path.Combine(data, "progtmpl"),
            ApplicationTempDir = Path.Combine(data, "tmp"),
            ApplicationVersionFlagDir = Path.Combine(data, "ver"),
            ApplicationBuildDir = Path.Combine(data, "build"),
            ApplicationDownloadDir = Path.Combine(data, "dl"),
            InitialProjectRootDir = Path.Combine(data, "projects"),
            BackupDir = Path.Combine(data, "backup"),
            McpInstanceDir = Path.Combine(data, "mcp"),
            AppDocsDir = Path.Combine(data, "docs"),
            ConceptDocsDir = Path.Combine(data, "concepts"),
        };

        Application = new Application();
        // No .oaalx exists: the start-up stops at the licence, after settings, folders and pools.
        Assert.Throws<NoLicenseException>(() => Application.InitApplication(appDir, Path.Combine(appDir, "SystemConfig.xml"), settings, new UserSettings(), new LanguageHandler()));
    }

    private static void EnsureLogging()
    {
        // NLog's configuration is process-wide; the rule named "OA" marks that this method has
        // already run, so the configuration is set only once across all tests.
        if (NLog.LogManager.Configuration?.FindRuleByName("OA") != null)
        {
            return;
        }
        var config = new LoggingConfiguration();
        // All loggers at Info and above write to a NullTarget, which discards the output.
        var rule = new LoggingRule("*", NLog.LogLevel.Info, new NullTarget("null")) { RuleName = "OA" };
        config.LoggingRules.Add(rule);
        NLog.LogManager.Configuration = config;
    }

    public Project NewProject() => new Project(Application);

    /// <summary>
    /// Writes into Root, replacing any file with the same name, and returns the full path for the
    /// reader under test.
    /// </summary>
    public string WriteFile(string name, string content)
    {
        string path = Path.Combine(Root, name);
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>
    /// A C# (or VB) app of the given kind with one script holding the source.
    /// </summary>
    public static T CreateApp<T>(Project project, string name, string source, SourceCodeLanguage language = SourceCodeLanguage.CSharp, params BaseParameterSignature[] parameters) where T : BaseApp
    {
        // T needs a public constructor that matches these eight arguments in this order; otherwise
        // Activator throws a MissingMethodException.
        var app = (T)Activator.CreateInstance(typeof(T), name, null, null, name, language, BaseApp.Categories.Other, null, project);
        // The new app is expected to start with at least one script; the first script receives the
        // source.
        app.Scripts[0].SourceCode = source;
        foreach (BaseParameterSignature parameter in parameters)
        {
            // Raises a limit of 0 to 1 and leaves higher limits unchanged, so a parameter can
            // always take at least one assignment.
            parameter.MaxAssignments = Math.Max(parameter.MaxAssignments, 1);
            app.ParameterSignatures.Add(parameter);
        }
        return app;
    }

    /// <summary>
    /// Adds an app node built from the template under parent and registers it.
    /// </summary>
    public static AppNodeHandler AddApp(Project project, BaseNodeHandler parent, BaseApp template)
    {
        // SwitchApp templates need the SwitchNodeHandler subtype; every other app gets a plain
        // AppNodeHandler.
        AppNodeHandler node = template is SwitchApp ? new SwitchNodeHandler(template, project) : new AppNodeHandler(template, project);
        // The app is rebuilt against the project first, then attached under its parent, and is
        // registered only after it is in the tree.
        node.App.RebuildAfterLoad(project);
        parent.AddChild(node);
        node.RegisterNode();
        return node;
    }

    /// <summary>
    /// Starts the task and waits until it reports finished, failed or cancelled.
    /// </summary>
    public static Exception Run(BaseTask task)
    {
        using var done = new ManualResetEventSlim();
        Exception failure = null;
        // Any of the three end events releases the wait. Only the failed event records an
        // exception, so null means the task finished or was cancelled.
        task.TaskFinishedEvent += (_, _) => done.Set();
        task.TaskFailedEvent += (_, e) => { failure = e.Exception; done.Set(); };
        if (task is BaseCancelableTask cancelable)
        {
            cancelable.TaskCanceledEvent += (_, _) => done.Set();
        }
        task.StartTask();
        // Waits up to 120 seconds; a task that never ends fails the test here instead of hanging
        // it.
        Assert.True(done.Wait(TimeSpan.FromSeconds(120)), "task did not end");
        Thread.Sleep(50);
        return failure;
    }

    public void Dispose()
    {
        try
        {
            // The process's current directory is moved out of Root first, because a directory in
            // use as the current directory cannot be deleted on Windows.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(Root, true);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
