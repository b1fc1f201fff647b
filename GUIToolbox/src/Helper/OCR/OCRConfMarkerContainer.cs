/*
 * Extends a marker rectangle with OCR text, a guess and confidence statistics; SetConfidence
 * stores them rounded and ConfidenceInfo formats them for display.
 */
namespace GUIToolbox.Helper.OCR;

public class OCRConfMarkerContainer : OCRMarkerContainer
{
    public string OCRText { get; set; }
    public string OCRGuess { get; set; }
    public double MinConfidence { get; private set; }
    public double MaxConfidence { get; private set; }
    public double AvgConfidence { get; private set; }

    private int _confCount = 0;
    /// <summary>
    /// A count of 1 shows only the maximum; more than 1 shows minimum, maximum and average; 0 or
    /// less shows nothing.
    /// </summary>
    public string ConfidenceInfo
    {
        get
        {
            if (_confCount == 1) return $"{MaxConfidence}%";
            else if (_confCount > 1) return $"⯆{MinConfidence}% ⯅{MaxConfidence}% ∅{AvgConfidence}%";
            else return string.Empty;
        }
    }

    public OCRConfMarkerContainer(double pX, double pY, double width, double height) 
        : base(pX, pY, width, height) { }

    /// <summary>
    /// Rounds through decimal, half away from zero: min and max to 1 place, and the average
    /// sum/count to 2 places, e.g. sum 250 and count 3 give 83.33. A count of 0 makes the average
    /// 0. NaN or out-of-range values make the decimal cast throw OverflowException.
    /// </summary>
    public void SetConfidence(double min, double max, double sum, int count)
    {
        _confCount = count;

        MinConfidence = (double)Math.Round((decimal)min, 1, MidpointRounding.AwayFromZero);
        MaxConfidence = (double)Math.Round((decimal)max, 1, MidpointRounding.AwayFromZero);
        AvgConfidence = count != 0
            ? (double)Math.Round((decimal)sum / count, 2, MidpointRounding.AwayFromZero)
            : 0.0d;
    }
}
