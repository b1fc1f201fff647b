// Stand-in for Tesseract.PageSegMode of the Tesseract OCR wrapper (not served here): the page layout analysis
// the PDF import asks the engine for (OCRSetupContainer.TessPsMode); only the member the code sets.
namespace Tesseract
{
    public enum PageSegMode
    {
        Auto = 3,
    }
}
