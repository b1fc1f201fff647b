// Stand-in for Tesseract.TesseractEngine and Tesseract.TesseractException of the Tesseract OCR wrapper (not
// served here). The native engine is not here, so the engine never initialises: its constructor throws a
// TesseractException, as the real one does when it cannot initialise (e.g. no tessdata for the language).
using System;

namespace Tesseract
{
    public class TesseractEngine : IDisposable
    {
        public TesseractEngine(string datapath, string language)
        {
            throw new TesseractException("Failed to initialise tesseract engine.");
        }

        public Page Process(Pix image, PageSegMode? pageSegMode = null)
        {
            return new Page();
        }

        public void Dispose()
        {
        }
    }

    public class TesseractException : Exception
    {
        public TesseractException(string message) : base(message)
        {
        }
    }
}
