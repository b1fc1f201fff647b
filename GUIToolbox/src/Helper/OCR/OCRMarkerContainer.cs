/*
 * Holds a marker rectangle whose position and size are fractions of an image's dimensions. The
 * absolute properties scale them by ImageWidth and ImageHeight, which are set after construction
 * and read as 0 until then. CoordSizeTag is a text key built once from the constructor values.
 */
namespace GUIToolbox.Helper.OCR;

public class OCRMarkerContainer
{
    public double PosX { get; set; }
    public double PosY { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double ImageWidth { get; set; }
    public double ImageHeight { get; set; }
    public string CoordSizeTag { get; private set; }

    /// <summary>
    /// Multiplied in decimal and rounded to 4 places, half away from zero, e.g. PosX 0.25 on an
    /// 800-wide image gives 200.
    /// </summary>
    public double AbsolutePosX => (double)Math.Round((decimal)PosX * (decimal)ImageWidth, 4, MidpointRounding.AwayFromZero);
    public double AbsolutePosY => (double)Math.Round((decimal)PosY * (decimal)ImageHeight, 4, MidpointRounding.AwayFromZero);
    public double AbsoluteWidth => (double)Math.Round((decimal)Width * (decimal)ImageWidth, 4, MidpointRounding.AwayFromZero);
    public double AbsoluteHeight => (double)Math.Round((decimal)Height * (decimal)ImageHeight, 4, MidpointRounding.AwayFromZero);

    public OCRMarkerContainer(double pX, double pY, double width, double height)
    {
        PosX = pX;
        PosY = pY;
        Width = width;
        Height = height;

        // Fixed at construction, so later changes to PosX, PosY, Width or Height do not update it.
        // Values are rounded to 4 places, giving e.g. "0.5|0.25|0.1|0.2", and formatted with the
        // current culture's decimal separator.
        CoordSizeTag = string.Format(@"{0}|{1}|{2}|{3}",
            Math.Round((decimal)PosX, 4, MidpointRounding.AwayFromZero),
            Math.Round((decimal)PosY, 4, MidpointRounding.AwayFromZero),
            Math.Round((decimal)Width, 4, MidpointRounding.AwayFromZero),
            Math.Round((decimal)Height, 4, MidpointRounding.AwayFromZero)
        );
    }
}
