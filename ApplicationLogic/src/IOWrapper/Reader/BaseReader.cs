/*
 * Defines the shape shared by the file readers: file name, encoding and header flag are fixed at
 * construction, and each format implements the record counters and the abstract read and dispose
 * members.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ApplicationLogic.IOWrapper.Reader
{
    public abstract class BaseReader : IDisposable
    {
        public string FileName { get; protected set; }
        public Encoding Encoding { get; protected set; }
        public bool HasHeaderRecord { get; protected set; }
        public int ColumnCount { get; protected set; }
        public long CurrentRecord {  get; protected set; }
        protected long _SkipRows;
        public abstract int RecordCount {  get;}

        public BaseReader(string fileName, Encoding encoding, bool hasHeaderRecord)
        {
            FileName = fileName;
            Encoding = encoding;
            HasHeaderRecord = hasHeaderRecord;
        }

        /// <summary>
        /// Only stores the count. The CSV reader's read loops keep reading lines until
        /// CurrentRecord exceeds it.
        /// </summary>
        public void SkipRows(long amount) { _SkipRows = amount; }

        public abstract List<object> ReadNextRecord();

        public abstract List<string> GetColumnHeaders();

        public abstract string ReadLine();

        public abstract void Dispose();
    }
}
