/*
 * Stores time-of-day values on top of DateColumnHandler. Each value is written as a DateTime one
 * day after DateTime.MinValue plus the time of day, so only the time part carries information.
 * Reading, the null sentinel and the underlying storage come from the base class. This class adds
 * the normalising WriteValue, statistics printed as times, and clones that keep the
 * TimeColumnHandler type.
 */
using IO.Writer;
using Database.Sets;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Database.Columns
{
   
    public sealed class TimeColumnHandler : DateColumnHandler
    {
        public TimeColumnHandler(string name, BaseIndexSet index, DataSet data = null) : base(name, index, data)
        {

        }

        public TimeColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
        {

        }

        public override BaseColumnHandler Clone()
        {
            return new TimeColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false /*Konvention*/};
        }
        internal override BaseColumnHandler CloneWithoutIndex()
        {
            return new TimeColumnHandler(Name, null, DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false /*Konvention*/ };
        }
        public override BaseColumnHandler FromIndexSet(IndexSet set)
        {
            return new TimeColumnHandler(Name, set, DataSet.Clone()) { IsOriginal = false };
        }
        public override object GetValueAt(int index)
        {
            currentIndex = index + 1;
            var valuePos = IndexSet.IndexAt(index);
            if (valuePos == -1)
            {
                return DBNull.Value;
            }
            var value = Reader.ReadAt(valuePos);
            // NULL_VALUE is the base class's sentinel; a stored value equal to it becomes DBNull.
            if (value == NULL_VALUE)
            {
                return DBNull.Value;
            }
            else
            {
                return value;
            }
        }
        /// <summary>
        /// Null and DBNull pass to the base unchanged. A DateTime keeps only its TimeOfDay. Any
        /// other value is turned into a string and parsed exactly with DataFormat under the
        /// invariant culture, which throws FormatException on a mismatch, and again only the time
        /// is kept.
        /// </summary>
        public override void WriteValue(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                base.WriteValue(value);
                return;
            }
            TimeSpan offset;
            DateTime dateValue, time;
            if (value is DateTime dateTimeValue)
            {
                dateValue = dateTimeValue;
                offset = dateValue.TimeOfDay;
            }
            else
            {
                offset = DateTime.ParseExact(value.ToString(),DataFormat,CultureInfo.InvariantCulture).TimeOfDay;
            }

            // For example, 13:45:30 gives an offset of 49,530,000 ms, stored as DateTime.MinValue
            // plus one day plus that offset.
            time = DateTime.MinValue.AddDays(1).AddMilliseconds(offset.TotalMilliseconds);

            base.WriteValue(time);
        }

        /// <summary>
        /// reduceDict counts each distinct stored value, DBNull included. The loop stops early when
        /// CancelCallback returns true, and the reader is then closed by the FinishReading call
        /// after the loop.
        /// </summary>
        public override ColumnStatistics CalcStats()
        {
            ColumnStatistics columnStats = new ColumnStatistics();
            DateTime minValue = DateTime.MaxValue;
            DateTime maxValue = DateTime.MinValue;
            int nullCount = 0;
            int readCount = 0;
            Dictionary<object, int> reduceDict = new Dictionary<object, int>();

            var startTime = DateTime.Now;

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

                if (value is DateTime timeValue)
                {
                    minValue = timeValue < minValue ? timeValue : minValue;
                    maxValue = timeValue > maxValue ? timeValue : maxValue;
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
            FinishReading();

            if (nullCount == readCount)
            {
                columnStats.MinValue = "<NULL>";
                columnStats.MaxValue = "<NULL>";
            }
            else
            {
                // "T" uses the current culture's long time pattern, so the stored date part does
                // not appear.
                columnStats.MinValue = minValue.ToString("T");
                columnStats.MaxValue = maxValue.ToString("T");
            }
            columnStats.CountNull = nullCount.ToString("#,###,##0");
            columnStats.Count = Count();

            columnStats.TransformReduceAndSortData(reduceDict);
            return columnStats;
        }
    }
}
