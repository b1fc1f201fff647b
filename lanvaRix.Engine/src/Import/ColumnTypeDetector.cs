using System;
using System.Globalization;
using lanvaRix.Data;

namespace lanvaRix.Engine.Import;

/// <summary>
/// Early-exit column type detector: callers can stop sampling rows once every
/// column has determined its type.
/// </summary>
internal sealed class ColumnTypeDetector
{
    private static readonly string[] DateFormats =
    [
        "dd.MM.yyyy", "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy HH:mm",
        "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss",
        "M/d/yyyy", "M/d/yyyy h:mm:ss tt"
    ];

    // Per-column candidate flags: DateTime, Long and Decimal.  A column is
    // "finished" when only one candidate remains (or all are eliminated).
    private readonly bool[] _canDateTime;
    private readonly bool[] _canLong;
    private readonly bool[] _canDecimal;
    private readonly bool[] _finished;
    private readonly CultureInfo _culture;
    private int _finishedCount;

    /// <summary>
    /// Every column starts with all three candidates open; values can only remove candidates.
    /// </summary>
    public ColumnTypeDetector(int columnCount, CultureInfo culture)
    {
        _culture = culture;
        _canDateTime = new bool[columnCount];
        _canLong = new bool[columnCount];
        _canDecimal = new bool[columnCount];
        _finished = new bool[columnCount];
        _finishedCount = 0;

        for (int i = 0; i < columnCount; i++)
        {
            _canDateTime[i] = true;
            _canLong[i] = true;
            _canDecimal[i] = true;
        }
    }

    /// <summary>True once every column has been fully typed.</summary>
    public bool IsAllFinished => _finishedCount == _canDateTime.Length;

    /// <summary>Feed one parsed row into the detector.</summary>
    public void Feed(string[] row)
    {
        // Short rows leave trailing columns untouched, and extra fields beyond columnCount are
        // ignored.
        int n = Math.Min(row.Length, _canDateTime.Length);
        for (int c = 0; c < n; c++)
        {
            if (_finished[c]) continue;
            string s = row[c];
            // Blank cells carry no evidence, so a column of only blanks never finishes and stays
            // typed as DateTime.
            if (string.IsNullOrWhiteSpace(s)) continue;

            // Try DateTime
            if (_canDateTime[c] && !TryParseDateTime(s))
                _canDateTime[c] = false;

            // Try Long
            if (_canLong[c] &&
                !long.TryParse(s, NumberStyles.Integer, _culture, out _))
                _canLong[c] = false;

            // Try Decimal
            if (_canDecimal[c] &&
                !decimal.TryParse(s, NumberStyles.Number, _culture, out _))
                _canDecimal[c] = false;

            // Column is finished once only one candidate remains
            // (or all have been eliminated — fallback to String).
            if (CountCandidates(c) <= 1 || IsStringOnly(c))
            {
                // Finished columns are skipped later, so a column that settled on Decimal is never
                // downgraded to String by a later value.
                _finished[c] = true;
                _finishedCount++;
            }
        }
    }

    /// <summary>Returns the best-guess SeriesDataType for a column index.</summary>
    public SeriesDataType GetDetectedType(int columnIndex)
    {
        // Priority order matters when several candidates remain, e.g. "20240101" parses as both
        // Long and Decimal and is reported as Long.
        if (_canDateTime[columnIndex]) return SeriesDataType.DateTime;
        if (_canLong[columnIndex])     return SeriesDataType.Long;
        if (_canDecimal[columnIndex])  return SeriesDataType.Decimal;
        return SeriesDataType.String;
    }

    private int CountCandidates(int i) =>
        (_canDateTime[i] ? 1 : 0) + (_canLong[i] ? 1 : 0) + (_canDecimal[i] ? 1 : 0);

    private bool IsStringOnly(int i) =>
        !_canDateTime[i] && !_canLong[i] && !_canDecimal[i];

    /// <summary>
    /// Dates use the invariant culture regardless of the column culture, so only the listed
    /// patterns are accepted.
    /// </summary>
    private static bool TryParseDateTime(string value) =>
        DateTime.TryParseExact(value, DateFormats,
            CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
}
