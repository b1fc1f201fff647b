/*
 * Abstract base for sets of row indices, each carrying a Guid ID, counts, order and load state,
 * with methods to map position filters, clone, persist and release file handles.
 */
using System;
using System.Xml.Linq;

namespace Database.Sets
{
    public abstract class BaseIndexSet
    {
        public readonly Guid ID;
        public abstract int ValueCount { get; }
        public abstract int Sparsity { get; }
        public bool IsSorted { get; protected set; }
        public abstract bool IsLoaded { get; }
        public abstract int MinIndex { get; }
        /// <summary>
        /// Handler that subclasses use to resolve file locations; only the XML constructor sets it
        /// here, so subclasses built with the default constructor assign it themselves.
        /// </summary>
        protected DatabaseHandler Database;

        public BaseIndexSet()
        {
            ID = Guid.NewGuid();
        }

        public BaseIndexSet(XDocument xml, DatabaseHandler database)
        {
            this.Database = database;
            ID = Guid.Parse(xml.Root.Element("ID").Value);
        }

        public abstract IndexSet ApplyPositionSet(PositionSet filter);
        public abstract BaseIndexSet Clone();
        public abstract int IndexAt(int index);
        public abstract string Write(bool close, string path = null);
        public abstract void Read();
        /// <summary>
        /// Closes the Reader/Writer
        /// </summary>
        public abstract void Finish();
        public abstract string GetLocation(DatabaseHandler database);
        internal abstract long GetPhysicalSizeInByte();
    }
}
