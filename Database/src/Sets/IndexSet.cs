/*
 * Stores row indices in a list that stays in memory until it passes InMemoryLimit, then moves to
 * an .index file written by IntWriter and read back by IntReader. AddIndex tracks min, max,
 * sortedness and a running gap sum as indices arrive, and appends either to the list or to the
 * open writer. IndexAt reads from the list when loaded, otherwise closes any writer and reads the
 * file at the requested position. Serialize saves the metadata as XML, the XML constructor
 * restores it and loads small sets back into memory, and a finalizer deletes unpersisted files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IO;
using IO.Reader;
using IO.Writer;
using Database.TableUtility;

namespace Database.Sets
{
    public class IndexSet : BaseIndexSet
    {
        public override int ValueCount { get { return valueCount; } }
        /// <summary>
        /// Average step between consecutive added indices, by integer division: for indices 2, 4,
        /// 6, GapSum is 2+2+2 = 6 and Sparsity is 6 / 3 = 2. An empty set reports 1.
        /// </summary>
        public override int Sparsity { get { return (ValueCount > 0) ? GapSum / ValueCount : 1; } }
        public override bool IsLoaded { get { return _IsLoaded; } }
        public override int MinIndex { get { return minIndex; } }
        public int MaxIndex { get { return maxIndex; } }
        /// <summary>
        /// Starting at the opposite extremes lets the first AddIndex replace both; an empty set
        /// reports int.MaxValue and int.MinValue.
        /// </summary>
        protected int minIndex = int.MaxValue;
        protected int maxIndex = int.MinValue;

        protected List<int> Indices;

        protected int lastAddedIndex;
        protected int GapSum;
        protected DataSet _DataSet;
        protected IntReader Reader = null;
        protected IntWriter Writer = null;
        protected bool _IsLoaded;
        protected int valueCount;
        public int InMemoryLimit;
        /// <summary>
        /// Set when saved metadata refers to the data file, so the finalizer leaves that file on
        /// disk.
        /// </summary>
        private bool isPersisted;
        /// <summary>
        /// size only sets the initial list capacity, capped at the memory limit; the new set
        /// registers itself with the handler through QueueIndexSet.
        /// </summary>
        public IndexSet(DatabaseHandler database, int indexSetInMemoryLimit = 10000000, int size = 100)
        {
            IsSorted = true;
            _IsLoaded = true;
            this.Database = database;
            InMemoryLimit = indexSetInMemoryLimit;
            Indices = new List<int>(Math.Min(size, indexSetInMemoryLimit));
            this.Database.QueueIndexSet(this);
        }
        public IndexSet(XDocument xml, DatabaseHandler database, bool restoredFromBackup, string relative_directory) : base(xml, database)
        {  
            GapSum = int.Parse(xml.Root.Element("GapSum").Value);
            _DataSet = new DataSet(xml.Root.Element("DataSet").Value);
            valueCount = int.Parse(xml.Root.Element("valueCount").Value);
            IsSorted = bool.Parse(xml.Root.Element("IsSorted").Value);
            minIndex = int.Parse(xml.Root.Element("minIndex").Value);
            maxIndex = int.Parse(xml.Root.Element("maxIndex").Value);

            // XML without an InMemoryLimit element falls back to 10000000.
            var inMemLEl = xml.Root.Element("InMemoryLimit");
            if (inMemLEl != null)
            {
                InMemoryLimit = int.Parse(inMemLEl.Value);
            }
            else
            {
                InMemoryLimit = 10000000;
            }

            this._IsLoaded = false;
            isPersisted = true;

            // For a backup restore only the file name of the stored path is kept and placed under
            // relative_directory, so "a/b.index" with directory "t" becomes t joined with b.index.
            if (restoredFromBackup)
            {
                if (_DataSet != null)
                {
                    _DataSet.Ref = ColumnHelper.FixPathForCurrentPlatform(_DataSet.Ref);
                }
                var fileName = Path.GetFileName(_DataSet.Ref);
                _DataSet.Ref = Path.Combine(relative_directory, fileName);
            }

            // Read loads the file into memory and then deletes it, so a small restored set no
            // longer has a data file.
            if (valueCount < this.InMemoryLimit)
            {
                Read();
            }
        }

        public override int IndexAt(int index)
        {
            if (IsLoaded) { return Indices[index]; }

            //Files must have been closed by having any reader/writer iterface close before
            if (Reader == null)
            {
                // A pending writer is closed first so its buffered values reach the file before
                // the reader opens it.
                if (Writer != null)
                {

                    Writer.Close();
                    Writer = null;
                }
                Reader = new IntReader(_DataSet.GetDataLocation(Database), 1000, true);
            }
            return Reader.ReadAt(index);
        }

        public void AddRange(int from, int to)
        {
            // Both bounds are inclusive: AddRange(3, 5) adds 3, 4 and 5.
            for (int i = from; i <= to; i++)
            {
                AddIndex(i);
            }
        }

        public void AddIndex(int index)
        {
            valueCount++;

            if (index < minIndex)
                minIndex = index;

            if (index > maxIndex)
                maxIndex = index;

            // -1 marks a missing row; it is counted, stored and reflected in minIndex, but left
            // out of the gap sum and the sortedness check.
            if (ValueCount > 0 && index != -1)
            {
                GapSum += index - lastAddedIndex;
                if (index < lastAddedIndex) { IsSorted = false; }
                lastAddedIndex = index;
            }

            if (IsLoaded)
            {
                Indices.Add(index);
                // Past the limit the whole list is flushed to a file and the writer stays open, so
                // later indices take the else branch.
                if (Indices.Count > InMemoryLimit)
                {
                    Write(false);
                }
            }
            else
            {
                if (Writer == null)
                {
                    // The writer is opened lazily on the first index added while unloaded; its
                    // buffer size is derived from PrimeHelper.
                    Writer = new IntWriter(_DataSet.GetDataLocation(Database), Database.PrimeHelper.NextPrime() * 10000);
                }
                Writer.Write(index);
            }
        }

        /// <summary>
        /// The result's i-th entry is this set's index at the filter's i-th position, so a filter
        /// [2, -1, 0] over indices [10, 20, 30] gives [30, -1, 10]. Both sets are finished
        /// afterwards to release file handles.
        /// </summary>
        public override IndexSet ApplyPositionSet(PositionSet filter)
        {
            IndexSet pSet = new IndexSet(Database, 10000000, filter.ValueCount);
            for (int i = 0; i < filter.ValueCount; i++)
            {
                int pos = filter.IndexAt(i);
                if (pos == -1)
                {
                    pSet.AddIndex(-1);
                }
                else
                {
                    pSet.AddIndex(IndexAt(pos));
                }
            }
            filter.Finish();
            pSet.Finish();
           
            return pSet;
        }

        /// <summary>
        /// Write currently loaded (Indices) index set to file
        /// </summary>
        /// <param name="close">close writer stream if it was opened?</param>
        /// <returns>path of file</returns>
        public override string Write(bool close, string folderName = null)
        {
            // Blank folder names fall back to "tmp"; the file is named after the set's ID with an
            // .index extension.
            if (string.IsNullOrWhiteSpace(folderName))
            {
                folderName = "tmp";
            }

            _DataSet = new DataSet(string.Format("{0}/{1}.index", folderName, ID.ToString()));
            Writer = new IntWriter(_DataSet.GetDataLocation(Database), 1000);

            for (int i = 0; i < Indices.Count; i++)
            {
                // The set is still loaded here, so IndexAt returns values straight from Indices.
                Writer.Write(IndexAt(i));
            }
            if (close)
            {
                Finish();
            }

            // From here the set counts as unloaded and unpersisted, so IndexAt and AddIndex use
            // the file and the finalizer may delete it.
            Indices.Clear();
            Indices = null;
            _IsLoaded = false;
            isPersisted = false;

            return _DataSet.GetDataLocation(Database);
        }

        /// <summary>
        /// Restore Indices from file 
        /// </summary>
        public override void Read()
        {
            // Closing the writer first flushes pending values into the file about to be read.
            Writer?.Close();

            List<int> index = new List<int>();
            using (IntReader r = new IntReader(_DataSet.GetDataLocation(Database), 1000, true))
            {
                for (int i = 0; i < r.Count(); i++)
                {
                    index.Add(r.ReadNext());
                }
            }
            // Once the list is in memory the file is deleted and _DataSet cleared, so GetLocation
            // then returns null.
            Indices = index;
            _IsLoaded = true;

            File.Delete(_DataSet.GetDataLocation(Database));
            _DataSet = null;
        }
        public override void Finish()
        {
            Writer?.Dispose();
            Writer = null;
            Reader?.Dispose();
            Reader = null;
        }

        /// <summary>
        /// Copies by re-adding every index into a fresh set, which recomputes its statistics; the
        /// copy is finished before it is returned.
        /// </summary>
        public override BaseIndexSet Clone()
        {
            IndexSet pSet = new IndexSet(Database, 10000000, 100);
            for (int i = 0; i < ValueCount; i++)
            {
                pSet.AddIndex(IndexAt(i));
            }

            pSet.Finish();
            return pSet;
        }

        /// <summary>
        /// A loaded set is first written, and closed, into a folder named by the table ID; then ID,
        /// statistics, data path and limit go to an ID.ind XML file under table.DataPath. Returns
        /// the ID as text.
        /// </summary>
        public string Serialize(TableHandler table)
        {
            if (IsLoaded)
            {
                Write(true, table.ID.ToString());
            }

            XDocument xml = new XDocument();
            string fileName = string.Format("{0}/{1}.ind", table.DataPath, ID);
            xml.Add(new XElement("IndexSet"));
            xml.Root.Add(new XElement("ID", ID),
                         new XElement("GapSum", GapSum),
                         new XElement("DataSet", _DataSet.Ref),
                         new XElement("valueCount", ValueCount),
                         new XElement("IsSorted", IsSorted),
                         new XElement("minIndex", MinIndex),
                         new XElement("maxIndex", MaxIndex),
                         new XElement("InMemoryLimit", InMemoryLimit));


            xml.Save(fileName);
            isPersisted = true;

            return ID.ToString();
        }

        internal override long GetPhysicalSizeInByte()
        {
            // A loaded set occupies no file, so it reports 0 bytes.
            if (IsLoaded) { return 0; }
            return new FileInfo(_DataSet.GetDataLocation(Database)).Length;
        }
        public override string GetLocation(DatabaseHandler database)
        {
            if(_DataSet == null)
            {
                return null;
            }
            return _DataSet.GetDataLocation(Database);
        }
        /// <summary>
        /// The finalizer removes the file of an unloaded set that was not persisted, so temporary
        /// index files do not pile up on disk.
        /// </summary>
        ~IndexSet()
        {
            if (!IsLoaded && !isPersisted)
            {
                // Errors while disposing are swallowed so the file removal still runs and no
                // exception escapes the finalizer.
                try
                {
                    Finish();
                }
                catch (Exception)
                {
                }
                if (File.Exists(_DataSet.GetDataLocation(Database)))
                {
                    File.Delete(_DataSet.GetDataLocation(Database));
                }
            }
        }
    }
}
