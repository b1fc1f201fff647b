/*
 * Opens variable-length string readers and writers for a text column. StringColumnHandler does
 * lookup by position, null marking, writing and sort-key work through the shared Reader and Writer
 * fields. Unlike the fixed-width handler, the default write buffer is 10000, and the read buffer
 * ignores GetBufferSizeMulti. Each start method throws while its reader or writer is still open,
 * so the matching Finish call must come first.
 */
using System;
using System.Xml.Linq;
using IO.Reader;
using IO.Writer;
using Database.Columns;
using Database.Sets;
using System.Linq;

namespace Database.Columns
{
    /// <summary>
    /// String column stored with variable-length records. The read buffer is always 10000, whatever
    /// the index order.
    /// </summary>
    public class StrVariableColumnHandler: StringColumnHandler
    {
        public StrVariableColumnHandler(string name, BaseIndexSet indexSet, Sets.DataSet dataSet = null) : base(name, indexSet, dataSet)
        {
        }
        public StrVariableColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
        {
        }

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
            // The last argument still marks random access for an unsorted index set, even though
            // the buffer size does not change with it.
            Reader = new VariableStringReader(this.DataSet.GetDataLocation(this.ParentTable.Database),10000, !this.IndexSet.IsSorted);
            currentIndex = 0;
            // ValueCount is reset from the file's record count each time reading starts.
            ValueCount = Reader.Count();
        }

        public override string StartWriting(int buffersize = 10000)
        {
            // One file per column ID in the table's data folder, so writing again under the same
            // ID targets the same file.
            var file = System.IO.Path.Combine(this.ParentTable.DataPath, ID.ToString());
            if (Writer != null)
            {
                throw new System.IO.IOException("Column " + Name + " is already writing");
            }
            Writer = new VariableStringWriter(file, buffersize);
            return file;
        }

        public override BaseColumnHandler FromIndexSet(Sets.IndexSet set)
        {
            // This is a view over another index set. The data set is cloned and the null marker
            // kept, while ValueCount is left for StartReading to fill.
            return new StrVariableColumnHandler(Name, set, DataSet.Clone()) { IsOriginal = false, NULL_VALUE = NULL_VALUE};
        }
        public override BaseColumnHandler Clone()
        {
            return new StrVariableColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false /*Konvention*/, NULL_VALUE = NULL_VALUE};
        }

        internal override BaseColumnHandler CloneWithoutIndex()
        {
            // No index set is passed, so one must be assigned before StartReading, which reads
            // IndexSet.IsSorted.
            return new StrVariableColumnHandler(Name, null, DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false /*Konvention*/, NULL_VALUE = NULL_VALUE };
        }
    }
}
