/*
 * Opens fixed-width readers and writers with a record width of 16 for a text column.
 * StringColumnHandler does the rest, such as lookup by position, null detection, writing and sort
 * keys, through the shared Reader and Writer fields. StartReading and StartWriting each throw
 * while their field is still set, so the base FinishReading or FinishWriting must run before the
 * next start. The three copy methods return non-original handlers over cloned data sets.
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
    /// String column stored as fixed-width records of 16, used both for reading and writing. Clones
    /// carry over NULL_VALUE so that null detection stays consistent.
    /// </summary>
    public sealed class Str16ColumnHandler : StringColumnHandler
    {
        public Str16ColumnHandler(string name, BaseIndexSet indexSet, Sets.DataSet dataSet = null) : base(name, indexSet, dataSet)
        {
        }

        public Str16ColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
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
            // The base size 10000 is scaled by GetBufferSizeMulti. For example, a multiplier of
            // 1.5 gives 15000, and the int cast truncates any fraction.
            int bufferSize = (int)(10000 * this.GetBufferSizeMulti());

            // Same buffering rule as other columns: 100 when the index set is unsorted, for random
            // access.
            if (!this.IndexSet.IsSorted)
            {
                bufferSize = 100;
            }
            // The last argument marks random access for an unsorted index set, which matches the
            // small buffer chosen above.
            Reader = new FixedStringReader(this.DataSet.GetDataLocation(this.ParentTable.Database), 16, bufferSize, !this.IndexSet.IsSorted);
            currentIndex = 0;
            // ValueCount is taken from the reader, so it counts the records in the stored file,
            // not the rows of the index set.
            ValueCount = Reader.Count();
        }

        public override string StartWriting(int buffersize = 1000)
        {
            // The file is named after the column ID inside the table's data folder. FinishWriting
            // later rebuilds its path relative to the table ID.
            var file = System.IO.Path.Combine(this.ParentTable.DataPath, ID.ToString());
            if (Writer != null)
            {
                throw new System.IO.IOException("Column " + Name + " is already writing");
            }
            Writer = new FixedStringWriter(file, 16, buffersize);
            return file;
        }

        public override BaseColumnHandler FromIndexSet(Sets.IndexSet set)
        {
            // Unlike Clone, this does not copy ValueCount; StartReading sets it from the file.
            return new Str16ColumnHandler(Name, set, DataSet.Clone()) { IsOriginal = false, NULL_VALUE = NULL_VALUE };
        }
        public override BaseColumnHandler Clone()
        {
            return new Str16ColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false /*Konvention*/, NULL_VALUE = NULL_VALUE };
        }

        internal override BaseColumnHandler CloneWithoutIndex()
        {
            return new Str16ColumnHandler(Name, null, DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false /*Konvention*/, NULL_VALUE = NULL_VALUE };
        }
    }
}
