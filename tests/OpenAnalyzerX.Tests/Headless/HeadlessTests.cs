/*
 * Tests the headless command-line program. Program.Run is called only for the help text and for a
 * start without a program licence, which ends with exit code 1; the other commands go straight to
 * CommandRunner.Run with the builder's application and arguments parsed by HeadlessArguments. The
 * program's console output is captured in a StringWriter for the whole test, and the previous
 * writer is restored in Dispose. Most tests start from SaveCsvProject, a saved project of import,
 * filter and export steps whose only project parameter is the import file.
 */
using System.Text.Json;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.Helper;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;
using HeadlessFramework;
using lanvaRix.Engine;
using NordaRa.Handlers;
using OpenAnalyzerX.Tests.ApplicationLogic;
using Xunit;
using static OpenAnalyzerX.Tests.ApplicationLogic.TestProjectBuilder;

namespace OpenAnalyzerX.Tests.Headless;

/// <summary>
/// The headless program openAnalyzerXCL: its start (which stops at the missing program licence here) and, behind
/// that gate, its commands on projects the tests build and save.
/// </summary>
public sealed class HeadlessTests : IDisposable
{
    /// <summary>
    /// Owns the test folder (Root), the Application and the project helpers; it is disposed last.
    /// </summary>
    private readonly TestProjectBuilder _b = new TestProjectBuilder();
    private readonly StringWriter _out = new StringWriter();
    private readonly TextWriter _console = Console.Out;

    public HeadlessTests()
    {
        // Console.Out is process-wide; it points at _out so Output can be searched for what the
        // program printed, and Dispose sets it back before disposing the builder.
        Console.SetOut(_out);
    }

    public void Dispose()
    {
        Console.SetOut(_console);
        _b.Dispose();
    }

    private static LanguageHandler.C_AllText Texts => Application.LanguageHandler.AllText;

    private string Output => _out.ToString();

    /// <summary>
    /// A message as the program prints it (one line).
    /// </summary>
    private static string Line(string message) => ConsolePrintHelper.GetConsoleReadyMessageLine(message, true);

    /// <summary>
    /// Shared namespaces put in front of every script source; inside the verbatim strings a doubled
    /// quote stands for one quote.
    /// </summary>
    private const string Usings = @"using System; using System.Collections.Generic; using System.Globalization; using System.Text;
using ApplicationLogic; using ApplicationLogic.Apps.DataProviders; using ApplicationLogic.DataObjects; using ApplicationLogic.DataObjects.ChartData;
using ApplicationLogic.DatabaseWrapper; using ApplicationLogic.DatabaseWrapper.TableOperations.Filters; using ApplicationLogic.DatabaseWrapper.TableUtility; using ApplicationLogic.IOWrapper.Reader; using ApplicationLogic.IOWrapper.Writer;
";

    // A table of two rows and a chart over it (labels Name, values Amount).
    private const string ChartSource = Usings + @"public partial class Script {
  public void Run(CalculationDataProvider poHost) {
    Table table = poHost.Database.CreateTable(""cht_"" + Guid.NewGuid().ToString(""N""));
    var inserter = table.GetDynamicInserter(true, CultureInfo.InvariantCulture);
    inserter.SetHeaders(new List<string> { ""Name"", ""Amount"" });
    inserter.InsertRecord(new List<string> { ""A"", ""5"" });
    inserter.InsertRecord(new List<string> { ""B"", ""20"" });
    inserter.FinishInserting();
    poHost.ExecutingApp.CreateResult(""Table"", new TableReferenceDataObject(table.GetName()), null);
    var chart = new ChartDataObject(poHost.Project, new PropertyReference(poHost.NodeHandler.LocalID, ""Table""));
    chart.AddDataSeries(""Amount"", new SingleValueColumnDataSeries(""Amount"", ""Amount"", ""Name""));
    poHost.ExecutingApp.CreateResult(""Chart"", chart, null);
  }
}";

    private static TextParameterSignature TextParam(string name) => new TextParameterSignature(name, 1) { MaxAssignments = 1 };

    /// <summary>
    /// Import CSV (project parameter 0: the file, saved pointing at a missing one) → filter Amount > 10 → export CSV
    /// (target out.csv); the filtered table is a project result and a CSV export result. Saved as p.oapx.
    /// </summary>
    private string SaveCsvProject()
    {
        Project project = _b.NewProject();
        AppNodeHandler import = AddApp(project, project.RootNode, CreateApp<ImportApp>(project, "Import", CoreJobTests.ImportSource, parameters: TextParam("file")));
        AppNodeHandler filter = AddApp(project, import, CreateApp<CalculationApp>(project, "Filter", CoreJobTests.FilterSource, parameters: new TableReferenceParameterSignature("table", 1)));
        AppNodeHandler export = AddApp(project, filter, CreateApp<ExportApp>(project, "Export", CoreJobTests.ExportSource, parameters: new BaseParameterSignature[] { new TableReferenceParameterSignature("table", 1), TextParam("target") }));
        ((TextParameterSignature)import.App.GetParameterSignature("file")).AssignFromString(Path.Combine(_b.Root, "missing.csv"), project);
        // The filter reads the import's Table result and the export reads the filter's Filtered
        // result; the import file points at missing.csv, so the project only finds input when
        // -par0 supplies one.
        filter.App.GetParameterSignature("table").AssignPropertyReference(import.LocalID, "Table", project);
        export.App.GetParameterSignature("table").AssignPropertyReference(filter.LocalID, "Filtered", project);
        ((TextParameterSignature)export.App.GetParameterSignature("target")).AssignFromString(Path.Combine(_b.Root, "out.csv"), project);

        // This makes the import's file parameter number 0, addressed on the command line as -par0
        // and listed as "-par0: Import/file [Text]".
        project.AddProjectParameter(new ParameterReference(import.LocalID, "file"));
        var filtered = new PropertyReference(filter.LocalID, "Filtered");
        project.ProjectResults.Add(filtered);
        // The custom name gives filtered.csv in the project's folder, the file the Execute test
        // looks for.
        project.ExportResults.Add(new ProjectResultExportSetupTable { ResultReference = filtered, Type = ProjectResultExportSetupTableType.CSV, CustomExportTarget_Name = "filtered" });

        string path = Path.Combine(_b.Root, "p.oapx");
        project.Save(path);
        // The database is closed after saving; the commands open the project again from the
        // returned path.
        project.Database.Close();
        return path;
    }

    /// <summary>
    /// Skips Program.Run and its licence check: the arguments are parsed with the current texts and
    /// run against the builder's application, and the command's exit code is returned.
    /// </summary>
    private int RunBehindGate(params string[] args)
    {
        return CommandRunner.Run(_b.Application, HeadlessArguments.Parse(args, Application.LanguageHandler));
    }

    [Fact]
    public void StartWithoutLicence_EndsNonZeroWithLicenceMessage()
    {
        // the program folder holds the shipped settings and nothing else
        string programDir = Directory.CreateDirectory(Path.Combine(_b.Root, "program")).FullName;
        // Only the shipped settings and logging files are copied, so the start finds no licence.
        File.Copy(Path.Combine(AppContext.BaseDirectory, Program.SystemConfigFileName), Path.Combine(programDir, Program.SystemConfigFileName));
        File.Copy(Path.Combine(AppContext.BaseDirectory, Program.NLogConfigFileName), Path.Combine(programDir, Program.NLogConfigFileName));
        // The global NLog configuration is kept and put back in finally, whatever the start does
        // to it.
        var logging = NLog.LogManager.Configuration;
        try
        {
            Assert.Equal(1, Program.Run(new[] { "EXECUTE", "-p", SaveCsvProject() }, programDir));
        }
        finally
        {
            NLog.LogManager.Configuration = logging;
        }

        Assert.Contains(Line(new LanguageHandler().AllText.Messages.Errors.T_NoProgramLicense), Output);
        // Even a start that ends at the licence leaves data/user created below the program folder.
        Assert.True(Directory.Exists(Path.Combine(programDir, "data", "user")));
        // The project never ran, so its export is missing.
        Assert.False(File.Exists(Path.Combine(_b.Root, "out.csv")));
    }

    [Fact]
    public void Help_PrintsTheCommands()
    {
        // Help exits with 0 without a licence.
        Assert.Equal(0, Program.Run(new[] { "-h" }, _b.Root));

        var labels = new LanguageHandler().AllText.Labels;
        Assert.Contains(labels.T_HeadlessModeHelpExecuteProject, Output);
        Assert.Contains(labels.T_HeadlessModeHelpGetExportCatalog, Output);
        Assert.Contains(labels.T_HeadlessModeHelpListParamFormat, Output);
    }

    [Theory]
    [InlineData(true, 0)]
    [InlineData(false, 1)]
    public void Execute_RunsWithParameterValueAndWritesExports(bool inputExists, int exitCode)
    {
        string project = SaveCsvProject();
        // The filter keeps Amount > 10, so A;5 is dropped and out.csv gets the header and the rows
        // of B and C.
        string csv = _b.WriteFile("in.csv", "Name;Amount\nA;5\nB;20\nC;11\n");

        Assert.Equal(exitCode, RunBehindGate("EXECUTE", "-p", project, "-par0", inputExists ? csv : Path.Combine(_b.Root, "nothere.csv")));

        string[] expected = { "Name;Amount", "B;20", "C;11" };
        if (inputExists)
        {
            Assert.Equal(expected, File.ReadAllLines(Path.Combine(_b.Root, "out.csv")));
            Assert.True(File.Exists(Path.Combine(_b.Root, "filtered.csv")));
            // The run prints the input path it was given.
            Assert.Contains(csv, Output);
        }
        else
        {
            // A missing input is named in the output, and neither export file is written.
            Assert.Contains("nothere.csv", Output);
            Assert.False(File.Exists(Path.Combine(_b.Root, "out.csv")));
            Assert.False(File.Exists(Path.Combine(_b.Root, "filtered.csv")));
        }
    }

    [Theory]
    [InlineData("PARAMETERS", "-par0: Import/file [Text]")]
    [InlineData("RESULTS", "Filter/Filtered")]
    public void ListingCommands_PrintTheirLists(string command, string expected)
    {
        // PARAMETERS prints each project parameter with its -par index, node, name and type plus
        // the saved value (missing.csv); RESULTS prints node/result and each export with its name
        // and type, here "filtered [CSV]".
        Assert.Equal(0, RunBehindGate(command, "-p", SaveCsvProject()));

        Assert.Contains(expected, Output);
        Assert.Contains(command == "PARAMETERS" ? "missing.csv" : "filtered [CSV]", Output);
    }

    [Fact]
    public void ExportCatalog_WritesTheJsonCatalogue()
    {
        string project = SaveCsvProject();

        Assert.Equal(0, RunBehindGate("EXPORT-CATALOG", "-p", project));

        using JsonDocument catalog = JsonDocument.Parse(File.ReadAllText(Path.Combine(_b.Root, "p_ExportCatalog.json")));
        // The catalogue is written beside the project as p_ExportCatalog.json and counts the
        // single CSV export.
        Assert.Equal(1, catalog.RootElement.GetProperty("NumberOfExports").GetInt32());
    }

    [Fact]
    public void Execute_ChartContainerFileExportIsWrittenAndPngSkipped()
    {
        Project project = _b.NewProject();
        AppNodeHandler node = AddApp(project, project.RootNode, CreateApp<CalculationApp>(project, "Charts", ChartSource));
        var chart = new PropertyReference(node.LocalID, "Chart");
        // The container-file export has no custom name and is expected as Chart.hcxd in the
        // project folder; the PNG export is skipped with a message, and picture.png is never
        // created.
        project.ExportResults.Add(new ProjectResultExportSetupChart { ResultReference = chart, Type = ProjectResultExportSetupChartType.ContainerFile });
        project.ExportResults.Add(new ProjectResultExportSetupChart { ResultReference = chart, Type = ProjectResultExportSetupChartType.PNG, CustomExportTarget_Name = "picture" });
        string path = Path.Combine(_b.Root, "c.oapx");
        project.Save(path);
        project.Database.Close();

        Assert.Equal(0, RunBehindGate("EXECUTE", "-p", path));

        ChartContainerFile container = new ChartEngine().LoadContainerFile(Path.Combine(_b.Root, "Chart.hcxd"));
        // The argument series holds the Name labels A and B; the Amount values come back as the
        // decimals 5 and 20.
        Assert.Equal(new object[] { "A", "B" }, container.Data.GetSeries(ChartContainerFileExporter.ArgumentSeriesName).ValuesAsObjects);
        Assert.Equal(new object[] { 5m, 20m }, container.Data.GetSeries("Amount").ValuesAsObjects);
        // The template holds one series, bound to Amount.
        Assert.Equal("Amount", Assert.Single(container.Template.Series).DataSeriesName);
        Assert.Contains(Line(string.Format(Texts.Labels.T2_HeadlessModeExportResultPNGChartSkipped, 2, Path.Combine(_b.Root, "picture.png"))), Output);
        Assert.False(File.Exists(Path.Combine(_b.Root, "picture.png")));
    }

    [Theory]
    [InlineData("-par1", "x", "WrongNumParams")]
    [InlineData("-cu", "ja-JP", "ProjectCultureNameWhitelist")]
    [InlineData("-par0fr", "yyyy-MM-dd", "FormatStringNoDateTimeParam")]
    public void WrongArguments_GiveTheirMessage(string option, string value, string message)
    {
        string project = SaveCsvProject();

        // Each wrong option ends the run with exit code 1 before anything is exported.
        Assert.Equal(1, RunBehindGate("EXECUTE", "-p", project, option, value));

        var errors = Texts.Messages.Errors;
        // -par1 names a second parameter where the project has only one; ja-JP is not on the
        // culture whitelist; -par0fr gives a date format to the text parameter 0, so the message
        // carries 0 and the format.
        string expected = message switch
        {
            "WrongNumParams" => errors.T_HeadlessModeWrongNumParams,
            "ProjectCultureNameWhitelist" => string.Format(errors.T1_HeadlessModeProjectCultureNameWhitelist, value),
            _ => string.Format(errors.T2_HeadlessModeFormatStringNoDateTimeParam, 0, value)
        };
        Assert.Contains(Line(expected), Output);
        Assert.False(File.Exists(Path.Combine(_b.Root, "out.csv")));
    }
}
