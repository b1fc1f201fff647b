using System.Xml.Linq;
using HTMLReport_Core;
using Xunit;

namespace OpenAnalyzerX.Tests.HtmlReport;

public class HtmlReportTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("oax_html_").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void Report_IsWrittenWithResourcesAndReadBack()
    {
        // Built the way 002 FilterCriteriaHTMLReportCreator builds the filter-criteria report.
        string css = Path.Combine(_dir, "src", "styles.css");
        Directory.CreateDirectory(Path.GetDirectoryName(css));
        File.WriteAllText(css, "body {}");
        string outDir = Path.Combine(_dir, "out");

        var htm = new Html();
        htm.Head.AddElement(new Stylesheet(css));
        htm.Body.AddTitle("Bericht", 1).AddAttribute(new StyleAttribute("padding: 100px"));
        var tile = new Tile("Projekt");
        var table = new Table("Project");
        table.AdjustColWidth("20%", "80%");
        tile.AddElement(table);
        htm.Body.AddElement(tile);
        table.AddRow("Name", "Demo").AddRow("Zeilen", 42).AddRow("Leer", null);
        var criteria = new Table("Criteria");
        criteria.AddHeader("Kriterium");
        htm.Body.AddElement(criteria);
        htm.Body.AddElement(new Paragraph("Siehe <0> und <1>.").Insert(new Hyperlink("https://docs.test/", "Doku"), new Image("Logo", css, 10, 20)));

        string file = htm.CreateHTMLFile(outDir, "report");

        Assert.Equal(Path.Combine(outDir, "report.html"), file);
        Assert.True(File.Exists(Path.Combine(outDir, "styles.css")));
        var doc = XDocument.Load(file);
        var link = doc.Descendants("link").Single();
        Assert.Equal("./styles.css", (string)link.Attribute("href"));
        Assert.Equal("stylesheet", (string)link.Attribute("rel"));
        var body = doc.Root.Element("body");
        Assert.Equal("padding: 100px", (string)body.Attribute("style"));
        Assert.Equal("Bericht", body.Descendants("h1").Single().Value);
        var rows = doc.Descendants("table").Single().Descendants("tr").Select(r => r.Elements("td").Select(td => td.Value).ToArray()).ToArray();
        Assert.Equal(new[] { new[] { "Name", "Demo" }, new[] { "Zeilen", "42" }, new[] { "Leer", "" } }, rows);
        // A table without rows renders as the fixed notice.
        Assert.Contains(body.Descendants("div"), d => d.Value == "Keine Werte verfügbar");
        var p = body.Descendants("p").Single();
        Assert.Equal("Siehe Doku und .", p.Value);
        Assert.Equal("https://docs.test/", (string)p.Element("a").Attribute("href"));
        var img = p.Element("img");
        Assert.Equal(new[] { "./styles.css", "Logo", "10", "20" }, new[] { "src", "alt", "width", "height" }.Select(a => (string)img.Attribute(a)));
    }

    [Fact]
    public void Text_MarkupIsEscapedAndMissingInsertThrows()
    {
        var htm = new Html();
        htm.Body.AddElement(new Div("a < b & <script>"));
        XDocument doc = XDocument.Load(htm.CreateHTMLFile(_dir, "escaped"));
        Assert.Empty(doc.Descendants("script"));
        Assert.Contains(doc.Descendants("div"), d => d.Value == "a < b & <script>");

        var bad = new Html();
        bad.Body.AddElement(new Paragraph("<0><1>").Insert(new BreakLine()));
        Assert.Throws<ArgumentOutOfRangeException>(() => bad.CreateHTMLFile(_dir, "bad"));
    }
}
