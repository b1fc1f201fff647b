/*
 * Stores a column of Guid values through GuidWriter and GuidReader, with the same read and write
 * cycle as the other typed column handlers. Guid.Empty stands for null on disk and comes back as
 * DBNull. Input must already be a Guid or text that Guid.Parse accepts. CalcStats only counts
 * nulls and groups values. Sort keys are the 16 bytes of Guid.ToByteArray, inverted for descending
 * order.
 */
using Database.Exceptions;
using IO;
using IO.Reader;
using IO.Writer;
using System;
using System.IO;
using System.Xml.Linq;
using Database.Sets;

namespace Database.Columns
{
	public sealed class GuidColumnHandler : BaseColumnHandler
	{
		public override Type DataType => typeof(Guid);

		public override bool IsReading => Reader != null;

		private GuidReader Reader;

		private GuidWriter Writer;

		public GuidColumnHandler(string name, BaseIndexSet index, DataSet data = null) : base(name, data, index)
		{
		}

		public GuidColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
		{
		}

		public override void FinishReading()
		{
			if(Reader != null)
			{
				Reader.Close();
				Reader = null;
				// The reading position is reset here, but only when a reader was open.
				currentIndex = 0;
			}

			IndexSet.Finish();
		}

		public override string FinishWriting(bool useResultAsNewDataSet)
		{
			if(Writer != null)
			{
				var outputPath = Writer.GetDataPath();
				string relPath = Path.Combine(ParentTable.ID.ToString(), Path.GetFileName(outputPath));
				if(useResultAsNewDataSet)
				{
					DataSet = new DataSet(relPath);
					IndexSet = ParentTable.Database.FULL_INDEX;
					ValueCount = Writer.Count();
				}
				Writer.Close();
				Writer = null;

				return outputPath;
			}
			return "";
		}

		public override BaseColumnHandler FromIndexSet(IndexSet set)
		{
			return new GuidColumnHandler(Name, set, DataSet.Clone()) { IsOriginal = false };
		}

		public override object GetValueAt(int index)
		{
			currentIndex = index + 1;

			int readIndex = IndexSet.IndexAt(index);
			if(readIndex == -1) return DBNull.Value;

			object content = Reader.ReadAt(readIndex);
			// Guid.Empty is the null sentinel, so an empty Guid is never returned as a value.
			if((Guid)content == Guid.Empty) return DBNull.Value;
			return content;
		}

		public override string GetValueAt(int index, string formatString)
		{
			object value = GetValueAt(index);

			// formatString is a Guid format such as "N" or "D"; null rows give "".
			return value is Guid ? ((Guid)value).ToString(formatString) : "";
		}

		public override void StartReading()
		{
			if(DataSet == null) throw new NullReferenceException("Column has no attatched DataSet");
			if(Reader != null) throw new IOException("Column " + Name + " is already reading");
			int bufferSize = (int)(10000d * GetBufferSizeMulti());
			// 10000 times the multiplier for sorted index sets, 100 otherwise.
			if(!IndexSet.IsSorted) bufferSize = 100;

			Reader = new GuidReader(DataSet.GetDataLocation(ParentTable.Database), bufferSize, !IndexSet.IsSorted);
			currentIndex = 0;
			ValueCount = Reader.Count();
		}

		public override string StartWriting(int buffersize = 1000)
		{
			string dataPath = Path.Combine(ParentTable.DataPath,ID.ToString());
			if(Writer != null) throw new IOException("Column " + Name + " is already writing");
			Writer = new GuidWriter(dataPath, buffersize);
			return dataPath;
		}

		public override void WriteValue(object value)
		{
			try
			{
				// Null and DBNull become Guid.Empty; anything that is not a boxed Guid fails the
				// cast and ends in WriteException.
				if(value == null || value.Equals(DBNull.Value)) value = Guid.Empty;
				Writer.Write((Guid)value);
			}
			catch(Exception ex)
			{
				throw new WriteException(value, this, Writer.Count(), ex);
			}
		}

		public override void WriteValue(string value)
		{
			try
			{
				// Only null and empty text count as null here; whitespace-only text goes to
				// Guid.Parse, which rejects it.
				if(value == string.Empty || value == null) WriteValue(DBNull.Value);
				else WriteValue(Guid.Parse(value));
			}
			catch(Exception ex)
			{
				throw new WriteException(value, this, Writer.Count(), ex);
			}
		}

		public override BaseColumnHandler Clone()
		{
			return new GuidColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false };
		}

		internal override BaseColumnHandler CloneWithoutIndex()
		{
			return new GuidColumnHandler(Name, null, DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false };
		}

		public override ColumnStatistics CalcStats()
		{
			var values = new ColumnStatistics();

			int countNull = 0;

			var groups = new System.Collections.Generic.Dictionary<object, int>();

			DateTime time = DateTime.Now;

			StartReading();
			for(int i = 0; i < Count(); i++)
			{
				object value = GetNextValue();
				if(groups.ContainsKey(value))
				{
					groups[value] += 1;
				}
				else
				{
					groups.Add(value, 1);
				}

				// Only DBNull rows count as null; no min or max is computed for Guids.
				if(!(value is Guid))
				{
					countNull++;
				}
				if(ParentTable.Database.CancelCallback(i, 0, Count(), time)) break; // takes too long
			}
			FinishReading();
			values.CountNull = countNull.ToString("#,##0");
			// Total row count, even if the scan was cancelled.
			values.Count = Count();

			values.TransformReduceAndSortData(groups);

			return values;
		}

		protected override byte[] GetSortBytes(object value, bool ascending, System.Collections.Generic.HashSet<int> longTextDict)
		{
			if(value is DBNull)
				value = Guid.Empty;
			// ToByteArray puts the first three Guid fields in little-endian order, so keys follow
			// that byte layout, not the hex text. Null becomes 16 zero bytes and sorts first
			// ascending.
			byte[] result = ((Guid)value).ToByteArray();
			if(!ascending)
			{
				for(int l = 0; l < result.Length; l++)
				{
					result[l] = (byte)(result[l] ^ byte.MaxValue);
				}
			}
			return result;
		}

		protected override void GetSortBytes(object value, bool ascending, int start, Span<byte> span, System.Collections.Generic.HashSet<int> longTextDict)
		{
			// Same bytes as the array overload, written into span from start through start + 15.
			ReadOnlySpan<byte> result = value is DBNull ? Guid.Empty.ToByteArray() : ((Guid)value).ToByteArray();
			for(int l = 0; l < result.Length; l++)
			{
				if(ascending)
				{
					span[l + start] = result[l];
				}
				else
				{
					span[l + start] = (byte)(result[l] ^ byte.MaxValue);
				}
			}
		}

		public override int GetSortBytesLenght()
		{
			// Length of a Guid's byte array.
			return 16;
		}
	}
}
