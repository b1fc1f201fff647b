/*
 * Tests reading and writing tables through the application's IO layer. Import and Rows move
 * records into and out of a fresh table in the project's database, and the CSV, XLSX, GDPdU and
 * JSON readers are checked against them or read directly. The export tests share the fixture from
 * ProjectWithTableResult, whose layout renames Amount to Betrag and hides Secret; they run
 * ExportResultWriter_BatchMode tasks synchronously through TestProjectBuilder.Run and check that
 * the layout is applied in every format. The last test writes the HTML filter-criteria report from
 * a hand-filled data container.
 */
using System.Globalization;
using System.Text;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Helper;
using ApplicationLogic.IOWrapper.Reader;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OpenAnalyzerX.Tests.ApplicationLogic;
using Xunit;
using Table = ApplicationLogic.DatabaseWrapper.Table;
using Tuple = System.Tuple;

namespace OpenAnalyzerX.Tests.ApplicationLogicIO;

/// <summary>
/// Import readers into the project's database, table exports through export setups, and the HTML filter-criteria report.
/// </summary>
public class IOJobTests : IDisposable
{
    private readonly TestProjectBuilder _b = new TestProjectBuilder();

    public void Dispose() => _b.Dispose();

    /// <summary>
    /// Reads all records of the reader into a new table of the project (text records, type detection).
    /// </summary>
    private static Table Import(Project project, List<string> headers, Func<List<object>> next, bool textRecords = false)
    {
        // The "N" format gives 32 hex digits with no hyphens, which makes a unique table name, so
        // several imports into one project do not collide.
        Table table = project.Database.CreateTable("t_" + Guid.NewGuid().ToString("N"));
        // With textRecords the inserter receives strings and detects the column types itself; the
        // CSV test shows "12.50" stored as 12.50m and "2024-03-01" as a DateTime.
        var inserter = table.GetDynamicInserter(textRecords, CultureInfo.InvariantCulture);
        inserter.SetHeaders(headers);
        List<object> record;
        // A reader signals the end of its data by returning null, which ends the loop.
        while ((record = next()) != null)
        {
            inserter.InsertRecord(record);
        }
        // Completes the insert before Rows reads the table back.
        inserter.FinishInserting();
        return table;
    }

    private static List<object[]> Rows(Table table)
    {
        // The connector covers every column. StartReading and FinishReading bracket the reads, and
        // the finally block closes reading even if GetRowAt throws.
        var connector = table.GetColumnConnector(table.GetColumnNames());
        connector.StartReading();
        try
        {
            // Every row is fetched into memory, rows 0 to GetRowCount() − 1, which is fine for
            // these tiny tables.
            return Enumerable.Range(0, table.GetRowCount()).Select(i => connector.GetRowAt(i)).ToList();
        }
        finally
        {
            connector.FinishReading();
        }
    }

    [Fact]
    public void CsvImportReadsQuotedFields()
    {
        Project project = _b.NewProject();
        // The first record quotes a field that contains the delimiter. The second has five fields
        // under three headers.
        string csv = _b.WriteFile("in.csv", "Name;Amount;Booked\n\"Müller; GmbH\";12.50;2024-03-01\nMeier;7;2024-03-02;x;y\n");
        // The invariant culture lets "12.50" parse with a dot as the decimal separator.
        using var reader = new CSVReader(csv, ';', Encoding.UTF8, true, CultureInfo.InvariantCulture);

        Table table = Import(project, reader.GetColumnHeaders(), reader.ReadNextRecord, textRecords: true);

        var rows = Rows(table);
        Assert.Equal(new object[] { "Müller; GmbH", 12.50m, new DateTime(2024, 3, 1) }, rows[0]);
        Assert.Equal(new object[] { "Meier", 7m, new DateTime(2024, 3, 2) }, rows[1]);   // surplus fields are left out
        Assert.Equal(2, rows.Count);

        // another qualifier, doubled inside the field, is taken once
        using var single = new CSVReader(_b.WriteFile("single.csv", "Name;Nr\n'it''s';1\n"), ';', Encoding.UTF8, true, CultureInfo.InvariantCulture, '\'');
        Assert.Equal(new[] { "Name", "Nr" }, single.GetColumnHeaders());
        // ReadNextRecordString returns raw strings with no type detection, unlike ReadNextRecord.
        Assert.Equal(new[] { "it's", "1" }, single.ReadNextRecordString());
    }

    [Fact]
    public void XlsxImportReadsSharedStringsNumbersAndDates()
    {
        string file = Path.Combine(_b.Root, "in.xlsx");
        WriteXlsx(file);
        Project project = _b.NewProject();
        var reader = new OpenXMLReader(file, true);
        // "Daten" is the sheet name written by WriteXlsx.
        reader.SelectSheet("Daten");

        Table table = Import(project, reader.GetColumnHeaders(), reader.ReadNextRecord);
        // The reader is disposed explicitly rather than with using, so the exclusive open on the
        // next line can check right away that no file handle is left.
        reader.Dispose();
        using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }   // the reader let go of the file

        var rows = Rows(table);
        // The headers come from shared strings 0–2.
        Assert.Equal(new[] { "Name", "Amount", "Booked" }, table.GetColumnNames());
        Assert.Equal("Alpha", rows[0][0]);
        // "Beta" is stored as two rich-text runs, so the reader must join the runs.
        Assert.Equal("Beta", rows[1][0]);
        // Convert.ToDecimal makes the check work whatever numeric type the detected column holds.
        Assert.Equal(3.25m, Convert.ToDecimal(rows[0][1]));
        // C3 holds 45322 with style 1, a date format, and must come back as 2024-01-31.
        Assert.Equal(new DateTime(2024, 1, 31), Convert.ToDateTime(rows[1][2]));
    }

    private static void WriteXlsx(string file)
    {
        using var doc = SpreadsheetDocument.Create(file, SpreadsheetDocumentType.Workbook);
        WorkbookPart wb = doc.AddWorkbookPart();
        wb.Workbook = new Workbook();
        var styles = wb.AddNewPart<WorkbookStylesPart>();
        // CellFormats index 0 is the default; index 1 uses the built-in number format 14, a date
        // format, and is what StyleIndex 1 refers to.
        styles.Stylesheet = new Stylesheet(
            new Fonts(new Font()), new Fills(new Fill()), new Borders(new Border()),
            new CellFormats(new CellFormat(), new CellFormat { FormatId = 0, NumberFormatId = 14, ApplyNumberFormat = true }));   // no optional CellStyles
        var sst = wb.AddNewPart<SharedStringTablePart>();
        sst.SharedStringTable = new SharedStringTable(
            new SharedStringItem(new Text("Name")), new SharedStringItem(new Text("Amount")), new SharedStringItem(new Text("Booked")),
            new SharedStringItem(new Text("Alpha")), new SharedStringItem(new Run(new Text("Be")), new Run(new Text("ta"))));   // rich text in runs
        WorksheetPart ws = wb.AddNewPart<WorksheetPart>();
        // S makes a shared-string cell pointing at an index in the table above. N makes a cell
        // with no DataType, which holds a number, plus an optional style index.
        Cell S(string r, int i) => new Cell { CellReference = r, DataType = CellValues.SharedString, CellValue = new CellValue(i.ToString()) };
        Cell N(string r, string v, uint style = 0) => new Cell { CellReference = r, CellValue = new CellValue(v), StyleIndex = style };
        ws.Worksheet = new Worksheet(new SheetDimension { Reference = "A1:C3" }, new SheetData(
            new Row(S("A1", 0), S("B1", 1), S("C1", 2)) { RowIndex = 1 },
            new Row(S("A2", 3), N("B2", "3.25"), N("C2", "45291", 1)) { RowIndex = 2 },
            new Row(S("A3", 4), N("B3", "4"), N("C3", "45322", 1)) { RowIndex = 3 }));
        // The sheet is linked to its worksheet part through the part's relationship id.
        wb.Workbook.AppendChild(new Sheets(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "Daten" }));
    }

    /// <summary>
    /// The caption is the grouping symbol followed by the decimal symbol; in the first case "."
    /// then "," gives ".,".
    /// </summary>
    [Theory]
    [InlineData("<DecimalSymbol>,</DecimalSymbol><DigitGroupingSymbol>.</DigitGroupingSymbol>", "1.234,50", ".,")]
    [InlineData("<DecimalSymbol>.</DecimalSymbol>", "1234.50", ",.")]     // no grouping symbol: another one than the decimal
    public void GdpduImportReadsOemEncodedTableWithDeclaredFormats(string symbols, string amount, string format)
    {
        string dir = Directory.CreateDirectory(Path.Combine(_b.Root, "gdpdu")).FullName;
        File.WriteAllText(Path.Combine(dir, "index.xml"), @"<?xml version=""1.0"" encoding=""UTF-8""?>
<DataSet><Version>1.0</Version><Media><Name>CD1</Name>
<Table><URL>buchungen.txt</URL><Name>Buchungen</Name><OEM/>" + symbols + @"
<Range><From>2</From></Range>
<VariableLength><ColumnDelimiter>;</ColumnDelimiter><TextEncapsulator>""</TextEncapsulator>
<VariablePrimaryKey><Name>Konto</Name><AlphaNumeric/></VariablePrimaryKey>
<VariableColumn><Name>Betrag</Name><Numeric><Accuracy>2</Accuracy></Numeric></VariableColumn>
<VariableColumn><Name>Datum</Name><Date><Format>DD.MM.YYYY</Format></Date></VariableColumn>
</VariableLength></Table></Media></DataSet>");
        // The bytes are encoded in code page 850 to match <OEM/>, so "Bäckerei" only reads back
        // correctly if the reader decodes with that page.
        File.WriteAllBytes(Path.Combine(dir, "buchungen.txt"), Encoding.GetEncoding("ibm850").GetBytes("Konto;Betrag;Datum\r\n\"Bäckerei\";" + amount + ";31.12.2023\r\n"));

        var gdpdu = new GDPdUReader(dir);
        Assert.Equal(new[] { "Buchungen" }, gdpdu.GetTables());
        using CSVReader reader = gdpdu.GetTableReader("Buchungen");
        var schema = gdpdu.GetTableSchema("Buchungen");
        List<string> record = reader.ReadNextRecordString();

        // The declarations map to types: AlphaNumeric to string, Numeric to decimal, Date to
        // DateTime.
        Assert.Equal(new[] { typeof(string), typeof(decimal), typeof(DateTime) }, schema.Columns.Cast<System.Data.DataColumn>().Select(c => c.DataType));
        Assert.Equal(format, schema.Columns["Betrag"].Caption);
        // Values are returned as raw strings with the encapsulating quotes removed; the amount and
        // date keep their file format.
        Assert.Equal(new[] { "Bäckerei", amount, "31.12.2023" }, record);
        // The file holds a single data record, so the second read returns null.
        Assert.Null(reader.ReadNextRecordString());
    }

    [Fact]
    public void JsonImportReadsTypedRows()
    {
        string file = _b.WriteFile("in.json", @"{
  ""structureType"": ""openAnalyzerX JSON Table v1.0"",
  ""columnCount"": 3,
  ""columns"": [ { ""name"": ""Name"", ""type"": ""String"" }, { ""name"": ""Amount"", ""type"": ""Decimal"" }, { ""name"": ""Count"", ""type"": ""Int64"" } ],
  ""rowCount"": 2,
  ""rows"": [ [""A"", 1.5, 3], [null, -2, 4] ]
}");
        using var reader = new JSONTableReader_OA_Wrapper(file);

        var records = new List<object[]>();
        object[] rec;
        while ((rec = reader.ReadNextRecord()) != null) records.Add(rec);

        Assert.Equal(new[] { "Name", "Amount", "Count" }, reader.GetColumnHeaderTypeList.Select(t => t.Item1));
        // The declared types decide the CLR types: 1.5 becomes a decimal and the Int64 value 3
        // becomes a long.
        Assert.Equal(new object[] { "A", 1.5m, 3L }, records[0]);
        // A JSON null is returned as null.
        Assert.Null(records[1][0]);
        Assert.Equal(2, records.Count);
    }

    /// <summary>
    /// A node whose app holds a table result "Table" (Name, Amount, Secret) with a layout that renames Amount and hides Secret.
    /// </summary>
    private (Project project, AppNodeHandler node) ProjectWithTableResult()
    {
        Project project = _b.NewProject();
        AppNodeHandler node = TestProjectBuilder.AddApp(project, project.RootNode, TestProjectBuilder.CreateApp<CalculationApp>(project, "Calc", "public partial class Script {}"));
        Table table = project.Database.CreateTable("t_" + Guid.NewGuid().ToString("N"));
        // The rows are inserted as text, so "1.5" and "20" are type-detected like the CSV import.
        var inserter = table.GetDynamicInserter(true, CultureInfo.InvariantCulture);
        inserter.SetHeaders(new List<string> { "Name", "Amount", "Secret" });
        inserter.InsertRecord(new List<string> { "A", "1.5", "x" });
        inserter.InsertRecord(new List<string> { "B", "20", "y" });
        inserter.FinishInserting();

        var layout = new TableLayoutDataObject();
        var amount = ColumnLayoutDataObject.CreateEmptyLayout("Amount");
        amount.ColumnDisplayName = "Betrag";
        var secret = ColumnLayoutDataObject.CreateEmptyLayout("Secret");
        secret.Hidden = true;
        // Name has no layout entry, so it keeps its name and stays visible.
        layout.ColumnLayouts.AddRange(new[] { amount, secret });
        // The result refers to the table by its database name, not by the Table object.
        node.App.CreateResult("Table", new TableReferenceDataObject(table.GetName()), layout);
        // The app is marked Executed, as if it had run, before any export reads its result.
        node.App.ExecutionStatus = BaseApp.Status.Executed;
        return (project, node);
    }

    private List<string> Export(Project project, ProjectResultExportSetupBase setup)
    {
        // One setup yields one entry in the returned list: either the written path or a message
        // starting with ErrorPrefix or ExceptionPrefix. Run asserts only that the task itself did
        // not fail.
        CancelableFunctionTask<List<string>> task = ExportResultWriter_BatchMode.GetTask(new[] { setup }, project);
        Assert.Null(TestProjectBuilder.Run(task));
        return task.GetResult();
    }

    /// <summary>
    /// The out folder is not created here; each test creates it when it needs the export to
    /// succeed.
    /// </summary>
    private ProjectResultExportSetupTable TableSetup(AppNodeHandler node, ProjectResultExportSetupTableType type, bool compress = false) => new()
    {
        ResultReference = new PropertyReference(node.LocalID, "Table"),
        Type = type,
        CompressAfterExport = compress,
        CustomExportTarget_Name = "Export",
        CustomExportTarget_Directory = Path.Combine(_b.Root, "out"),
    };

    [Fact]
    public void CsvExportWritesVisibleColumnsUnderDisplayNames()
    {
        var (project, node) = ProjectWithTableResult();
        Directory.CreateDirectory(Path.Combine(_b.Root, "out"));
        var setup = TableSetup(node, ProjectResultExportSetupTableType.CSV);

        string written = Assert.Single(Export(project, setup));

        // The file name is CustomExportTarget_Name plus the format's extension.
        Assert.Equal(Path.Combine(_b.Root, "out", "Export.csv"), written);
        // Secret is left out and Amount appears as Betrag. Values are written as stored, and the
        // (2, 2) dimensions count the 2 visible columns and 2 rows.
        Assert.Equal(new[] { "Name;Betrag", "A;1.5", "B;20" }, File.ReadAllLines(written));
        Assert.Equal((2, 2), (setup.DimensionCols, setup.DimensionRows));
        Assert.Equal(written, setup.FileWrittenPath);
    }

    [Fact]
    public void CompressedJsonExportRoundTripsThroughJsonReader()
    {
        var (project, node) = ProjectWithTableResult();
        // An archive that cannot be written is reported with its reason.
        Assert.StartsWith(ExportResultWriter_BatchMode.ExceptionPrefix, Assert.Single(Export(project, TableSetup(node, ProjectResultExportSetupTableType.JSON, compress: true))));
        Directory.CreateDirectory(Path.Combine(_b.Root, "out"));

        string written = Assert.Single(Export(project, TableSetup(node, ProjectResultExportSetupTableType.JSON, compress: true)));

        // Compression appends ".zip" to the full "Export.json" name.
        Assert.EndsWith("Export.json.zip", written);
        string json = Path.Combine(_b.Root, "Export.json");
        using (var zip = System.IO.Compression.ZipFile.OpenRead(written))
        {
            // Single() asserts the archive holds exactly one entry.
            System.IO.Compression.ZipFileExtensions.ExtractToFile(zip.Entries.Single(), json);
        }
        using var reader = new JSONTableReader_OA_Wrapper(json);
        // The second record must be "B" with the text "20" detected as 20m; only two values remain
        // once Secret is dropped.
        Assert.Equal(new object[] { "B", 20m }, new[] { reader.ReadNextRecord(), reader.ReadNextRecord() }[1]);
        Assert.Equal(new[] { "Name", "Betrag" }, reader.GetColumnHeaderTypeList.Select(t => t.Item1));
    }

    [Fact]
    public void OATableExportIsARestorableBackupOfTheVisibleColumns()
    {
        var (project, node) = ProjectWithTableResult();
        Directory.CreateDirectory(Path.Combine(_b.Root, "out"));

        string written = Assert.Single(Export(project, TableSetup(node, ProjectResultExportSetupTableType.OATable)));

        // The copy goes into the database's backup location because RestoreTable looks the file up
        // there by name.
        File.Copy(written, Path.Combine(project.Database.GetBackupLocation(), "copy.oabk"));
        Table restored = project.Database.RestoreTable("copy.oabk");
        // The restored table has only the visible columns, under their display names.
        Assert.Equal(new[] { "Name", "Betrag" }, restored.GetColumnNames());
        Assert.Equal(2, restored.GetRowCount());
    }

    [Fact]
    public void ExportOfUnresolvableTargetOrResultIsReportedAsError()
    {
        var (project, node) = ProjectWithTableResult();
        var noFolder = TableSetup(node, ProjectResultExportSetupTableType.CSV);
        noFolder.CustomExportTarget_Directory = "relative"; // project has neither working directory nor save path
        var noResult = TableSetup(node, ProjectResultExportSetupTableType.CSV);
        // "Missing" is not a result of the app.
        noResult.ResultReference = new PropertyReference(node.LocalID, "Missing");

        // Both problems come back as single ErrorPrefix entries, not as task failures, and nothing
        // is recorded as written.
        Assert.StartsWith(ExportResultWriter_BatchMode.ErrorPrefix, Assert.Single(Export(project, noFolder)));
        Assert.StartsWith(ExportResultWriter_BatchMode.ErrorPrefix, Assert.Single(Export(project, noResult)));
        Assert.Null(noFolder.FileWrittenPath);
    }

    [Fact]
    public void RelativeExportFolderLiesBelowTheProjectWorkingDirectory()
    {
        var (project, node) = ProjectWithTableResult();
        // A relative export folder is resolved against this directory.
        project.ProjectWorkingDirectory = _b.Root;
        var setup = TableSetup(node, ProjectResultExportSetupTableType.CSV, compress: true);
        setup.CustomExportTarget_Directory = "exports";
        // With no name set, the result's name "Table" is used, and compression gives ".csv.zip":
        // Root/exports/Table.csv.zip.
        setup.CustomExportTarget_Name = null;

        string target = setup.GetResolvedTargetFilePath(project, node.App.Results[0]);

        Assert.Equal(Path.Combine(_b.Root, "exports", "Table.csv.zip"), target);
    }

    [Fact]
    public void ExportFileNameLosesTheCharactersAFileNameMustNotHold()
    {
        var (project, node) = ProjectWithTableResult();
        var setup = TableSetup(node, ProjectResultExportSetupTableType.CSV);
        // The "/" is replaced with "_", so "Q1/2024" becomes "Q1_2024.csv".
        setup.CustomExportTarget_Name = "Q1/2024";

        Assert.Equal(Path.Combine(_b.Root, "out", "Q1_2024.csv"), setup.GetResolvedTargetFilePath(project, node.App.Results[0]));
    }

    [Fact]
    public void FilterCriteriaReportIsWrittenAsHtml()
    {
        Project project = _b.NewProject();
        string target = Path.Combine(_b.Root, "report.html");
        // Every dictionary is keyed by the same node id "n1": criteria texts with their kind, the
        // node's path, the app info and the display name.
        var data = new FilterCriteriaReportDataContainer();
        data.NodeCritDisplayStringDict["n1"] = new List<Tuple<string, string>> { Tuple.Create("Betrag > 10 ∪ Name = A", "Filter") };
        data.NodePathDict["n1"] = new List<string> { "Root", "Filter" };
        data.NodeAppInfoDict["n1"] = Tuple.Create("app.filter", "1.0");
        data.NodeNameDict["n1"] = "Mein Filter";

        // The task then opens the report (or its folder); a machine without a viewer may fail that step.
        TestProjectBuilder.Run(FilterCriteriaHTMLReportCreator.CreateReport(project, target, data));

        string html = File.ReadAllText(target);
        // Nodes are numbered from 1 in the report.
        Assert.Contains("[1] Mein Filter", html);
        // "->" is replaced first so the check holds whether the arrow was written raw or
        // HTML-escaped.
        Assert.Contains("Root -&gt; Filter", html.Replace("->", "-&gt;"));
        // The non-ASCII "∪" must survive into the HTML.
        Assert.Contains("∪ Name = A", html);
    }
}
