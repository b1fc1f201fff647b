using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace lanvaRix.Engine.Import;

/// <summary>
/// Low-level CSV line reader that respects text-qualifier escaping.
/// Handles embedded newlines inside quoted fields and doubled-qualifier
/// (<c>""</c>) escape sequences.
/// </summary>
internal sealed class CsvReader : IDisposable
{
    private readonly StreamReader _reader;
    private readonly char _delimiter;
    private readonly char _qualifier;
    // Reusable field-array buffer initialised from the header line.
    // Cleared and refilled by Split on every data row — avoids one array
    // allocation per row.
    private string[] _rowBuffer;

    public bool EndOfStream => _reader.EndOfStream;

    /// <summary>Current byte position in the underlying stream.</summary>
    public long StreamPosition => _reader.BaseStream.Position;

    /// <summary>Total byte length of the underlying stream.</summary>
    public long StreamLength => _reader.BaseStream.Length;

    public CsvReader(string filePath, char delimiter, Encoding encoding, char textQualifier = '"')
    {
        _delimiter = delimiter;
        _qualifier = textQualifier;
        // ReadWrite sharing lets the file be opened while another process still has it open for
        // writing.
        var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        try
        {
            _reader = new StreamReader(fs, encoding, detectEncodingFromByteOrderMarks: true);
        }
        catch
        {
            // Without this, a failing StreamReader constructor would leak the open file handle.
            fs.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Reads the first logical line and returns cleaned column header names.
    /// Returns null on an empty file or an empty first line.
    /// </summary>
    public IReadOnlyList<string> ReadHeader()
    {
        var headerLine = ReadLineByChar();
        if (headerLine == null) return null;
        var fields = SplitDynamic(headerLine, _delimiter, _qualifier, removeQualifiers: true);
        if (fields == null) return null; // empty line
        // The header field count fixes the row buffer width; longer data rows are truncated and
        // shorter ones leave null slots.
        _rowBuffer = new string[fields.Length];
        return Array.ConvertAll(fields, p => p ?? string.Empty);
    }

    /// <summary>
    /// Reads the next non-empty CSV row and returns the field strings.
    /// The returned array is a shared buffer that is overwritten by the next call —
    /// the caller must finish using (or copy) the values before invoking again.
    /// Empty unqualified fields are returned as null.
    /// Returns <c>null</c> at end-of-stream.
    /// </summary>
    public string[] ReadNextRow()
    {
        string logicalLine = null;
        // Blank physical lines return null from ReadLineByChar and are skipped here.
        while (logicalLine == null && !_reader.EndOfStream)
        {
            logicalLine = ReadLineByChar();
        }

        if (logicalLine == null) return null;
        // Without a header the first row sizes the buffer and is returned as a fresh array instead
        // of the shared buffer.
        if (_rowBuffer == null)
        {
            var fields = SplitDynamic(logicalLine, _delimiter, _qualifier, removeQualifiers: true, emptyIsNull: true);
            if (fields == null) return null;
            _rowBuffer = new string[fields.Length];
            return fields;
        }
        // Clearing is required because Split leaves slots past the last field unchanged, which
        // would otherwise keep the previous row's values.
        Array.Clear(_rowBuffer, 0, _rowBuffer.Length);
        Split(logicalLine.AsSpan(), _delimiter, _qualifier, ref _rowBuffer);
        return _rowBuffer;
    }

    public void Dispose() => _reader.Dispose();

    // ── Logical-line reader (qualified-field aware) ───────────────────────────

    /// <summary>
    /// Reads one logical CSV line, respecting the qualifier rule:
    /// a newline inside an open qualifier field (odd qualifier count so far) is
    /// replaced by a single space (consecutive newlines collapse into one);
    /// a newline outside a qualifier field ends the row.
    /// </summary>
    private string ReadLineByChar()
    {
        var buf = new List<char>(256);
        int qualifierCount = 0;
        bool lastWrittenWasNewline = false;

        while (!_reader.EndOfStream)
        {
            char ch = (char)_reader.Read();

            if (_qualifier != '\0' && ch == _qualifier)
            {
                // Count the qualifier and keep it — the split methods
                // handle its removal.
                qualifierCount++;
                lastWrittenWasNewline = false;
                buf.Add(ch);
            }
            else
            {
                // Determine whether we are inside a qualifier field.
                bool inQualifier = qualifierCount != 0 && (qualifierCount % 2) != 0;

                if (ch == '\r')
                {
                    // Only save \r when inside a qualifier — never end the
                    // logical line on \r; the following \n ends it.
                    if (inQualifier) buf.Add(ch);
                }
                else if (ch == '\n')
                {
                    if (!inQualifier) break; // Row terminator (both Unix \n and \r\n).

                    // Inside a qualifier field — embedded newline.
                    if (!lastWrittenWasNewline)
                        buf.Add(' ');
                    lastWrittenWasNewline = true;
                }
                else
                {
                    lastWrittenWasNewline = false;
                    buf.Add(ch);
                }
            }
        }

        // A line with only a newline or \r\n yields null, the same as end of stream.
        if (buf.Count <= 0) return null;
        return new string(CollectionsMarshal.AsSpan(buf));
    }

    // ── Static span-based splitter (reusable-buffer variant) ─────────────────────

    /// <summary>
    /// Splits <paramref name="line"/> at top-level delimiter positions into the
    /// pre-allocated <paramref name="dest"/> array — reusing the caller's buffer to
    /// avoid one allocation per row.  Fields beyond the length of
    /// <paramref name="dest"/> are dropped; slots beyond the actual field count
    /// are left unchanged.
    /// </summary>
    private static void Split(ReadOnlySpan<char> line, char delimiter, char qualifier, ref string[] dest)
    {
        if (line.IsEmpty) return;

        bool hasQualifier = qualifier != '\0';
        bool inQual = false;
        int start = 0;          // index of the first char of the current field in the buffer
        int len = 0;          // number of chars in the current field
        int fieldCount = 0;          // index of the next slot to fill in dest
        int firstQualPos = -1;  // position of the first opening qualifier in the current field, or -1
        bool hasEscaped = false;

        for (int i = 0; i < line.Length; i++)
        {
            char ch = line[i];

            if (hasQualifier && ch == qualifier)
            {
                if (inQual)
                {
                    // Inside a qualified field: check for the doubled-qualifier escape ("" → ").
                    if (i + 1 < line.Length && line[i + 1] == qualifier)
                    {
                        // Both qualifiers of an escape are kept in the span and collapsed later in
                        // CommitField.
                        len += 2;
                        i++;            // skip the second qualifier in the data
                        hasEscaped = true;
                        continue;
                    }
                    inQual = false;     // close of qualifier field
                }
                else
                {
                    inQual = true;
                    if (firstQualPos < 0)
                    {
                        firstQualPos = i;   // first opening qualifier of the field
                        // Skipping the opening qualifier assumes it is the field's first
                        // character; text before it would be cut short by one.
                        start++;
                    }
                }
            }
            else if (ch == delimiter && !inQual)
            {
                if (fieldCount < dest.Length)
                    dest[fieldCount] = CommitField(line, start, len, hasEscaped, firstQualPos);
                fieldCount++;
                start = i + 1;
                len = 0;
                firstQualPos = -1;
                hasEscaped = false;
                continue;
            }
            else
            {
                len++;
            }
        }

        // Flush the last field.
        if (fieldCount < dest.Length)
            dest[fieldCount] = CommitField(line, start, len, hasEscaped, firstQualPos);
    }

    private static string CommitField(ReadOnlySpan<char> line, int start, int len, bool hasEscaped, int firstQualPos)
    {
        if (len > 0)
        {
            // No escapes → single copy. Escapes → copy then single
            // string replace.
            if (!hasEscaped)
                return line.Slice(start, len).ToString();
            // The replacement is hard-coded to the double quote, so escapes with any other
            // qualifier are kept doubled.
            return line.Slice(start, len).ToString().Replace("\"\"", "\"");
        }
        // Empty field: if it opened with a qualifier it's a zero-length value,
        // otherwise it is returned as null.
        return firstQualPos < 0 ? null : string.Empty;
    }

    /// <summary>
    /// Splits <paramref name="line"/> into fields, optionally removing the
    /// qualifiers.  Delimiters inside a qualified section do not split.
    /// An empty qualified field becomes an empty string; an empty unqualified
    /// field becomes null when <paramref name="emptyIsNull"/> is set, otherwise
    /// an empty string.  Returns null for an empty line.
    /// </summary>
    private static string[] SplitDynamic(string line, char delimiter, char qualifier, bool removeQualifiers, bool emptyIsNull = false)
    {
        if (string.IsNullOrEmpty(line)) return null;

        // A missing qualifier falls back to double quote here, unlike Split, which then treats no
        // character as a qualifier.
        if (qualifier == '\0') qualifier = '"';
        string[] bufferedData = new string[1];
        bool inQualifier = false;
        int valueIndex = 0;
        bool hadQualifier = false;

        foreach (var ch in line)
        {
            if (ch == qualifier)
            {
                if (inQualifier)
                {
                    inQualifier = false;
                    if (!removeQualifiers) bufferedData[valueIndex] += ch;
                }
                else
                {
                    inQualifier = true;
                    hadQualifier = true;
                    if (!removeQualifiers) bufferedData[valueIndex] += ch;
                }
            }
            else if (ch == delimiter && !inQualifier)
            {
                bufferedData[valueIndex] = ResolveField(bufferedData[valueIndex], hadQualifier, emptyIsNull);
                hadQualifier = false;
                // The array grows by one per delimiter, so a line with n delimiters yields n+1
                // fields, including a trailing empty one.
                Array.Resize(ref bufferedData, valueIndex + 2);
                valueIndex++;
            }
            else
            {
                bufferedData[valueIndex] += ch;
            }
        }

        bufferedData[valueIndex] = ResolveField(bufferedData[valueIndex], hadQualifier, emptyIsNull);
        return bufferedData;
    }

    /// <summary>
    /// Resolves a finished field buffer: a non-empty value is returned as is,
    /// an empty qualified field becomes an empty string, and an empty
    /// unqualified field becomes null or an empty string depending on
    /// <paramref name="emptyIsNull"/>.
    /// </summary>
    private static string ResolveField(string raw, bool hadQualifier, bool emptyIsNull) =>
        raw ?? (hadQualifier ? string.Empty : emptyIsNull ? null : string.Empty);
}
