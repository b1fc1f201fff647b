using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Runtime;
using System.Buffers;
using System.Runtime.InteropServices;

namespace ApplicationLogic.IOWrapper.Reader
{
    /// <summary>
    /// WARNING: Is a CSV reader with custom requirements. The main difference to other Csv implementations is, that it is much more efficient in loading 
    /// and it does not require the number of columns per row to be the same as in the header! (If "short", then this causes the intended errorhandling of the TransformationTable operator).
    /// However - This csv reader has limitations as well: a row will be treated as a new row as soon as it detects a CrLf field - even if the CrLf-field is within a "text qualified" field !
    /// 
    /// Implementation of https://www.loc.gov/preservation/digital/formats/fdd/fdd000323.shtml, which actually is a mix of RFC 4180 and the ISO standard of "5.0 Modern CSV"
    /// https://en.wikipedia.org/wiki/Comma-separated_values does a pretty good job giving an overview on the different (unfortunately) "standards".
    /// Nevertheless, we here implement a very flexible reader, which tries to accomodate various source CSV structures.
    /// </summary>
    public class CSVReader: BaseReader
    {
        private StreamReader _TextReader;
        private string[] _Records;
        public char Delimiter { get; set; }
        public char TextQualifier { get; set; }
        public bool RemoveTextQualifiers { get; set; }
        /// <summary>
        /// The reader streams the file and cannot know the record count in advance.
        /// </summary>
        public override int RecordCount { get { throw new NotSupportedException(); } }

        public bool FixLineFeedsInQualifiedFields { get; set;  } = true;

        public CSVReader(string fileName, char delimiter, Encoding encoding, bool hasHeaderRecord, CultureInfo cultureInfo = null, char textQualifier = '\"', bool removeTextqualifiers = true): base(fileName, encoding, hasHeaderRecord)
        {
            Delimiter = delimiter;
            TextQualifier = textQualifier;
            RemoveTextQualifiers = removeTextqualifiers;

            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            // A null encoding lets the StreamReader detect it from a byte-order mark.
            _TextReader = (Encoding!=null) ? new System.IO.StreamReader(fs, encoding) : new System.IO.StreamReader(fs, true);
            CurrentRecord = 0;
        }

        public override List<string> GetColumnHeaders()
        {
            CurrentRecord++;
            // ReadLine does not honour qualifiers, so a header whose quoted field spans lines is
            // cut at the first line break.
            var header = Split(_TextReader.ReadLine(), Delimiter, TextQualifier, RemoveTextQualifiers);

            ColumnCount = header.Length;
            // The record buffer size is fixed from the header; every later row must split into at
            // least that many fields.
            _Records = new string[ColumnCount];

            return header.ToList();
        }

        /// <summary>
        /// Internally in this reader, we can specify columncount independently from the header count.
        /// This is used in functionality when we actually return records of varing size (as typically in describing error log records)
        /// The record array size needs to match the column count ofc.
        /// 
        /// This method, allows for a semi independent column count.
        /// </summary>
        /// <param name="columnCount"></param>
        public void SetColumnCount(int columnCount)
        {
            this.ColumnCount = columnCount;
            _Records = new string[ColumnCount];
        }

        public override string ReadLine()
        {
            CurrentRecord++;
            return _TextReader.ReadLine();
        }

        private string ReadLineByChar()
        {
            var oSb = new List<char>(512);
            int textQualifierChars = 0;
            bool flagPrevCrLfChar = false;

            while (!_TextReader.EndOfStream)
            {
                var ochar = (char)_TextReader.Read();

                if (ochar == TextQualifier && TextQualifier != 0)
                {
                    textQualifierChars++;
                    flagPrevCrLfChar = false;
                    oSb.Add(ochar);
                }
                else
                {
                    // An odd count of qualifiers seen so far means the current position is inside
                    // a quoted field.
                    var flagCrLfShield = ((textQualifierChars != 0 && textQualifierChars % 2 != 0)); // non zero, odd number 

                    if (ochar == '\r')
                    {
                        if (FixLineFeedsInQualifiedFields==false && flagCrLfShield==true)
                        {
                            oSb.Add(ochar);
                            flagPrevCrLfChar = false;
                        }
                        // CR is always dropped outside quotes and dropped inside quotes when
                        // fixing is on, so a bare CR never ends a row.
                        continue;  // if flagCrLfShield then we do not add this character, because ((FixLineFeedsInQualifiedFields == true) && (flagCrLfShield == true));
                    }
                    else if (ochar == '\n')
                    {
                        if (flagCrLfShield)
                        {
                            if (FixLineFeedsInQualifiedFields)
                            {
                                // A run of line feeds inside quotes becomes one space, for example
                                // "a\r\n\r\nb" inside quotes becomes "a b".
                                if (!flagPrevCrLfChar) { oSb.Add(' '); }
                                flagPrevCrLfChar = true;
                            }
                            else
                            {
                                oSb.Add(ochar);
                                flagPrevCrLfChar = false;
                            }
                            continue;
                        }
                        else // if not part of qualified field
                        {
                            flagPrevCrLfChar = false;
                            // An unquoted LF ends the row and is not kept.
                            break; // escape loop end return what we got up to this point
                        }
                    }
                    
                    flagPrevCrLfChar = false;
                    oSb.Add(ochar);
                }
            }
            
            // An empty line returns null like end of file, and callers loop past it.
            if(oSb.Count > 0)
            {
                return new string(CollectionsMarshal.AsSpan(oSb));
            }
            else
            {
                return null;
            }
            
        }

        private int CountTextQualifierChars(string line)
        {
            if (!string.IsNullOrWhiteSpace(line) && TextQualifier!=0)
            {
                int result = 0;
                for(int i = 0; i < line.Length; i++)
                {
                    if(line[i].Equals(TextQualifier)) { result++; }
                }
                return result;
            }
            return 0;
        }

        public override List<object> ReadNextRecord()
        {
            string psLine = null;
            // Reads until a non-empty line is found or the stream ends, and also while
            // CurrentRecord has not passed _SkipRows; with _SkipRows = 2 the first two rows are
            // read and thrown away.
            while (string.IsNullOrEmpty(psLine) && !_TextReader.EndOfStream || CurrentRecord < _SkipRows + 1)
            {
                CurrentRecord++;
                psLine = ReadLineByChar();
            }

            if (!string.IsNullOrEmpty(psLine))
            {
                // The buffer is shared between calls, so it is cleared so fields missing from a
                // short row do not keep old values.
                Array.Clear(_Records, 0, _Records.Length);

                // Surplus fields beyond the buffer are not stored; only rows with too few fields
                // raise an error.
                var recordsAssigned = Split(psLine.AsSpan(), Delimiter, TextQualifier, ref _Records);

                // A short row is an error; the message points to an unbalanced qualifier when the
                // count is odd.
                if(recordsAssigned < _Records.Length)
                {
                    // we still have records that was not assigned into the current row
                    // perhaps a text qualifier error occured.
                    // we add a warning that might be usefull
                    string textQualifierNotice = "";
                    if(TextQualifier != 0 && psLine.Contains(TextQualifier))
                    {
                        var foundChars = CountTextQualifierChars(psLine);
                        if (foundChars!=0 && foundChars % 2 != 0)
                        {
                            textQualifierNotice = string.Format(". The row contains an odd number (found: {1}) of 'text qualifier' characters ({0})", TextQualifier, foundChars);
                        }
                    }
                    throw new Exception($"CSVReader.ReadNextRecord(): Unexpected column count after splitting up the text.", 
                        new Exception($"Number of columns after split={recordsAssigned}. Expected count={_Records.Length}{textQualifierNotice}",
                        new Exception($"Row: {CurrentRecord - 1}, File: {FileName}",
                        new Exception($"Row content: {GetLineCutForException(psLine)}"))));
                }
                // A new list is returned each time, so callers may keep it while the buffer is
                // reused.
                return _Records.ToList<object>();
            }
            return null;
        }

        private string GetLineCutForException(string line)
        {
            // Cuts the row text at 5000 characters so a broken row cannot flood the exception
            // message.
            if (!string.IsNullOrEmpty(line)  &&  line.Length > 5000)
            {
                return line.Substring(0,5000) + "... (cut)";
            }
            return line;
        }

        public List<string> ReadNextRecordString()
        {
            string psLine = null;
            // Same skip and empty-line rule as ReadNextRecord.
            while (string.IsNullOrEmpty(psLine) && !_TextReader.EndOfStream || CurrentRecord < _SkipRows + 1)
            {
                CurrentRecord++;
                psLine = ReadLineByChar();
            }

            if (!string.IsNullOrEmpty(psLine))
            {
                Array.Clear(_Records, 0, _Records.Length);

                var recordsAssigned = Split(psLine.AsSpan(), Delimiter, TextQualifier, ref _Records);

                if (recordsAssigned < _Records.Length)
                {
                    // we still have records that was not assigned into the current row
                    // perhaps a text qualifier error occured.
                    // we add a warning that might be usefull
                    string textQualifierNotice = "";
                    if (TextQualifier != 0 && psLine.Contains(TextQualifier))
                    {
                        var foundChars = CountTextQualifierChars(psLine);
                        if (foundChars != 0 && foundChars % 2 != 0)
                        {
                            textQualifierNotice = string.Format(". The row contains an odd number (found: {1}) of 'text qualifier' characters ({0})", TextQualifier, foundChars);
                        }
                    }
                    throw new Exception($"CSVReader.ReadNextRecordString(): Unexpected column count after splitting up the text.",
                        new Exception($"Number of columns after split={recordsAssigned}. Expected count={_Records.Length}{textQualifierNotice}",
                        new Exception($"Row: {CurrentRecord - 1}, File: {FileName}",
                        new Exception($"Row content: {GetLineCutForException(psLine)}"))));
                }
                return _Records.ToList<string>();
            }
            return null;
        }

        public override void Dispose()
        {
            if (_TextReader != null) _TextReader.Dispose();
            _TextReader = null;
        }

        /// <summary>
        /// Fills roValues in place and returns the field count; qualifiers stay in the value and
        /// doubled qualifiers are collapsed, for "a;\"b;c\";d" it gives a, "b;c", d and returns 3.
        /// </summary>
        private static int Split(ReadOnlySpan<char> psExpression, char psDelimiter, char psTextQualifier, ref string[] roValues)
        {
            bool inText = false;
            bool flagHasTextQualifier = (psTextQualifier != '\0');
            // A zero delimiter falls back to the semicolon.
            if (psDelimiter == '\0') { psDelimiter = ';'; }

            long arrayLen = 0;
            if (psExpression != "") arrayLen = psExpression.Length;
            // An empty line assigns nothing and returns 0.
            if (arrayLen == 0) return 0;

            int currIndex = 0;
            int segmentStart = 0; 
            int segmentLength = 0;
            int prevQuotePos = -1;
            bool flagQuotesInside = false;

            // Process each character without allocating substrings for quotes
            for (int eachChar = 0; eachChar < arrayLen; eachChar++)
            {
                var ochar = psExpression[eachChar];
                if (ochar == psTextQualifier && flagHasTextQualifier)  // text qualifier found
                {
                    if (inText)
                    {
                        //This check allows you to correctly handle cases where an escaped 
                        //qualifier (represented by two consecutive text qualifier) appears within a quoted field. 
                        //It ensures that the text within the quotes is correctly processed, 
                        //accounting for escaped qualifiers without ending the quoted segment prematurely.
                        if (eachChar + 1 < arrayLen && psExpression[eachChar + 1] == psTextQualifier)
                        {
                            // Both characters stay in the slice; the pair is reduced to one when
                            // the segment is stored.
                            segmentLength += 2; // two text qualifier to be added as one at end
                            eachChar++; // Skip the next quote
                            flagQuotesInside = true; // we need to repace two text qualifier "" with one " when we are finished with segment.
                        }
                        else
                        {
                            inText = false;
                        }
                    }
                    else
                    {
                        inText = true;
                        // in-text, the first qualifier to be found dictates the text qualifier position.
                        // an opening qualifier at the start of the segment is left out of the slice (like the closing one)
                        if (prevQuotePos < 0)
                        {
                            prevQuotePos = eachChar;
                            if (eachChar == segmentStart) { segmentStart++; } else { segmentLength++; }
                        }
                    }
                }
                else if (ochar == psDelimiter)
                {
                    if (inText)
                    {
                        segmentLength++;
                    }
                    else
                    {
                        // We found a complete slice - we process it
                        if (segmentLength > 0 && currIndex < roValues.Length)
                        {
                            // we must remember includeing textQualifier characters and replace two text qualifier characters with one.
                            roValues[currIndex] = psExpression.Slice(segmentStart, segmentLength).ToString();
                            if (flagQuotesInside == true)
                            {
                               roValues[currIndex] = roValues[currIndex].Replace(new string(psTextQualifier, 2), psTextQualifier.ToString());
                            }
                                
                        }

                        // Prepare for next column segment
                        segmentStart = eachChar +1;
                        segmentLength = 0;
                        currIndex++;
                        prevQuotePos = -1;
                        flagQuotesInside = false;
                    }
                }
                else
                {
                    segmentLength++;
                }
            }

            // If a valid segment remsains after loop, process it.
            if (currIndex < roValues.Length && segmentLength > 0)
            {
                roValues[currIndex] = psExpression.Slice(segmentStart, segmentLength).ToString();
                if (flagQuotesInside == true)
                {
                    roValues[currIndex] = roValues[currIndex].Replace(new string(psTextQualifier, 2), psTextQualifier.ToString());
                }
            }

            // Counts the field after the last delimiter even when it is empty, so "a;b;" gives 3.
            return currIndex + 1;
        }

        /// <summary>
        /// Grows the array by one at each unquoted delimiter and removes qualifiers when asked;
        /// used only for the header line.
        /// </summary>
        private static string[] Split(string psExpression, char psDelimiter, char psTextQualifier, bool pbRemoveTextQualifiers)
        {
            bool inQuote = false;

            // A zero qualifier falls back to the double quote here, unlike the span version, where
            // zero turns quoting off.
            if (psTextQualifier == '\0') { psTextQualifier = '"'; }

            if (psDelimiter == '\0') { psDelimiter = ';'; }


            // Initialize variables
            long arrayLen = 0;
            if (psExpression != null) arrayLen = psExpression.Length;

            // Null or empty input returns null instead of an empty array.
            if (arrayLen == 0) return null;

            string[] retArray = new string[1];
            int currIndex = 0;
            int prevQuotePos = -1;

            for (int iChar = 0; iChar <= arrayLen - 1; iChar++)
            {
                var ochar = psExpression[iChar];
                if (ochar == psTextQualifier)
                {
                    if (inQuote)
                    {
                        // two "" => add one "
                        if (iChar + 1 < arrayLen && psExpression[iChar + 1] == psTextQualifier)
                        {
                            // Inside quotes a doubled qualifier adds one qualifier to the field.
                            retArray[currIndex] += ochar;
                            iChar++;
                        }
                        else
                        {
                            inQuote = false;
                            if (!pbRemoveTextQualifiers)
                            {
                                retArray[currIndex] += ochar;// here we do want to catch the ending "
                            }
                        }
                    }
                    else
                    {
                        inQuote = true;
                        if (prevQuotePos < 0) prevQuotePos = iChar;

                        if (!pbRemoveTextQualifiers)
                        {
                            retArray[currIndex] += ochar; 
                        }
                    }
                }
                else if (ochar == psDelimiter)
                {
                    if (inQuote)
                        // we have to catch the delmiter inside text
                        retArray[currIndex] += ochar;
                    else
                    {
                        prevQuotePos = -1;

                        var V = retArray;
                        // The new array is one slot longer than the current index so the next
                        // field has room; existing values are copied across.
                        retArray = new string[currIndex + 1 + 1];
                        if (V != null)
                            System.Array.Copy(V, retArray, System.Math.Min(currIndex + 1 + 1, V.Length));

                        currIndex++;
                    }
                }
                else
                    retArray[currIndex] += ochar;
            }

            return retArray;
        }
    }
}
