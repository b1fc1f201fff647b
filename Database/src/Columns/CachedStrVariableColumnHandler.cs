/*
 * Handles string columns through CachedVariableStringReader and CachedVariableStringWriter,
 * relying on StringColumnHandler for the Reader, Writer, slice and sort-key fields. It opts out of
 * bulk rebasing, so Rebase always streams, and it tracks the largest and total culture sort-key
 * length of the strings it writes. Stored nulls and rows mapped to -1 both read back as DBNull.
 */
using IO;
using IO.Reader;
using IO.Writer;
using System.Xml.Linq;

namespace Database.Columns;

public sealed class CachedStrVariableColumnHandler : StringColumnHandler {
	public CachedStrVariableColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup) {
	}

	public CachedStrVariableColumnHandler(string name, Sets.BaseIndexSet indexSet, Sets.DataSet dataSet = null) : base(name, indexSet, dataSet) { }

	public override bool BulkRebase() {
		// Returning false makes Rebase always take its streaming path for this handler.
		return false;
	}

	#region Read

	public override void StartReading() {
		if (DataSet == null) {
			throw new NullReferenceException("Column has no attatched DataSet");
		}

		if (Reader != null) {
			throw new IOException("Column " + Name + " is already reading");
		}

		var readBufferSize = (int)(10000d * GetBufferSizeMulti());
		if (IndexSet.IsSorted == false) {
			//If unsorted, set the cache to minumum
			readBufferSize = 100;
		}

		Reader = new CachedVariableStringReader(DataSet.GetDataLocation(ParentTable.Database), readBufferSize, IndexSet.IsSorted == false);
		currentIndex = 0;
		ValueCount = Reader.Count();
	}

	/// <summary>
	/// The 10000 default applies only to calls through this type; calls through BaseColumnHandler,
	/// such as its FillColumn, use that declaration's default of 1000.
	/// </summary>
	public override string StartWriting(int buffersize = 10000) {
		var path = Path.Combine(ParentTable.DataPath, ID.ToString());

		if (Writer != null) {
			throw new IOException("Column " + Name + " is already writing");
		}
		Writer = new CachedVariableStringWriter(path, buffersize);

		return path;
	}

	public override object GetValueAt(int index) {
		currentIndex = index + 1;
		var valueIndex = IndexSet.IndexAt(index);

		if (valueIndex == -1) {
			return DBNull.Value;
		}
		var value = Reader.ReadAt(valueIndex);
		if (value == null) {
			return DBNull.Value;
		}

		return value;
	}
	#endregion

	#region write

	public override void WriteValue(object value) {
		// Null and DBNull are both stored as a null string.
		if (value == null || value == DBNull.Value) {
			Writer.Write(null);
			return;
		}
		var str = value.ToString();

		var len = 0;
		// When SliceLength is positive and the text longer, only its first SliceLength characters
		// are measured, e.g. 50 of a 200-character string, using the database's culture and
		// compare options.
		if (SliceLength > 0 && str.Length > SliceLength) {
			len = ParentTable.Database.CompareInfo.GetSortKeyLength(str.AsSpan(0, SliceLength), ParentTable.Database.TextCompareOptions);
		} else {
			len = ParentTable.Database.CompareInfo.GetSortKeyLength(str.AsSpan(), ParentTable.Database.TextCompareOptions);
		}

		// SortKeyLength keeps the largest key length seen and SumByteSize the total over all
		// written strings.
		SortKeyLength = Math.Max(len, SortKeyLength);
		SumByteSize += len;

		Writer.Write(str);
	}


	#endregion write

	#region Clones

	public override BaseColumnHandler FromIndexSet(Sets.IndexSet set) {
		// NULL_VALUE is carried into every clone so they render nulls the same way.
		return new CachedStrVariableColumnHandler(Name, set, DataSet.Clone()) {
			IsOriginal = false,
			NULL_VALUE = NULL_VALUE
		};
	}

	public override BaseColumnHandler Clone() {
		return new CachedStrVariableColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) {
			ValueCount = ValueCount,
			IsOriginal = false,
			NULL_VALUE = NULL_VALUE
		};
	}

	internal override BaseColumnHandler CloneWithoutIndex() {
		return new CachedStrVariableColumnHandler(Name, null, DataSet.Clone()) {
			ValueCount = ValueCount,
			IsOriginal = false,
			NULL_VALUE = NULL_VALUE
		};
	}

	#endregion Clones
}
