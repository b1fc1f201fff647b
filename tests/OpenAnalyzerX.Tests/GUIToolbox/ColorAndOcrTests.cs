/*
 * Exercises the palette handling of ColorHandler and the word ordering and bounding boxes of the
 * OCR cell and line types. The constructor makes sure Application.LanguageHandler is set, because
 * the expected name of the default palette is read from the program's texts through Standard.
 */
using ApplicationLogic;
using ApplicationLogic.DataTypes.DataObjects;
using ApplicationLogic.Exceptions;
using GUIToolbox.Handlers;
using GUIToolbox.Helper.OCR;
using Xunit;

namespace OpenAnalyzerX.Tests.GUIToolbox;

public class ColorAndOcrTests
{
    public ColorAndOcrTests()
    {
        // The palette names come from the program's texts ("Standard").
        if (Application.LanguageHandler == null)
            new OpenAnalyzerX.Tests.ApplicationLogic.TestProjectBuilder().Dispose();
    }

    private static string Standard => Application.LanguageHandler.AllText.Labels.T_Standard;

    [Fact]
    public void DefaultPalette_IsLocked_CyclesItsEightColours_AndRestartsOnEachRequest()
    {
        var handler = new ColorHandler();

        var palette = handler.GetSelectedPalette();
        // The default palette is locked, so this colour is refused and Colors still holds eight
        // below.
        palette.AddColor(new ColorContainer(1, 2, 3));
        var first = palette.GetNextColor();
        // The first call plus seven more hand out all eight colours, so the next call wraps round
        // to the first one.
        for (int i = 1; i < 8; i++) palette.GetNextColor();

        Assert.Equal(Standard, palette.PaletteName);
        Assert.Equal(8, palette.Colors.Count);
        Assert.Equal(first, palette.GetNextColor());
        palette.GetNextColor();
        // A fresh request for the selected palette restarts the cycle, although this palette was
        // advanced one step past its first colour.
        Assert.Equal(first, handler.GetSelectedPalette().GetNextColor());
        // Rotating colours wrap by index: 10 modulo 8 is 2.
        Assert.Equal(palette.Colors[2], palette.GetRotatingColor(10));
        Assert.All(handler.GetLinkBadgePalette(50).Colors, c => Assert.Equal(50, c.Alpha));
    }

    [Fact]
    public void OwnPalette_Selected_DuplicateNameRefused_RemovedSelectionFallsBackToStandard()
    {
        var handler = new ColorHandler();
        handler.GetPalettes();
        var mine = handler.CreateNewPalette("Mine", editable: true, addDefaultColor: true);
        handler.SelectPalette("Mine");

        Assert.Same(mine, handler.GetSelectedPalette());
        // A second palette named Mine is refused with an OAException of priority 100.
        Assert.Equal(100, Assert.Throws<OAException>(() => handler.CreateNewPalette("Mine", true, false)).Priority);

        handler.RemovePalette("Mine");

        // Removing the selected palette leaves the default palette selected.
        Assert.Equal(Standard, handler.GetSelectedPalette().PaletteName);
    }

    [Fact]
    public void OcrCellAndLine_OrderWordsByRowThenX_AndSpanTheirWords()
    {
        var cell = new OCRCell();
        var line = new OCRLine();
        var words = new[]
        {
            new OCRWord("Bar", new Tesseract.Rect(60, 10, width: 20, height: 8), 10),
            new OCRWord("Bank", new Tesseract.Rect(10, 30, width: 30, height: 8), 30),
            new OCRWord("Kasse", new Tesseract.Rect(10, 12, width: 40, height: 9), 10),
            new OCRWord(" ", new Tesseract.Rect(0, 0, width: 500, height: 500), 10),
        };
        foreach (var w in words) { cell.AddWord(w); line.AddWord(w); }

        // Words sharing the third constructor argument 10 sort by X (space 0, Kasse 10, Bar 60)
        // although their Y values differ; Bank, with 30, comes last.
        Assert.Equal(new[] { " ", "Kasse", "Bar", "Bank" }, cell.GetWords());
        // The line box spans the visible words but not the blank one: X1 10 from Kasse and Bank,
        // Y1 10 from Bar, X2 80 from Bar's 60 + 20, Y2 38 from Bank's 30 + 8.
        Assert.Equal((10, 10, 80, 38), (line.BoundingBox.X1, line.BoundingBox.Y1, line.BoundingBox.X2, line.BoundingBox.Y2));
    }
}
