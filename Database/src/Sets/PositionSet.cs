/*
 * An IndexSet holding positions into another index set, with the same storage. Its finalizer
 * closes any reader or writer and deletes the data file whenever the set is unloaded, whether
 * persisted or not.
 */
using IO;
using IO.Writer;
using IO.Reader;
using System.IO;

namespace Database.Sets
{
    /// <summary>
    /// Continous set of index positions into another index set
    /// </summary>
    public sealed class PositionSet : IndexSet
    {
        public PositionSet(DatabaseHandler database) : base (database)
        {
        }
        internal PositionSet(DatabaseHandler database, int size) : base(database, 10000000, size)
        {

        }

        /// <summary>
        /// C# runs the IndexSet finalizer after this one as well.
        /// </summary>
        ~PositionSet()
        {
            if (!IsLoaded)
            {
                //Finish
                try
                {
                    Reader?.Close();
                    Writer?.Close();
                }
                catch (Exception)
                {
                }
                if (File.Exists(_DataSet.GetDataLocation(Database)))
                    File.Delete(_DataSet.GetDataLocation(Database));
            }
        }

    }


}
