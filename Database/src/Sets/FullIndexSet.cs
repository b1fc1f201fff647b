/*
 * Stands for every row: index i maps to itself, so no data is stored, read or written. The set
 * always reports itself loaded and sorted, with sparsity 1 and ValueCount -1.
 */
using IO.Writer;
using IO.Reader;

namespace Database.Sets
{
    public sealed class FullIndexSet : BaseIndexSet
    {
        public override int ValueCount { get { return -1; } }
        public override int Sparsity { get { return 1; } }
        public override bool IsLoaded { get { return true; } }
        public override int MinIndex { get { return 0; } }

        public FullIndexSet(DatabaseHandler database)
        {
            IsSorted = true;
            this.Database = database;
        }

        public override int IndexAt(int index)
        {
            return index;
        }

        /// <summary>
        /// Because IndexAt is the identity, the result holds the filter's positions unchanged,
        /// including any -1 entries. The filter and the new set are then finished to close their
        /// reader or writer.
        /// </summary>
        public override IndexSet ApplyPositionSet(PositionSet filter)
        {
            IndexSet pSet = new IndexSet(Database);
            for (int i = 0; i < filter.ValueCount; i++)
            {
                pSet.AddIndex(filter.IndexAt(i));
            }
            filter.Finish();
            pSet.Finish();
            
            return pSet;
        }

        public override string Write(bool close, string path = null)
        {
            return "";
        }
        public override void Read()
        {
            return;
        }

        /// <summary>
        /// Returns the same instance rather than a copy, which works because the set has no content
        /// to change.
        /// </summary>
        public override BaseIndexSet Clone()
        {
            return this;
        }

        
        public override void Finish()
        {
            return;
        }

        internal override long GetPhysicalSizeInByte()
        {
            return 0;
        }

        public override string GetLocation(DatabaseHandler database)
        {
            return null;
        }
    }
}
