/*
 * Keeps a table as an ordered list of column handlers, each bound to an index set, and stores its
 * metadata as an XML .table file in a folder named after the table's Guid under the database root.
 * Save writes that XML (name, ID, column IDs, one entry per distinct index set) and then has each
 * column serialize itself. Load reads the file back, registers the non-empty index-set entries,
 * and then deserializes the columns. Name-based column methods act on the first match. Both
 * Preview methods hold the table's single-slot read lock for the whole read.
 */
using System.Dynamic;
using System.Xml.Linq;
using Database.Columns;
using Database.Exceptions;
using Database.Sets;
using Database.TableUtility;

namespace Database
{
    public sealed class TableHandler
    {
        /// <summary>
        /// Display name. Assigning it directly skips the blank and duplicate checks that SetName
        /// makes.
        /// </summary>
        public string Name;
        /// <summary>
        /// Always RootDir combined with ID. Load recomputes it after the ID may have been replaced.
        /// </summary>
        public string DataPath { get; private set; }
        public int ColumnCount { get { return Columns.Count(); } }
        /// <summary>
        /// Taken from the first column only, so the columns are assumed to be equally long. Returns
        /// 0 when the table has no columns.
        /// </summary>
        public int RowCount { get { if (ColumnCount == 0) { return 0; } return this.Columns[0].Count(); } }

        /// <summary>
        /// True when the data file of every column exists.
        /// </summary>
        public bool HasDataFiles() { return Columns.All(column => column.HasDataFile()); }

        /// <summary>
        /// A fresh Guid in the constructor, replaced by Load with the stored or overriding ID. It
        /// names both the data folder and the .table file.
        /// </summary>
        internal Guid ID;

        /// <summary>
        /// Initial and maximum count of 1, so only one Preview call reads at a time. Internal code
        /// reaches it through ReadLock.
        /// </summary>
        private readonly SemaphoreSlim _readLock = new SemaphoreSlim(1, 1);
        internal SemaphoreSlim ReadLock { get { return _readLock; } }

        private List<BaseColumnHandler> Columns;
        /// <summary>
        /// Keyed by index-set Guid. Only Load adds entries, and GetIndexSet reads from here.
        /// </summary>
        private Dictionary<Guid, BaseIndexSet> IndexSets;
        public readonly DatabaseHandler Database;

        public TableHandler(string name, DatabaseHandler parent)
        {
            this.Name = name;
            this.Database = parent;
            this.Columns = new List<BaseColumnHandler>();
            this.IndexSets = new Dictionary<Guid, BaseIndexSet>();
            this.ID = Guid.NewGuid();
            // The constructor only computes this path and does not create the folder.
            this.DataPath = Path.Combine(this.Database.RootDir, ID.ToString());
        }

        // ========================================================================================================
        //                                                      IO 
        // ========================================================================================================


        public void Save()
        {
            // process 2: save columns to db dir
            XDocument metaDataDocument = new XDocument();
            // Layout: Table root holding Name, ID, Columns (one Column element per column ID) and
            // IndexSets.
            XElement columns = new XElement("Columns");
            XElement indexSets = new XElement("IndexSets");

            metaDataDocument.Add(new XElement("Table"));
            metaDataDocument.Root.Add(new XElement("Name", this.Name));
            metaDataDocument.Root.Add(new XElement("ID", this.ID.ToString()));
            metaDataDocument.Root.Add(columns);
            metaDataDocument.Root.Add(indexSets);

            foreach (var col in this.Columns)
            {
                columns.Add(new XElement("Column", col.ID));
            }
            foreach (var set in this.GetDistinctIndexSets())
            {
                // A FullIndexSet is written as an empty IndexSet element. Load skips empty values,
                // so this entry is never reloaded as a table-owned set.
                if (set.GetType().Equals(typeof(FullIndexSet)))
                {
                    indexSets.Add(new XElement("IndexSet"));
                }
                else 
                { 
                    indexSets.Add(new XElement("IndexSet", set.ID)); 
                }
            }

            // The .table file is written before the columns serialize. The DataPath folder must
            // already exist, because XDocument.Save does not create directories.
            metaDataDocument.Save($"{this.DataPath}/{this.ID}.table");
            foreach (var col in Columns)
            {
                col.Serialize(this.DataPath);
            }
        }

        /// <summary>
        /// newID left at its default (Guid.Empty) keeps the stored ID. A blank or whitespace
        /// newName keeps the stored name.
        /// </summary>
        public static TableHandler Load(string path, DatabaseHandler database, bool restoredFromBackup = false, string? newName = null, Guid newID = new Guid())
        {
            string[] files = Directory.GetFiles(path, "*.table");
            if (files.Length < 1) { throw new DBException("no .table file was found in the given directory: " + path); }

            // If the folder holds several .table files, only the first one returned is used.
            string tableFile = files[0];
            XDocument tableDoc = XDocument.Load(tableFile);

            var table = new TableHandler(tableDoc.Root.Element("Name").Value, database);
            if (!string.IsNullOrWhiteSpace(newName)) { table.Name = newName; }
            table.ID = Guid.Parse(tableDoc.Root.Element("ID").Value);
            if (newID != default)
            {
                table.ID = newID;
            }
            // Recomputed because the ID may have just been replaced by newID.
            table.DataPath = Path.Combine(table.Database.RootDir, table.ID.ToString());

            // This fixes table files in restored tables where the restored backup directory (not System Directory)
            // is not the same as the .table file stored.
            string actualTablePath = $"{table.DataPath}/{table.ID}.table";
            // When the expected file is absent (for example, a new ID or a different folder), the
            // found file is moved there so the name matches the ID.
            if (!File.Exists(actualTablePath))
            {
                File.Move(tableFile, actualTablePath);
            }

            // Index sets are registered before the column loop runs. Each entry is loaded from an
            // .ind file named by its Guid in DataPath.
            foreach (var set in tableDoc.Root.Element("IndexSets").Descendants())
            {
                if (set.Value == "") { continue; }
                // Dictionary.Add throws if the same Guid appears twice in the XML.
                table.IndexSets.Add(
                    Guid.Parse(set.Value),
                    new IndexSet(XDocument.Load($"{table.DataPath}/{set.Value}.ind"), database, restoredFromBackup, table.ID.ToString())
                    );
            }

            foreach (var col in tableDoc.Root.Element("Columns").Descendants())
            {
                BaseColumnHandler.Deserialize(col.Value, table, restoredFromBackup);
            }

            return table;
        }

        // ========================================================================================================
        //                                                      TABLE METHODS 
        // ========================================================================================================

        public TableHandler Clone(string newTableName)
        {
            // The clone is a new table created through the database, so the database handles its
            // name and ID.
            var cloned = this.Database.CreateTable(newTableName);
            Dictionary<BaseIndexSet, BaseIndexSet> oldNewMapping = new Dictionary<BaseIndexSet, BaseIndexSet>();
            // clone indexSets
            foreach (var indexSet in GetDistinctIndexSets())
            {
                // Each distinct set is cloned once, so columns that share a set in the source also
                // share its clone.
                oldNewMapping.Add(indexSet, indexSet.Clone());
            }

            foreach (var column in this.Columns)
            {
                var colClone = column.CloneWithoutIndex();
                // The lookup always succeeds, because the map was built from the same columns'
                // index sets.
                colClone.SetIndexSet(oldNewMapping[column.GetIndexSet()]);
                cloned.AddColumn(colClone);
            }

            return cloned;
        }

        public void ReplaceColumn(string colName, BaseColumnHandler column)
        {
            // Trace with [A,B,C] and ReplaceColumn("B", X): X is appended to give [A,B,C,X], B is
            // removed at index 1, X is renamed B and moved to index 1, giving [A,B',C]. If colName
            // is absent, X just stays appended.
            if (!ColumnExists(column.Name)) { AddColumn(column); }

            int index = 0;
            foreach (var col in Columns)
            {
                if (col.Name == colName)
                {
                    // The replacement inherits the original flag of the column it replaces.
                    column.IsOriginal = col.IsOriginal;
                    Columns.RemoveAt(index);

                    // so the new column holds the old columns name
                    column.Name = colName;
                    this.MoveColumn(column, index);
                    // Returning right after RemoveAt keeps the foreach from resuming on a modified
                    // list, which would throw InvalidOperationException.
                    return;
                }
                index++;
            }
        }

        public void AddColumn(BaseColumnHandler column)
        {
            foreach (var col in Columns)
            {
                // Names are compared with ordinal ==, so "a" and "A" may coexist.
                if (col.Name == column.Name) { throw new DuplicateColumnException(column.Name, this.Name); }
            }

            Columns.Add(column);
            // Back-reference set only after the column is accepted, so a duplicate leaves it
            // untouched.
            column.ParentTable = this;
        }

        public void AddColumns(params BaseColumnHandler[] columns)
        {
            foreach (var column in columns) { AddColumn(column); }
        }

        public void AddColumns(IEnumerable<BaseColumnHandler> columns)
        {
            foreach (var column in columns) { AddColumn(column); }
        }

        public void MoveColumn(string colName, int newPosition)
        {
            var column = GetColumn(colName);
            MoveColumn(column, newPosition);
        }

        /// <summary>
        /// newPosition refers to the list after removal and must be within 0..Count, or Insert
        /// throws. A column not yet in the list is simply inserted, with no duplicate check and no
        /// ParentTable set.
        /// </summary>
        public void MoveColumn(BaseColumnHandler column, int newPosition)
        {
            this.Columns.Remove(column);
            this.Columns.Insert(newPosition, column);
        }

        /// <summary>
        /// Returns the first column handler with the given name. If no column with the name exists, null is returned
        /// </summary>
        public BaseColumnHandler GetColumn(string columnName)
        {
            foreach (var col in Columns)
            {
                if (col.Name == columnName) { return col; }
            }
            return null;
        }

        public List<BaseColumnHandler> GetAllColumns()
        {
            // Returns the live list, so callers' edits change the table directly.
            return this.Columns;
        }

        public List<BaseColumnHandler> GetOriginalColumns()
        {
            List<BaseColumnHandler> originalColumns = new List<BaseColumnHandler>();
            foreach (var item in this.Columns)
            {
                // Keeps table order and includes only columns flagged as original.
                if (item.IsOriginal) { originalColumns.Add(item); }

            }
            return originalColumns;
        }

        /// <summary>
        /// Removes the first column with the given name from the table.
        /// </summary>
        /// <param name="columnName"></param>
        public void RemoveColumn(string columnName)
        {
            foreach (var col in Columns)
            {
                if (col.Name == columnName)
                {
                    // Return immediately after Remove, for the same enumeration reason as
                    // ReplaceColumn.
                    Columns.Remove(col);
                    return;
                }
            }
        }

        public void RemoveColumn(BaseColumnHandler column)
        {
            // Removal is by List.Remove equality, not by name.
            this.Columns.Remove(column);
        }

        /// <summary>
        /// Renames the first column with the given name
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        public void RenameColumn(string oldName, string newName)
        {
            foreach (var col in Columns)
            {
                if (col.Name == oldName)
                {
                    // Unlike AddColumn, this does not check newName against the other columns.
                    col.Name = newName;
                    return;
                }
            }
        }

        public List<string> GetColumnNames()
        {
            List<string> names = new List<string>();
            foreach (var col in Columns)
            {
                names.Add(col.Name);
            }

            return names;
        }

        /// <summary>
        /// retrives the column handler types used for thi column
        /// </summary>
        /// <returns></returns>
        public List<Type> GetColumnTypes()
        {
            List<Type> types = new List<Type>();
            foreach (var col in Columns)
            {
                // The handler class (for example, a string column handler), not the stored value
                // type. GetColumnDataTypes returns that instead.
                types.Add(col.GetType());
            }

            return types;
        }

        public List<Type> GetColumnDataTypes()
        {
            List<Type> types = new List<Type>();
            foreach (var col in Columns)
            {
                types.Add(col.DataType);
            }

            return types;
        }

        public bool ColumnExists(string colName)
        {
            foreach (var col in Columns)
            {
                if (col.Name == colName) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Names are validated in order, and the first missing one throws ColumnNotFoundException.
        /// With no names, every column is used in table order. A repeated name adds the same
        /// handler twice.
        /// </summary>
        public ColumnConnector GetColumnConnector(params string[] columnNames)
        {
            List<BaseColumnHandler> colList = new List<BaseColumnHandler>();

            foreach (var name in columnNames)
            {
                if (!this.ColumnExists(name))
                {
                    throw new ColumnNotFoundException(name, this.Name);
                }
                colList.Add(this.GetColumn(name));
            }

            if (columnNames.Length == 0)
            {
                foreach (var col in Columns)
                {
                    colList.Add(col);
                }
            }

            return new ColumnConnector(colList);
        }

        /// <summary>
        /// Unlike the params overload, an empty list yields an empty connector rather than all
        /// columns.
        /// </summary>
        public ColumnConnector GetColumnConnector(List<string> columnNames)
        {

            List<BaseColumnHandler> colList = new List<BaseColumnHandler>();

            foreach (var name in columnNames)
            {
                if (!this.ColumnExists(name))
                {
                    throw new ColumnNotFoundException(name, this.Name);
                }
                colList.Add(this.GetColumn(name));
            }

            return new ColumnConnector(colList);
        }

        public DynamicTableInserter GetDynamicInserter(bool textRecords, int detectionDepth = 100)
        {
            return new DynamicTableInserter(this, textRecords, detectionDepth);
        }

        public BaseColumnHandler CreateColumn(string columnName, Type type)
        {
            // The type must have a public (string, BaseIndexSet, DataSet) constructor; otherwise
            // GetConstructor returns null and Invoke throws. The new column uses the database-wide
            // full index set and a null data set.
            var col = (BaseColumnHandler)type.GetConstructor(new[] { typeof(string), typeof(BaseIndexSet), typeof(DataSet) })
                                            .Invoke(new object[] { columnName, this.Database.FULL_INDEX, null })!;
            this.AddColumn(col);
            return col;
        }

        public List<dynamic> Preview(int previewAmount = 1000)
        {
            var rows = new List<dynamic>();
            // The connector and the names both follow table order, so index j of a row matches
            // colNames[j].
            var connector = this.GetColumnConnector();
            var colNames = this.GetColumnNames();

            // Taken before StartReading and released in finally after FinishReading, so a failed
            // read still frees the lock.
            _readLock.Wait();
            try
            {
                connector.StartReading();
                // For example, previewAmount 1000 on a 250-row table loads 250 rows.
                int loadAmount = Math.Min(previewAmount, connector.Count());
                for (int i = 0; i < loadAmount; i++)
                {
                    dynamic expandoDynamic = new ExpandoObject();
                    object?[] temp = connector.GetRowAt(i);
                    for (int j = 0; j < temp.Length; j++)
                    {
                        ((IDictionary<String, Object>)expandoDynamic).Add(colNames[j], temp[j]);
                    }

                    rows.Add(expandoDynamic);
                }
            }
            catch (Exception ex)
            {
                // Any failure is wrapped in a DBException with code 100, and the cause is kept as
                // the inner exception.
                throw new DBException("An Error occured while trying to load a preview of Table '" + this.Name + "'", 100, ex);
            }
            finally
            {
                connector.FinishReading();
                _readLock.Release();
            }
            return rows;
        }

        public object?[] Preview(int fromIndex, int toIndex)
        {
            // Sized before clamping. For example, 10 to 20 on a 15-row table gives 10 slots: 0–4
            // are filled and 5–9 stay null.
            object?[] rows = new object?[toIndex - fromIndex];
            var connector = this.GetColumnConnector();
            var colNames = this.GetColumnNames();

            _readLock.Wait();
            try
            {
                connector.StartReading();
                toIndex = Math.Min(toIndex, connector.Count());
                for (int i = fromIndex; i < toIndex; i++)
                {

                    dynamic expandoDynamic = new ExpandoObject();
                    object?[] temp = connector.GetRowAt(i);
                    for (int j = 0; j < temp.Length; j++)
                    {
                        ((IDictionary<String, Object>)expandoDynamic).Add(colNames[j], temp[j]);
                    }
                    rows[i - fromIndex] = expandoDynamic;
                }
            }
            catch (DirectoryNotFoundException)
            {
                // Rethrown unwrapped so callers can tell a missing data folder apart from other
                // read failures.
                throw;
            }
            catch (Exception ex)
            {
                throw new DBException($"An Error occured while trying to load a preview ({fromIndex} - {toIndex}) of Table '" + this.Name + "'", 100, ex);
            }
            finally
            {
                connector.FinishReading();
                _readLock.Release();
            }
            return rows;
        }

        /// <summary>
        /// Removes all gaps from the indexColumns, case only pedantic need of Table Optimizing and doesn't really do anything useful.
        /// Use only to save storage/ram space.
        /// </summary>
        public void Rebase()
        {
            // One parallel task per distinct index set. Columns sharing a set are rebased one
            // after another inside that task, never concurrently.
            Parallel.ForEach(this.GetDistinctIndexSets(), iSet =>
            {
                var affected = this.GetColumnsWithIndexSet(iSet);
                foreach (var item in affected)
                {
                    item.Rebase();
                }
            });
        }

        public void DropTable()
        {
            // Readers, writers and index sets are finished before the database drops the table.
            this.Close();
            this.Database.DropTable(this);
        }

        /// <summary>
        /// Deduplicated with List.Contains, keeping the order in which each set is first met.
        /// </summary>
        public List<BaseIndexSet> GetDistinctIndexSets()
        {
            List<BaseIndexSet> distinctSets = new List<BaseIndexSet>();

            foreach (var col in Columns)
            {
                if (!distinctSets.Contains(col.GetIndexSet()))
                {
                    distinctSets.Add(col.GetIndexSet());
                }
            }
            return distinctSets;
        }

        public List<BaseColumnHandler> GetColumnsWithIndexSet(BaseIndexSet set)
        {
            List<BaseColumnHandler> cols = new List<BaseColumnHandler>();
            foreach (var col in Columns)
            {
                // Compared with ==, so only columns bound to this exact set are returned.
                if (col.GetIndexSet() == set)
                {
                    cols.Add(col);
                }
            }

            return cols;
        }

        public BaseIndexSet GetIndexSet(Guid Id)
        {
            // Throws KeyNotFoundException for any Guid not registered by Load.
            return this.IndexSets[Id];
        }
        
        public void Close() 
        {
            // Index sets are finished first, then each column's reader and writer. The writer is
            // finished with false.
            foreach (var set in GetDistinctIndexSets())
            {
                set?.Finish();
            }
            foreach (var col in Columns)
            {
                col.FinishReading(); col.FinishWriting(false);
            }
        }

        public TableHandler ApplyPositionSet(string newTableName, PositionSet positions, bool rebase, params string[] selectedColumns)
        {
            TableHandler newTable = this.Database.CreateTable(newTableName);

            IndexSet Sort = null;

            // Bulk path: only when rebase is requested and the cell count fits. For example, 5
            // columns × 2000 rows = 10000 cells, compared against BulkRebaseThreshold.
            if (rebase && Columns.Count() * RowCount <= Database.BulkRebaseThreshold)
            {
                foreach (var col in Columns)
                {
                    if (selectedColumns.Contains(col.Name) || selectedColumns.Length == 0)
                    {
                        List<object> rows = new List<object>();
                        try
                        {
                            col.StartReading();
                            // All values are read sequentially into memory first, so positions can
                            // pick rows in any order.
                            for (int i = 0; i < col.Count(); i++)
                            {
                                object c = col.GetNextValue();
                                rows.Add(c);
                            }
                        }
                        finally
                        {
                            col.FinishReading();
                        }
                        // A fresh handler of the same type and name, marked not original.
                        BaseColumnHandler col2 = BaseColumnHandler.CreateColumnHandler(this.Database, col.Name, col.GetType(), false);
                        newTable.AddColumn(col2);

                        col2.StartWriting(1000);
                        try
                        {
                            // The position set defines the new row order: row i of the new column
                            // is source row IndexAt(i).
                            for (int i = 0; i < positions.ValueCount; i++)
                            {
                                int index = positions.IndexAt(i);
                                object o = rows[index];
                                col2.WriteValue(o);
                            }
                        }
                        finally
                        {
                            col2.FinishWriting(true);
                        }
                    }
                }
            }
            else
            {
                // Shared path: no values are copied. Each source set gets the position set
                // applied, and its columns are rebuilt over the result.
                foreach (var set in this.GetDistinctIndexSets())
                {
                    IndexSet newSet;
                    if (set is FullIndexSet)
                    {
                        // All FullIndexSet columns share one applied set, computed lazily on first
                        // use.
                        if (Sort == null) { Sort = set.ApplyPositionSet(positions); }
                        newSet = Sort;
                    }
                    else
                    {
                        newSet = set.ApplyPositionSet(positions);
                    }

                    foreach (var col in this.GetColumnsWithIndexSet(set))
                    {
                        newTable.AddColumn(col.FromIndexSet(newSet));
                    }
                }

                // rearange columns
                for (int i = 0; i < newTable.ColumnCount; i++)
                {
                    // Columns were added grouped by index set. This loop restores source order,
                    // which works because every source column was added.
                    newTable.MoveColumn(this.Columns[i].Name, i);
                }

                if (selectedColumns.Length != 0)
                {
                    // Iterating backwards keeps RemoveAt from shifting indices not yet visited.
                    for (int i = newTable.Columns.Count - 1; i >= 0; i--)
                    {
                        var name = newTable.Columns[i].Name;
                        if (!selectedColumns.Contains(name))
                        {
                            newTable.Columns.RemoveAt(i);
                        }
                    }
                }
            }
            return newTable;
        }

        /// <summary>
        /// Sums the files directly inside DataPath, not subfolders, plus each distinct index set's
        /// own reported size. Any exception makes the result 0.
        /// </summary>
        public long GetPhysicalSizeInByte()
        {
            try
            {
                long sizeInByte = 0;
                DirectoryInfo info = new DirectoryInfo(this.DataPath);
                FileInfo[] files = info.GetFiles();
                foreach (FileInfo file in files)
                {
                    sizeInByte += file.Length;
                }

                foreach (var iSet in GetDistinctIndexSets())
                {
                    sizeInByte += iSet.GetPhysicalSizeInByte();
                }

                return sizeInByte;
            }
            catch { return 0; }
        }

        /// <summary>
        /// Changes the name of this DataTable, do not use this for renameing your local variable. This only
        /// changes the name you see when viewing the table
        /// </summary>
        /// <param name="newName"></param>
        /// <returns></returns>
        public bool SetName(string newName)
        {
            // Returns false without changing anything when the name is blank or already used by a
            // table in the database.
            if (string.IsNullOrWhiteSpace(newName)) { return false; }
            if (this.Database.TableExists(newName)) { return false; }

            this.Name = newName;
            return true;
        }
    }
}
