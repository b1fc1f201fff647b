/*
 * Defines the abstract base for a column whose values live in a data file referenced by a DataSet
 * and are read through an index set that maps each row position to a stored value position, where
 * -1 marks a null row. Subclasses supply typed reading, writing, cloning, statistics and sort
 * bytes. The base class builds XML serialization, rebasing data into the table's own folder,
 * filling and sort-byte helpers on top of those. I/O follows a bracket: StartReading or
 * StartWriting, then value calls, then FinishReading or FinishWriting. In the shown subclasses,
 * FinishWriting(true) adopts the new file together with the database's full index. GetValueAt
 * advances currentIndex, so GetNextValue walks rows one call at a time.
 */
using Database.Sets;
using IO.Reader;
using IO.Writer;
using System.Xml.Linq;

namespace Database.Columns;

public abstract class BaseColumnHandler {

	/// <summary>
	/// Backing field for Name; Rename writes it directly and so bypasses the duplicate-name check
	/// in the setter.
	/// </summary>
	private string _name;
	/// <summary>
	/// New for each constructed column and restored on deserialization; it names the ID.col file
	/// written by Serialize.
	/// </summary>
	internal Guid ID;
	protected DataSet DataSet;
	protected BaseIndexSet IndexSet;

	public TableHandler ParentTable;
	/// <summary>
	/// Row position that GetNextValue reads next; the shown subclasses reset it to 0 in
	/// StartReading and set it to index + 1 on every GetValueAt.
	/// </summary>
	protected int currentIndex;

	/// <summary>
	/// Captured once and persisted, so a deserialized column keeps the byte order recorded when it
	/// was saved instead of the current machine's.
	/// </summary>
	protected readonly bool IsLittleEndian;

	/// <summary>
	/// Number of values in the data file itself, refreshed by StartReading and by
	/// FinishWriting(true) in the shown subclasses; Count returns it only under a full index set.
	/// </summary>
	protected int ValueCount;
	public string DataFormat;

	public bool IsOriginal;

	public abstract Type DataType { get; }
	public abstract object GetValueAt(int index);
	public abstract string GetValueAt(int index, string formatString);

	public abstract bool IsReading { get; }
	public abstract void StartReading();
	public abstract void FinishReading();

	public abstract string StartWriting(int buffersize = 1000);
	public abstract string FinishWriting(bool useResultAsNewDataSet);

	public abstract void WriteValue(object value);
	public abstract void WriteValue(string value);

	public abstract BaseColumnHandler FromIndexSet(IndexSet set);
	public abstract BaseColumnHandler Clone();
	internal abstract BaseColumnHandler CloneWithoutIndex();
	public abstract ColumnStatistics CalcStats();

	/// <summary>
	/// Encodes a value as sort bytes for the given direction; the span overload writes them into a
	/// caller's buffer at start instead of allocating, and GetSortBytesLenght gives how many bytes
	/// to reserve.
	/// </summary>
	protected abstract byte[] GetSortBytes(object value, bool ascending, HashSet<int> longTextDict);

	protected abstract void GetSortBytes(object value, bool ascending, int start, Span<byte> span, HashSet<int> longTextDict);


	public abstract int GetSortBytesLenght();

	public string Name {
		get => _name;
		// A name already used in the parent table is silently ignored; with no parent table every
		// name is accepted.
		set {
			if (ParentTable == null || ParentTable.ColumnExists(value) == false) {
				_name = value;
			}
		}
	}
	internal void Rename(string newName) {
		_name = newName;
	}

	protected BaseColumnHandler(string name, DataSet data, BaseIndexSet index = null) {
		ID = Guid.NewGuid();
		IsOriginal = true;
		// Line breaks become spaces: "\n\r" is first collapsed to "\n", then each "\n" becomes a
		// space, so "a\n\rb" turns into "a b".
		Name = name.Replace("\n\r", "\n").Replace("\n", "\u0020");
		DataSet = data;
		IndexSet = index;

		IsLittleEndian = BitConverter.IsLittleEndian;
	}
	// Deserialize column
	protected BaseColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) {
		// ParentTable is still null here, so the Name setter below accepts the stored name without
		// a duplicate check.
		ID = Guid.Parse(xml.Root.Element("ID").Value);
		Name = xml.Root.Element("Name").Value;
		IsOriginal = bool.Parse(xml.Root.Element("Original").Value);
		DataSet = new DataSet(xml.Root.Element("DataSet").Value);

		currentIndex = int.Parse(xml.Root.Element("currentIndex").Value);

		IsLittleEndian = bool.Parse(xml.Root.Element("IsLittleEndian").Value);
		ValueCount = int.Parse(xml.Root.Element("ValueCount").Value);

		// On restore from backup, only the file name of the data reference is kept and it is
		// re-rooted under the table's ID folder, the same relative form FinishWriting produces.
		if (restoredFromBackup) {
			if (DataSet != null) {
				DataSet.Ref = TableUtility.ColumnHelper.FixPathForCurrentPlatform(DataSet.Ref);
			}
			var fName = Path.GetFileName(DataSet.Ref);
			DataSet.Ref = Path.Combine(parentTable.ID.ToString(), fName);
		}


		var iSetID = xml.Root.Element("IndexSet").Value;

		// An empty element is what Serialize writes for any index set that is not exactly
		// IndexSet, so it is read back as the database's full index.
		if (string.IsNullOrWhiteSpace(iSetID)) {
			IndexSet = parentTable.Database.FULL_INDEX;
		} else {
			IndexSet = parentTable.GetIndexSet(Guid.Parse(iSetID));
		}
		// Registration comes last, once the data set and index set are resolved.
		parentTable.AddColumn(this);
	}

	/// <summary>
	/// Internal count. Makes no sense to use for FullIndexSet
	/// </summary>
	/// <returns></returns>
	public int Count() {
		// Under a full index the count is the stored values; otherwise it is the index set's row
		// count, which includes rows mapped to -1.
		if (IndexSet is FullIndexSet) {
			return ValueCount;
		} else {
			return IndexSet.ValueCount;
		}
	}

	public int GetCurrentIndex() {
		return currentIndex;
	}

	/// <summary>
	/// True when the column's data file exists (a column without data set, such as the index column, needs none).
	/// </summary>
	public bool HasDataFile() {
		return DataSet == null || File.Exists(DataSet.GetDataLocation(ParentTable.Database));
	}

	public static BaseColumnHandler CreateColumnHandler(DatabaseHandler database, string psName, Type colHandlerType, bool isOriginal, DataSet data = null) {
		// The handler type needs a public constructor taking exactly (string, BaseIndexSet,
		// DataSet), as the handlers here declare; the new column starts on the database's full
		// index.
		BaseColumnHandler col = (BaseColumnHandler)colHandlerType.GetConstructor([typeof(string), typeof(BaseIndexSet), typeof(DataSet)]).Invoke([psName, database.FULL_INDEX, data]);
		col.IsOriginal = isOriginal;

		return col;
	}

	public static BaseColumnHandler Deserialize(string id, TableHandler parentTable, bool restoredFromBackup) {
		var source = $"{parentTable.DataPath}/{id}.col";
		var xml = XDocument.Load(source);
		// The Type element holds the runtime type written by Serialize, and that type needs an
		// (XDocument, TableHandler, bool) constructor.
		var type = Type.GetType(xml.Root.Element("Type").Value);

		return (BaseColumnHandler)type.GetConstructor([typeof(XDocument), typeof(TableHandler), typeof(bool)]).Invoke([xml, parentTable, restoredFromBackup]);
	}

	public virtual void Serialize(string path) {
		var root = new XDocument();
		root.Add(new XElement("Column"));
		root.Root.Add(new XElement("ID", ID.ToString()));
		root.Root.Add(new XElement("Type", GetType()));
		root.Root.Add(new XElement("Name", Name));
		root.Root.Add(new XElement("Original", IsOriginal));
		root.Root.Add(new XElement("DataSet", DataSet?.Ref));

		root.Root.Add(new XElement("currentIndex", currentIndex));

		root.Root.Add(new XElement("IsLittleEndian", IsLittleEndian));
		root.Root.Add(new XElement("ValueCount", ValueCount));

		// Only an index set whose type is exactly IndexSet is written out; full or other index
		// sets are stored as empty.
		root.Root.Add(new XElement("IndexSet", IndexSet.GetType().Equals(typeof(IndexSet)) ? ((IndexSet)IndexSet).Serialize(ParentTable) : null));

		root.Save($"{path}/{ID}.col");
	}

	public BaseIndexSet GetIndexSet() {
		return IndexSet;
	}

	internal void SetIndexSet(BaseIndexSet iSet) {
		IndexSet = iSet;
	}

	public string WriteIndexSet() {
		if (ParentTable != null && IndexSet != null) {
			return IndexSet.Write(true, ParentTable.ID.ToString());
		}
		return null;
	}

	public void ReadIndexSet() {
		if (ParentTable != null && IndexSet != null) {
			IndexSet.Read();
		}
	}

	public double GetBufferSizeMulti() {
		// Picks a read-buffer multiplier from the index set's sparsity: 1 up to sparsity 1, 0.01
		// from 100000, 0.1 from 10000, otherwise the natural log.
		if (IndexSet.Sparsity <= 1) {
			return 1.0;
		}

		if (IndexSet.Sparsity >= 100000) {
			return 0.01;
		}

		if (IndexSet.Sparsity >= 10000) {
			return 0.1;
		}

		// For example sparsity 100 gives ln 100 ≈ 4.605, so StartReading in the shown subclasses
		// uses a buffer of 46051 values.
		return Math.Log(IndexSet.Sparsity);
	}

	public object GetNextValue() {
		return GetValueAt(currentIndex);
	}

	/// <summary>
	/// Maps a .NET type to a handler type: int shares the long handler, double shares the decimal
	/// handler, and any unlisted type falls back to the cached string handler.
	/// </summary>
	public static Type GetCorrespondingColumnHandler(Type dataType) {
		if (dataType == typeof(bool)) {
			return typeof(BoolColumnHandler);
		}
		if (dataType == typeof(Guid)) {
			return typeof(GuidColumnHandler);
		}

		if (dataType == typeof(DateTime)) {
			return typeof(DateColumnHandler);
		}

		if (dataType == typeof(long)) {
			return typeof(LongColumnHandler);
		}

		if (dataType == typeof(int)) {
			return typeof(LongColumnHandler);
		}

		// To support this fully parsing would need to occure first
		if (dataType == typeof(decimal)) {
			return typeof(DecimalColumnHandler);
		}

		// To support this fully parsing would need to occure first
		if (dataType == typeof(double)) {
			return typeof(DecimalColumnHandler);
		}

		return typeof(CachedStrVariableColumnHandler);
	}

	public void Rebase() {
		// Check if column is already based on the database
		if (Path.GetDirectoryName(DataSet.GetDataLocation(ParentTable.Database)) == ParentTable.DataPath) {
			return;
		}

		// Under a full index the file is copied unchanged; string columns also copy the ".data"
		// file and the cached string handler also copies ".ref". File.Copy without overwrite
		// throws if the destination exists.
		if (IndexSet is FullIndexSet) {
			string fSource = DataSet.GetDataLocation(ParentTable.Database);
			var fName = Path.GetFileName(fSource);
			string fDest = Path.Combine(ParentTable.DataPath, fName);

			if (fSource != fDest) {
				System.IO.File.Copy(fSource, fDest);
				DataSet.Ref = Path.Combine(ParentTable.ID.ToString(), fName);

				if (DataType == typeof(string)) {
					System.IO.File.Copy(fSource + ".data", fDest + ".data");
				}

				if (this.GetType() == typeof(CachedStrVariableColumnHandler)) {
					System.IO.File.Copy(fSource + ".ref", fDest + ".ref");
				}
			}
			return;
		}

		// An unsorted index set first tries the in-memory path; on failure both streams are closed
		// and the exception rethrown.
		if (IndexSet.IsSorted == false) {
			try {
				// For small databases just bulk it and save memory.
				if (BulkRebase()) {
					return;
				}
			} catch {
				FinishWriting(false);
				FinishReading();
				throw;
			}
		}



		// Streaming path: StartWriting comes before StartReading, and the error path calls both
		// finishers because either stream may be open when the exception occurs.
		try {

			// set up writing
			StartWriting(1000);

			// start reading
			StartReading();
			// o only counts rows; GetNextValue follows currentIndex, which each GetValueAt moves
			// forward, so rows are written in index order.
			for (int o = 0; o < Count(); o++) {
				// Reader.read() manages illegal state for trasitions
				var value = GetNextValue();

				WriteValue(value);
			}

			// Finish writing.. The IndexSet is already correctly sorted and the old one can be discarded
			FinishWriting(true);
			// Finish writing
			FinishReading();

		} catch {
			FinishWriting(false);
			FinishReading();
			throw;
		}
	}

	/// <summary>
	/// Rewrites the column data in index order in one pass, holding the values in memory.
	/// </summary>
	/// <returns>False, if threshold was hit</returns>
	public virtual bool BulkRebase() {
		// Taken before the swap below, since Count afterwards would return the file's value count
		// instead of the row count.
		var oldCount = Count();
		// load index set and set full as a mask
		var iSet = (IndexSet)IndexSet;
		// With the full index in place, GetValueAt(index) reads the stored position directly
		// instead of translating it again.
		IndexSet = ParentTable.Database.FULL_INDEX;

		Dictionary<int, object> data = [];

		StartReading();

		var threshold = ParentTable.Database.BulkRebaseThreshold;
		if (DataType == typeof(string)) {
			// Strings get a third of the threshold, e.g. 300000 becomes 100000.
			threshold /= 3;
		}
		// Compares stored values, not rows; when exceeded the original index set is restored and
		// false sends Rebase to the streaming path.
		if (Count() > threshold) {
			FinishReading();
			IndexSet = iSet;
			return false;

		}
		for (int i = 0; i < oldCount; i++) {
			var index = iSet.IndexAt(i);

			// Rows mapped to -1 are skipped, and a stored position shared by several rows is read
			// only once.
			if (index != -1 && data.ContainsKey(index) == false) {
				data.TryAdd(index, GetValueAt(index));
			}
		}

		FinishReading();

		IndexSet = iSet;

		StartWriting(1000);

		// Count() now returns the row count again; null rows write DBNull and every other row
		// writes its cached value, so shared values are duplicated per row.
		for (int i = 0; i < Count(); i++) {
			var index = iSet.IndexAt(i);

			if (index == -1) {
				WriteValue(DBNull.Value);
			} else {
				var value = data[index];
				WriteValue(value);
			}
		}

		FinishWriting(true);
		data.Clear();
		data = null;

		return true;
	}

	/// <summary>
	/// Used in Filling in new data, the value will be always reusued thus only 1 value needed inside the data
	/// </summary>
	/// <param name="value"></param>
	/// <param name="amount"></param>
	public virtual void FillColumn(object value, int amount) {
		// Only one value is written; the index set built below maps every one of the amount rows
		// to position 0.
		StartWriting();
		WriteValue(value);
		FinishWriting(true);

		var iSet = new IndexSet(ParentTable.Database, 10_000_000, 100);
		for (int i = 0; i < amount; i++) {
			iSet.AddIndex(0);
		}
		// Assigned after FinishWriting(true), which in the shown subclasses replaces the index set
		// with the full index.
		IndexSet = iSet;
	}

	/// <summary>
	/// Reading through GetValueAt also moves currentIndex, so this affects a following
	/// GetNextValue.
	/// </summary>
	public byte[] GetBytesAt(int index, bool ascending, HashSet<int> longTextDict) {
		object value = GetValueAt(index);

		return GetSortBytes(value, ascending, longTextDict);
	}

	public void GetBytesAt(int index, bool ascending, int start, Span<byte> span, HashSet<int> longTextDict) {
		object value = GetValueAt(index);

		GetSortBytes(value, ascending, start, span, longTextDict);
	}

	public byte[] GetNextBytes(bool ascending, HashSet<int> longTextDict) {

		return GetSortBytes(GetNextValue(), ascending, longTextDict);
	}
}
