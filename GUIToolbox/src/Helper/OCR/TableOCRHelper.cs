/*
 * Turns PDF text rows read with PdfPig into a grid of OCRWord, keyed first by row position and
 * then by horizontal position. Positions are in scaled units relative to a crop rectangle. Each
 * PDF coordinate is scaled by dpiFactor, flipped from bottom-up to top-down, and offset by the
 * crop rectangle's top-left corner. Because of this, the sorted outer keys run top to bottom and
 * the inner keys run left to right.
 */
using GUIToolbox.Helper.PDF;
using System.Windows;
using UglyToad.PdfPig.Content;

namespace GUIToolbox.Helper.OCR;

public static class TableOCRHelper
{
    /// <summary>
    /// Returns an empty grid for null or empty input or a non-positive page height. Rows whose
    /// converted keys round to the same value share one inner dictionary. Within a row, words with
    /// the same rounded x keep only the first.
    /// </summary>
    public static SortedDictionary<int, SortedDictionary<int, OCRWord>> GetOCRWordDictionary
    (
        SortedDictionary<int, PDFTextRow> pdfDataDict,
        double pageHeight,
        Rect currRectArea,
        double dpiFactor
    )
    {
        SortedDictionary<int, SortedDictionary<int, OCRWord>> ocrWordDict = new();
        if (pdfDataDict == null || pdfDataDict.Count == 0 || pageHeight <= 0.0d) return ocrWordDict;

        // Scaled so the crop rectangle shares units with the scaled PDF coordinates it is
        // subtracted from.
        var currRect = new Rect(
            currRectArea.TopLeft.X * dpiFactor,
            currRectArea.TopLeft.Y * dpiFactor,
            currRectArea.Width * dpiFactor,
            currRectArea.Height * dpiFactor
        );

        double leftBoundary = currRect.TopLeft.X;
        double topBoundary = currRect.TopLeft.Y;
            
        foreach (var line in pdfDataDict.Keys)
        {
            // Example with dpiFactor 1, page height 792, row key 700 and crop top 50: (792 − 700)
            // − 50 = 42.
            int yLine = (int)Math.Round(
                ConvertPdfYTo72Dpi(line * dpiFactor, pageHeight * dpiFactor) - topBoundary,
                0,
                MidpointRounding.AwayFromZero 
            );

            ocrWordDict.TryAdd(yLine, new SortedDictionary<int, OCRWord>()); 
                
            foreach (Word w in pdfDataDict[line].Words)
            {
                // Measured from the crop rectangle's left edge, so words left of it get negative
                // keys.
                int xPosition = (int)Math.Round((w.BoundingBox.Left * dpiFactor - leftBoundary), 0, MidpointRounding.AwayFromZero);
                int yPosition = (int)Math.Round(
                    ConvertPdfYTo72Dpi(
                        w.BoundingBox.Top * dpiFactor,
                        pageHeight * dpiFactor) - topBoundary,
                    0,
                    MidpointRounding.AwayFromZero
                );
                    
                // The word's own y comes from its box top, while the row key yLine groups it with
                // its row.
                OCRWord wOCR = new OCRWord(w.Text,
                    new Tesseract.Rect(
                        xPosition, 
                        yPosition,
                        width: (int)Math.Round(w.BoundingBox.Width, 0, MidpointRounding.AwayFromZero),
                        height: (int)Math.Round(w.BoundingBox.Height, 0, MidpointRounding.AwayFromZero)
                        ),
                    yLine
                    );

                ocrWordDict[yLine].TryAdd(xPosition, wOCR);
            }
        }
            
        return ocrWordDict;
    }
        
    /// <summary>
    /// With the default sourceDpi of 72 the scale factor is 1, so this only flips the axis, e.g.
    /// page height 792 and y 700 give 92.
    /// </summary>
    private static double ConvertPdfYTo72Dpi(double yValuePdf, double pageHeightPdf, double sourceDpi = 72.0)
    {
        // PDF y=0 is at the bottom.
        // PNG y=0 is at the top.
        return (pageHeightPdf - yValuePdf) / sourceDpi * 72;
    }

}
