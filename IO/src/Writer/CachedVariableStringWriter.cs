/*
 * Writes strings with deduplication. A string found among recent ones is written once, and a
 * ".ref" int file records, for every value, the data position of its string or -1 for null. Cache
 * is a list of up to CacheSize (string, position) pairs that are searched in order.
 */
using System;
using System.Collections.Generic;

namespace IO.Writer
{
    public class CachedVariableStringWriter : VariableStringWriter
    {
        IntWriter IndexSetWriter;
        int CurrentIndex;
        List<(string value, int index)> Cache;
        int CacheSize;

        public CachedVariableStringWriter(string fileName, int bufferSize = 10000) : base(fileName, bufferSize)
        {
            IndexSetWriter = new IntWriter(fileName + ".ref", bufferSize);
            CurrentIndex = 0;
            CacheSize = 101;
            Cache = new (CacheSize);
        }
        public override void Write(string value)
        {
            if (value == null)
            {
                ValueCount++;
                IndexSetWriter.Write(-1);
                return;
            }

            for (int i = 0; i < Cache.Count; i++)
            {
                var (cachedValue, cachedIndex) = Cache[i];
                if (cachedValue == value)
                {
                    ValueCount++;
                    IndexSetWriter.Write(cachedIndex);
                    // On a repeat, the matching entry is moved to the front of the list.
                    if (i != 0)
                    {
                        Cache.RemoveAt(i);
                        Cache.Insert(0, (cachedValue, cachedIndex));
                    }
                    return;
                }
            }


            // A new string is appended at the end, and once the list holds more than CacheSize
            // entries the entry at index 0 is removed.
            Cache.Add((value, CurrentIndex));

            if (Cache.Count > CacheSize)
                Cache.RemoveAt(0);

            // CurrentIndex counts the strings passed to base.Write, so it is that string's
            // position. For example, "a", "b", "a" write refs 0, 1, 0.
            IndexSetWriter.Write(CurrentIndex);
            //using Write instead of ValueCount++ in order to do the trimming as well.                
            CurrentIndex++;
            base.Write(value);
        }
        public override void Close()
        {
            // base.Close closes IndexWriter first, so its count is final before the comparison
            // below.
            base.Close();
            if (IndexSetWriter != null)
            {
                // Counts are equal only when no value was null or a repeat. For "a", "b", "a" the
                // ref file has 3 entries and the index has 2, so it is kept.
                IndexSetWriter.Close();
                
                //When no value was deduplicated, the reference file is emptied so that readers use the index directly.
                if (IndexSetWriter.Count() == this.IndexWriter.Count())
                {
                    string file = IndexSetWriter.GetDataPath();
                    if (System.IO.File.Exists(file))
                    {
                        try
                        {
                            // File.Create on an existing path truncates it to zero length. Any
                            // failure is ignored, and the ref file is left as it was.
                            System.IO.File.Create(file).Close(); // truncate
                        }
                        catch { }
                    }
                }
            }

        }
    }
}
