/*
 * Writes small one-page PDFs with PdfPig into a per-test temporary folder, reads them with
 * PDFTextExtractor and turns the extracted rows into a table with PDFTextToTable. Table chains the
 * two calls and checks that every row has exactly the column count returned through ref. The
 * setups cover splitting columns at wide gaps, manual column and row separators (given in points
 * or as pixels picked on a page image), cells running over several lines, a row range in
 * single-cell text mode, and cropping to a text area. Unreadable files and pages must give no rows
 * at all.
 */
using GUIToolbox.Helper.PDF;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Graphics.Operations.TextObjects;
using UglyToad.PdfPig.Graphics.Operations.TextPositioning;
using UglyToad.PdfPig.Graphics.Operations.TextShowing;
using UglyToad.PdfPig.Graphics.Operations.TextState;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace OpenAnalyzerX.Tests.GUIToolbox;

/// <summary>
/// PDF-to-table import (PDFTextExtractor + PDFTextToTable) on PDFs written here with PdfPig, Courier 10 pt:
/// every character is 6 pt wide, so the columns of the text lines below line up.
/// </summary>
public class PdfTableImportTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder, which Dispose removes with everything in it.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("oax_pdf_").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    // Each line is one text object with one show-text operation, as report generators write them.
    private string WriteLines(params (double y, string text)[] lines) => WriteSized(lines.Select(l => (l.y, 10d, l.text)).ToArray());

    private string WriteSized(params (double y, double size, string text)[] lines)
    {
        var builder = new PdfDocumentBuilder();
        var page = builder.AddPage(PageSize.A4);
        var font = builder.AddStandard14Font(Standard14Font.Courier);
        var ops = page.CurrentStream.Operations;
        // AddText registers the Courier font on the page; the font's resource name is then read
        // from the generated SetFontAndSize, and the generated operations are dropped so the page
        // holds only the text objects written below.
        page.AddText("x", 10, new PdfPoint(0, 0), font);
        var fontName = ops.OfType<SetFontAndSize>().First().Font;
        ops.Clear();
        foreach (var (y, size, text) in lines)
        {
            ops.Add(BeginText.Value);
            ops.Add(new SetFontAndSize(fontName, size));
            // BeginText resets the text matrix, so this offset places the start of the line at x
            // 50 and the given y.
            ops.Add(new MoveToNextLineWithOffset(50, y));
            ops.Add(new ShowText(text));
            ops.Add(EndText.Value);
        }
        return Save(builder);
    }

    // PdfPig's own AddText writes every word as a text object of its own.
    private string WriteWordByWord(params (double y, string text)[] lines)
    {
        var builder = new PdfDocumentBuilder();
        var page = builder.AddPage(PageSize.A4);
        var font = builder.AddStandard14Font(Standard14Font.Courier);
        foreach (var (y, text) in lines)
            page.AddText(text, 10, new PdfPoint(50, y), font);
        return Save(builder);
    }

    private string Save(PdfDocumentBuilder builder)
    {
        // Numbering by the files already present gives each PDF of a test its own name: page0.pdf,
        // page1.pdf and so on.
        string path = Path.Combine(_dir, $"page{Directory.GetFiles(_dir).Length}.pdf");
        File.WriteAllBytes(path, builder.Build());
        return path;
    }

    private static List<string[]> Table(string pdf, PDFTextToTableSetup setup, bool tableMode = true)
    {
        // The rows come back keyed by the line's y position in ascending order, as the text-area
        // test shows with keys 745 and 760.
        var rows = new PDFTextExtractor(pdf, 1).GetTextRowDict(1, 5);
        int colCount = 0;
        var table = new PDFTextToTable(setup).GetTableDataFromWordDict(ref colCount, rows, tableMode);
        Assert.All(table, r => Assert.Equal(colCount, r.Length));
        return table;
    }

    /// <summary>
    /// In 10 pt Courier each character is 6 pt wide and every line starts at x 50, so the columns
    /// begin at characters 0, 7 and 22, that is x 50, 92 and 182.
    /// </summary>
    private static readonly (double, string)[] Ledger =
    {
        (760, "Konto  Bezeichnung    Betrag"),
        (745, "4711   Kasse Bar      1 234,50"),
        (730, "4712   Bank           99,00"),
    };

    /// <summary>
    /// The space inside "1 234,50" is removed, while the single space in "Kasse Bar" stays.
    /// </summary>
    private static readonly string[][] LedgerTable =
    {
        new[] { "Konto", "Bezeichnung", "Betrag" },
        new[] { "4711", "Kasse Bar", "1234,50" },
        new[] { "4712", "Bank", "99,00" },
    };

    private static PDFTextToTableSetup SeparatorSetup(params double[] columnSeparators)
    {
        // PdfRectangle takes left, bottom, right, top, so the table area runs from x 40 to 300 and
        // from y 700 to 780.
        var setup = new PDFTextToTableSetup { tableArea = new PdfRectangle(40, 700, 300, 780) };
        foreach (double x in columnSeparators)
            setup.AddColumnSeparatorValue(x);
        return setup;
    }

    [Fact]
    public void GapColumns_SplitAtWideGaps_KeepSingleSpacedWords_StripSpacesInNumbers()
    {
        string pdf = WriteLines(Ledger);

        var extractor = new PDFTextExtractor(pdf, 1);
        // A4 is 595 by 842 pt.
        Assert.Equal((595d, 842d, 1), (extractor.PageWidth, extractor.PageHeight, extractor.DocumentPageCount));
        Assert.Equal(LedgerTable, Table(pdf, new PDFTextToTableSetup()));
        // a page of one row keeps each cell in its own column
        Assert.Equal(new[] { LedgerTable[0] }, Table(WriteLines(Ledger[0]), new PDFTextToTableSetup()));
    }

    [Fact]
    public void ManualColumnSeparators_KeepWordsOfSeparateTextObjectsInTheirColumn()
    {
        // Without separators every word of this PDF would become a cell of its own. The separator on
        // the left edge of the table area is skipped.
        string pdf = WriteWordByWord(Ledger);

        // 85 lies between the end of Konto at 80 and Bezeichnung at 92; 175 lies between the end
        // of Bezeichnung at 158 and Betrag at 182.
        Assert.Equal(LedgerTable, Table(pdf, SeparatorSetup(40, 85, 175)));
    }

    [Fact]
    public void MultiLineCells_ContinuationLineJoinsTheCellAbove()
    {
        // The continuation "Bank" starts at x 92 under Bezeichnung, 10 pt below its row, while the
        // next record follows 20 pt lower.
        string pdf = WriteLines(
            (760, "Konto  Bezeichnung    Betrag"),
            (745, "4711   Kasse und      1 234,50"),
            (735, "       Bank"),
            (715, "4712   Bank           99,00"));

        Assert.Equal(
            new[] { new[] { "Konto", "Bezeichnung", "Betrag" }, new[] { "4711", "Kasse und Bank", "1234,50" }, new[] { "4712", "Bank", "99,00" } },
            Table(pdf, new PDFTextToTableSetup { multiLineCells = true }));
        // a continuation that starts 3 pt right of the cell above joins it, and so do the lines below
        Assert.Equal(
            new[] { new[] { "AAAA BBBB" }, new[] { "CCCC DDDD" } },
            Table(WriteSized((760, 10, "AAAA"), (750, 9, "     BBBB"), (730, 10, "CCCC"), (720, 10, "DDDD")), new PDFTextToTableSetup { multiLineCells = true }));
    }

    [Fact]
    public void MultiLineCells_RowsOfEqualTopOrInsideATallerRow_BecomeOneRow()
    {
        // Leading spaces set the words apart: ten spaces at 10 pt put the second word of the first
        // case at x 110; in the second case five spaces at 10 pt and twenty at 5 pt give x 80 and
        // 110, so the cells follow in that order.
        var setup = new PDFTextToTableSetup { multiLineCells = true };
        // a 20 pt and a 10 pt word whose tops meet
        Assert.Equal(new[] { new[] { "X", "X" } }, Table(WriteSized((740, 20, "X"), (745.62, 10, "          X")), setup));
        // a 5 pt word inside a 10 pt word inside a 30 pt word
        Assert.Equal(new[] { new[] { "X", "X", "x" } }, Table(WriteSized((700, 30, "X"), (705, 10, "     X"), (708, 5, "                    x")), setup));
    }

    [Fact]
    public void RowAndColumnSeparators_FromA144DpiImage_FormTheGrid()
    {
        string pdf = WriteLines(
            (760, "Konto  Bezeichnung    Betrag"),
            (745, "4711   Kasse und      1 234,50"),
            (735, "       Bank"),
            (715, "4712   Bank           99,00"));
        // Positions picked on a page image rendered at 144 dpi (y from the top of the page).
        var setup = new PDFTextToTableSetup { tableArea = new PdfRectangle(40, 700, 300, 780) };
        // Pixels at 144 dpi turn into points by the factor 72 / 144: 170 px is x 85 and 350 px is
        // x 175, the same separators as in the manual-separator test.
        setup.AddColumnSeparatorValue(170, 144, 72);
        setup.AddColumnSeparatorValue(350, 144, 72);
        // Row pixels count from the top of an image 1684 px high: (1684 − 174) / 2 = 755.
        setup.AddRowSeparatorValue(174, 842 * 2, 144, 72);   // PDF y 755
        setup.AddRowSeparatorValue(228, 842 * 2, 144, 72);   // PDF y 728
        // A separator above the table area is skipped.
        setup.AddRowSeparatorValue(100, 842 * 2, 144, 72);

        // The separator at 100 px lands at (1684 − 100) / 2 = 792, above the area's top at 780.
        // Between 755 and 728 lie the rows at 745 and 735, so "Bank" joins its cell without
        // multiLineCells.
        Assert.Equal(
            new[] { new[] { "Konto", "Bezeichnung", "Betrag" }, new[] { "4711", "Kasse und Bank", "1234,50" }, new[] { "4712", "Bank", "99,00" } },
            Table(pdf, setup));
    }

    [Fact]
    public void RowRange_And_SingleCellMode()
    {
        string pdf = WriteLines(Ledger);

        // Row indices count from zero, so 1 to 1 selects only the 4711 line; text mode puts all
        // its words into one cell and keeps the space in "1 234,50".
        Assert.Equal(
            new[] { new[] { "4711 Kasse Bar 1 234,50" } },
            Table(pdf, new PDFTextToTableSetup { startRowIdx = 1, endRowIdx = 1 }, tableMode: false));
    }

    [Fact]
    public void TextArea_KeepsWordsInside_CutsWordsAtTheEdge_DropsTheRest()
    {
        string pdf = WriteLines((760, Ledger[0].Item2), (745, Ledger[1].Item2), (600, "Seite 1"));
        var extractor = new PDFTextExtractor(pdf, 1);
        // Area x 80..200 pt, y 70..100 pt from the top, picked on a 144 dpi page image.
        extractor.SetTextArea(new double[] { 160, 140 }, new double[] { 400, 200 }, 144, 72,
            new double[] { extractor.PageWidth * 2, extractor.PageHeight * 2 });

        // The corners 160,140 and 400,200 px on an image twice the page size are x 80..200 pt and
        // 70..100 pt from the top, which is PDF y 772 down to 742.
        var rows = extractor.GetTextRowDict(1, 5);

        Assert.Equal(new PdfRectangle(80, 742, 200, 772), extractor.TextArea);
        // The line at y 600 lies outside the area and gives no row.
        Assert.Equal(new[] { 745, 760 }, rows.Keys);
        // Words reaching past x 200 keep only their characters inside: "234,50" starts at 194, so
        // "2" (6 pt) remains, and 4711, ending at 74, is dropped.
        Assert.Equal("Kasse Bar 1 2", string.Join(" ", rows[745].Words.Select(w => w.Text)));
        // Konto ends exactly at 80 and is dropped; Betrag starts at 182, so 18 pt, three
        // characters, remain.
        Assert.Equal("Bezeichnung Bet", string.Join(" ", rows[760].Words.Select(w => w.Text)));
    }

    [Theory]
    [InlineData("missing.pdf", 1)]
    [InlineData("notapdf.pdf", 1)]
    [InlineData("ledger.pdf", 0)]
    [InlineData("ledger.pdf", 2)]
    public void UnreadableFileOrPage_GivesNoRows(string file, int page)
    {
        // Every case writes the ledger PDF, so the page-0 and page-2 cases open a readable
        // one-page file.
        File.Copy(WriteLines(Ledger), Path.Combine(_dir, "ledger.pdf"));
        File.WriteAllText(Path.Combine(_dir, "notapdf.pdf"), "Konto;Betrag");
        var extractor = new PDFTextExtractor(Path.Combine(_dir, file), page);

        Assert.Empty(extractor.GetTextRowDict(page, 5));
        int colCount = 0;
        // Even with a null setup, no rows give an empty table.
        Assert.Empty(new PDFTextToTable(null).GetTableDataFromWordDict(ref colCount, extractor.GetTextRowDict(page, 5)));
    }

    [Fact]
    public void TextMode_RowSeparators_JoinTheLinesBetweenThem()
    {
        string pdf = WriteLines(
            (760, "Konto  Bezeichnung    Betrag"),
            (745, "4711   Kasse und      1 234,50"),
            (735, "       Bank"),
            (715, "4712   Bank           99,00"));
        var setup = new PDFTextToTableSetup { tableArea = new PdfRectangle(40, 700, 300, 780) };
        // Without dpi values the position is taken in points from the top of an 842 pt page, so
        // these are the PDF y values 755 and 728.
        setup.AddRowSeparatorValue(842 - 755, 842);
        setup.AddRowSeparatorValue(842 - 728, 842);

        // Text mode joins the lines between two separators in reading order, so the 745 line is
        // followed by "Bank" from 735.
        Assert.Equal(
            new[] { new[] { "Konto Bezeichnung Betrag" }, new[] { "4711 Kasse und 1 234,50 Bank" }, new[] { "4712 Bank 99,00" } },
            Table(pdf, setup, tableMode: false));
    }
}
