/*
 * Writes a table as a single JSON object. WriteHeader emits the column list and row count and
 * opens the rows array, each WriteRecord appends one row as a JSON array, and Dispose closes the
 * array and the object and releases the file. Calls must come in that order, with WriteHeader once
 * before any record, for the output to be valid JSON. Values are formatted by hand.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace ApplicationLogic.IOWrapper.Writer
{
    public sealed class JSONTableWriter : IDisposable
    {
        public string FileName { get; }

        private StreamWriter _writer;

        public int RecordCounter { get; private set; }

        public JSONTableWriter(string fileName, Encoding encoding)
        {
            FileName = fileName;

            // Any existing file is removed first, so each writer starts an empty document.
            if (File.Exists(fileName)) { File.Delete(fileName); }
            _writer = new StreamWriter(fileName, false, encoding);
        }

        /// <summary>
        /// Write the JSON header with metadata about the table structure
        /// </summary>
        public void WriteHeader(string[] headers, Type[] columnTypes, int rowCount)
        {
            _writer.WriteLine("{");
            _writer.WriteLine("  \"structureType\": \"openAnalyzerX JSON Table v1.0\",");
            _writer.WriteLine($"  \"columnCount\": {headers.Length},");
            _writer.WriteLine("  \"columns\": [");
            
            for (int i = 0; i < headers.Length; i++)
            {
                // columnTypes must have at least as many entries as headers. Only each type's
                // short Name is written, for example "Int32".
                string colInfo = $"    {{ \"name\": \"{EscapeJsonString(headers[i])}\", \"type\": \"{EscapeJsonString(columnTypes[i].Name)}\" }}";
                _writer.Write(colInfo);
                if (i < headers.Length - 1) { _writer.WriteLine(","); } else { _writer.WriteLine(); }
            }            
            
            _writer.WriteLine("  ],");
            // rowCount is written as given and is never compared with the rows written later.
            _writer.WriteLine($"  \"rowCount\": {rowCount},");
            _writer.WriteLine("  \"rows\": [");
        }

        /// <summary>
        /// Write a data record in JSON format (array of values)
        /// </summary>
        public void WriteRecord(object[] record)
        {
            // The separator for the previous row is written before each later row, so the last row
            // has no trailing comma. For example, {1, "x", null} becomes [1, "x", null].
            if (RecordCounter > 0) { _writer.WriteLine(","); }

            _writer.Write("    [");
            for (int i = 0; i < record.Length; i++)
            {
                _writer.Write(FormatJsonValue(record[i]));
                if (i < record.Length - 1) { _writer.Write(", "); }
            }
            _writer.Write("]");

            RecordCounter++;
        }

        /// <summary>
        /// Write the JSON footer and close the JSON structure
        /// </summary>
        public void Dispose()
        {
            // Setting _writer to null makes any later Dispose call do nothing, so the footer is
            // written once.
            if (_writer != null)
            {
                if (RecordCounter > 0) { _writer.WriteLine(); }
                _writer.WriteLine("  ]");
                _writer.WriteLine("}");
                _writer.Dispose();
                _writer = null;
            }
        }

        /// <summary>
        /// Format a single value for JSON output
        /// </summary>
        private static string FormatJsonValue(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return "null";
            }

            // Types without a branch here, such as double, are written as quoted strings from
            // ToString.
            return value switch
            {
                string strValue => $"\"{EscapeJsonString(strValue)}\"",
                decimal decValue => decValue.ToString(CultureInfo.InvariantCulture),
                long longValue => longValue.ToString(CultureInfo.InvariantCulture),
                int intValue => intValue.ToString(CultureInfo.InvariantCulture),
                bool boolValue => boolValue ? "true" : "false",
                DateTime dateValue => $"\"{dateValue:yyyy-MM-ddTHH:mm:ss.fff}\"",
                DateOnly dateOnly => $"\"{dateOnly:yyyy-MM-dd}\"",
                Guid guidValue => $"\"{guidValue:D}\"",
                _ => $"\"{EscapeJsonString(value.ToString())}\""
            };
        }

        /// <summary>
        /// Escape special characters for JSON strings
        /// </summary>
        private static string EscapeJsonString(string str)
        {
            if (string.IsNullOrEmpty(str)) { return string.Empty; }
            
            // Backslashes are doubled first, so the backslashes added by the later replacements
            // are not doubled again.
            return str.Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\n", "\\n")
                .Replace("\r", "\\r")
                .Replace("\t", "\\t");
        }
    }
}
