/*
 * Mutable settings bag carrying one OCR run's inputs: Tesseract data, mode and page segmentation,
 * confidence level, the source PDF page, crop rectangle and plain-text font.
 */
using System.Windows;
using Tesseract;

namespace GUIToolbox.Helper.OCR;

public class OCRSetupContainer
{
    public string TessData { get; set; }
    public string TessMode { get; set; }
    public PageSegMode TessPsMode { get; set; }
    public float TessConfidenceLevel { get; set; }
    public string PdfFile { get; set; }
    public int PdfPageNum { get; set; }
    /// <summary>
    /// Fully qualified because both System.Windows and Tesseract define a Rect type.
    /// </summary>
    public System.Windows.Rect CropRect { get; set; }
    public bool IsPlainText { get; set; }
    public string PlainTextFontName { get; set; }
    public long PdfCanvasRectangleModTicks { get; set; }

    public OCRSetupContainer() { }
}
