/*
 * Gathers the OCR words of one line and grows a bounding box that encloses all of them.
 */
using Tesseract;

namespace GUIToolbox.Helper.OCR;

public class OCRLine
{
    /// <summary>
    /// Before any word is added the fields still hold their sentinels, so the check fails and an
    /// empty rectangle is returned; otherwise width is X2 − X1.
    /// </summary>
    public Tesseract.Rect BoundingBox => _bbX1 >= 0 && _bbX2 >= 0 && _bbY1 >= 0 && _bbY2 >= 0
        ? new Rect(_bbX1, _bbY1, _bbX2 - _bbX1, _bbY2 - _bbY1)
        : new Rect(0, 0, 0, 0);

    public void AddWord(OCRWord word)
    {
        // Null or blank words are dropped and do not widen the box.
        if (word == null || string.IsNullOrWhiteSpace(word.Text)) return;

        _bbX1 = Math.Min(_bbX1, word.BoundingBox.X1);
        _bbX2 = Math.Max(_bbX2, word.BoundingBox.X2);
        _bbY1 = Math.Min(_bbY1, word.BoundingBox.Y1);
        _bbY2 = Math.Max(_bbY2, word.BoundingBox.Y2);

        _words.Add(word);
    }

    private List<OCRWord> _words = new();
    /// <summary>
    /// Sentinels chosen so that the first word's edges always replace them through Min and Max.
    /// </summary>
    private int _bbX1 = int.MaxValue, _bbX2 = int.MinValue;
    private int _bbY1 = int.MaxValue, _bbY2 = int.MinValue;
}
