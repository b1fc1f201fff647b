// Stand-in for Tesseract.Rect of the Tesseract OCR wrapper (not served here): a pixel rectangle
// given by its left/top corner and size, with the edge coordinates X1, Y1, X2, Y2 the callers read.
namespace Tesseract
{
    public struct Rect
    {
        private readonly int x;
        private readonly int y;
        private readonly int width;
        private readonly int height;

        public Rect(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public int X1 => x;
        public int Y1 => y;
        public int X2 => x + width;
        public int Y2 => y + height;
    }
}
