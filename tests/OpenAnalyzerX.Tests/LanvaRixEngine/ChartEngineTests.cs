/*
 * Covers ChartEngine: every default template passes ChartValidator, the series-type rules for each
 * chart type, required series and data compatibility, container files saved and loaded, templates
 * read from both JSON forms, and data import from the engine's native JSON and from the
 * openAnalyzerX table JSON. SalesTemplate and SalesData give a bar chart over months with a
 * revenue series and an optional cost series, so the tests share the same names.
 */
using lanvaRix.Data;
using lanvaRix.Engine;
using lanvaRix.Template;
using lanvaRix.Template.Settings;
using Xunit;

namespace OpenAnalyzerX.Tests.LanvaRixEngine;

public class ChartEngineTests
{
    private readonly ChartEngine _engine = new();

    /// <summary>
    /// Each name here needs a case in Create, or that theory case throws ArgumentException.
    /// </summary>
    public static TheoryData<string> DefaultTemplates => new()
    {
        "Bar", "Line", "Point", "Pie", "Donut", "Funnel", "NestedDonut", "FullStackedBar",
        "HorizontalBar", "HorizontalFullStackedBar", "FullStackedLine", "FullStackedArea"
    };

    private ChartTemplate Create(string kind) => kind switch
    {
        "Bar" => _engine.CreateBarTemplate(),
        "Line" => _engine.CreateLineTemplate(),
        "Point" => _engine.CreatePointTemplate(),
        "Pie" => _engine.CreatePieTemplate(),
        "Donut" => _engine.CreateDonutTemplate(),
        "Funnel" => _engine.CreateFunnelTemplate(),
        "NestedDonut" => _engine.CreateNestedDonutTemplate(),
        "FullStackedBar" => _engine.CreateFullStackedBarTemplate(),
        "HorizontalBar" => _engine.CreateHorizontalBarTemplate(),
        "HorizontalFullStackedBar" => _engine.CreateHorizontalFullStackedBarTemplate(),
        "FullStackedLine" => _engine.CreateFullStackedLineTemplate(),
        "FullStackedArea" => _engine.CreateFullStackedAreaTemplate(),
        _ => throw new ArgumentException(kind)
    };

    [Theory]
    [MemberData(nameof(DefaultTemplates))]
    public void DefaultTemplate_Validates(string kind)
    {
        var result = ChartValidator.Validate(Create(kind));
        // On failure, the validator's errors are shown as the message.
        Assert.True(result.IsValid, string.Join("\n", result.Errors));
    }

    // 100% charts take only full-stacked series, absolute charts none; horizontal charts only bars.
    [Theory]
    [InlineData(ChartTemplateType.Axis, SeriesChartType.FullStackedLine, false)]
    [InlineData(ChartTemplateType.FullStackedAxis, SeriesChartType.Line, false)]
    [InlineData(ChartTemplateType.FullStackedAxis, SeriesChartType.FullStackedSplineArea, true)]
    [InlineData(ChartTemplateType.HorizontalAxis, SeriesChartType.Line, false)]
    [InlineData(ChartTemplateType.HorizontalAxis, SeriesChartType.StackedBar, true)]
    [InlineData(ChartTemplateType.HorizontalFullStackedAxis, SeriesChartType.FullStackedArea, false)]
    public void Validate_SeriesTypeRules(ChartTemplateType chartType, SeriesChartType seriesType, bool valid)
    {
        // Only the chart type and default series type change; the bar template supplies everything
        // else. For example, a 100 % chart takes a full-stacked spline area but not a line, and
        // the horizontal full-stacked chart refuses a full-stacked area because it is no bar type.
        var template = _engine.CreateBarTemplate();
        template.ChartType = chartType;
        template.DefaultSeriesType = seriesType;

        Assert.Equal(valid, ChartValidator.Validate(template).IsValid);
    }

    [Fact]
    public void Validate_ReportsEmptySeriesAndBadCustomAnnotation()
    {
        var template = _engine.CreatePieTemplate();
        template.Series.Clear();
        // Relative positions must lie between 0 and 1, so X 1.5 is refused while Y 0.5 passes;
        // together with the empty series list this gives exactly two errors.
        template.Annotations.Add(new ChartAnnotation
        {
            Text = "Hinweis",
            Position = new AnnotationPosition { Mode = AnnotationPositionMode.Custom, Relative = true, X = 1.5, Y = 0.5 }
        });

        var result = ChartValidator.Validate(template);

        Assert.Equal(2, result.Errors.Count);
        // The messages are German, so they are matched by a fragment.
        Assert.Contains(result.Errors, e => e.Contains("keine Serien"));
        Assert.Contains(result.Errors, e => e.Contains("X-Koordinate"));
    }

    private ChartTemplate SalesTemplate()
    {
        var template = _engine.CreateBarTemplate();
        template.ArgumentDataSeriesName = "Monat";
        template.Series[0].DataSeriesName = "Umsatz";
        // The second series is named Kosten with index 1, while Umsatz is bound to the first
        // series through DataSeriesName.
        template.Series.Add(_engine.CreateSeriesTemplate("Kosten", 1));
        return template;
    }

    private ChartDataContainer SalesData(bool withCosts)
    {
        var data = _engine.CreateDataContainer();
        data.AddSeries(_engine.CreateSeries("Monat", new[] { "Jan", "Feb", "Mär" }));
        data.AddSeries(_engine.CreateSeries("Umsatz", new[] { 10L, 20L, 15L }));
        if (withCosts)
            data.AddSeries(_engine.CreateSeries("Kosten", new[] { 4.5m, 6m, 7.25m }));
        return data;
    }

    [Fact]
    public void RequiredSeries_AndDataCompatibility()
    {
        var template = SalesTemplate();

        var required = _engine.GetRequiredSeries(template);

        // The argument comes first, then each series in template order.
        Assert.Equal(new[] { "Monat", "Umsatz", "Kosten" }, required.Select(r => r.Name));
        Assert.Equal(ChartSeriesRole.Argument, required[0].Role);
        // The argument suggests any type, and a value series also suggests TimeSpan.
        Assert.Contains(SeriesDataType.Any, required[0].SuggestedTypes);
        Assert.Contains(SeriesDataType.TimeSpan, required[1].SuggestedTypes);
        Assert.True(_engine.CheckDataCompatibility(template, SalesData(withCosts: true)));

        template.ArgumentDataSeriesName = "Quartal";
        // With the argument renamed and the cost data left out, the exception lists both missing
        // mappings, the X axis first.
        var ex = Assert.Throws<ChartDataMismatchException>(() => _engine.CheckDataCompatibility(template, SalesData(withCosts: false)));
        Assert.Equal(new[] { "X-Achse: \"Quartal\"", "Serie: \"Kosten\"" }, ex.MissingMappings);
    }

    [Fact]
    public void ContainerFile_SavedAndLoaded()
    {
        using var dir = new TempDir();
        var file = dir.File("umsatz.chrcnt");
        var template = SalesTemplate();
        template.Title = "Umsatz je Monat";

        // The renderer name is stored as given and read back unchanged.
        _engine.SaveContainerFile(file, template, SalesData(withCosts: true), "DevExpress WPF Charts");
        var loaded = _engine.LoadContainerFile(file);

        Assert.Equal("DevExpress WPF Charts", loaded.RendererName);
        var axis = Assert.IsType<AxisChartTemplate>(loaded.Template);
        Assert.Equal("Umsatz je Monat", axis.Title);
        Assert.Equal(SeriesChartType.Bar, axis.DefaultSeriesType);
        Assert.Equal(new[] { "Umsatz", "Kosten" }, axis.Series.Select(s => SeriesNaming.EffectiveDataKey(s, 0)));
        // Each series keeps its element type through the file: long, decimal and string.
        Assert.Equal(new[] { 10L, 20L, 15L }, loaded.Data.GetSeries<long>("Umsatz").Values);
        Assert.Equal(new[] { 4.5m, 6m, 7.25m }, loaded.Data.GetSeries<decimal>("Kosten").Values);
        Assert.Equal(new[] { "Jan", "Feb", "Mär" }, loaded.Data.GetSeries<string>("Monat").Values);
    }

    [Fact]
    public void ContainerFile_InvalidTemplateIsRefused()
    {
        var template = _engine.CreateFullStackedBarTemplate();
        // A 100 % chart must keep its Y axis at 0–100 %, so creating the container file already
        // validates and refuses a maximum of 50.
        template.YAxis.Max = 50;

        var ex = Assert.Throws<InvalidOperationException>(
            () => _engine.CreateContainerFile(template, SalesData(withCosts: false), "x"));
        Assert.Contains("0–100 %", ex.Message);
    }

    [Fact]
    public void LoadTemplate_ReadsWrappedAndPlainJson()
    {
        var template = _engine.CreateDonutTemplate("Anteile");
        // wrapped is the serializer's own output, and plain is the template serialized by
        // System.Text.Json as its base type; LoadTemplate reads both, and a donut comes back as a
        // RadialChartTemplate.
        var wrapped = ChartTemplateSerializer.Serialize(template);
        var plain = System.Text.Json.JsonSerializer.Serialize<ChartTemplate>(template);

        foreach (var json in new[] { wrapped, plain })
        {
            var loaded = Assert.IsType<RadialChartTemplate>(_engine.LoadTemplate(json));
            Assert.Equal("Anteile", loaded.Name);
            Assert.Equal(ChartTemplateType.Donut, loaded.ChartType);
        }
    }

    [Fact]
    public async Task NativeJson_ExportedAndImported()
    {
        using var dir = new TempDir();
        var file = dir.File("daten.json");
        var data = _engine.CreateDataContainer();
        // The values probe the edges: a leap day, a long beyond the int range (5 000 000 000 > 2
        // 147 483 647), a negative long and booleans, each of which must come back with its type.
        data.AddSeries(_engine.CreateSeries("Datum", new[] { new DateTime(2024, 1, 31), new DateTime(2024, 2, 29) }));
        data.AddSeries(_engine.CreateSeries("Anzahl", new[] { 3, 4 }));
        data.AddSeries(_engine.CreateSeries("Summe", new[] { 5_000_000_000L, -1L }));
        data.AddSeries(_engine.CreateSeries("Aktiv", new[] { true, false }));

        _engine.ExportNativeJson(data, file);
        var loaded = await _engine.ImportDataAsync(file);

        Assert.Equal(new[] { new DateTime(2024, 1, 31), new DateTime(2024, 2, 29) }, loaded.GetSeries<DateTime>("Datum").Values);
        Assert.Equal(new[] { 3, 4 }, loaded.GetSeries<int>("Anzahl").Values);
        Assert.Equal(new[] { 5_000_000_000L, -1L }, loaded.GetSeries<long>("Summe").Values);
        Assert.Equal(new[] { true, false }, loaded.GetSeries<bool>("Aktiv").Values);
    }

    [Fact]
    public async Task OaxJson_Imported()
    {
        using var dir = new TempDir();
        // The column types name the element types of the series: String, Int64 as long, Decimal
        // and DateTime.
        var file = dir.Write("tabelle.json", """
            {
              "structureType": "openAnalyzerX JSON Table v1",
              "columns": [
                { "name": "Konto", "type": "String" },
                { "name": "Buchungen", "type": "Int64" },
                { "name": "Saldo", "type": "Decimal" },
                { "name": "Stichtag", "type": "DateTime" }
              ],
              "rows": [
                [ "4000", 12, 1500.25, "2024-12-31T00:00:00" ],
                [ "1200", 3, -20.5, null ],
                [ 1300, 1, 0, null ]
              ]
            }
            """);

        var data = await _engine.ImportDataAsync(file);

        Assert.Equal(new[] { "Konto", "Buchungen", "Saldo", "Stichtag" }, data.SeriesNames);
        Assert.Equal(new[] { "4000", "1200", null }, data.GetSeries<string>("Konto").Values);   // a number in a text column: null
        Assert.Equal(new[] { 12L, 3L, 1L }, data.GetSeries<long>("Buchungen").Values);
        Assert.Equal(new[] { 1500.25m, -20.5m, 0m }, data.GetSeries<decimal>("Saldo").Values);
        // A null in the DateTime column is accepted; only the first value is checked.
        Assert.Equal(new DateTime(2024, 12, 31), data.GetSeries<DateTime>("Stichtag").Values[0]);
    }

    [Fact]
    public void OaxJson_WrongStructureTypeIsRefused()
    {
        using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
            """{ "structureType": "other", "columns": [ { "name": "A", "type": "String" } ], "rows": [ [ "x" ] ] }"""));

        // Only the expected structureType is accepted, and the importer is called on the stream
        // directly.
        Assert.Throws<InvalidDataException>(() => OaxJsonImporter.Import(stream));
    }
}
