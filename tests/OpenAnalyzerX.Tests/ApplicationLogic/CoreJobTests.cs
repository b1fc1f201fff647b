/*
 * Runs the application core end to end on projects from TestProjectBuilder. Apps are created from
 * C# or VB script source, placed in the project's node tree and wired together by parameter
 * assignments. They are executed by branch or single-node tasks through Run, whose returned
 * exception stays null even when an app fails, because app failures are kept as the app's results.
 * The three script constants form an import→filter→export chain over CSV files, each reading the
 * table of the app above it through a property reference. Other tests cover switches, frozen apps,
 * reference cycles, test and search tasks, parameter parsing and validation, licence binding,
 * column statistics and saved session settings.
 */
using System.Globalization;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ChartData;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.DataObjects;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.Exceptions;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using Xunit;
using static OpenAnalyzerX.Tests.ApplicationLogic.TestProjectBuilder;

namespace OpenAnalyzerX.Tests.ApplicationLogic;

public class CoreJobTests : IDisposable
{
    /// <summary>
    /// Each test gets a new builder, and Dispose releases it after the test.
    /// </summary>
    private readonly TestProjectBuilder _b = new TestProjectBuilder();

    public void Dispose() => _b.Dispose();

    /// <summary>
    /// Every script source starts with these usings and declares a partial class Script. Its Run
    /// method takes the data provider type of the app kind: ImportDataProvider,
    /// CalculationDataProvider or ExportDataProvider.
    /// </summary>
    internal const string Usings = @"using System; using System.Collections.Generic; using System.Globalization; using System.Text;
using ApplicationLogic.Apps.DataProviders; using ApplicationLogic.DataObjects; using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DatabaseWrapper.TableOperations.Filters; using ApplicationLogic.DatabaseWrapper.TableUtility; using ApplicationLogic.IOWrapper.Reader; using ApplicationLogic.IOWrapper.Writer;
";

    // Reads the CSV named by parameter "file" into a new table, result "Table".
    internal const string ImportSource = Usings + @"public partial class Script {
  public void Run(ImportDataProvider poHost) {
    string file = poHost.GetParameterData(""file"").Value.ToString();
    Table table = poHost.Database.CreateTable(""imp_"" + Guid.NewGuid().ToString(""N""));
    using (var reader = new CSVReader(file, ';', Encoding.UTF8, true, CultureInfo.InvariantCulture)) {
      var inserter = table.GetDynamicInserter(true, CultureInfo.InvariantCulture);
      inserter.SetHeaders(reader.GetColumnHeaders());
      List<string> record;
      while ((record = reader.ReadNextRecordString()) != null) { inserter.InsertRecord(record); }
      inserter.FinishInserting();
    }
    poHost.ExecutingApp.CreateResult(""Table"", new TableReferenceDataObject(table.GetName()), null);
  }
  public PreviewTable PreLoad(ImportDataProvider poHost) { return null; }
}";

    // Keeps the rows whose column "Amount" is greater than 10.
    internal const string FilterSource = Usings + @"public partial class Script {
  public void Run(CalculationDataProvider poHost) {
    var input = (TableReferenceDataObject)poHost.GetParameterData(""table"");
    Table table = poHost.Database.GetTable(input.TableName);
    Table filtered = new FilterByFunction(table, new[] { ""Amount"" }, row => Convert.ToDecimal(row[0]) > 10m).ToTable(""flt_"" + Guid.NewGuid().ToString(""N""));
    poHost.ExecutingApp.CreateResult(""Filtered"", new TableReferenceDataObject(filtered.GetName()), null);
  }
}";

    // Writes the table of parameter "table" to the CSV named by parameter "target".
    internal const string ExportSource = Usings + @"public partial class Script {
  public void Run(ExportDataProvider poHost) {
    var input = (TableReferenceDataObject)poHost.GetParameterData(""table"");
    Table table = poHost.Database.GetTable(input.TableName);
    string target = poHost.GetParameterData(""target"").Value.ToString();
    var names = table.GetColumnNames();
    var connector = table.GetColumnConnector(names);
    connector.StartReading();
    using (var writer = new CSVWriter(target, "";"", new UTF8Encoding(false), CultureInfo.InvariantCulture)) {
      writer.WriteHeader(names);
      for (int i = 0; i < table.GetRowCount(); i++) { writer.WriteRecord(connector.GetRowAt(i)); }
    }
    connector.FinishReading();
  }
}";

    /// <summary>
    /// Wraps a statement body into the Run method of a calculation script, so the tests only give
    /// the lines that differ.
    /// </summary>
    private static string CalcSource(string body) => Usings + "public partial class Script {\n  public void Run(CalculationDataProvider poHost) {\n" + body + "\n  }\n}";

    /// <summary>
    /// The switch's Evaluate returns the given constant and its Run does nothing, so only the
    /// switch decision varies between tests.
    /// </summary>
    private static string SwitchSource(bool result) => Usings + "public partial class Script {\n  public void Run(CalculationDataProvider poHost) { }\n  public bool Evaluate(CalculationDataProvider poHost) { return " + (result ? "true" : "false") + "; }\n}";

    /// <summary>
    /// Each text parameter accepts a single assignment, which AssignFromStringList relies on later
    /// when it refuses a list of two.
    /// </summary>
    private static TextParameterSignature TextParam(string name) => new TextParameterSignature(name, 1) { MaxAssignments = 1 };

    /// <summary>
    /// Builds root → Import → Filter → Export, each a child of the previous one, so a branch task
    /// from the root runs them in that order. Filter's "table" points at Import's "Table" result
    /// and Export's at Filter's "Filtered" result. A test can swap the filter script through
    /// filterSource.
    /// </summary>
    private (Project project, AppNodeHandler import, AppNodeHandler filter, AppNodeHandler export, string target) BuildCsvBranch(string csvPath, string filterSource = FilterSource)
    {
        Project project = _b.NewProject();
        AppNodeHandler import = AddApp(project, project.RootNode, CreateApp<ImportApp>(project, "Import", ImportSource, SourceCodeLanguage.CSharp, TextParam("file")));
        AppNodeHandler filter = AddApp(project, import, CreateApp<CalculationApp>(project, "Filter", filterSource, SourceCodeLanguage.CSharp, new TableReferenceParameterSignature("table", 1)));
        AppNodeHandler export = AddApp(project, filter, CreateApp<ExportApp>(project, "Export", ExportSource, SourceCodeLanguage.CSharp, new TableReferenceParameterSignature("table", 1), TextParam("target")));

        // The target file does not exist until Export runs, which the missing-input test relies
        // on.
        string target = Path.Combine(_b.Root, "out.csv");
        ((TextParameterSignature)import.App.GetParameterSignature("file")).AssignFromString(csvPath, project);
        filter.App.GetParameterSignature("table").AssignPropertyReference(import.LocalID, "Table", project);
        export.App.GetParameterSignature("table").AssignPropertyReference(filter.LocalID, "Filtered", project);
        ((TextParameterSignature)export.App.GetParameterSignature("target")).AssignFromString(target, project);
        return (project, import, filter, export, target);
    }

    [Fact]
    public void BranchImportsFiltersAndExportsCsv()
    {
        // With the filter Amount > 10, row A (5) is dropped and B (20) and C (11) are kept.
        string csv = _b.WriteFile("in.csv", "Name;Amount\nA;5\nB;20\nC;11\n");
        var (project, import, filter, export, target) = BuildCsvBranch(csv);

        Exception failure = Run(project.RootNode.GetBranchExecuteTask());

        Assert.Null(failure);
        Assert.All(new[] { import, filter, export }, n => Assert.Equal(BaseApp.Status.Executed, n.App.ExecutionStatus));
        Assert.IsType<TableReferenceResult>(Assert.Single(filter.App.Results));
        // The export writes the header first, then the kept rows in input order.
        Assert.Equal(new[] { "Name;Amount", "B;20", "C;11" }, File.ReadAllLines(target));
    }

    [Theory]
    [InlineData("new FilterBySchema(table, new ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas.FilterSchema().AddEqualsCondition(\"Amount\", 20))")]
    [InlineData("new FilterByFunctionFreeText(table, null, \"B\", ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.TextFilterSettings.FilterCriteria.Contains, true, false)")]
    public void ScriptFiltersByAnIntValueAndOverAllColumns(string filter)
    {
        string csv = _b.WriteFile("in.csv", "Name;Amount\nA;5\nB;20\nC;11\n");
        // The search text has to match FilterSource exactly, or the source stays unchanged and
        // C;11 would still be exported. Each replacement keeps only B: an equals-20 condition on
        // Amount, or a "B" text search over all columns, whose column list is null.
        string source = FilterSource.Replace("new FilterByFunction(table, new[] { \"Amount\" }, row => Convert.ToDecimal(row[0]) > 10m)", filter);
        var (project, _, _, _, target) = BuildCsvBranch(csv, source);

        Assert.Null(Run(project.RootNode.GetBranchExecuteTask()));
        Assert.Equal(new[] { "Name;Amount", "B;20" }, File.ReadAllLines(target));
    }

    [Fact]
    public void FilterRulesForNumbersAndConditions()
    {
        // Numeric text with a 0x hex prefix counts as a number, but a word made only of hex
        // letters does not.
        var isNumeric = new TextFilterSettings(TextFilterSettings.FilterCriteria.IsNumeric, "").GetFilterFunction();
        Assert.False(isNumeric("Cafe"));        // a word of hex letters is no number
        Assert.True(isNumeric("0x1F"));

        // The condition "<>100" is set as Pattern and checked by CheckCondition before IsMatch
        // compares long values against it.
        var notEqual = new FreeTextFilterSettings { Mode = FreeTextFilterSettings.SearchMode.Condition, Criterion = TextFilterSettings.FilterCriteria.Condition, Pattern = "<>100" };
        notEqual.CheckCondition();
        Assert.False(notEqual.IsMatch(100L));
        Assert.True(notEqual.IsMatch(5L));

        // a mapping read before its column names, with one column without filter: no filter, no match
        var mapping = new ColumnMappingDataObject(null);
        mapping.ColumnLanes.Add(new() { new global::ApplicationLogic.DataObjects.ColumnMappingSettings.ColumnMappingSettings("Name") });
        Assert.False(mapping.CombinedFilterFunction(new object[] { "B" }));
    }

    [Fact]
    public void ChartSeriesWithoutLabelColumnIsLabelledByRow()
    {
        Project project = _b.NewProject();
        // The table has the single column Amount with the rows 5 and 20, so there is no column for
        // labels.
        AppNodeHandler node = AddApp(project, project.RootNode, CreateApp<CalculationApp>(project, "Table", CalcSource(
            "Table table = poHost.Database.CreateTable(\"cht\"); var inserter = table.GetDynamicInserter(true, CultureInfo.InvariantCulture);\n" +
            "inserter.SetHeaders(new List<string> { \"Amount\" }); inserter.InsertRecord(new List<string> { \"5\" }); inserter.InsertRecord(new List<string> { \"20\" }); inserter.FinishInserting();\n" +
            "poHost.ExecutingApp.CreateResult(\"Table\", new TableReferenceDataObject(table.GetName()), null);")));
        Assert.Null(Run(node.GetExecuteTask()));

        // Amount serves as both value column and label name, with at most 10 points. With no label
        // column, each of the two rows still gives a point.
        var points = new SingleValueColumnDataSeries("Amount", "Amount").GetSeriesPoints(project, new PropertyReference(node.LocalID, "Table"), 10);

        Assert.Equal(2, points.Count());
    }

    [Fact]
    public void MissingInputFileFailsTheAppAndStopsTheBranch()
    {
        // missing.csv is never written, so the import script fails when it opens the reader.
        var (project, import, filter, _, target) = BuildCsvBranch(Path.Combine(_b.Root, "missing.csv"));

        // The returned exception is not checked here, because the failure is read from the app's
        // status and results.
        Run(project.RootNode.GetBranchExecuteTask());

        Assert.Equal(BaseApp.Status.Failed, import.App.ExecutionStatus);
        // The exception becomes the failed app's only result, and its message names the missing
        // file.
        var error = Assert.IsType<ExceptionDataObject>(Assert.Single(import.App.Results).DataObject);
        Assert.Contains("missing.csv", error.Exception.Message);
        // Filter stays NotExecuted after its parent fails, and Export never creates the target.
        Assert.Equal(BaseApp.Status.NotExecuted, filter.App.ExecutionStatus);
        Assert.False(File.Exists(target));
    }

    [Fact]
    public void ScriptThatDoesNotCompileFailsWithCompilerMessage()
    {
        Project project = _b.NewProject();
        AppNodeHandler node = AddApp(project, project.RootNode, CreateApp<CalculationApp>(project, "Broken", CalcSource("int x = \"text\";")));

        // The compile error does not fail the task, so Run returns null and the error shows up on
        // the app instead.
        Assert.Null(Run(node.GetExecuteTask()));

        Assert.Equal(BaseApp.Status.Failed, node.App.ExecutionStatus);
        var error = Assert.IsType<ExceptionDataObject>(Assert.Single(node.App.Results).DataObject);
        Assert.Contains("Cannot implicitly convert type 'string' to 'int'", error.Exception.Message);
    }

    [Fact]
    public void VisualBasicAppRunsAndCreatesResult()
    {
        Project project = _b.NewProject();
        // The VB script declares the same partial class Script and Run entry point as the C#
        // scripts, and builds the greeting with &.
        const string vb = "Imports System\nImports ApplicationLogic.Apps.DataProviders\nImports ApplicationLogic.DataObjects\n" +
                          "Public Partial Class Script\n  Public Sub Run(poHost As CalculationDataProvider)\n" +
                          "    poHost.ExecutingApp.CreateResult(\"Greeting\", New TextDataObject(\"Hallo \" & poHost.GetParameterData(\"who\").Value.ToString()), Nothing)\n" +
                          "  End Sub\nEnd Class\n";
        AppNodeHandler node = AddApp(project, project.RootNode, CreateApp<CalculationApp>(project, "VB", vb, SourceCodeLanguage.VB, TextParam("who")));
        ((TextParameterSignature)node.App.GetParameterSignature("who")).AssignFromString("Welt", project);

        Assert.Null(Run(node.GetExecuteTask()));

        Assert.Equal(BaseApp.Status.Executed, node.App.ExecutionStatus);
        // "Hallo " & "Welt" gives the result property "Greeting".
        Assert.Equal("Hallo Welt", node.App.GetProperty("Greeting").Value);
    }

    [Fact]
    public void TrueSwitchRunsItsBranch()
    {
        Project project = _b.NewProject();
        AppNodeHandler sw = AddApp(project, project.RootNode, CreateApp<SwitchApp>(project, "Switch", SwitchSource(true)));
        AppNodeHandler child = AddApp(project, sw, CreateApp<CalculationApp>(project, "Child", CalcSource("poHost.ExecutingApp.CreateResult(\"R\", new TextDataObject(\"x\"), null);")));

        Assert.Null(Run(project.RootNode.GetBranchExecuteTask()));

        Assert.Equal(BaseApp.Status.Executed, sw.App.ExecutionStatus);
        Assert.Equal(BaseApp.Status.Executed, child.App.ExecutionStatus);
    }

    [Fact]
    public void FalseSwitchSkipsOnlyItsBranchAndFinishesOnce()
    {
        Project project = _b.NewProject();
        AppNodeHandler sw = AddApp(project, project.RootNode, CreateApp<SwitchApp>(project, "Switch", SwitchSource(false)));
        AppNodeHandler child = AddApp(project, sw, CreateApp<CalculationApp>(project, "Child", CalcSource("")));
        AppNodeHandler sibling = AddApp(project, project.RootNode, CreateApp<CalculationApp>(project, "Sibling", CalcSource("")));
        ExecuteBranchTask task = project.RootNode.GetBranchExecuteTask();
        var siblingAtFinished = new List<BaseApp.Status>();
        // The task is taken before it runs so that the handler is attached in time. The handler
        // records the sibling's status each time the event fires, and a list with one Executed
        // shows the event fired once, after the sibling ran, although the switch skipped its own
        // child.
        task.TaskFinishedEvent += (_, _) => siblingAtFinished.Add(sibling.App.ExecutionStatus);

        Assert.Null(Run(task));

        Assert.Equal([BaseApp.Status.Executed], siblingAtFinished);
        Assert.Equal(BaseApp.Status.NotExecuted, child.App.ExecutionStatus);
    }

    [Fact]
    public void FrozenAppInsideTheBranchKeepsItsResultsForTheAppsBelow()
    {
        Project project = _b.NewProject();
        // Each run creates a new GUID, so an unchanged Stamp shows the app was not run again.
        string stampSource = CalcSource("poHost.ExecutingApp.CreateResult(\"Stamp\", new TextDataObject(Guid.NewGuid().ToString()), null);");
        AppNodeHandler top = AddApp(project, project.RootNode, CreateApp<CalculationApp>(project, "Top", stampSource));
        AppNodeHandler frozen = AddApp(project, top, CreateApp<CalculationApp>(project, "Frozen", stampSource));
        AppNodeHandler below = AddApp(project, frozen, CreateApp<CalculationApp>(project, "Below",
            CalcSource("poHost.ExecutingApp.CreateResult(\"Copy\", new TextDataObject(poHost.GetParameterData(\"in\").Value.ToString()), null);"), SourceCodeLanguage.CSharp, TextParam("in")));
        // Below copies Frozen's Stamp, so after freezing its Copy shows which Stamp it saw.
        below.App.GetParameterSignature("in").AssignPropertyReference(frozen.LocalID, "Stamp", project);
        Assert.Null(Run(project.RootNode.GetBranchExecuteTask()));
        object stamp = frozen.App.GetProperty("Stamp").Value;

        // FreezeApp is given an empty NonCancelableTask. The second branch run then has to leave
        // Frozen's results in place while Below still executes.
        frozen.FreezeApp(new NonCancelableTask(() => { }));
        Assert.Null(Run(project.RootNode.GetBranchExecuteTask()));

        Assert.Equal(BaseApp.Status.Executed, frozen.App.ExecutionStatus);
        Assert.Equal(stamp, frozen.App.GetProperty("Stamp").Value);
        Assert.Equal(BaseApp.Status.Executed, below.App.ExecutionStatus);
        Assert.Equal(stamp, below.App.GetProperty("Copy").Value);
        top.ClearResults();                 // the run switched child clearing back on
        // Clearing Top also resets Below, which is below the frozen app.
        Assert.Equal(BaseApp.Status.NotExecuted, below.App.ExecutionStatus);

        frozen.UnFreezeApp();               // unfrozen, the app runs again
        Assert.Null(Run(project.RootNode.GetBranchExecuteTask()));
        // After UnFreezeApp the branch run executes Frozen again and creates a new GUID.
        Assert.NotEqual(stamp, frozen.App.GetProperty("Stamp").Value);
    }

    [Fact]
    public void PredecessorSearchEndsAtACycleOfReferences()
    {
        Project project = _b.NewProject();
        // B is a child of A, and each app's "in" references the other's "Out", which is a cycle of
        // references.
        AppNodeHandler a = AddApp(project, project.RootNode, CreateApp<CalculationApp>(project, "A", CalcSource(""), SourceCodeLanguage.CSharp, TextParam("in")));
        AppNodeHandler b = AddApp(project, a, CreateApp<CalculationApp>(project, "B", CalcSource(""), SourceCodeLanguage.CSharp, TextParam("in")));
        a.App.GetParameterSignature("in").AssignPropertyReference(b.LocalID, "Out", project);
        b.App.GetParameterSignature("in").AssignPropertyReference(a.LocalID, "Out", project);

        var dependencies = new List<(int, AppNodeHandler)>();
        // Starting from B's parameter at level 0, the search collects A and then B and stops when
        // the cycle comes back to B.
        b.App.GetParameterSignature("in").FindDependencies(project, in dependencies, 0);

        Assert.Equal(new[] { a, b }, dependencies.Select(d => d.Item2));
    }

    [Fact]
    public void TestCompileAndCodeSearchTasksCoverTheBranch()
    {
        Project project = _b.NewProject();
        // Good contains "findme" in lower case, and Bad contains "FINDME" plus a call to an
        // undefined method, so only Bad fails to compile.
        AppNodeHandler good = AddApp(project, project.RootNode, CreateApp<CalculationApp>(project, "Good", CalcSource("// marker: findme\nint a = 1;")));
        AppNodeHandler bad = AddApp(project, good, CreateApp<CalculationApp>(project, "Bad", CalcSource("undefinedCall(); // FINDME")));

        // The test task compiles the whole branch without executing any app, which is why Good is
        // still NotExecuted at the end.
        TestBranchTask test = project.RootNode.GetBranchTestTask();
        Assert.Null(Run(test));
        // AppNameLocal holds the failing app's LocalID, and the compiler message names the
        // undefined call.
        AppTestResult nok = Assert.Single(test.GetNOKTestResults());
        Assert.Equal(bad.LocalID, nok.AppNameLocal);
        Assert.Contains("undefinedCall", nok.TestException.Message);

        // A plain, case-sensitive search for "findme" matches only Good's lower-case marker, so
        // the count is 1.
        SearchBranchTask caseSensitive = project.RootNode.GetBranchSearchTask("findme", false, true);
        Assert.Null(Run(caseSensitive));
        Assert.Equal(1, caseSensitive.SearchMatchCount);

        // The regex "find[m]e" matches case-insensitively, so it hits both "findme" and "FINDME":
        // a count of 2.
        SearchBranchTask regex = project.RootNode.GetBranchSearchTask("find[m]e", true, false);
        Assert.Null(Run(regex));
        Assert.Equal(2, regex.SearchMatchCount);
        Assert.Equal(BaseApp.Status.NotExecuted, good.App.ExecutionStatus);
    }

    [Fact]
    public void ParametersAreAssignedFromStrings()
    {
        Project project = _b.NewProject();
        var text = TextParam("t");
        // Each signature gets its own second constructor argument. The list parameter allows three
        // assignments, and the number parameter accepts decimals.
        var number = new NumberParameterSignature("n", 2) { MaxAssignments = 1, AllowDecimal = true };
        var date = new DateParameterSignature("d", 3) { MaxAssignments = 1 };
        var list = new TextParameterSignature("l", 4) { MaxAssignments = 3 };
        var password = new PasswordParameterSignature("p", 5) { MaxAssignments = 1 };
        AppNodeHandler node = AddApp(project, project.RootNode, CreateApp<CalculationApp>(project, "P", CalcSource(""), SourceCodeLanguage.CSharp, text, number, date, list, password));
        BaseApp app = node.App;

        ((IAssignableFromString)app.GetParameterSignature("t")).AssignFromString("abc", project);
        ((IAssignableFromString)app.GetParameterSignature("n")).AssignFromString("1,5", project, CultureInfo.GetCultureInfo("de-DE"));
        ((IAssignableFromString)app.GetParameterSignature("d")).AssignFromStringParseExact("24.12.2023", project, CultureInfo.InvariantCulture, "dd.MM.yyyy");
        ((IAssignableFromString)app.GetParameterSignature("l")).AssignFromStringList("a|b|c", "|", project);
        ((IAssignableFromString)app.GetParameterSignature("p")).AssignFromString("geheim", project);

        Assert.Equal("abc", app.GetParameterSignature("t").GetAssignedDataObject().Value);
        Assert.Equal(1.5m, Convert.ToDecimal(app.GetParameterSignature("n").GetAssignedDataObject().Value));
        Assert.Equal(new DateTime(2023, 12, 24), app.GetParameterSignature("d").GetAssignedDataObject().Value);
        Assert.Equal(new object[] { "a", "b", "c" }, app.GetParameterSignature("l").Assignments.Select(a => a.DataObject.Value));
        // the password is stored encrypted and read back in plain text
        var secret = (PasswordDataObject)app.GetParameterSignature("p").GetAssignedDataObject();
        // _Value holds the stored form, which differs from the text that was given, and Value
        // returns the plain text again.
        Assert.NotEqual("geheim", secret._Value);
        Assert.Equal("geheim", secret.Value);
        Assert.All(app.ParameterSignatures, p => Assert.Equal(ValidationStatus.ValidationCode.Valid, p.ValidateAssignments().Code));

        // A list longer than allowed is refused as a whole.
        var tooMany = Assert.Throws<OAException>(() => ((IAssignableFromString)app.GetParameterSignature("t")).AssignFromStringList("x;y", ";", project));
        Assert.Equal(string.Format(global::ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T2_ParameterMaxAssignments, "t", 1), tooMany.Message);
    }

    [Fact]
    public void ParameterValueOfWrongTypeIsNotValid()
    {
        Project project = _b.NewProject();
        var number = new NumberParameterSignature("n", 1) { MaxAssignments = 1 };
        AppNodeHandler node = AddApp(project, project.RootNode, CreateApp<CalculationApp>(project, "P", CalcSource(""), SourceCodeLanguage.CSharp, number));
        BaseParameterSignature parameter = node.App.GetParameterSignature("n");

        ((IAssignableFromString)parameter).AssignFromString("abc", project);
        Assert.Equal(ValidationStatus.ValidationCode.NotAssigned, parameter.ValidateAssignments().Code);

        // A text object added directly is kept as an assignment but fails validation as the wrong
        // data type.
        parameter.AddAssignment(new ValueAssignment(new TextDataObject("abc"), project));
        Assert.Equal(ValidationStatus.ValidationCode.DataObjectTypeMissmatch, parameter.ValidateAssignments().Code);
    }

    [Fact]
    public void AppBoundToTemplateLicenceIsRefused()
    {
        Project project = _b.NewProject();
        BaseApp template = CreateApp<CalculationApp>(project, "Licensed", CalcSource("poHost.ExecutingApp.CreateResult(\"R\", new TextDataObject(\"ran\"), null);"));
        // The binding is set on the template before AddApp, so the app in the tree refuses to
        // execute. The script never runs, so there is no "R", and the only result is the
        // not-licensed message with the app's name.
        template.LicenseBinding = "PremiumKey";
        AppNodeHandler node = AddApp(project, project.RootNode, template);

        Assert.Null(Run(node.GetExecuteTask()));

        Assert.Equal(BaseApp.Status.Failed, node.App.ExecutionStatus);
        Assert.Null(node.App.GetProperty("R"));
        var error = Assert.IsType<ExceptionDataObject>(Assert.Single(node.App.Results).DataObject);
        Assert.Equal(string.Format(global::ApplicationLogic.Application.LanguageHandler.AllText.Messages.Warnings.T1_ExecuteNotLicensed, "Licensed"), error.Exception.Message);
    }

    [Fact]
    public void ColumnStatisticsForMcpAreComputedFromTheColumnData()
    {
        Project project = _b.NewProject();
        global::ApplicationLogic.DatabaseWrapper.DatabaseWrapper database = project.Database;
        global::ApplicationLogic.DatabaseWrapper.Table table = database.CreateTable("stats_" + Guid.NewGuid().ToString("N"));
        // emptyAsNull turns the empty Amount and Flag cells into nulls, which the statistics below
        // count as null values.
        var inserter = table.GetDynamicInserter(true, CultureInfo.InvariantCulture, emptyAsNull: true);
        inserter.SetHeaders(new List<string> { "Name", "Amount", "Date", "Flag" });
        inserter.InsertRecord(new object[] { "A", "1.5", "2024-01-31", "true" });
        inserter.InsertRecord(new object[] { "BB", "2.5", "2023-12-01", "false" });
        inserter.InsertRecord(new object[] { "A", "", "2024-03-01", "true" });
        inserter.InsertRecord(new object[] { "CCC", "5", "2024-02-29", "" });
        inserter.FinishInserting();
        var amount = table.GetColumn("Amount");

        // Nothing computed yet: the MCP tool reports the column as not computed.
        Assert.False(database.TryGetColumnStatistics(table, amount, out _));
        foreach (var column in table.GetAllColumns())
        {
            database.CalcColumnStats(table, column);
        }

        Assert.True(table.HasDataFiles());
        Assert.True(database.TryGetColumnStatistics(table, amount, out var numbers));
        Assert.True(numbers.TypedValuesComplete);
        // Count includes the null row, so it is 4. The distinct values are 1.5, 2.5 and 5.
        Assert.Equal((4, 1L, 3L), (numbers.Count, numbers.CountNullValue, numbers.CountDistinctValue));
        // Sum 9 = 1.5 + 2.5 + 5, and the average 3 = 9 / 3 uses only the non-null values.
        Assert.Equal((1.5m, 5m, 9m, 3m), (numbers.MinNumber, numbers.MaxNumber, numbers.SumNumber, numbers.AvgNumber));
        // Deviations from 3 are -1.5, -0.5 and 2, whose squares add up to 6.5. The population
        // variance is 6.5 / 3, the sample variance 6.5 / 2 = 3.25, and the sample standard
        // deviation its square root, compared to 10 decimal places.
        Assert.Equal(6.5 / 3, numbers.VariancePopulation!.Value, 10);
        Assert.Equal(Math.Sqrt(3.25), numbers.StdDevSample!.Value, 10);
        Assert.True(database.TryGetColumnStatistics(table, table.GetColumn("Name"), out var texts));
        // The names have lengths 1 to 3 and three distinct values (A, BB, CCC). A text column has
        // no numeric minimum.
        Assert.Equal((1, 3, 3L), (texts.MinTextLength, texts.MaxTextLength, texts.CountDistinctValue));
        Assert.Null(texts.MinNumber);
        Assert.True(database.TryGetColumnStatistics(table, table.GetColumn("Date"), out var dates));
        // The dates are parsed from ISO text, giving a minimum of 2023-12-01 and a maximum of
        // 2024-03-01. The leap day 2024-02-29 is a valid date in between.
        Assert.Equal((new DateTime(2023, 12, 1), new DateTime(2024, 3, 1)), (dates.MinDate, dates.MaxDate));
        Assert.True(database.TryGetColumnStatistics(table, table.GetColumn("Flag"), out var flags));
        // "true" occurs twice and "false" once, and the empty Flag counts as null.
        Assert.Equal((2L, 1L, 1L), (flags.CountTrue, flags.CountFalse, flags.CountNullValue));
    }

    [Fact]
    public void SessionSettingsAreSavedAndReadAtTheNextStart()
    {
        // The value is written through the builder's application and persisted by Save.
        _b.Application.SessionSettings.SetStringValue("PX", "encrypted");
        _b.Application.Save();

        // A new Application is initialised from the "app" folder under the builder root.
        // InitApplication ends in NoLicenseException, yet the session settings have already been
        // read when it throws.
        var next = new global::ApplicationLogic.Application();
        string appDir = Path.Combine(_b.Root, "app");
        Assert.Throws<global::ApplicationLogic.Exceptions.NoLicenseException>(() => next.InitApplication(appDir, Path.Combine(appDir, "SystemConfig.xml"),
            _b.Application.SystemSettings, new NordaRa.Settings.UserSettings(), new NordaRa.Handlers.LanguageHandler()));

        Assert.Equal("encrypted", next.SessionSettings.GetStringValue("PX", null));
    }
}
