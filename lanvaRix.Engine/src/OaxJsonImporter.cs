/*
 * Converts a ChartDataContainer to and from a JSON table document. The document has a
 * "structureType" string, a "columns" array of name/type objects and a "rows" array of cell
 * arrays. Export streams the rows out with Utf8JsonWriter, column by column within each row.
 * Import reads the stream in fixed-size chunks through a resumable Utf8JsonReader and a small
 * state machine. Cells are gathered into per-column object lists, and each list becomes a typed
 * series once the reader reaches the end of the stream. The type names written by OaxTypeName are
 * the same strings that ParseCell and CreateSeries switch on, so exported files import back with
 * matching types.
 */
using lanvaRix.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace lanvaRix.Engine
{
    public static class OaxJsonImporter
    {
        /// <summary>
        /// Byte size of each read chunk in ImportCore, also used as the FileStream buffer size.
        /// </summary>
        private const int ChunkSize = 65536;

        /// <summary>
        /// Matches "openAnalyzerX JSON Table v" plus at least one digit at the start of the string.
        /// There is no end anchor, so "…v12" and "…v1 extra" both pass.
        /// </summary>
        private static readonly Regex _structureTypeRegex = new Regex(
            @"^openAnalyzerX JSON Table v\d+", RegexOptions.Compiled);

        // -----------------------------------------------------------------------
        // Export
        // -----------------------------------------------------------------------
        public static void Export(
            ChartDataContainer container,
            Stream stream,
            IProgress<int>? progress = null,
            CancellationToken ct = default)
        {
            // Disposing the writer at the end of the method flushes the buffered JSON into the
            // stream. The stream itself is left open for the caller.
            using var writer = new Utf8JsonWriter(stream,
                new JsonWriterOptions { Indented = true });

            writer.WriteStartObject();
            // Import rejects a file unless this string matches _structureTypeRegex.
            writer.WriteString("structureType", "openAnalyzerX JSON Table v1");

            // Columns
            var series = container.GetAllSeries();
            writer.WriteStartArray("columns");
            foreach (var s in series)
            {
                writer.WriteStartObject();
                writer.WriteString("name", s.Name);
                writer.WriteString("type", OaxTypeName(s.DataType));
                writer.WriteEndObject();
            }
            writer.WriteEndArray();

            // Rows — stream directly from series, no intermediate buffer
            int maxCount = Math.Max(container.RowCount, 1);
            int lastReported = -1;

            writer.WriteStartArray("rows");
            for (int r = 0; r < maxCount; r++)
            {
                ct.ThrowIfCancellationRequested();
                writer.WriteStartArray();
                foreach (var s in series)
                {
                    // A series holding fewer values than the row count gets null cells for the
                    // missing rows, so every row array has one cell per column.
                    var vals = (IReadOnlyList<object?>)s.ValuesAsObjects;
                    object? val = r < vals.Count ? vals[r] : null;
                    WriteValue(writer, val, s.DataType);
                }
                writer.WriteEndArray();

                // The integer percentage is reported only when it changes. With 200 rows, r=0
                // gives 0, r=1 gives 1, and r=199 gives 100, so at most 101 reports are made.
                int pct = (r + 1) * 100 / maxCount;
                if (pct != lastReported) { progress?.Report(pct); lastReported = pct; }
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }

        /// <summary>
        /// Runs Export on a thread-pool thread. If ct is already cancelled before the task starts,
        /// the task is cancelled without writing anything.
        /// </summary>
        public static Task ExportAsync(
            ChartDataContainer container,
            Stream stream,
            IProgress<int>? progress = null,
            CancellationToken ct = default)
            => Task.Run(() => Export(container, stream, progress, ct), ct);

        /// <summary>
        /// Maps a series type to the type string stored in "columns". Any type not listed is
        /// exported as "String".
        /// </summary>
        private static string OaxTypeName(SeriesDataType type) => type switch
        {
            SeriesDataType.Int => "Int32",
            SeriesDataType.Long => "Int64",
            SeriesDataType.Decimal => "Decimal",
            SeriesDataType.Float => "Float",
            SeriesDataType.DateTime => "DateTime",
            SeriesDataType.Bool => "Boolean",
            _ => "String",
        };

        /// <summary>
        /// A null value is written as JSON null whatever the column type. Other values are cast to
        /// the CLR type implied by the series type.
        /// </summary>
        private static void WriteValue(Utf8JsonWriter writer, object? value, SeriesDataType type)
        {
            if (value is null) { writer.WriteNullValue(); return; }
            switch (type)
            {
                case SeriesDataType.DateTime:
                    // The "O" round-trip format keeps the DateTime kind and full precision.
                    // ParseCell reads it back with DateTimeStyles.RoundtripKind.
                    writer.WriteStringValue(((DateTime)value).ToString("O", System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case SeriesDataType.Long:
                    writer.WriteNumberValue((long)value);
                    break;
                case SeriesDataType.Int:
                    writer.WriteNumberValue((int)value);
                    break;
                case SeriesDataType.Decimal:
                    writer.WriteNumberValue((decimal)value);
                    break;
                case SeriesDataType.Float:
                    writer.WriteNumberValue((float)value);
                    break;
                case SeriesDataType.Bool:
                    writer.WriteBooleanValue((bool)value);
                    break;
                default:
                    // Unlisted types are written through ToString, which matches the "String" name
                    // OaxTypeName gives them.
                    writer.WriteStringValue(value.ToString() ?? "");
                    break;
            }
        }

        // -----------------------------------------------------------------------
        // Import — chunked streaming Utf8JsonReader state machine
        // -----------------------------------------------------------------------

        private enum ParseState
        {
            /// <summary>
            /// Waiting for a top-level property name. Each name routes to a state that reads that
            /// property's value.
            /// </summary>
            Root,
            ReadStructureType,
            /// <summary>
            /// Column definitions move from AwaitColumns to InColumnsArray to InColumnObject, and
            /// back to InColumnsArray after each object.
            /// </summary>
            AwaitColumns, InColumnsArray, InColumnObject,
            AwaitRows, InRowsArray, InRow,
            /// <summary>
            /// SkipValue and SkipNested discard the values of unknown top-level properties,
            /// including nested objects and arrays.
            /// </summary>
            SkipValue, SkipNested
        }

        public static ChartDataContainer Import(string filePath)
        {
            // FileShare.Read lets other readers open the file while the import runs.
            using var fs = new FileStream(filePath, FileMode.Open,
                FileAccess.Read, FileShare.Read, ChunkSize);
            return ImportCore(fs, null, CancellationToken.None);
        }

        public static ChartDataContainer Import(Stream stream)
            => ImportCore(stream, null, CancellationToken.None);

        public static Task<ChartDataContainer> ImportAsync(
            string filePath,
            IProgress<int>? progress = null,
            CancellationToken ct = default)
            => Task.Run(() =>
            {
                using var fs = new FileStream(filePath, FileMode.Open,
                    FileAccess.Read, FileShare.Read, ChunkSize);
                return ImportCore(fs, progress, ct);
            }, ct);

        public static Task<ChartDataContainer> ImportAsync(
            Stream stream,
            IProgress<int>? progress = null,
            CancellationToken ct = default)
            => Task.Run(() => ImportCore(stream, progress, ct), ct);

        /// <summary>
        /// Requires a seekable stream, because it calls Seek and Length. Results are built in raw
        /// lists while parsing and become typed series only after the final chunk.
        /// </summary>
        private static ChartDataContainer ImportCore(
            Stream stream,
            IProgress<int>? progress,
            CancellationToken ct)
        {
            var bom = new byte[3];
            int bomOffset = 0;
            // Skips a UTF-8 byte order mark if one is present. Otherwise the stream is rewound so
            // the first bytes are parsed as JSON.
            if (stream.Read(bom, 0, 3) == 3
                && bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF)
                bomOffset = 3;
            else
                stream.Seek(0, SeekOrigin.Begin);

            // This is the denominator for the progress percentage. It excludes the BOM and is
            // floored at 1 to avoid dividing by zero.
            long totalLength = Math.Max(stream.Length - bomOffset, 1);

            // Results accumulated during parsing, converted to series at the end
            string? structureType = null;
            var columnMeta = new List<(string name, string typeName)>();
            var columnValues = new List<List<object?>>();
            bool columnsInitialized = false;

            var state = ParseState.Root;
            // These locals keep the parser's position between chunks, because the state machine
            // can stop in the middle of any column object or row.
            string? keyName = null, cname = null, ctype = null, pendingKey = null;
            List<object?>? currentRow = null;
            int cellIndex = 0, skipDepth = 0;

            var chunkBuffer = new byte[ChunkSize];
            // Holds the bytes of a token split across a chunk boundary. The reader does not
            // consume an incomplete token, so those bytes are prepended to the next chunk.
            byte[] carry = Array.Empty<byte>();     // incomplete tail from previous chunk
            int carryLen = 0;
            long filePos = 0;
            int lastReported = -1;

            // JsonReaderState keeps nesting depth and token context between successive
            // Utf8JsonReader instances. Each chunk's reader resumes where the previous one
            // stopped.
            var readerState = new JsonReaderState(new JsonReaderOptions { AllowTrailingCommas = true });

            bool isFinalBlock = false;
            while (!isFinalBlock)
            {
                ct.ThrowIfCancellationRequested();

                int bytesRead = stream.Read(chunkBuffer, 0, chunkBuffer.Length);
                // A short read marks the last block. For a file whose length is an exact multiple
                // of ChunkSize, the final read returns 0 bytes and ends the loop.
                isFinalBlock = bytesRead < chunkBuffer.Length;

                byte[] work;
                if (carryLen > 0)
                {
                    // With carry, a new buffer is built from the leftover tail followed by the
                    // fresh bytes. Because carry is always copied out with ToArray, reusing
                    // chunkBuffer on the next read cannot overwrite it.
                    work = new byte[carryLen + bytesRead];
                    carry.AsSpan(0, carryLen).CopyTo(work);
                    chunkBuffer.AsSpan(0, bytesRead).CopyTo(work.AsSpan(carryLen));
                }
                else
                {
                    // Zero-copy fast path: hand off the buffer slice directly
                    work = bytesRead == chunkBuffer.Length
                        ? chunkBuffer
                        : chunkBuffer.AsSpan(0, bytesRead).ToArray();
                }

                // This is the total number of bytes handed to the reader, e.g. 10 carried plus
                // 65536 read gives 65546.
                int workLen = carryLen + bytesRead;
                var reader = new Utf8JsonReader(work.AsSpan(0, workLen),
                    isFinalBlock, readerState);

                // Read returns false when the chunk ends, whether after a complete token or before
                // a partial one. The unconsumed bytes become the next carry.
                while (reader.Read())
                {
                    switch (state)
                    {
                        case ParseState.Root:
                            if (reader.TokenType == JsonTokenType.PropertyName)
                            {
                                keyName = reader.GetString();
                                // A top-level name is routed to its handler, and any other name
                                // has its value skipped. Column names and row cells never reach
                                // this switch because they are handled in their own states.
                                state = keyName switch
                                {
                                    "structureType" => ParseState.ReadStructureType,
                                    "columns" => ParseState.AwaitColumns,
                                    "rows" => ParseState.AwaitRows,
                                    _ => ParseState.SkipValue,
                                };
                            }
                            break;

                        case ParseState.ReadStructureType:
                            structureType = reader.GetString();
                            state = ParseState.Root;
                            break;

                        case ParseState.AwaitColumns:
                            if (reader.TokenType == JsonTokenType.StartArray)
                                state = ParseState.InColumnsArray;
                            break;

                        case ParseState.InColumnsArray:
                            if (reader.TokenType == JsonTokenType.StartObject)
                            {
                                cname = ctype = null;
                                pendingKey = null;
                                state = ParseState.InColumnObject;
                            }
                            else if (reader.TokenType == JsonTokenType.EndArray)
                                state = ParseState.Root;
                            break;

                        case ParseState.InColumnObject:
                            if (reader.TokenType == JsonTokenType.PropertyName)
                                pendingKey = reader.GetString();
                            else if (reader.TokenType == JsonTokenType.String)
                            {
                                // The name and type values can appear in either order. Keys other
                                // than "name" and "type" are ignored.
                                if (pendingKey == "name") cname = reader.GetString();
                                else if (pendingKey == "type") ctype = reader.GetString();
                            }
                            else if (reader.TokenType == JsonTokenType.EndObject)
                            {
                                // A column object without a non-empty name is dropped. A missing
                                // type defaults to "String".
                                if (!string.IsNullOrEmpty(cname))
                                    columnMeta.Add((cname!, ctype ?? "String"));
                                state = ParseState.InColumnsArray;
                            }
                            break;

                        case ParseState.AwaitRows:
                            if (reader.TokenType == JsonTokenType.StartArray)
                            {
                                // Validation happens when rows start, so structureType and columns
                                // must appear before "rows" in the document to be counted.
                                ValidateHeader(structureType, columnMeta);
                                // The guard keeps a second "rows" array from adding another set of
                                // column lists. Rows from the second array are appended to the
                                // same lists.
                                if (!columnsInitialized)
                                {
                                    columnValues.AddRange(columnMeta.Select(_ => new List<object?>()));
                                    columnsInitialized = true;
                                }
                                state = ParseState.InRowsArray;
                            }
                            break;

                        case ParseState.InRowsArray:
                            if (reader.TokenType == JsonTokenType.StartArray)
                            {
                                currentRow = new List<object?>(columnMeta.Count);
                                cellIndex = 0;
                                state = ParseState.InRow;
                            }
                            else if (reader.TokenType == JsonTokenType.EndArray)
                                state = ParseState.Root;
                            break;

                        case ParseState.InRow:
                            if (reader.TokenType == JsonTokenType.EndArray)
                            {
                                // Short rows are padded with nulls, e.g. a 2-cell row under 3
                                // columns gets null as its third value. Cells beyond the column
                                // count are parsed but not copied into any column.
                                while (currentRow!.Count < columnMeta.Count)
                                    currentRow.Add(null);
                                for (int c = 0; c < columnMeta.Count; c++)
                                    columnValues[c].Add(currentRow[c]);
                                currentRow = null;
                                state = ParseState.InRowsArray;
                            }
                            else
                            {
                                // Cells past the defined columns get a null type name, which sends
                                // them to ParseCell's default string branch.
                                string? typeName = cellIndex < columnMeta.Count
                                    ? columnMeta[cellIndex].typeName : null;
                                currentRow!.Add(ParseCell(ref reader, typeName));
                                cellIndex++;
                            }
                            break;

                        // A primitive value after an unknown name is consumed by this single Read,
                        // which returns the parser to Root.
                        case ParseState.SkipValue:
                            if (reader.TokenType == JsonTokenType.StartObject
                                || reader.TokenType == JsonTokenType.StartArray)
                            {
                                skipDepth = 1;
                                state = ParseState.SkipNested;
                            }
                            else
                                state = ParseState.Root;
                            break;

                        case ParseState.SkipNested:
                            if (reader.TokenType == JsonTokenType.StartObject
                                || reader.TokenType == JsonTokenType.StartArray)
                                skipDepth++;
                            else if (reader.TokenType == JsonTokenType.EndObject
                                     || reader.TokenType == JsonTokenType.EndArray)
                            {
                                // The depth counts the opening token already seen, so the value
                                // ends when the depth returns to 0. For example, {"a":[1]} rises
                                // to 2 and falls back to 0 at the final "}".
                                if (--skipDepth == 0)
                                    state = ParseState.Root;
                            }
                            break;
                    }
                }

                readerState = reader.CurrentState;
                // BytesConsumed covers the carried prefix as well as the new bytes. Whatever is
                // past it is an incomplete token that must be carried.
                int consumed = (int)reader.BytesConsumed;
                int leftover = workLen - consumed;

                // Only account for bytes from stream, not from the carry prefix
                filePos += (consumed - carryLen);

                carry = leftover > 0
                    ? work.AsSpan(consumed, leftover).ToArray()
                    : Array.Empty<byte>();
                carryLen = leftover > 0 ? leftover : 0;

                if (progress is not null)
                {
                    // Progress is capped at 99 while reading. 100 is reported only after the loop
                    // completes.
                    int pct = (int)Math.Min(99, filePos * 100L / totalLength);
                    if (pct != lastReported) { progress.Report(pct); lastReported = pct; }
                }
            }

            progress?.Report(100);

            // Covers files with no "rows" property. The header is still validated, and each column
            // ends up as an empty series.
            if (!columnsInitialized)
            {
                ValidateHeader(structureType, columnMeta);
                columnValues.AddRange(columnMeta.Select(_ => new List<object?>()));
            }

            // Convert accumulated raw values to typed series
            var container = new ChartDataContainer();
            for (int c = 0; c < columnMeta.Count; c++)
                container.AddSeries(CreateSeries(columnMeta[c].name,
                    columnMeta[c].typeName, columnValues[c]));

            return container;
        }

        private static void ValidateHeader(
            string? structureType,
            List<(string name, string typeName)> columns)
        {
            if (string.IsNullOrEmpty(structureType)
                || !_structureTypeRegex.IsMatch(structureType))
                throw new InvalidDataException(
                    $"File is not a valid OAX JSON Table (structureType: '{structureType}').");

            if (columns.Count == 0)
                throw new InvalidDataException("File contains no column definitions.");
        }

        /// <summary>
        /// A token that does not fit the column type becomes null instead of raising an error. For
        /// example, "12" as a string or 3.5 in an Int32 column both yield null.
        /// </summary>
        private static object? ParseCell(ref Utf8JsonReader reader, string? typeName)
        {
            if (reader.TokenType == JsonTokenType.Null) return null;
            return typeName switch
            {
                "String" or "Guid" => reader.TokenType == JsonTokenType.String
                              ? reader.GetString() : null,
                "DateTime" => reader.TokenType == JsonTokenType.String
                              && DateTime.TryParse(reader.GetString(), null,
                                  System.Globalization.DateTimeStyles.RoundtripKind, out var dt)
                              ? dt : null,
                "Int32" => reader.TokenType == JsonTokenType.Number
                              && reader.TryGetInt32(out int i32)
                              ? i32 : null,
                "Int64" => reader.TokenType == JsonTokenType.Number
                              && reader.TryGetInt64(out long i64)
                              ? i64 : null,
                "Double" or "Decimal" => reader.TokenType == JsonTokenType.Number
                              && reader.TryGetDecimal(out decimal dec)
                              ? dec : null,
                "Float" => reader.TokenType == JsonTokenType.Number
                              && reader.TryGetSingle(out float flt)
                              ? flt : null,
                "Boolean" => reader.TokenType == JsonTokenType.True ? true
                           : reader.TokenType == JsonTokenType.False ? false
                           : null,
                _ => reader.TokenType == JsonTokenType.String
                         ? reader.GetString()
                         : null,
            };
        }

        /// <summary>Build a typed series from the raw object list collected during parsing.</summary>
        private static IDataSeries CreateSeries(string name, string typeName, List<object?> values)
        {
            // Each raw list is converted to the series type that matches ParseCell's output for
            // the same type name. Guid and unknown type names produce string series.
            return typeName switch
            {
                "DateTime" => Fill<DateTime>(name, values, v => (DateTime)v!),
                "Int32" => Fill<int>(name, values, v => (int)v!),
                "Int64" => Fill<long>(name, values, v => (long)v!),
                "Decimal" or "Double" => Fill<decimal>(name, values, v => (decimal)v!),
                "Float" => Fill<float>(name, values, v => (float)v!),
                "Boolean" => Fill<bool>(name, values, v => (bool)v!),
                _ => Fill<string>(name, values, v => v as string ?? v!.ToString()!)
            };
        }

        /// <summary>
        /// Null entries become nulls in the series, and all other entries pass through the cast
        /// delegate. The series keeps the same length and row order as the raw list.
        /// </summary>
        private static DataSeries<T> Fill<T>(
            string name,
            List<object?> src,
            Func<object?, T> cast)
        {
            var series = new DataSeries<T>(name);
            foreach (var v in src)
            {
                if (v is null) series.AddNull();
                else series.Add(cast(v));
            }
            return series;
        }
    }
}
