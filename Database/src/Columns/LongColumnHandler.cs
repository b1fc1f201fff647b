/*
 * Stores a column of 64-bit integers, using long.MinValue on disk as the null marker. Each row is
 * mapped through IndexSet to a position in a file read by LongReader, which StartReading opens and
 * FinishReading closes. Writing goes through a LongWriter: StartWriting opens it, the WriteValue
 * overloads feed it, and FinishWriting closes it and can make the new file the column's data.
 * CalcStats and the sort-key methods build on these pieces. CalcStats opens and closes its own
 * read pass, so it cannot run while the column is already reading.
 */
using Database.Exceptions;
using IO.Reader;
using IO.Writer;
using Database.Sets;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Database.Columns
{
    public sealed class LongColumnHandler : NumberColumnHandler
    {
        public override Type DataType => typeof(long);
        /// <summary>
        /// Open only between StartReading and FinishReading, which is exactly what IsReading
        /// reports.
        /// </summary>
        private LongReader Reader;
        private LongWriter Writer;
        public override bool IsReading => Reader != null;

        public LongColumnHandler(string name, BaseIndexSet index, DataSet data = null) : base(name, data, index)
        {

        }
        public LongColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
        {

        }
        /// <summary>
        /// IndexSet maps the row to a stored position. A position of -1 means the row has no stored
        /// value. A stored long.MinValue is the null marker that WriteValue writes. Both cases give
        /// DBNull, so a genuine long.MinValue also reads back as null. currentIndex is left one
        /// past the requested row, and the method needs the Reader opened by StartReading.
        /// </summary>
        public override object GetValueAt(int index)
        {
            this.currentIndex = index + 1;
            var valuePos = IndexSet.IndexAt(index);
            if (valuePos == -1)
            {
                return DBNull.Value;
            }

            var value = Reader.ReadAt(valuePos);

            if (value == long.MinValue)
            {
                return DBNull.Value;
            }

            return value;
        }

        /// <summary>
        /// The number is formatted with the current culture, so 1234567 with "N0" gives "1,234,567"
        /// under an English culture. Null rows give "" instead.
        /// </summary>
        public override string GetValueAt(int index, string formatString)
        {
            object input = GetValueAt(index);

            if (input is long num)
            {
                return num.ToString(formatString);
            }
            else
            {
                return "";
            }
        }

        #region Reading
        /// <summary>
        /// Requires an attached DataSet and no reader already open, otherwise it throws.
        /// </summary>
        public override void StartReading()
        {
            if (DataSet == null)
            {
                throw new NullReferenceException("Column has no attatched DataSet");
            }
            if (Reader != null)
            {
                throw new System.IO.IOException("Column " + Name + " is already reading");
            }
            // The buffer is the 10000 base scaled by the configured multiplier. It drops to 100
            // when IndexSet is unsorted, the same case in which true is passed as the reader's
            // third argument.
            int bufferSize = (int)(10000 * this.GetBufferSizeMulti());

            if (!this.IndexSet.IsSorted)
            {
                bufferSize = 100;
            }
            Reader = new LongReader(this.DataSet.GetDataLocation(this.ParentTable.Database), bufferSize, !this.IndexSet.IsSorted);
            currentIndex = 0;
            ValueCount = Reader.Count();
        }


        /// <summary>
        /// Closes the reader only if one is open, but always calls Finish on IndexSet.
        /// </summary>
        public override void FinishReading()
        {
            if (Reader != null)
            {
                Reader.Close();
                Reader = null;
                currentIndex = 0;
            }
            this.IndexSet.Finish();
        }
        #endregion
        #region Writing
        public override string StartWriting(int buffersize = 1000)
        {
            // These two settings are captured here from the current culture, and
            // WriteValue(string) uses them for every text written afterwards. A non-empty
            // DataFormat replaces the separator with its first character. For example, DataFormat
            // "." makes "1.234" parse as 1234.
            ThousandsSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
            CurrencySymbol = CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
            if (!string.IsNullOrEmpty(DataFormat))
            {
                ThousandsSeparator = DataFormat[0].ToString();
            }
            // The data file is named after the column ID inside the table's data path, and that
            // path is returned to the caller.
            var file = System.IO.Path.Combine(this.ParentTable.DataPath, ID.ToString());
            if (Writer != null)
            {
                throw new System.IO.IOException("Column " + Name + " is already writing");
            }
            Writer = new LongWriter(file, buffersize);
            return file;
        }

        public override string FinishWriting(bool useResultAsNewDataSet)
        {
            if (Writer != null)
            {
                var fullFilePath = Writer.GetDataPath();
                var relativeID = System.IO.Path.Combine(ParentTable.ID.ToString(), System.IO.Path.GetFileName(fullFilePath));
                if (useResultAsNewDataSet)
                {
                    DataSet = new DataSet(relativeID);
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
        /// Null and DBNull become the long.MinValue marker. Other values go through
        /// Convert.ToInt64, so numeric strings and other convertible types are accepted, and 2.5
        /// rounds to even, giving 2. Any failure is rethrown as WriteException with the value, this
        /// column and the count of values written so far.
        /// </summary>
        public override void WriteValue(object value)
        {
            try
            {
                if (value == null || value.Equals(DBNull.Value))
                {
                    value = long.MinValue;
                }
                Writer.Write(Convert.ToInt64(value));
            }
            catch (Exception e)
            {
                throw new WriteException(value, this, Writer.Count(), e);
            }
        }

        /// <summary>
        /// The input is stripped of whitespace and the thousands separator, then parsed invariantly
        /// as an integer. Currency symbols are first replaced by the generic sign '\xa4', which the
        /// invariant parse accepts as currency symbol, so "$5" gives 5. Blank input is
        /// written as null.
        /// </summary>
        public override void WriteValue(string value)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    WriteValue(DBNull.Value);
                }
                else
                {
                    // The order of these steps matters. Whitespace goes first, then currency
                    // symbols become '\xa4', then the thousands separator is removed. With
                    // separator ",", "$ 1,234" becomes "$1,234", then "\xa41,234", then
                    // "\xa41234", and parses to 1234. NumberStyles.Integer allows no decimal
                    // point, so "12.5" fails here and surfaces as WriteException.
                    value = WhiteSpace.Replace(value, "");
                    value = value.Replace("€", "\xa4");
                    value = value.Replace("$", "\xa4");
                    value = value.Replace(CurrencySymbol, "\xa4");
                    value = value.Replace(ThousandsSeparator, "");
                    this.WriteValue(long.Parse(value, NumberStyles.Integer | NumberStyles.AllowCurrencySymbol, CultureInfo.InvariantCulture));
                }
            }
            catch (Exception e)
            {
                throw new WriteException(value, this, Writer.Count(), e);
            }
        }

        #endregion

        /// <summary>
        /// The new handler keeps the name and uses the given index over a clone of the data set.
        /// Unlike Clone and CloneWithoutIndex, it does not copy ValueCount.
        /// </summary>
        public override BaseColumnHandler FromIndexSet(IndexSet set)
        {
            return new LongColumnHandler(this.Name, set, this.DataSet.Clone()) { IsOriginal = false };
        }
        public override BaseColumnHandler Clone()
        {
            return new LongColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false /*Konvention*/};
        }
        internal override BaseColumnHandler CloneWithoutIndex()
        {
            // Passes a null index set; only the data set and ValueCount carry over.
            return new LongColumnHandler(Name, null, DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false /*Konvention*/};
        }

        /// <summary>
        /// Sums in decimal, so adding many large longs cannot overflow. reduceDict counts each
        /// distinct value, DBNull included, for TransformReduceAndSortData. If CancelCallback
        /// returns true the loop stops early, and the statistics cover only the rows read so far,
        /// while Count still reports every row.
        /// </summary>
        public override ColumnStatistics CalcStats()
        {
            ColumnStatistics columnStats = new ColumnStatistics();
            decimal minValue = decimal.MaxValue;
            decimal maxValue = decimal.MinValue;
            decimal sumValue = 0;
            Int32 nullCount = 0;
            int readCount = 0;

            Dictionary<object, int> reduceDict = new Dictionary<object, int>();

            var startTime = DateTime.Now;

            this.StartReading();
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

                if (value is long v)
                {
                    sumValue += v;
                    minValue = Math.Min(minValue, v);
                    maxValue = Math.Max(maxValue, v);
                }
                else
                {
                    nullCount++;
                }

                if (this.ParentTable.Database.CancelCallback(i, 0, Count(), startTime))
                {
                    break;
                }
            }
            this.FinishReading();
            // Also taken for a column with no rows, where both counts are 0, so the average never
            // divides by zero. Otherwise, values 1, 2 and one null give sum 3 over 2 non-null
            // rows, so AvgValue is "1.5".
            if (nullCount == readCount)
            {
                columnStats.MinValue = "<NULL>";
                columnStats.MaxValue = "<NULL>";
                columnStats.SumValue = "<NULL>";

                columnStats.SumValue = "<NULL>";
            }
            else
            {
                columnStats.MinValue = minValue.ToString("#,##0");
                columnStats.MaxValue = maxValue.ToString("#,##0");
                columnStats.SumValue = sumValue.ToString("#,##0");
                columnStats.AvgValue = (sumValue / (readCount - nullCount)).ToString("#,##0.##");
            }
            columnStats.CountNull = nullCount.ToString("#,##0");
            columnStats.Count = Count();

            columnStats.TransformReduceAndSortData(reduceDict);
            return columnStats;
        }

        /// <summary>
        /// Builds an 8-byte key whose unsigned byte order matches numeric order. The value is made
        /// big-endian and its sign bit flipped. For ascending, -1 becomes 7F FF FF FF FF FF FF FF
        /// and 0 becomes 80 00 00 00 00 00 00 00. For descending, all bits are inverted first,
        /// turning n into -n-1 and reversing the order. Non-long values get the raw BitConverter
        /// bytes of long.MinValue (ascending) or long.MaxValue (descending), without the reversal
        /// or sign flip.
        /// </summary>
        protected override byte[] GetSortBytes(object value, bool ascending, HashSet<int> longTextDict)
        {
            byte[] sortBytes;
            if (value is long num)
            {
                sortBytes = BitConverter.GetBytes(num);
                if (!ascending)
                {
                    sortBytes[0] ^= 0xFF;
                    sortBytes[1] ^= 0xFF;
                    sortBytes[2] ^= 0xFF;
                    sortBytes[3] ^= 0xFF;
                    sortBytes[4] ^= 0xFF;
                    sortBytes[5] ^= 0xFF;
                    sortBytes[6] ^= 0xFF;
                    sortBytes[7] ^= 0xFF;
                }
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(sortBytes);
                }
                sortBytes[0] = (byte)(sortBytes[0] ^ 0b1000_0000);
            }
            else
            {
                sortBytes = BitConverter.GetBytes(ascending ? long.MinValue : long.MaxValue);
            }
            return sortBytes;
        }
        /// <summary>
        /// Uses the same encoding as the array overload, built in a stack buffer and copied to
        /// span[start] through span[start + 7], so span needs 8 free bytes from start. longTextDict
        /// plays no part for numbers.
        /// </summary>
        protected override void GetSortBytes(object value, bool ascending, int start, Span<byte> span, HashSet<int> longTextDict)
        {
            Span<byte> bytes = stackalloc byte[sizeof(long)];
            if (value is long num)
            {
                if (BitConverter.TryWriteBytes(bytes, num))
                {
                    if (!ascending)
                    {
                        bytes[0] ^= 0xFF;
                        bytes[1] ^= 0xFF;
                        bytes[2] ^= 0xFF;
                        bytes[3] ^= 0xFF;
                        bytes[4] ^= 0xFF;
                        bytes[5] ^= 0xFF;
                        bytes[6] ^= 0xFF;
                        bytes[7] ^= 0xFF;
                    }
                    if (BitConverter.IsLittleEndian)
                    {
                        bytes.Reverse();
                    }
                    bytes[0] = (byte)(bytes[0] ^ 0b1000_0000);
                }
            }
            else
            {
                BitConverter.TryWriteBytes(bytes, ascending ? long.MinValue : long.MaxValue);
            }

            for (int i = 0; i < bytes.Length; i++)
            {
                span[i + start] = bytes[i];
            }
        }

        /// <summary>
        /// Every key from this column has a fixed width of 8 bytes.
        /// </summary>
        public override int GetSortBytesLenght()
        {
            return sizeof(long);
        }
    }
}
