// Stand-in for Tesseract.Pix, Page, ResultIterator and PageIteratorLevel of the Tesseract OCR wrapper (not
// served here): the members the PDF import's recognition run calls, with plain bodies. No engine starts here
// (see TesseractEngine), so nothing is recognised: a page has no words.
using System;

namespace Tesseract
{
    public enum PageIteratorLevel
    {
        TextLine = 2,
        Word = 3,
    }

    public class Pix : IDisposable
    {
        public static Pix LoadFromMemory(byte[] bytes)
        {
            return new Pix();
        }

        public void Dispose()
        {
        }
    }

    public class Page : IDisposable
    {
        public ResultIterator GetIterator()
        {
            return new ResultIterator();
        }

        public void Dispose()
        {
        }
    }

    public class ResultIterator : IDisposable
    {
        public void Begin()
        {
        }

        public bool Next(PageIteratorLevel level)
        {
            return false;
        }

        public bool IsAtBeginningOf(PageIteratorLevel level)
        {
            return false;
        }

        public bool TryGetBoundingBox(PageIteratorLevel level, out Rect bounds)
        {
            bounds = new Rect(0, 0, 0, 0);
            return false;
        }

        public string GetText(PageIteratorLevel level)
        {
            return null;
        }

        public float GetConfidence(PageIteratorLevel level)
        {
            return 0;
        }

        public void Dispose()
        {
        }
    }
}
