/*
 * Stores a nullable boolean column in a file handled by BitBoolReader and BitBoolWriter,
 * implementing the base class's read and write brackets, clones, statistics and a one-byte sort
 * key. Each read maps a row through the index set, so rows mapped to -1 return DBNull without
 * reading the file. Writes go to a file named by the column ID in the table's data folder, and
 * FinishWriting(true) makes that file the column's data under the full index.
 */
using Database.Exceptions;
using IO;
using IO.Reader;
using IO.Writer;
using System.Xml.Linq;

namespace Database.Columns;

public sealed class BoolColumnHandler : BaseColumnHandler {
	/// <summary>
	/// Non-null exactly between StartReading and FinishReading; IsReading reports this.
	/// </summary>
	BitBoolReader Reader;
	BitBoolWriter Writer;

	public BoolColumnHandler(string name, Sets.BaseIndexSet index, Sets.DataSet data = null) : base(name, data, index) {
	}

	public BoolColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup) {
	}

	#region GetterSetter

	public override Type DataType => typeof(bool);

	public override bool IsReading => Reader != null;

	#endregion GetterSetter

	#region Reading

	public override void FinishReading() {
		if (Reader != null) {
			Reader.Close();
			Reader = null;
		}
		// Runs even when no reader was open, which Rebase's error path relies on when it calls
		// FinishReading.
		IndexSet.Finish();
	}

	public override object GetValueAt(int index) {
		// Set before the lookup so GetNextValue continues with the following row.
		currentIndex = index + 1;
		var valueIndex = IndexSet.IndexAt(index);
		if (valueIndex == -1) {
			return DBNull.Value;
		}

		return Reader.ReadAt(valueIndex);
	}

	public override string GetValueAt(int index, string formatString) {
		var value = GetValueAt(index);
		// The format string is not used; DBNull yields an empty string.
		if (value is bool valueB) {
			return valueB.ToString();
		} else {
			return "";
		}
	}


	public override void StartReading() {
		if (DataSet == null) {
			throw new NullReferenceException("Column has no attatched DataSet");
		}

		if (Reader != null) {
			throw new IOException("Column " + Name + " is already reading");
		}

		// Buffer is 10000 times the sparsity multiplier, e.g. 0.1 gives 1000; unsorted index sets
		// drop it to 100 and the unsorted flag is passed to the reader.
		var readBufferSize = (int)(10000d * GetBufferSizeMulti());

		if (IndexSet.IsSorted == false) {
			//If unsorted, set the cache to minumum
			readBufferSize = 100;
		}

		Reader = new BitBoolReader(DataSet.GetDataLocation(ParentTable.Database), readBufferSize, IndexSet.IsSorted == false);
		currentIndex = 0;
		ValueCount = Reader.Count();
	}

	#endregion Reading

	#region Writing

	public override string StartWriting(int buffersize = 1000) {
		var path = Path.Combine(ParentTable.DataPath, ID.ToString());

		if (Writer != null) {
			throw new IOException("Column " + Name + " is already writing");
		}
		Writer = new BitBoolWriter(path, buffersize);

		return path;
	}

	public override string FinishWriting(bool useResultAsNewDataSet) {
		if (Writer != null) {
			var loc = Writer.GetDataPath();
			// Stored relative to the data root as table ID folder plus file name, the form
			// Deserialize and Rebase expect.
			var dPath = Path.Combine(ParentTable.ID.ToString(), Path.GetFileName(loc));

			// With false the current data set is kept; the writer is still closed and its location
			// returned.
			if (useResultAsNewDataSet) {
				DataSet = new Sets.DataSet(dPath);
				IndexSet = ParentTable.Database.FULL_INDEX;
				ValueCount = Writer.Count();
			}
			Writer.Close();
			Writer = null;
			return loc;
		} else {
			return "";
		}
	}

	public override void WriteValue(object value) {
		try {
			if (value == null) {
				value = DBNull.Value;
			}

			Writer.Write(value);
		} catch (Exception e) {
			throw new WriteException(value, this, Writer.Count(), e);
		}
	}

	public override void WriteValue(string value) {
		try {
			// Blank text becomes null; otherwise bool.Parse accepts "true" or "false" in any case,
			// and anything else such as "1" throws and is wrapped in a WriteException.
			if (string.IsNullOrWhiteSpace(value)) {
				WriteValue(DBNull.Value);
			} else {
				WriteValue(bool.Parse(value));
			}
		} catch (Exception e) {
			throw new WriteException(value, this, Writer.Count(), e);
		}
	}

	#endregion Writing

	#region Clones

	public override BaseColumnHandler FromIndexSet(Sets.IndexSet set) {
		// Shares the data file reference with a new index set; ValueCount is not copied because
		// StartReading refreshes it.
		return new BoolColumnHandler(Name, set, DataSet.Clone()) {
			IsOriginal = false,
		};
	}

	public override BaseColumnHandler Clone() {
		return new BoolColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) {
			ValueCount = ValueCount,
			IsOriginal = false,
		};
	}

	internal override BaseColumnHandler CloneWithoutIndex() {
		// The clone has no index set, so one must be assigned before it reads or counts.
		return new BoolColumnHandler(Name, null, DataSet.Clone()) {
			ValueCount = ValueCount,
			IsOriginal = false,
		};
	}

	#endregion Clones

	#region Stats

	public override ColumnStatistics CalcStats() {
		ColumnStatistics stats = new();

		int count0 = 0;
		int countT = 0;

		int countNull = 0;

		StartReading();

		var lastCheck = DateTime.Now;
		for (int i = 0; i < Count(); i++) {
			var value = GetNextValue();
			if (value is bool value3) {
				count0 += value3 == false ? 1 : 0;
				countT += value3 == true ? 1 : 0;
			} else {
				countNull++;
			}

			// The cancel callback is checked after every row; breaking early leaves the counts
			// covering only the rows read while stats.Count still reports all rows.
			var canceled = ParentTable.Database.CancelCallback(i, 0, Count(), lastCheck);
			if (canceled) {
				break;
			}
		}

		FinishReading();

		Dictionary<object, int> data = new();
		if (countT > 0) {
			data.Add(true, countT);
		}

		if (count0 > 0) {
			data.Add(false, count0);
		}

		if (countNull > 0) {
			data.Add(DBNull.Value, countNull);
		}

		// MinValue carries the count of false values and MaxValue the count of true values,
		// formatted with group separators, e.g. 1234 as "1,234".
		stats.MinValue = count0.ToString("#,##0");
		stats.MaxValue = countT.ToString("#,##0");
		stats.CountNull = countNull.ToString("#,##0");

		stats.Count = Count();

		stats.TransformReduceAndSortData(data);

		return stats;
	}

	#endregion Stats

	#region Sort
	/// <summary>
	/// Unlike the base version this writes the value amount times and keeps the full index set from
	/// FinishWriting(true).
	/// </summary>
	public override void FillColumn(object value, int amount) {
		StartWriting();

		for (int i = 0; i < amount; i++) {
			WriteValue(value);
		}
		FinishWriting(true);
	}

	/// <summary>
	/// Ascending order is null 0, false 1, true 2; descending swaps to true 0, false 1, null 2, so
	/// nulls sort first ascending and last descending.
	/// </summary>
	protected override byte[] GetSortBytes(object value, bool ascending, HashSet<int> longTextDict) {
		var bytes = new byte[1];
		if (value is bool valueBool) {
			if (valueBool == false) {
				bytes[0] = 1;
			} else if (ascending) {
				bytes[0] = 2;
			} else {
				bytes[0] = 0;
			}
		} else {
			if (ascending) {
				bytes[0] = 0;
			} else {
				bytes[0] = 2;
			}
		}


		return bytes;
	}

	protected override void GetSortBytes(object value, bool ascending, int start, Span<byte> span, HashSet<int> longTextDict) {
		if (value is bool valueBool) {
			if (valueBool == false) {
				span[start] = 1;
			} else if (ascending) {
				span[start] = 2;
			} else {
				span[start] = 0;
			}
		} else {
			if (ascending) {
				span[start] = 0;
			} else {
				span[start] = 2;
			}
		}
	}

	public override int GetSortBytesLenght() {
		return 1;
	}

	#endregion Sort
}
