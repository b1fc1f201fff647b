/*
 * Holds a file path relative to the database root; GetDataLocation joins it with the handler's
 * RootDir, and Clone copies only the path string.
 */
using System;
using System.IO;

namespace Database.Sets
{
    [Serializable]
    public class DataSet
    {
        public string Ref;
        public DataSet(string filePath)
        {
            Ref = filePath;
        }

        public string GetDataLocation(DatabaseHandler database)
        {
            return Path.Combine(database.RootDir, Ref);
        }

        internal DataSet Clone()
        {
            return new DataSet(Ref);
        }
    }
}
