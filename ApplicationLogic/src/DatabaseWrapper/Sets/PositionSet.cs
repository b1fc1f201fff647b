/*
 * Public wrapper over the engine's position set for a database. AddIndex hands row indexes to the
 * engine set, IndexAt returns the index stored at a given position, and Count reports ValueCount.
 */
#nullable enable
namespace ApplicationLogic.DatabaseWrapper.Sets
{
    public class PositionSet
    {
        internal Database.Sets.PositionSet _PositionSet;

        public PositionSet(DatabaseWrapper database)
        {
            _PositionSet = new Database.Sets.PositionSet(database._Database);
        }

        public void AddIndex(int index)
        {
            _PositionSet.AddIndex(index);
        }

        public int IndexAt(int position)
        {
            return _PositionSet.IndexAt(position);
        }

        public int Count()
        {
           return _PositionSet.ValueCount;
        }
    }
}
