/*
 * Read-only OCR word that holds its text, a Tesseract bounding box and the row key it was grouped
 * under, all set by the constructor.
 */
using Tesseract;

namespace GUIToolbox.Helper.OCR;

public class OCRWord
{
    private string _text;
    public string Text => _text;

    private Rect _boundingBox;
    public Rect BoundingBox => _boundingBox;

    private int _yRow = -1;
    public int YRow => _yRow;

    public OCRWord(string content, Rect boundBox, int yRow)
    {
        _text = content;
        _boundingBox = boundBox;
        _yRow = yRow;
    }
}
