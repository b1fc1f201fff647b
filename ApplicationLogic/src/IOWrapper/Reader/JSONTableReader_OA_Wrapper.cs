/*
 * Gives callers record-by-record access to a JSONTableReader: each ReadNextRecord call returns the
 * next row as an object array, or null once rows run out. Header properties pass through from the
 * reader, falling back to empty defaults when it is null.
 */
using System;
using System.Collections.Generic;

namespace ApplicationLogic.IOWrapper.Reader
{
    /// <summary>
    /// This is a wrapper class around <see cref="JSONTableReader"/> that provides a simple interface for reading records one by one.
    /// </summary>
    public sealed class JSONTableReader_OA_Wrapper : IDisposable
    {
        private JSONTableReader _reader;
        private IEnumerator<JSONTableRow> _rowEnumerator;

        // Properties to access header information

        public Version StructureVersion => _reader?.StructureVersion ?? new Version(0, 0);
        public int ColumnCount => _reader?.ColumnCount ?? 0;
        public int RowCount => _reader?.RowCount ?? 0;
        public Dictionary<string, Tuple<int, Type>> HeaderTypeDict => _reader?.HeaderTypeDict ?? new Dictionary<string, Tuple<int, Type>>();
        public List<Tuple<string, Type>> GetColumnHeaderTypeList => _reader?.GetColumnHeaderTypeList() ?? new List<Tuple<string, Type>>();

        public JSONTableReader_OA_Wrapper(string filePath)
        {
            _reader = new JSONTableReader(filePath, 32768);
        }

        public void Dispose()
        {
            _rowEnumerator?.Dispose();
            _rowEnumerator = null;
        }

        public object[] ReadNextRecord()
        {
            if (_reader == null) return null;

            if (_rowEnumerator == null)
            {
                // The row enumerator is created on the first read, not in the constructor.
                _rowEnumerator = _reader.ParseRows().GetEnumerator();
            }

            if (_rowEnumerator.MoveNext())
            {
                // ToArray hands back a copy, so callers may change it without touching the row.
                return _rowEnumerator.Current.ToArray();
            }

            // After the last row, the enumerator is cleared; a later call starts a fresh ParseRows
            // enumeration.
            _rowEnumerator.Dispose();
            _rowEnumerator = null;

            return null;
        }
    }
}
