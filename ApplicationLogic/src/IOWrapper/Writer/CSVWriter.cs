/*
 * Writes delimited text through CsvHelper's CsvWriter, which owns the StreamWriter opened on the
 * target file and closes it on disposal. Each header and record overload first converts string
 * values through the target encoding when EncodeInputStringsToTarget is set. It then collapses
 * line breaks inside strings when FixLineFeedsInInputStrings is set, writes each field and ends
 * the row with NextRecord. Only record writes advance RecordCounter; header writes do not. The
 * EncodeInputStrings overloads replace string elements in the caller's array or list in place.
 */
using CsvHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ApplicationLogic.IOWrapper.Writer
{
    public partial class CSVWriter : BaseWriter
    {
        private CsvWriter _Writer;
        public string Delimiter { get; protected set; }

        /// <summary>
        /// Multiple consecutive CR characters (only carriage return) gets fixed to single LF character
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex("\r+")]
        private static partial System.Text.RegularExpressions.Regex rx_CR();

        /// <summary>
        ///  Multiple consecutive LF characters (only line feed) gets fixed to a single space character
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex("\n+")]
        private static partial System.Text.RegularExpressions.Regex rx_LF();

        /// <summary>
        /// Multiple consecutive CRLF (Windows location break) characters get fixed to a single CR character
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex("(\r\n)+")]
        private static partial System.Text.RegularExpressions.Regex rx_CRLF();

        /// <summary>
        /// Passes flagAppend false, so an existing file is overwritten.
        /// </summary>
        public CSVWriter(string fileName, string delimiter, Encoding encoding, CultureInfo cultureInfo) : this (fileName,delimiter, encoding, cultureInfo, false) { }
        Encoding _encUnicode = Encoding.Unicode;
        
        /// <summary>
        /// This will automatically convert unicode input strings to target encoding, whenever a input string is written
        /// </summary>
        public bool EncodeInputStringsToTarget { get; set; } = true;
        public bool FixLineFeedsInInputStrings { get; set;  } = true;
        public CSVWriter(string fileName, string delimiter, Encoding encoding, CultureInfo cultureInfo, bool flagAppend) : base(fileName, encoding)
        {
            Delimiter = delimiter;
            // With flagAppend true the StreamWriter appends to an existing file instead of
            // truncating it. When the Encoding property is null, the StreamWriter default encoding
            // is used.
            TextWriter tw = (Encoding!=null) ? new StreamWriter(fileName, flagAppend, Encoding) : new StreamWriter(fileName, flagAppend);

            // The culture given here governs how CsvHelper formats non-string fields such as
            // numbers and dates. The delimiter is a string and may be longer than one character.
            var csvConfig = new CsvHelper.Configuration.CsvConfiguration(cultureInfo);
            csvConfig.Delimiter = Delimiter;

            // leaveOpen false makes disposing _Writer also close the underlying file stream.
            _Writer = new CsvWriter(tw, csvConfig, leaveOpen: false);
        }

        public override void Dispose()
        {
            _Writer.Dispose();
        }

        public override void WriteHeader(string[] header)
        {
            EncodeInputStrings(ref header);

            foreach (string str in header) { _Writer.WriteField(CheckAndFixLineFeeds(str)); }
            _Writer.NextRecord();
        }

        public override void WriteHeader(List<string> header)
        {
            EncodeInputStrings(ref header);

            foreach (var str in header) { _Writer.WriteField(CheckAndFixLineFeeds(str)); }
            _Writer.NextRecord();
        }

        public override void WriteRecord(object[] record)
        {
            EncodeInputStrings(ref record);

            foreach (var o in record)
            {
                if (o is string s)
                {
                    _Writer.WriteField(CheckAndFixLineFeeds(s));
                }
                else
                {
                    _Writer.WriteField(o);
                }                
            }
            _Writer.NextRecord();
            RecordCounter++;
        }

        /// <summary>
        /// The caller's array is modified: encoded and line-fixed values are stored back into it.
        /// It is then handed to the object[] overload, which encodes and fixes the strings once
        /// more and counts the record.
        /// </summary>
        public override void WriteRecord(string[] record)
        {
            EncodeInputStrings(ref record);

            for (int i = 0; i < record.Length; i++)
            {
                record[i] = CheckAndFixLineFeeds(record[i]);
            }
            object[] objRecord = record;
            WriteRecord(objRecord);
        }

        public override void WriteRecord(List<object> record)
        {
            EncodeInputStrings(ref record);

            foreach (var o in record)
            {
                if (o is string s)
                {
                    _Writer.WriteField(CheckAndFixLineFeeds(s));
                }
                else
                {
                    _Writer.WriteField(o);
                }
            }
            _Writer.NextRecord();
            RecordCounter++;
        }

        public override void WriteRecord(List<string> record)
        {
            EncodeInputStrings(ref record);

            foreach (var o in record)
            {
                _Writer.WriteField(CheckAndFixLineFeeds(o));
            }
            _Writer.NextRecord();
            RecordCounter++;
        }

        private void EncodeInputStrings(ref object[] record)
        {
            // With the flag off, strings reach CsvHelper in their original form.
            if(EncodeInputStringsToTarget == false) { return ; }
            for (int i = 0; i < record.Length; i++)
            {
                if (record[i] is string s)
                {
                    record[i] = GetEncodedString(s);
                }
            }
        }

        private void EncodeInputStrings(ref string[] record)
        {
            if (EncodeInputStringsToTarget == false) { return; }
            for (int i = 0; i < record.Length; i++)
            {
                record[i] = GetEncodedString(record[i]);
            }
        }

        private void EncodeInputStrings(ref List<object> record)
        {
            if (EncodeInputStringsToTarget == false) { return; }
            for (int i = 0; i < record.Count; i++)
            {
                if (record[i] is string s)
                {
                    record[i] = GetEncodedString(s);
                }
            }
        }

        private void EncodeInputStrings(ref List<string> record)
        {
            if (EncodeInputStringsToTarget == false) { return; }
            for (int i = 0; i < record.Count; i++)
            {
                record[i] = GetEncodedString(record[i]);
            }
        }

        /// <summary>
        /// Converts the text to UTF-16 bytes, then into the target encoding and back to a string.
        /// Characters the target cannot represent come back as that encoding's fallback output.
        /// Null or whitespace-only input, and any conversion failure, return the input unchanged.
        /// </summary>
        private string GetEncodedString(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) { return input; }
            try
            {
                var unicodeBytes = _encUnicode.GetBytes(input);
                var convertedBytes = Encoding.Convert(_encUnicode, Encoding, unicodeBytes);
                return Encoding.GetString(convertedBytes);
            }
            catch
            {
                // can not convert this
                return input;
            }
        }

        /// <summary>
        /// The three replacements run in this order so that every run of CR and LF characters ends
        /// up as one space. For example, "a\r\n\r\nb" becomes "a\rb", then "a\nb", then "a b". Null
        /// and empty input pass through.
        /// </summary>
        private string CheckAndFixLineFeeds(string psInput)
        {
            if (FixLineFeedsInInputStrings == false) { return psInput; }
            if (!string.IsNullOrEmpty(psInput))
            {
                psInput = rx_CRLF().Replace(psInput, "\r");
                psInput = rx_CR().Replace(psInput, "\n");
                psInput = rx_LF().Replace(psInput, " ");
            }
            return psInput;
        }
    }
}
