/*
 * Writes small reports with Html into a temporary folder and reads them back with XDocument, which
 * also requires each file to be well-formed XML. The checks cover escaping of text, the <n>
 * placeholders that Insert fills, writing a report twice, copying a changed picture, and a
 * placeholder with no inserted element.
 */
using System.Xml.Linq;
using HTMLReport_Core;
using Xunit;

namespace OpenAnalyzerX.Tests.HtmlReport;

public class HtmlReportTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("oax_html_").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void Text_MarkupIsEscapedAndMissingInsertThrows()
    {
        var htm = new Html();
        htm.Body.AddElement(new Div("a < b & <script>"));
        XDocument doc = XDocument.Load(htm.CreateHTMLFile(_dir, "escaped"));
        Assert.Empty(doc.Descendants("script"));
        // The markup was escaped, so Value, which decodes entities, gives back the original text.
        Assert.Contains(doc.Descendants("div"), d => d.Value == "a < b & <script>");

        // a report written twice holds its text once
        var twice = new Html();
        // <0> is replaced by the inserted BreakLine, and the same report object is then written
        // twice.
        twice.Body.AddElement(new Paragraph("a<0>b").Insert(new BreakLine()));
        twice.CreateHTMLFile(_dir, "first");
        var p = Assert.Single(XDocument.Load(twice.CreateHTMLFile(_dir, "second")).Descendants("p"));
        Assert.Equal("ab", p.Value);
        Assert.Single(p.Descendants("br"));

        // a report rebuilt after its picture changed shows the new picture
        string picture = Path.Combine(Directory.CreateDirectory(Path.Combine(_dir, "src")).FullName, "logo.png");
        foreach (string content in new[] { "alt", "neu" })
        {
            File.WriteAllText(picture, content);
            var report = new Html();
            report.Body.AddElement(new Image("Logo", picture));
            report.CreateHTMLFile(_dir, "bild");
        }
        // The picture is copied into the output folder under its file name, and a rebuild
        // overwrites the old copy.
        Assert.Equal("neu", File.ReadAllText(Path.Combine(_dir, "logo.png")));

        var bad = new Html();
        bad.Body.AddElement(new Paragraph("<0><1>").Insert(new BreakLine()));
        // <1> has no inserted element to take its place.
        Assert.Throws<ArgumentOutOfRangeException>(() => bad.CreateHTMLFile(_dir, "bad"));
    }
}
