using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace ApplicationLogic.IOWrapper.Reader {

    /// <summary>
    /// Stream-based reader for openAnalyzerX JSON Table files.
    /// </summary>
    public sealed class JSONTableReader : IDisposable {

        /// <summary>
        /// 32 KiB is used for both the header scan and the row-streaming buffers.
        /// </summary>
        private const int DefaultBufferSize = 32 * 1024;
        private readonly string _filePath;
        private readonly int _bufferSize;
        // Compiled regex, anchored with ^…$ so the entire structureType string must match.
        // Accepts 2-segment ("4.0") and 3-segment ("4.0.0") versions; captures only the numeric portion.
        private Regex rxExpectedStructureType = new Regex(
            @"^openAnalyzerX JSON Table v([0-9]+(?:\.[0-9]+)?(?:\.[0-9]+?))$",
            RegexOptions.Compiled);

        /// <summary>
        /// Gets the declared column count from the JSON header metadata.
        /// </summary>
        public int ColumnCount { get; private set; }

        /// <summary>
        /// Gets the declared row count from the JSON header metadata.
        /// </summary>
        public int RowCount { get; private set; }

        /// <summary>
        /// Gets the structure type name from the JSON file header.
        /// </summary>
        public string StructureType { get; private set; } = string.Empty;

        /// <summary>
        /// Gets the parsed structure version (e.g., 4.0.0).
        /// </summary>
        public Version StructureVersion { get; private set; } = new Version(0, 0);

        /// <summary>
        /// Gets the mapping of column index to (ordinal position, Type) by column name.
        /// Key: column name, Value: Tuple&lt;colOrdinal, colType&gt;
        /// </summary>
        public Dictionary<string, Tuple<int, Type>> HeaderTypeDict { get; private set; } = new Dictionary<string, Tuple<int, Type>>();

        private enum ParserState {
            Root,
            ReadStructureType,
            ReadColumnCount,
            ReadRowCount,
            AwaitColumnsArray,
            InColumnsArray,
            InColumnObject,
            AwaitRowsArray,
            InRowsArray,
            InRow,
            SkipValue,
            SkippingNested,
            SkippingColumnProperty,
        }

        /// <summary>
        /// Initialize a streaming reader for a JSON table file.
        /// </summary>
        public JSONTableReader(string filePath, int bufferSize = DefaultBufferSize) {
            // Path checks run before any file access, and the header scan runs last, so a
            // constructed reader always has validated header data.
            ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
            if (!File.Exists(filePath))
                throw new FileNotFoundException("JSON table file not found.", filePath);
            // The minimum keeps each chunk large enough to make progress on ordinary tokens. A
            // single token longer than the buffer is still handled through the carryover.
            if (bufferSize < 256)
                throw new ArgumentOutOfRangeException(nameof(bufferSize), "Buffer size must be at least 256 bytes.");
            _filePath = filePath;
            _bufferSize = bufferSize;
            // Perform an upfront scan that validates structureType and parses the header columns
            // without allocating any row objects. This populates StructureType, StructureVersion,
            // ColumnCount, RowCount and HeaderTypeDict so callers can rely on them immediately
            // after construction, while ParseRows() allocates row objects lazily.
            ValidateStructure();
        }

        /// <summary>
        /// Get ordered list of (column name, CLR type).
        /// </summary>
        public List<Tuple<string, Type>> GetColumnHeaderTypeList() {
            try {
                // Entries are ordered by their ordinal, which is the order of named columns in the
                // file, not the order of the dictionary.
                return HeaderTypeDict
                    .OrderBy(kv => kv.Value.Item1)
                    .Select(kv => Tuple.Create(kv.Key, kv.Value.Item2))
                    .ToList();
            } catch {
                // Any failure during ordering yields an empty list instead of an exception.
                return new List<Tuple<string, Type>>();
            }
        }

        /// <summary>
        /// Parse rows as an IEnumerable for backward compatibility (synchronous wrapper).
        /// Header is captured via the onHeaderParsed callback when encountered.
        /// </summary>
        public IEnumerable<JSONTableRow> ParseRows(Action<JSONTableHeader> onHeaderParsed = null, CancellationToken ct = default) {
            var asyncEnumerable = ParseRowsStreaming(onHeaderParsed, ct);
            var enumerator = asyncEnumerable.GetAsyncEnumerator(ct);
            try {
                // Each MoveNextAsync runs on the thread pool and the caller blocks on it. The
                // async continuations then never need the caller's synchronization context, so
                // this synchronous wrapper can be called from a thread that has one.
                while (Task.Run(() => enumerator.MoveNextAsync().AsTask()).GetAwaiter().GetResult()) {
                    yield return enumerator.Current;
                }
            } finally {
                // Disposing in finally closes the file even when the consumer stops early or an
                // exception ends the loop.
                Task.Run(() => enumerator.DisposeAsync().AsTask()).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Asynchronously stream and parse rows from the JSON table file without loading the entire document into memory.
        /// Uses a System.Text.Json.Utf8JsonReader state machine for incremental parsing, drastically improving
        /// memory allocation and reducing the Large Object Heap (LOH) footprint for large rows.
        /// </summary>
        /// <param name="onHeaderParsed">Optional callback invoked once when the header has been fully parsed, providing access to column info before rows are iterated.</param>
        /// <param name="ct">Cancellation token to support cooperative task cancellation.</param>
        private async IAsyncEnumerable<JSONTableRow> ParseRowsStreaming(Action<JSONTableHeader> onHeaderParsed = null, [EnumeratorCancellation] CancellationToken ct = default) {
            await using var stream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read, _bufferSize, useAsync: true);
            SkipBomIfPresent(stream);
            await foreach (var row in ParseRowsStreaming(stream, onHeaderParsed, ct)) {
                yield return row;
            }
        }

        /// <summary>
        /// Async-iterator implementation: parses a JSON table from the given stream, yields rows,
        /// and optionally invokes the header callback as the header is fully parsed.
        /// </summary>
        /// <param name="stream">The JSON byte stream to parse, positioned at the start of the JSON content.</param>
        /// <param name="onHeaderParsed">Optional callback invoked once when the header has been fully parsed, providing access to column info before rows are iterated.</param>
        /// <param name="ct">Cancellation token to support cooperative task cancellation.</param>
        private async IAsyncEnumerable<JSONTableRow> ParseRowsStreaming(Stream stream, Action<JSONTableHeader> onHeaderParsed = null, [EnumeratorCancellation] CancellationToken ct = default) {
            var state = ParserState.Root;
            var structureType = string.Empty;
            var declaredColumnCount = 0;
            var declaredRowCount = 0;
            var columns = new List<ColumnDefinition>();
            string currentColumnName = null;
            string currentColumnType = null;
            string currentPropertyName = null;
            List<object> currentRowValues = null;
            IReadOnlyList<ColumnDefinition> currentColumnsView = null;
            Dictionary<string, int> currentColumnIndex = null;
            var currentColumnOrdinal = 0;
            var headerFired = false;
            var nestedDepth = 0;

            var buffer = new byte[_bufferSize];
            var carryover = Array.Empty<byte>();
            var carryoverLen = 0;
            // The reader state propagates the parser state across buffer boundaries.
            var readerState = new JsonReaderState(new JsonReaderOptions { AllowTrailingCommas = true });

            var eof = false;
            var pendingRows = new Queue<JSONTableRow>();
            try {
                while (!eof) {
                    // Fill the buffer completely unless the stream ends first.
                    var filled = 0;
                    int bytesRead;
                    while ((bytesRead = await stream.ReadAsync(buffer.AsMemory(filled, buffer.Length - filled), ct)) > 0) {
                        filled += bytesRead;
                        if (filled == buffer.Length) break;
                    }
                    // End of file is reached only when the last read returned zero bytes before
                    // the buffer was full. A full buffer is never treated as final, even if the
                    // stream happens to end exactly at its boundary; the next pass then reads zero
                    // bytes and marks eof.
                    eof = filled < buffer.Length && bytesRead == 0;

                    // Prepend any unconsumed bytes from the previous chunk to the new data.
                    byte[] work;
                    int workLen;
                    // Utf8JsonReader stops before a token that is cut off at the end of a chunk.
                    // The unread tail is prefixed to the next chunk so that the token is read
                    // whole. For example, with 40 bytes left over and 32768 newly read, the work
                    // span is 32808 bytes.
                    if (carryoverLen > 0) {
                        workLen = carryoverLen + filled;
                        work = ArrayPool<byte>.Shared.Rent(workLen);
                        carryover.AsSpan(0, carryoverLen).CopyTo(work);
                        buffer.AsSpan(0, filled).CopyTo(work.AsSpan(carryoverLen));
                    } else {
                        work = buffer; // reuse — filled is the valid slice length
                        workLen = filled;
                    }

                    // isFinalBlock must be false until eof. Otherwise a token split at the chunk
                    // edge would be reported as invalid JSON instead of being left for the next
                    // chunk.
                    var reader = new Utf8JsonReader(work.AsSpan(0, workLen), isFinalBlock: eof, readerState);
                    while (reader.Read()) {
                        var tokenType = reader.TokenType;
                        switch (state) {
                            case ParserState.Root:
                                if (tokenType == JsonTokenType.PropertyName) {
                                    currentPropertyName = reader.GetString();
                                    state = currentPropertyName switch {
                                        "structureType" => ParserState.ReadStructureType,
                                        "columnCount" => ParserState.ReadColumnCount,
                                        "rowCount" => ParserState.ReadRowCount,
                                        "columns" => ParserState.AwaitColumnsArray,
                                        "rows" => ParserState.AwaitRowsArray,
                                        _ => ParserState.SkipValue,
                                    };
                                }
                                // Tokens other than property names, such as the opening brace of
                                // the root object, pass through Root unchanged.
                                break;

                            case ParserState.ReadStructureType:
                                structureType = reader.GetString() ?? string.Empty;
                                state = ParserState.Root;
                                break;

                            case ParserState.ReadColumnCount:
                                // GetInt32 throws if the value is not a number or does not fit in
                                // an Int32, and that exception ends the enumeration.
                                declaredColumnCount = reader.GetInt32();
                                state = ParserState.Root;
                                break;

                            case ParserState.ReadRowCount:
                                declaredRowCount = reader.GetInt32();
                                state = ParserState.Root;
                                break;

                            case ParserState.AwaitColumnsArray:
                                if (tokenType == JsonTokenType.StartArray) {
                                    state = ParserState.InColumnsArray;
                                }
                                // Non-array after "columns" is malformed -- stay in AwaitColumnsArray.
                                break;

                            case ParserState.InColumnsArray:
                                if (tokenType == JsonTokenType.StartObject) {
                                    currentColumnName = null;
                                    currentColumnType = null;
                                    state = ParserState.InColumnObject;
                                } else if (tokenType == JsonTokenType.EndArray) {
                                    state = ParserState.Root;
                                }
                                break;

                            case ParserState.InColumnObject:
                                if (tokenType == JsonTokenType.PropertyName) {
                                    currentPropertyName = reader.GetString();
                                } else if (tokenType == JsonTokenType.String) {
                                    if (currentPropertyName == "name") {
                                        currentColumnName = reader.GetString();
                                    } else if (currentPropertyName == "type") {
                                        currentColumnType = reader.GetString();
                                    }
                                } else if (tokenType == JsonTokenType.StartObject || tokenType == JsonTokenType.StartArray) {
                                    // Unknown property value is nested -- enter deeper-skip mode so
                                    // that its EndObject/EndArray cannot be mistaken for the column's
                                    // own EndObject (which would cause InColumnsArray to treat node
                                    // tokens as new column-start objects).
                                    nestedDepth = 1;
                                    // The column's name and type collected so far are kept while
                                    // the nested value is skipped.
                                    state = ParserState.SkippingColumnProperty;
                                } else if (tokenType == JsonTokenType.EndObject) {
                                    // A column object missing either "name" or "type" is dropped
                                    // without error. This also shifts the positions of all later
                                    // columns.
                                    if (currentColumnName != null && currentColumnType != null) {
                                        columns.Add(new ColumnDefinition(currentColumnName, currentColumnType));
                                    }
                                    state = ParserState.InColumnsArray;
                                }
                                break;

                            case ParserState.AwaitRowsArray:
                                if (tokenType == JsonTokenType.StartArray) {
                                    // Validate that the header's declared columnCount matches the
                                    // number of column definitions we actually parsed. A mismatch
                                    // indicates structural corruption or a tampered file header.
                                    if (declaredColumnCount > 0 && columns.Count != declaredColumnCount) {
                                        throw new InvalidDataException(
                                            $"Header mismatch: columnCount={declaredColumnCount} but {columns.Count} column definition(s) found.");
                                    }

                                    currentColumnsView = columns.AsReadOnly();
                                    // Lookup by column name is case-insensitive. With duplicate
                                    // names, the later column's index wins.
                                    currentColumnIndex = new Dictionary<string, int>(columns.Count, StringComparer.OrdinalIgnoreCase);
                                    for (var i = 0; i < columns.Count; i++) {
                                        currentColumnIndex[columns[i].Name] = i;
                                    }

                                    // The header callback fires at most once per enumeration,
                                    // before the first row is produced.
                                    if (!headerFired) {
                                        headerFired = true;
                                        onHeaderParsed?.Invoke(new JSONTableHeader {
                                            StructureType = structureType,
                                            ColumnCount = declaredColumnCount,
                                            RowCount = declaredRowCount,
                                            Columns = currentColumnsView
                                        });
                                    }

                                    state = ParserState.InRowsArray;
                                }
                                // Non-array rows property is malformed JSON -- ignore and continue
                                // scanning; the outer loop will exit via eof when the file ends.
                                break;

                            case ParserState.InRowsArray:
                                if (tokenType == JsonTokenType.StartArray) {
                                    // Only array items start a row; any other token directly
                                    // inside "rows" is ignored in this state.
                                    currentRowValues = new List<object>(currentColumnsView.Count);
                                    currentColumnOrdinal = 0;
                                    state = ParserState.InRow;
                                } else if (tokenType == JsonTokenType.EndArray) {
                                    // End of the rows array -- transition back to Root.
                                    state = ParserState.Root;
                                }
                                break;

                            case ParserState.InRow:
                                if (tokenType == JsonTokenType.EndArray) {
                                    // End of row array: queue the completed row for yielding after this chunk.
                                    pendingRows.Enqueue(new JSONTableRow(currentRowValues.ToArray(), currentColumnsView, currentColumnIndex));
                                    currentRowValues = null;
                                    state = ParserState.InRowsArray;
                                } else {
                                    // Cells are matched to columns purely by position within the
                                    // row array.
                                    ColumnDefinition colDef = currentColumnOrdinal < currentColumnsView.Count
                                        ? currentColumnsView[currentColumnOrdinal]
                                        : null;
                                    // Cells beyond the declared column count get a null type and
                                    // fall back to inference from the token kind, so extra cells
                                    // are kept rather than dropped.
                                    currentRowValues.Add(ParseValue(ref reader, colDef?.Type));
                                    currentColumnOrdinal++;
                                }
                                break;

                            case ParserState.SkipValue:
                                if (tokenType == JsonTokenType.StartObject || tokenType == JsonTokenType.StartArray) {
                                    // Nested values of unknown root properties are skipped by
                                    // depth counting. For example, {"a":[{}]} opens at depth 1,
                                    // reaches 2, then returns to Root at 0.
                                    nestedDepth = 1;
                                    state = ParserState.SkippingNested;
                                } else {
                                    // Scalar value already consumed by the last Read() call.
                                    state = ParserState.Root;
                                }
                                break;

                            case ParserState.SkippingNested:
                                if (tokenType == JsonTokenType.StartObject || tokenType == JsonTokenType.StartArray) {
                                    nestedDepth++;
                                } else if (tokenType == JsonTokenType.EndObject || tokenType == JsonTokenType.EndArray) {
                                    nestedDepth--;
                                    if (nestedDepth == 0) {
                                        state = ParserState.Root;
                                    }
                                }
                                break;

                            case ParserState.SkippingColumnProperty:
                                // Entered when InColumnObject encounters an unknown property whose
                                // value is a nested object or array.  Depth starts at 1; we exit
                                // back to InColumnObject when depth reaches 0, restoring normal
                                // column-object parsing so the column's own EndObject is detected
                                // and the new column definition is committed to the list.
                                if (tokenType == JsonTokenType.StartObject || tokenType == JsonTokenType.StartArray) {
                                    nestedDepth++;
                                } else if (tokenType == JsonTokenType.EndObject || tokenType == JsonTokenType.EndArray) {
                                    nestedDepth--;
                                    if (nestedDepth == 0) {
                                        state = ParserState.InColumnObject;
                                    }
                                }
                                break;
                        }
                    }

                    // The reader state carries depth and the pending token context into the next
                    // chunk. It must be saved before the reader goes out of scope.
                    readerState = reader.CurrentState;

                    // Carry over any unconsumed bytes into the next iteration.
                    var consumed = (int)reader.BytesConsumed;
                    var leftover = workLen - consumed;
                    // The old carryover can be returned here because its bytes were already copied
                    // into work at the start of this pass.
                    if (carryoverLen > 0) ArrayPool<byte>.Shared.Return(carryover);
                    if (leftover > 0) {
                        carryover = ArrayPool<byte>.Shared.Rent(leftover);
                        // The leftover must be copied out before work is returned to the pool just
                        // below, since the leftover slice lives inside work.
                        work.AsSpan(consumed, leftover).CopyTo(carryover);
                        carryoverLen = leftover;
                    } else {
                        carryover = Array.Empty<byte>();
                        carryoverLen = 0;
                    }
                    // Only the rented array goes back to the pool; the reusable read buffer is
                    // kept for the next pass.
                    if (work != buffer) ArrayPool<byte>.Shared.Return(work);

                    // Rows are queued during the chunk and yielded only here. Utf8JsonReader is a
                    // ref struct, and such a local cannot be kept across a yield in an async
                    // iterator. So all parsing of one chunk has to finish before any row reaches
                    // the caller.
                    while (pendingRows.TryDequeue(out var row)) {
                        yield return row;
                    }
                }
            } finally {
                // A carryover still rented when iteration ends, for example through cancellation,
                // an exception or early disposal, is returned here.
                if (carryoverLen > 0) ArrayPool<byte>.Shared.Return(carryover);
            }
        }

        /// <summary>
        /// Parse a JSON value token into a strongly-typed CLR value.
        /// The declared column <paramref name="typeName"/> takes priority for unambiguous
        /// targeted parsing (DateTime, Guid). Callers pass <see langword="null"/> when no
        /// type information is available.
        /// </summary>
        private static object ParseValue(ref Utf8JsonReader reader, string typeName) {
            // Null tokens are always null regardless of declared type.
            if (reader.TokenType == JsonTokenType.Null) return null;

            // Use the declared column type for fields with well-known unambiguous formats.
            switch (typeName) {
                case "String":
                    return reader.GetString();
                case "Guid":
                    // A string that is not a valid Guid becomes null rather than failing the row.
                    return reader.TryGetGuid(out var guid) ? (object)guid : null;
                case "DateTime":
                    // A date that does not parse becomes null. RoundtripKind keeps the Utc or
                    // Local kind of ISO 8601 values.
                    return reader.TokenType == JsonTokenType.String &&
                        DateTime.TryParse(reader.GetString(), null, DateTimeStyles.RoundtripKind, out var dt)
                        ? (object)dt : null;
                case "Int32":
                    // The typed numeric and Boolean reads throw when the token kind does not match
                    // the declared type.
                    return reader.GetInt32();
                case "Int64":
                    return reader.GetInt64();
                case "Decimal":
                    // Decimal columns may be stored as JSON numbers or as JSON strings
                    // for precision safety; strings are parsed with the invariant culture.
                    return reader.TokenType == JsonTokenType.Number
                        ? reader.GetDecimal()
                        : reader.GetString() is { } decStrPayload &&
                          decimal.TryParse(decStrPayload, NumberStyles.Number, CultureInfo.InvariantCulture, out var dec)
                            ? dec
                            : null;
                case "Double":
                    return reader.GetDouble();
                case "Float":
                    return reader.GetSingle();
                case "Boolean":
                    return reader.GetBoolean();
            }

            // Fallback: typeName is null, empty, or an unrecognized type string (e.g. from a
            // newer schema version). Preserve the original token-kind based inference so the
            // value is never silently zeroed out.
            return reader.TokenType switch {
                JsonTokenType.String => TryParseStringValue(reader.GetString()),
                JsonTokenType.Number => reader.TryGetInt64(out var l) ? (object)l : (object)reader.GetDecimal(),
                JsonTokenType.True => true,
                JsonTokenType.False => false,
                _ => (object)null
            };
        }

        /// <summary>
        /// Attempts to parse a string value into more specific types (Guid, DateTime).
        /// Returns the original string if no specialized type is found.
        /// </summary>
        private static object TryParseStringValue(string s) {
            if (s == null)
                return null;

            // Try GUID format
            if (Guid.TryParse(s, out var guid))
                return guid;

            // Try DateTime, keeping the kind of roundtrip (ISO 8601) values.
            if (DateTime.TryParse(s, null, DateTimeStyles.RoundtripKind, out var dt))
                return dt;

            // Default to string
            return s;
        }

        /// <summary>
        /// Map the JSON table column type name to a .NET Type.
        /// </summary>
        private static Type MapColumnType(string typeName) {
            // Names are matched case-sensitively; any other name, including empty, maps to object.
            return typeName switch {
                // Text
                "String" => typeof(string),
                // Numeric
                "Int32" => typeof(int),
                "Int64" => typeof(long),
                "Decimal" => typeof(decimal),
                "Float" => typeof(float),
                "Double" => typeof(double),
                // Date/Time
                "DateTime" => typeof(DateTime),
                // Other
                "Guid" => typeof(Guid),
                "Boolean" => typeof(bool),
                // Fallback
                _ => typeof(object),
            };
        }

        /// <summary>
        /// Performs a synchronous upfront scan of the file that stops as soon as the header
        /// keys, the column definitions and the "rows" key have been seen, so that no row
        /// objects are allocated. The scan validates structureType and the required keys and
        /// populates StructureType, StructureVersion, ColumnCount, RowCount and HeaderTypeDict.
        /// </summary>
        private void ValidateStructure() {
            // Collects every root-level property name.
            var found = new HashSet<string>(6, StringComparer.Ordinal);

            string structureType = null;
            int columnCount = 0;
            int rowCount = 0;
            var headerTypeDict = new Dictionary<string, Tuple<int, Type>>(StringComparer.OrdinalIgnoreCase);
            int colOrdinal = 0;

            // ── Upfront Header Scanner ──────────────────────────────────────────────
            // States: 0=Root, 5=InColumnsArray, 6=InColumnObject, 7=columns fully parsed.
            var state = 0;
            var depth = 0;
            string currentProp = null;
            string cName = null, cType = null, cProp = null;
            bool headerDone = false, rowClosed = false;

            using var fs = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read, _bufferSize);
            SkipBomIfPresent(fs);
            var buf = new byte[_bufferSize];
            var carryover = Array.Empty<byte>();
            var carryoverLen = 0;
            var jsonState = new JsonReaderState(new JsonReaderOptions { AllowTrailingCommas = true });

            while (!rowClosed) {
                var n = fs.Read(buf, 0, buf.Length);
                if (n == 0) break;
                // A read shorter than the buffer is treated as the end of the file.
                var isFinal = n < buf.Length;
                byte[] work;
                int workLen2;
                if (carryoverLen > 0) {
                    workLen2 = carryoverLen + n;
                    // A fresh array is allocated here rather than rented, since it is only used
                    // during the header scan.
                    work = new byte[workLen2];
                    carryover.AsSpan(0, carryoverLen).CopyTo(work);
                    buf.AsSpan(0, n).CopyTo(work.AsSpan(carryoverLen));
                } else {
                    work = buf;
                    workLen2 = n;
                }
                var reader = new Utf8JsonReader(work.AsSpan(0, workLen2), isFinal, jsonState);
                while (reader.Read()) {
                    switch (reader.TokenType) {
                        case JsonTokenType.StartObject:
                        case JsonTokenType.StartArray:
                            depth++;
                            // columns array opened at depth 2.
                            if (depth == 2 && currentProp == "columns" && reader.TokenType == JsonTokenType.StartArray) {
                                state = 5; // InColumnsArray
                            }
                            // column object opened at depth 3: reset column accumulator.
                            else if (depth == 3 && state == 5 && reader.TokenType == JsonTokenType.StartObject) {
                                state = 6; cProp = null; cType = null; cName = null;
                            }
                            currentProp = null;
                            break;

                        case JsonTokenType.EndObject:
                        case JsonTokenType.EndArray:
                            // column object closed at depth 3: commit and return to InColumnsArray.
                            if (depth == 3 && state == 6 && reader.TokenType == JsonTokenType.EndObject) {
                                // Columns without a name are skipped and do not use up an ordinal.
                                // A missing type maps to object. A repeated name overwrites the
                                // earlier entry with the newer ordinal.
                                if (cName != null)
                                    headerTypeDict[cName] = Tuple.Create(colOrdinal++, MapColumnType(cType ?? string.Empty));
                                state = 5;
                            }
                            // columns array closed at depth 2: columns are now fully parsed.
                            else if (depth == 2 && state == 5 && reader.TokenType == JsonTokenType.EndArray) {
                                state = 7; headerDone = true;
                            }
                            depth--;
                            currentProp = null;
                            break;

                        case JsonTokenType.PropertyName:
                            // Every root key is recorded, so the missing-key check below can
                            // report all absent fields at once.
                            if (depth == 1) { found.Add(reader.GetString()); currentProp = reader.GetString(); }
                            // Depth-3 property inside a column object: store name for value capture.
                            else if (depth == 3 && state == 6) { cProp = reader.GetString(); }
                            break;

                        case JsonTokenType.String:
                            if (depth == 1 && currentProp == "structureType") { structureType = reader.GetString(); currentProp = null; }
                            // Depth-3 string inside a column object: assign to name or type.
                            else if (depth == 3 && state == 6) {
                                if (cProp == "name") cName = reader.GetString();
                                else if (cProp == "type") cType = reader.GetString();
                            }
                            break;

                        case JsonTokenType.Number:
                            if (depth == 1 && currentProp == "columnCount") { columnCount = reader.GetInt32(); currentProp = null; }
                            else if (depth == 1 && currentProp == "rowCount") { rowCount = reader.GetInt32(); currentProp = null; }
                            break;
                    }

                    // Stop the moment the header is fully parsed and the "rows" key has been seen.
                    if (structureType != null && headerDone &&
                        found.Contains("columnCount") && found.Contains("rowCount") && found.Contains("rows")) {
                        rowClosed = true; break;
                    }
                }
                // After the final block no further data exists, so the carryover is not needed.
                if (isFinal) break;
                if (!rowClosed) {
                    jsonState = reader.CurrentState;
                    var consumed = (int)reader.BytesConsumed;
                    var leftover = work.Length - consumed;
                    carryover = leftover > 0 ? work.AsSpan(consumed, leftover).ToArray() : Array.Empty<byte>();
                    carryoverLen = leftover;
                }
            }
            // ── Post-Scan Validation ────────────────────────────────────────────────
            if (string.IsNullOrWhiteSpace(structureType) || !rxExpectedStructureType.IsMatch(structureType))
                throw new InvalidDataException($"Unsupported structure type '{structureType}'");

            // A version without a dot gets ".0" appended so that Version.Parse accepts it.
            var rawVersion = rxExpectedStructureType.Match(structureType).Groups[1].Value;
            // For example, "4" becomes "4.0"; "4.0.0" is parsed as it stands.
            var parsedVersion = Version.Parse(rawVersion.Contains('.') ? rawVersion : rawVersion + ".0");

            // Verify all four required header keys were present in the document root.
            var requiredKeys = new[] { "columnCount", "columns", "rows", "rowCount" };
            // Presence is all that is checked here; a key with an unexpected value type still
            // counts as found.
            var missingKeys = requiredKeys.Where(k => !found.Contains(k)).ToList();
            if (missingKeys.Count > 0)
                throw new InvalidDataException($"File is missing required field(s): {string.Join(", ", missingKeys)}.");

            // The properties are assigned only after every check has passed, so a failed
            // validation never leaves partial header data.
            StructureType = structureType;
            StructureVersion = parsedVersion;
            ColumnCount = columnCount;
            RowCount = rowCount;
            HeaderTypeDict = headerTypeDict;
        }

        private static void SkipBomIfPresent(Stream stream) {
            // UTF-8 BOM is optional; if present, it is treated as whitespace before JSON.
            // Utf8JsonReader would otherwise reject a raw byte-order mark at the start.
            Span<byte> bom = stackalloc byte[3];
            var readBom = stream.Read(bom);

            // The BOM bytes are left consumed, so JSON parsing starts just after them.
            if (readBom == 3 && bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF) {
                return;
            }

            // When the bytes are not a BOM, the stream is rewound by exactly the number of bytes
            // read. This covers files shorter than three bytes and requires a seekable stream.
            stream.Seek(-readBom, SeekOrigin.Current);
        }

        public void Dispose() {
        }
    }
}
