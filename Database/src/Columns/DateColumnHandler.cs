/*
 * Stores a column of DateTime values through DateWriter and reads it back through DateReader,
 * mapping each row through the column's IndexSet to a stored position. Writing runs StartWriting,
 * then WriteValue for each row, then FinishWriting, which can rebind the column to the new file.
 * Reading runs StartReading, then GetValueAt or the base class's GetNextValue, then FinishReading.
 * Null is stored as DateTime.MinValue and turned back into DBNull on read. Incoming values are
 * converted through DataFormat, an Excel serial rule or the culture set by SetCulture, and sort
 * keys are 8 big-endian tick bytes.
 */
using Database.Exceptions;
using IO;
using IO.Reader;
using IO.Writer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Database.Sets;

namespace Database.Columns
{
	public class DateColumnHandler : BaseColumnHandler
	{
		public override Type DataType => typeof(DateTime);

		public override bool IsReading => Reader != null;

		/// <summary>
		/// Used only when WriteValue(string) parses text without a DataFormat; SetCulture replaces
		/// it and must be called before the writes it should affect.
		/// </summary>
		private CultureInfo useCulture = CultureInfo.CurrentCulture;
		protected DateReader Reader;

		/// <summary>
		/// Sentinel written for null, so a stored DateTime.MinValue always reads back as DBNull and
		/// that date itself cannot be kept.
		/// </summary>
		protected static readonly DateTime NULL_VALUE = DateTime.MinValue;
		protected DateWriter Writer;

		public DateColumnHandler(string name, BaseIndexSet index, DataSet data = null) : base(name, data, index)
		{
		}

		public DateColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
		{
		}

		public void SetCulture(CultureInfo cult)
		{
			useCulture = cult;
		}

		public override object GetValueAt(int index)
		{
			// currentIndex is set one past the requested row before the lookup, so it moves even
			// when the row maps to no value.
			currentIndex = index + 1;

			int readIndex = IndexSet.IndexAt(index);
			// -1 means the index set maps this row to no stored value, which reads as null.
			if(readIndex == -1) return DBNull.Value;

			DateTime content = Reader.ReadAt(readIndex);
			return content == NULL_VALUE ? DBNull.Value : content;
		}

		public override string GetValueAt(int index, string formatString)
		{
			object value = GetValueAt(index);

			// Null rows give an empty string rather than a formatted date.
			return value is DateTime time ? time.ToString(formatString) : "";
		}

		/// <summary>
		/// Same steps and result as GetValueAt(int).
		/// </summary>
		public object GetFullValueAt(int index)
		{
			currentIndex = index + 1;

			int readIndex = IndexSet.IndexAt(index);
			if(readIndex == -1) return DBNull.Value;

			DateTime content = Reader.ReadAt(readIndex);
			return content == NULL_VALUE ? DBNull.Value : content;
		}

		public override void StartReading()
		{
			if(DataSet == null) throw new NullReferenceException("Column has no attatched DataSet");
			if(Reader != null) throw new IOException("Column " + Name + " is already reading");
			// Sorted index sets get a buffer of 10000 times the multiplier, e.g. 20000 for a
			// multiplier of 2; unsorted ones drop to 100 and pass true as the reader's third
			// argument.
			int bufferSize = (int)(10000d * GetBufferSizeMulti());
			if(!IndexSet.IsSorted) bufferSize = 100;

			Reader = new DateReader(DataSet.GetDataLocation(ParentTable.Database), bufferSize, !IndexSet.IsSorted);
			currentIndex = 0;
			// ValueCount comes from the stored file, not from the index set.
			ValueCount = Reader.Count();
		}

		public override void FinishReading()
		{
			if(Reader != null)
			{
				Reader.Close();
				Reader = null;
			}

			// Runs even when no reader was open.
			IndexSet.Finish();
		}

		public override string StartWriting(int buffersize = 1000)
		{
			// The file is named by the column ID under the table's data folder; this absolute path
			// is returned.
			string dataPath = Path.Combine(ParentTable.DataPath,ID.ToString());
			if(Writer != null) throw new IOException("Column " + Name + " is already writing");
			Writer = new DateWriter(dataPath, buffersize);
			return dataPath;
		}

		public override string FinishWriting(bool useResultAsNewDataSet)
		{
			if(Writer != null)
			{
				// Path and count are read before Close and before Writer is cleared.
				var outputPath = Writer.GetDataPath();
				string relPath = Path.Combine(ParentTable.ID.ToString(), Path.GetFileName(outputPath));
				// When set, the column switches to the new file, recorded relative to the table ID
				// folder, and to the database's FULL_INDEX, with ValueCount taken from the number
				// of values written.
				if(useResultAsNewDataSet == true)
				{
					DataSet = new DataSet(relPath);
					IndexSet = ParentTable.Database.FULL_INDEX;
					ValueCount = Writer.Count();
				}
				Writer.Close();
				Writer = null;

				return outputPath;
			}
			// An empty string means no write was in progress.
			return "";
		}

		public override void WriteValue(object value)
		{
			try
			{
				// Null and DBNull become the sentinel, which is a DateTime and so skips the
				// DataFormat branch.
				if(value == null || value.Equals(DBNull.Value)) value = NULL_VALUE;
				if(value is not DateTime && !string.IsNullOrWhiteSpace(DataFormat))
				{
					// Excel serials map to 1900-01-01 plus serial minus 2 days: serial 2 gives
					// 1900-01-01, serial 3 gives 1900-01-02. A decimal serial keeps its fraction
					// as time of day, so 2.5 gives 1900-01-01 12:00.
					if(DataFormat == "Excel")
					{
						if(value is long)
						{
							long excelEpoch = (long)value;
							Writer.Write(new DateTime(1900, 1, 1).AddDays(excelEpoch - 2));
							return;
						}
						if(value is decimal)
						{
							decimal excelEpoch = (decimal)value;
							Writer.Write(new DateTime(1900, 1, 1).AddDays(Convert.ToDouble((excelEpoch - 2))));
							return;
						}
					}
					// Any other non-DateTime value, including an Excel-format value that is
					// neither long nor decimal, is parsed from its text with DataFormat as an
					// exact invariant-culture pattern.
					Writer.Write(DateTime.ParseExact(value.ToString(), DataFormat, CultureInfo.InvariantCulture));
				}
				else
				{
					Writer.Write(Convert.ToDateTime(value));
				}
			}
			catch(Exception ex)
			{
				// Failures are rethrown as WriteException carrying the value and the count of
				// values written so far.
				throw new WriteException(value, this, Writer.Count(), ex);
			}
		}

		public override void WriteValue(string value)
		{
			try
			{
				// Blank text and "00.00.0000" both store null. A DataFormat, when set, is an exact
				// invariant pattern; otherwise useCulture decides how day, month and year are
				// read.
				if(string.IsNullOrWhiteSpace(value)) WriteValue(DBNull.Value);
				else if(value == "00.00.0000") WriteValue(DBNull.Value);
				else if(string.IsNullOrWhiteSpace(DataFormat)) WriteValue(DateTime.Parse(value, useCulture));
				else WriteValue(DateTime.ParseExact(value, DataFormat, CultureInfo.InvariantCulture));
			}
			catch(Exception ex)
			{
				throw new WriteException(value, this, Writer.Count(), ex);
			}
		}

		public override BaseColumnHandler FromIndexSet(IndexSet set)
		{
			// Uses the given index set and a clone of the DataSet, and does not copy ValueCount.
			return new DateColumnHandler(Name, set, DataSet.Clone()) { IsOriginal = false };
		}

		public override BaseColumnHandler Clone()
		{
			// Unlike FromIndexSet, this clones the index set and copies ValueCount.
			return new DateColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false };
		}

		internal override BaseColumnHandler CloneWithoutIndex()
		{
			return new DateColumnHandler(Name, null, DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false };
		}

		public override ColumnStatistics CalcStats()
		{
			var values = new ColumnStatistics();

			DateTime minValue = DateTime.MaxValue;
			DateTime maxValue = DateTime.MinValue;
			int countNull = 0;
			int countRead = 0;

			var groups = new Dictionary<object, int>();

			DateTime time = DateTime.Now;

			StartReading();
			// Count() is re-evaluated each pass. Null rows arrive as DBNull and are grouped under
			// that key like any date.
			for(int i = 0; i < Count(); i++)
			{
				object value = GetNextValue();
				countRead++;
				if(groups.ContainsKey(value))
				{
					groups[value] += 1;
				}
				else
				{
					groups.Add(value, 1);
				}

				if(value is DateTime inputValue)
				{
					// Because min starts at MaxValue and max at MinValue, the first non-null date
					// replaces both.
					minValue = inputValue.CompareTo(minValue) == -1 ? inputValue : minValue;
					maxValue = inputValue.CompareTo(maxValue) == 1 ? inputValue : maxValue;
				}
				else
				{
					countNull++;
				}
				if(ParentTable.Database.CancelCallback(i, 0, Count(), time)) break; // takes too long
			}
			FinishReading();
			// Only the rows read before a cancellation count, so min and max are shown when one
			// of them held a value.
			if(countNull == countRead)
			{
				values.MinValue = "<NULL>";
				values.MaxValue = "<NULL>";
			}
			else
			{
				// "d" is the current culture's short date pattern.
				values.MinValue = minValue.ToString("d");
				values.MaxValue = maxValue.ToString("d");
			}
			values.CountNull = countNull.ToString("#,##0");
			// Count reports the full row count even when a cancellation stopped the scan early.
			values.Count = Count();

			values.TransformReduceAndSortData(groups);

			return values;
		}

		protected override byte[] GetSortBytes(object value, bool ascending, HashSet<int> longTextDict)
		{
			if(value is DBNull)
				value = DateTime.MinValue;
			// Ticks are never negative, so their big-endian bytes compare in the same order as the
			// dates. Null uses MinValue, tick 0, and sorts first when ascending.
			long valueLong = ((DateTime)value).Ticks;
			if(ascending == false)
			{
				// XOR with long.MaxValue flips every bit but the zero sign bit, reversing the
				// order: tick 1 becomes 0x7FFFFFFFFFFFFFFE and tick 2 becomes 0x7FFFFFFFFFFFFFFD.
				valueLong = valueLong ^ long.MaxValue;
			}
			byte[] part1 = BitConverter.GetBytes(valueLong);
			if(BitConverter.IsLittleEndian)
			{
				Array.Reverse(part1);
			}
			return part1;
		}

		protected override void GetSortBytes(object value, bool ascending, int start, Span<byte> span, HashSet<int> longTextDict)
		{
			// Writes the same 8 bytes as the array overload into span from start onward, so span
			// must hold start + 8 bytes.
			long valueLong = value is DBNull ? DateTime.MinValue.Ticks : ((DateTime)value).Ticks;
			if(ascending == false)
			{
				valueLong = valueLong ^ long.MaxValue;
			}
			Span<byte> part1 = stackalloc byte[8];
			BitConverter.TryWriteBytes(part1, valueLong);
			if(BitConverter.IsLittleEndian)
			{
				part1.Reverse();
			}
			for(var i = 0; i < part1.Length; i++)
			{
				span[i + start] = part1[i];
			}
		}

		public override int GetSortBytesLenght()
		{
			// Matches the 8 bytes both GetSortBytes overloads produce.
			return 8;
		}
	}
}
