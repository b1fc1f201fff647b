/*
 * Resolves each requested position through a ".ref" file of ints that point into the
 * variable-string index, where -1 stands for null. When that ref file is empty, requests go
 * straight to the underlying VariableStringReader.
 */
using System;

namespace IO.Reader
{
    public class CachedVariableStringReader : VariableStringReader
    {
        IntReader IndexSetReader;
        bool FULL_INDEX;
        public CachedVariableStringReader(string fileName, int bufferSize, bool randomAccess) : base(fileName, bufferSize, randomAccess)
        {
            this.IndexSetReader = new IntReader(fileName + ".ref", bufferSize, randomAccess);
            // An empty ref file marks the case where the writer truncated it because no value was
            // repeated or null.
            FULL_INDEX = IndexSetReader.Count() == 0; //Not a great check, valid though only for this implementation. 
        }

        public override string ReadAt(int index)
        {
            int i = FULL_INDEX ? index : IndexSetReader.ReadAt(index);
            if (i == -1)
                return null;
            else
                return base.ReadAt(i);
        }

        public override string ReadNext()
        {
            if (FULL_INDEX)
                return base.ReadNext();

            // A ref entry can point back to an earlier string, so the string is fetched with
            // ReadAt rather than read in sequence.
            int i = (IndexSetReader.ReadNext());
            if (i == -1)
                return null;
            return base.ReadAt(i);
        }

        public override int Count()
        {
            if (FULL_INDEX)
                return base.Count();
            // Repeats and nulls add ref entries but no strings, so the ref file holds the real
            // value count.
            return IndexSetReader.Count();
        }

        public override void Close()
        {
            IndexSetReader?.Close();
            base.Close();
        }
    }
}
