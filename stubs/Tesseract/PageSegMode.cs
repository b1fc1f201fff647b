// Stand-in for Tesseract.PageSegMode of the Tesseract OCR wrapper (not served here). The code only
// uses it as the type of a setting (OCRSetupContainer.TessPsMode), so no member is called.
namespace Tesseract
{
    public enum PageSegMode
    {
    }
}
