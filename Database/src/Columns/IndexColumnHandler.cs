/*
 * A pseudo-column named "--INDEX--" with no stored data: GetValueAt returns the row number it is
 * given, and reading and writing do nothing. Statistics and sort keys throw NotSupportedException.
 * Each clone and FromIndexSet result is a fresh instance with no index set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Database.Sets;

namespace Database.Columns
{
	public sealed class IndexColumnHandler : BaseColumnHandler
	{
		public IndexColumnHandler() : base("--INDEX--", null, null)
		{
		}

		public IndexColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
		{
		}

		public override Type DataType => typeof(int);

		public override bool IsReading => false;

		public override ColumnStatistics CalcStats()
		{
			throw new NotSupportedException();
		}

		public override BaseColumnHandler Clone()
		{
			return new IndexColumnHandler();
		}

		public override void FinishReading()
		{		
		}

		public override string FinishWriting(bool useResultAsNewDataSet)
		{
			// Returns null, where the data columns return a path or an empty string.
			return null;
		}

		public override BaseColumnHandler FromIndexSet(IndexSet set)
		{
			return new IndexColumnHandler();
		}

		internal override BaseColumnHandler CloneWithoutIndex()
		{
			return new IndexColumnHandler();
		}

		protected override byte[] GetSortBytes(object value, bool ascending, HashSet<int> longTextDict)
		{
			throw new NotSupportedException();
		}

		protected override void GetSortBytes(object value, bool ascending, int start, Span<byte> span, HashSet<int> longTextDict)
		{
			throw new NotSupportedException();
		}

		public override int GetSortBytesLenght()
		{
			// 4 bytes, the size of an int.
			return 4;
		}

		public override object GetValueAt(int index)
		{
			// The row number itself is the value; no index set is consulted.
			return index;
		}

		public override string GetValueAt(int index, string formatString)
		{
			// index.ToString() is the format pattern and formatString its argument. Digits hold no
			// placeholders, so index 12 with "N2" gives "12".
			return string.Format(index.ToString(), formatString);
		}

		public override void StartReading()
		{	
		}

		public override string StartWriting(int buffersize = 1000)
		{
			return null;
		}

		public override void WriteValue(object value)
		{
		}

		public override void WriteValue(string value)
		{	
		}
	}
}
