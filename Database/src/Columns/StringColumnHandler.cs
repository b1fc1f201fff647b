/*
 * Stores a column of strings. Rows are read through IndexSet and a string reader and written
 * through a string writer, with the NULL_VALUE string standing for null on disk. Every value
 * written or scanned also updates SortKeyLength, the longest culture sort key seen, and adds to
 * SumByteSize. The sort-key methods emit fixed-width keys of SortKeyLength bytes, so that width
 * must already cover every value before keys are built. CalcSortKeyLength computes it with a full
 * scan when it is still 0. Keys use the database's CompareInfo and TextCompareOptions, and a
 * configured SliceLength limits them to the first characters of each text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace Database.Columns
{
    public abstract class StringColumnHandler : BaseColumnHandler
    {
        public override Type DataType => typeof(string);
        protected IO.Reader.StringReader Reader;
        protected IO.Writer.StringWriter Writer;
        public override bool IsReading => Reader != null;
        /// <summary>
        /// A stored value equal to this sentinel reads back as DBNull. The column XML can replace
        /// it through the Null_Value element.
        /// </summary>
        protected string NULL_VALUE = "\0";
        protected long SumByteSize;
        /// <summary>
        /// Only ever grows here, and it is the byte width of every sort key this column produces.
        /// </summary>
        protected int SortKeyLength;
        /// <summary>
        /// -1 means SliceLength has not been looked up yet. After the first lookup it holds 0 or
        /// more.
        /// </summary>
        protected int _sliceLength = -1;

        public StringColumnHandler(string name, Sets.BaseIndexSet indexSet, Sets.DataSet dataSet = null) : base(name, dataSet, indexSet)
        {
        }
        /// <summary>
        /// Null_Value is stored name-encoded with XmlConvert, because a raw "\0" cannot appear in
        /// XML text. Without the element the sentinel stays "\0".
        /// </summary>
        public StringColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
        {
            var nullValueXML = xml.Root.Element("Null_Value");
            if (nullValueXML != null)
            {
                this.NULL_VALUE = XmlConvert.DecodeName(nullValueXML.Value);
            }
        }

        #region SerializeAsXLM
        public override void Serialize(string path)
        {
            var xml = new XDocument();
            xml.Add(new XElement("Column"));
            xml.Root.Add(new XElement("ID", this.ID.ToString()));
            xml.Root.Add(new XElement("Type", GetType()));
            xml.Root.Add(new XElement("Name", Name));
            xml.Root.Add(new XElement("Original", IsOriginal));
            xml.Root.Add(new XElement("DataSet", DataSet.Ref));
            xml.Root.Add(new XElement("currentIndex", currentIndex));
            xml.Root.Add(new XElement("IsLittleEndian", IsLittleEndian));
            xml.Root.Add(new XElement("ValueCount", ValueCount));
            // The index set is serialized only when its type is exactly Sets.IndexSet. Any other
            // index type, subclasses included, leaves the element empty.
            xml.Root.Add(new XElement("IndexSet", (IndexSet.GetType().Equals(typeof(Sets.IndexSet)) ? (IndexSet as Sets.IndexSet).Serialize(ParentTable) : null)));
            xml.Root.Add(new XElement("Null_Value", XmlConvert.EncodeName(NULL_VALUE)));
            xml.Save(string.Format(@"{0}/{1}.col", path, ID));
        }
        #endregion

        #region Reading
        public override void FinishReading()
        {
            if (Reader != null)
            {
                Reader.Close();
                Reader = null;
            }
            this.IndexSet.Finish();
        }

        public override object GetValueAt(int index)
        {
            this.currentIndex = index + 1;
            var currentPos = IndexSet.IndexAt(index);
            //in case if index is higher than real index (or the index is missing)
            if (currentPos == -1)
            {
                return DBNull.Value;
            }

            string textResult = Reader.ReadAt(currentPos);

            // This is an ordinal string comparison, so only an exact match with the sentinel reads
            // as null.
            if (textResult == NULL_VALUE)
            {
                return DBNull.Value;
            }
            return textResult;
        }
        /// <summary>
        /// formatString is ignored, and null rows give "".
        /// </summary>
        public override string GetValueAt(int index, string formatString)
        {
            string input = GetValueAt(index) as string;

            if (input != null)
            {
                return input;
            }
            else
            {
                return "";
            }
        }
        #endregion

        #region Writing
        /// <summary>
        /// When useResultAsNewDataSet is set, the column is pointed at the written file through a
        /// table-relative reference and switched to FULL_INDEX, and ValueCount is read from the
        /// writer before it closes. Returns "" if no writer is open.
        /// </summary>
        public override string FinishWriting(bool useResultAsNewDataSet)
        {
            if (Writer != null)
            {
                var fullFilePath = Writer.GetDataPath();
                var relativeID = System.IO.Path.Combine(ParentTable.ID.ToString(), System.IO.Path.GetFileName(fullFilePath));
                if (useResultAsNewDataSet)
                {
                    DataSet = new Sets.DataSet(relativeID);
                    IndexSet = ParentTable.Database.FULL_INDEX;
                    ValueCount = Writer.Count();
                }

                Writer.Close();
                Writer = null;
                return fullFilePath;
            }
            return "";
        }

        /// <summary>
        /// Gets the configured SliceLength from the DB, 0 if not set
        /// </summary>
        public int SliceLength
        {
            get
            {
                if(_sliceLength >= 0)
                {
                    return _sliceLength;
                }
                // StringSortSliceLength is read once. A missing parent table or database gives 0,
                // which is cached like any other value, and negative settings are clamped to 0,
                // meaning no slicing.
                this._sliceLength = ParentTable?.Database?.StringSortSliceLength ?? 0;
                if(_sliceLength < 0)
                {
                    _sliceLength = 0;
                }
                return _sliceLength;
            }
        }

        /// <summary>
        /// Null and DBNull are written as NULL_VALUE, and the sentinel's own key length also counts
        /// toward SortKeyLength. Key length is measured on at most SliceLength characters. With
        /// SliceLength 10, a 25-character text is measured on its first 10, matching what
        /// GetSortBytes later encodes.
        /// </summary>
        public override void WriteValue(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                value = NULL_VALUE;
            }
            string text = value.ToString();
            int byteLength = 0;
            if (SliceLength > 0 && text.Length > SliceLength)
            {
                byteLength = ParentTable.Database.CompareInfo.GetSortKeyLength(text.AsSpan(0, SliceLength), ParentTable.Database.TextCompareOptions);
            }
            else
            {
                byteLength = ParentTable.Database.CompareInfo.GetSortKeyLength(text.AsSpan(), ParentTable.Database.TextCompareOptions);
            }

            SortKeyLength = Math.Max(byteLength, SortKeyLength);
            SumByteSize += byteLength;

            Writer.Write(text);
        }

        public override void WriteValue(string value)
        {
            this.WriteValue((object)value);
        }

        #endregion
        /// <summary>
        /// MinValue and MaxValue here are the shortest and longest text lengths in characters, not
        /// the texts themselves. The scan also raises SortKeyLength and adds to SumByteSize without
        /// resetting it. FinishReading sits in finally, so the reader is closed even if reading or
        /// the callback throws.
        /// </summary>
        public override ColumnStatistics CalcStats()
        {
            ColumnStatistics columnStats = new ColumnStatistics();
            var minValue = int.MaxValue;
            var maxValue = int.MinValue;
            Int32 nullCount = 0;
            int readCount = 0;
            Dictionary<object, int> reduceDict = new Dictionary<object, int>();

            var startTime = DateTime.Now;
            try
            {
                StartReading();
                for (int i = 0; i < Count(); i++)
                {
                    var value = GetNextValue();
                    readCount++;

                    if (reduceDict.ContainsKey(value))
                    {
                        reduceDict[value] += 1;
                    }
                    else
                    {
                        reduceDict.Add(value, 1);
                    }

                    if (value is string s)
                    {
                        int text = s.Length;
                        minValue = Math.Min(minValue, text);
                        maxValue = Math.Max(maxValue, text);

                        int byteLength = 0;
                        if (SliceLength > 0 && s.Length > SliceLength)
                        {
                            byteLength = ParentTable.Database.CompareInfo.GetSortKeyLength(s.AsSpan(0, SliceLength), ParentTable.Database.TextCompareOptions);
                        }
                        else
                        {
                            byteLength = ParentTable.Database.CompareInfo.GetSortKeyLength(s.AsSpan(), ParentTable.Database.TextCompareOptions);
                        }

                        SortKeyLength = Math.Max(byteLength, SortKeyLength);
                        SumByteSize += byteLength;
                    }
                    else
                    {
                        nullCount++;
                    }

                    if (ParentTable.Database.CancelCallback(i, 0, Count(), startTime))
                    {
                        break;
                    }
                }
            }
            finally
            {
                FinishReading();
            }

            // Also taken for a column with no rows, where both counts are 0.
            if (nullCount == readCount)
            {
                columnStats.MaxValue = "<NULL>";
                columnStats.MinValue = "<NULL>";
            }
            else
            {
                columnStats.MinValue = minValue.ToString("#,##0");
                columnStats.MaxValue = maxValue.ToString("#,##0");
            }
            columnStats.CountNull = nullCount.ToString("#,##0");
            columnStats.Count = Count();

            columnStats.TransformReduceAndSortData(reduceDict);

            return columnStats;
        }

        /// <summary>
        /// The key is exactly SortKeyLength bytes, and CompareInfo.GetSortKey throws if the key
        /// does not fit, so SortKeyLength must already cover this value. Unused tail bytes stay 0,
        /// and for descending they are inverted along with the rest to 0xFF. longTextDict is not
        /// touched here.
        /// </summary>
        protected override byte[] GetSortBytes(object value, bool ascending, HashSet<int> longTextDict)
        {
            var text = value.ToString();
            var bytes = new byte[SortKeyLength];

            if (SliceLength > 0 && text.Length > SliceLength)
            {
                ReadOnlySpan<char> span = text.AsSpan(0, SliceLength);
                ParentTable.Database.CompareInfo.GetSortKey(span, bytes, ParentTable.Database.TextCompareOptions);
            }
            else
            {
                ParentTable.Database.CompareInfo.GetSortKey(text.AsSpan(), bytes, ParentTable.Database.TextCompareOptions);
            }

            if (!ascending)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = (byte)(bytes[i] ^ 0xFF);
                }
            }
            return bytes;
        }
        protected override void GetSortBytes(object value, bool ascending, int start, Span<byte> span, HashSet<int> longTextDict)
        {
            var text = value.ToString();
            // Keys up to 1024 bytes are built on the stack, and larger ones on the heap, which
            // keeps big keys off the stack.
            Span<byte> bytes = SortKeyLength <= 1024 ? stackalloc byte[SortKeyLength] : new byte[SortKeyLength];
            int bytesFilled;
            if (SliceLength > 0 && text.Length > SliceLength)
            {
                // Records the row last fetched by GetValueAt (currentIndex is one past it) as one
                // whose key covers only a slice of its text.
                longTextDict.Add(currentIndex - 1);
                bytesFilled = ParentTable.Database.CompareInfo.GetSortKey(text.AsSpan(0, SliceLength), bytes, ParentTable.Database.TextCompareOptions);
            }
            else
            {
                bytesFilled = ParentTable.Database.CompareInfo.GetSortKey(text.AsSpan(), bytes, ParentTable.Database.TextCompareOptions);
            }

            // Pads to the fixed width with 0x00 when ascending and 0xFF when descending. That is
            // what inverting a zero fill gives, so the result matches the array overload byte for
            // byte.
            for (int i = 0; i < SortKeyLength; i++)
            {
                if (i < bytesFilled)
                {
                    if (ascending)
                    {
                        span[i + start] = bytes[i];
                    }
                    else
                    {
                        span[i + start] = (byte)(bytes[i] ^ 0xFF);
                    }
                }
                else
                {
                    span[i + start] = ascending ? (byte)0x00 : (byte)0xFF;
                }
            }
        }

        public override int GetSortBytesLenght()
        {
            return SortKeyLength;
        }
        /// <summary>
        /// Does nothing once SortKeyLength is above 0. Otherwise it scans every value in a read
        /// pass it opens itself, so the column must not already be reading. A DBNull value converts
        /// to "", so null rows count with the key length of an empty string.
        /// </summary>
        internal void CalcSortKeyLength()
        {
            if (SortKeyLength > 0)
            {
                return;
            }
            var compareInfo = this.ParentTable.Database.CompareInfo;
            var compareOptions = this.ParentTable.Database.TextCompareOptions;

            try
            {
                this.StartReading();
                for (int i = 0; i < this.Count(); i++)
                {
                    var text = GetNextValue().ToString() ?? "";
                    if (SliceLength > 0 && text.Length > SliceLength)
                    {
                        text = text.Substring(0, SliceLength);
                    }
                    var byteLength = compareInfo.GetSortKeyLength(text.AsSpan(), compareOptions);
                    SumByteSize += byteLength;
                    SortKeyLength = Math.Max(byteLength, SortKeyLength);
                }
            }
            finally
            {
                this.FinishReading();
            }
        }
    }
}
