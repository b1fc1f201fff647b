/*
 * Sorts a table's rows externally and writes the row indexes, in sorted order, into PositionSet.
 * PreProcess builds a fixed-length byte sort key for every row; the last four bytes of each key
 * are the row index, stored big-endian. It writes the keys into chunk files of _ChunkSize rows in
 * a private working directory, and SortChunks then sorts each file in place in parallel. Sort
 * merges the files pairwise in rounds; the last merge feeds row indexes straight into PositionSet
 * instead of into a file. With a single chunk, keys are read and sorted in memory instead. Rows
 * that GetBytesAt records in LongTextDict are re-ordered by full-row comparison in
 * MergeSortPositionBuffer. PreProcess must run before Sort, and PostProcess deletes the working
 * directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading.Tasks;
using Database.Sets;
using Database.TableUtility;
using static Database.Sets.PositionSet;

namespace Database.TableOperations.Sorts
{
    public sealed class MergeSort : BaseSort
    {
        /// <summary>
        /// Number of rows per chunk file. A value of zero or less is replaced in PreProcess by a
        /// size derived from the memory limit.
        /// </summary>
        private int _ChunkSize;
        /// <summary>
        /// Paths of the chunk files still to be merged, each named "first-last.bin" after its row
        /// range. With a single chunk the one entry stays null. After the final merge the array
        /// holds one null entry.
        /// </summary>
        private string[] _Chunks;
        /// <summary>
        /// Length in bytes of every sort key. Each file offset is a key number multiplied by this
        /// length.
        /// </summary>
        private int SortKeyLength;
        private string WorkingDir;
        /// <summary>
        /// Row indexes that GetBytesAt adds while building keys. If any exist, the final merge
        /// re-checks those rows against the full row values.
        /// </summary>
        private HashSet<int> LongTextDict;

        /// <summary>
        /// Adds one SortSettings per column, all with the same direction.
        /// </summary>
        public MergeSort(TableHandler table, string[] colNames, bool ascending, params string[] selectedColumns) : base(table, selectedColumns)
        {
            foreach (string c in colNames)
                Settings.Add(new SortSettings(c, ascending));
        }

        /// <summary>
        /// Adds no sort columns itself. A positive chunkSize overrides the size PreProcess would
        /// compute.
        /// </summary>
        public MergeSort(TableHandler table, int chunkSize, params string[] selectedColumns) : base(table, selectedColumns)
        {
            _ChunkSize = chunkSize;
        }

        /// <summary>
        /// Reference equality returns 0 at once; otherwise the bytes are compared
        /// lexicographically, so {1,2} sorts before {1,3}. Because the row index ends each key in
        /// big-endian form, keys with equal column bytes are ordered by ascending row index.
        /// </summary>
        private static int Compare(byte[] a, byte[] b)
        {
            if (a == b) return 0;
            return Compare(a.AsSpan(), b.AsSpan());
        }

        private static int Compare(Span<byte> a, Span<byte> b)
        {
            return a.SequenceCompareTo(b);
        }

        /// <summary>
        /// Row comparison in the sort order of each column (DBNull first, ties by row index); the
        /// merge itself compares byte keys.
        /// </summary>
        protected override int Compare((object[] row, int index) a, (object[] row, int index) b)
        {
            // order[i] true keeps the comparison; false negates it. For a descending column, x=3
            // and y=5 give -1, which is returned as 1. DBNull ordering is never negated.
            bool[] order = GetSortOrder();
            for (int i = 0; i < a.row.Length; i++)
            {
                object x = a.row[i], y = b.row[i];
                if (x is DBNull || y is DBNull)
                {
                    if (x is DBNull && y is DBNull) continue;
                    return x is DBNull ? -1 : 1;
                }
                int result = x is string s1 && y is string s2
                    ? string.Compare(s1, s2, Table.Database.Culture, Table.Database.TextCompareOptions)
                    : ((IComparable)x).CompareTo(y);
                if (result != 0)
                    return order[i] ? result : -result;
            }
            return a.index.CompareTo(b.index);
        }

        /// <summary>
        /// Any true return from CancelCallback stops the sort and leaves PositionSet filled only as
        /// far as it got.
        /// </summary>
        protected override void Sort()
        {
            DateTime _startTime = DateTime.Now;
            if (Table.Database.CancelCallback(0, 0, -1, _startTime)) return;

            SortChunks();

            if (Table.Database.CancelCallback(0, 0, -1, _startTime)) return;

            Table.Database.Modulo = 1;
            int i = 0;
            // Number of pairwise rounds, used only for progress. For example, 5 chunks give
            // ceil(log2 5) = 3 rounds (5 → 3 → 2 → 1).
            int maxIter = (int)Math.Ceiling(Math.Log2(_Chunks.Length));

            // With one chunk, PreProcess wrote no files, so the keys are read straight from the
            // table and sorted in memory.
            if (_Chunks.Length == 1)
            {
                List<byte[]> data = new List<byte[]>();
                ColumnConnector cons = Table.GetColumnConnector(GetColumnNames());
                bool[] sortOrder = GetSortOrder();
                try
                {
                    cons.StartReading();
                    for (int j = 0; j < cons.Count(); j++)
                        data.Add(cons.GetBytesAt(j, sortOrder, LongTextDict));

                    if (Table.Database.CancelCallback(0, 0, -1, _startTime))
                    {
                        Table.Database.ResetModulo();
                        return;
                    }

                    // The Compare method group resolves to the static byte[] overload, so the
                    // order here is by raw key bytes.
                    data.Sort(Compare);


                    MergeSortPositionBuffer positionBuffer = new MergeSortPositionBuffer(Table);

                    int cnt = 0;
                    bool act = false;

                    foreach (byte[] arr in data)
                    {
                        act = Table.Database.CancelCallback(cnt, cnt, data.Count, _startTime);

                        if (act) break;

                        // The cast selects the ReadOnlySpan overload, which copies the index bytes
                        // before reversing them. That leaves the key in data unchanged.
                        positionBuffer.Insert(GetIndexFromSortKey((ReadOnlySpan<byte>)arr), cons, sortOrder, PositionSet, LongTextDict);
                        cnt++;
                    }
                    // Positions still held in the buffer are moved into PositionSet only when the
                    // loop was not cancelled.
                    if (!act)
                    {
                        foreach (var posIdx in positionBuffer.Positions)
                        {
                            PositionSet.AddIndex(posIdx);
                        }
                    }

                    positionBuffer.Cleanup();
                    if (act)
                    {
                        Table.Database.ResetModulo();
                        return;
                    }
                }
                finally
                {
                    cons.FinishReading();
                }
            }
            else while (_Chunks.Length > 1)
                {

                    if (Table.Database.CancelCallback(i, i, maxIter, _startTime)) break;

                    MergeChunks(Environment.ProcessorCount);
                    i++;
                }
            Table.Database.ResetModulo();
        }

        /// <summary>
        /// On little-endian machines this reverses the last four bytes in place, so the span's own
        /// contents change. For example, the big-endian bytes 00 00 01 02 read as 258.
        /// </summary>
        private int GetIndexFromSortKey(Span<byte> data)
        {
            var btData = data.Slice(data.Length - 4);
            if (BitConverter.IsLittleEndian) btData.Reverse();
            return BitConverter.ToInt32(btData);
        }

        /// <summary>
        /// Copies the last four bytes into a stack buffer before reversing them, so the source key
        /// is not altered.
        /// </summary>
        private int GetIndexFromSortKey(ReadOnlySpan<byte> data)
        {
            Span<byte> btData = stackalloc byte[4];
            data.Slice(data.Length - 4).TryCopyTo(btData);
            if (BitConverter.IsLittleEndian) btData.Reverse();
            return BitConverter.ToInt32(btData);
        }

        protected override void PostProcess()
        {
            // Recursively deletes the working directory along with any chunk files still in it.
            Directory.Delete(WorkingDir, true);
        }

        protected override void PreProcess()
        {
            // A GUID-named directory under TmpDir keeps concurrent sorts from sharing chunk files.
            WorkingDir = Path.Combine(Table.Database.TmpDir, Guid.NewGuid().ToString());
            Directory.CreateDirectory(WorkingDir);

            ColumnConnector colCon = Table.GetColumnConnector(GetColumnNames());
            colCon.CalcSortKeyLength();
            SortKeyLength = colCon.GetSortBytesLenght();
            if (_ChunkSize <= 0)
                _ChunkSize = (int)(Table.Database.MergeSortMaxMemoryInBytes / SortKeyLength / Environment.ProcessorCount);
            // Number of chunks, rounded up. For example, 3,000,000 rows at 1,250,000 per chunk
            // give 3.
            int maxIter = (int)Math.Ceiling(((double)Table.RowCount / (double)_ChunkSize));
            _Chunks = new string[maxIter];
            LongTextDict = new HashSet<int>();

            // A single chunk needs no files; Sort reads the keys directly from the table.
            if (maxIter == 1)
            {
                return;
            }

            bool[] sortOrder = GetSortOrder();

            // Keys of up to 1024 bytes use stack memory; larger ones go on the heap to keep the
            // stack small.
            Span<byte> sortKey = SortKeyLength <= 1024 ? stackalloc byte[SortKeyLength] : new byte[SortKeyLength];

            DateTime _statTime = DateTime.Now;

            Table.Database.Modulo = 1;

            try
            {
                colCon.StartReading();
                for (int i = 0; i < maxIter; i++)
                {
                    int from = i * _ChunkSize;
                    int to = Math.Min((i + 1) * _ChunkSize, Table.RowCount);

                    // The name carries the first and last row of the chunk, for example
                    // "0-999.bin". MergeChunks builds merged names from these two parts.
                    _Chunks[i] = Path.Combine(WorkingDir, $"{from}-{to - 1}.bin");

                    using (var fileStream = File.Create(_Chunks[i]))
                    {
                        for (int j = from; j < to; j++)
                        {
                            // Fills sortKey in place and may add row j to LongTextDict.
                            colCon.GetBytesAt(j, sortOrder, ref sortKey, LongTextDict);
                            fileStream.Write(sortKey);
                        }
                    }

                    // Cancellation is checked after each complete chunk file, and progress counts
                    // chunks.
                    if (Table.Database.CancelCallback(i + 1, i + 1, maxIter, _statTime)) break;
                }
                Table.Database.ResetModulo();
            }
            finally
            {
                colCon.FinishReading();
            }
        }

        /// <summary>
        /// Each chunk file is read fully into memory, sorted by key bytes and written back over
        /// itself from offset 0. Its length is unchanged, so the file is overwritten completely.
        /// FileShare.None is safe here because each parallel iteration opens a different file.
        /// </summary>
        private void SortChunks()
        {
            if (_Chunks.Length == 1) return;
            Parallel.For(0, _Chunks.Length, new ParallelOptions()
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount,
            }, i =>
            {
                var chunck = new List<byte[]>(_ChunkSize);
                string chunckPath = _Chunks[i];
                var fso = new FileStreamOptions()
                {
                    Access = FileAccess.ReadWrite,
                    Mode = FileMode.Open,
                    Share = FileShare.None,
                    Options = FileOptions.SequentialScan
                };
                using (var fileStreamIn = File.Open(chunckPath, fso))
                {
                    byte[] rowData = new byte[SortKeyLength];
                    // Reading stops at the first read that returns fewer than SortKeyLength bytes,
                    // including end of file.
                    while (fileStreamIn.Read(rowData) == SortKeyLength)
                    {
                        chunck.Add(rowData);
                        // A new array is needed because the list keeps a reference to each one.
                        rowData = new byte[SortKeyLength];
                    }
                    chunck.Sort(Compare);

                    fileStreamIn.Seek(0, SeekOrigin.Begin);

                    foreach (var item in chunck)
                    {
                        fileStreamIn.Write(item);
                    }
                }
            });
        }

        /// <summary>
        /// Performs one round of pairwise merges, running pairs (0,1), (2,3) and so on in parallel.
        /// Each pair is written to a file named from the left file's first row and the right file's
        /// last row, for example "0-999" and "1000-1999" give "0-1999.bin". The two inputs are then
        /// deleted. With an odd count, the last chunk is carried into the next round unchanged.
        /// </summary>
        private void MergeChunks(int maxParallel)
        {
            int chSize = (int)Math.Ceiling(_Chunks.Length / 2.0);
            string[] mergedChunks = new string[chSize];
            // Exactly two chunks remain, so the final merge writes into PositionSet rather than a
            // file. mergedChunks then holds one null entry.
            if (chSize == 1)
            {
                if (LongTextDict.Count > 0)
                    FinalMergeWithLongTexts();
                else
                    FinalMerge();

                _Chunks = mergedChunks;
                return;
            }

            Parallel.For(0, _Chunks.Length / 2, new ParallelOptions()
            {
                MaxDegreeOfParallelism = maxParallel,
            }, i =>
            {
                int curr = 2 * i;
                string l_file = _Chunks[curr];
                string r_file = _Chunks[curr + 1];
                string a = Path.GetFileNameWithoutExtension(l_file).Split("-")[0];
                string b = Path.GetFileNameWithoutExtension(r_file).Split("-")[1];

                // Memory is split among the parallel merges and their two inputs, then rounded
                // down to whole keys. For example, 1,000,000,000 / 8 / 2 = 62,500,000, which
                // becomes 62,499,936 for a 96-byte key.
                long bufferSize = Table.Database.MergeSortMaxMemoryInBytes / maxParallel / 2;
                bufferSize = bufferSize / SortKeyLength * SortKeyLength;
                string f_name = Path.Combine(WorkingDir, a + "-" + b + ".bin");
                using (var l_file_stream = new BufferedSortKeyFile(l_file, SortKeyLength, bufferSize))
                {
                    using (var r_file_stream = new BufferedSortKeyFile(r_file, SortKeyLength, bufferSize))
                    {
                        using (var o_file_stream = new FileStream(f_name, FileMode.CreateNew))
                        {
                            // One key is taken from each input before the loop, and lb and rb
                            // always hold each side's current key. On equal keys the left side is
                            // written first.
                            var lb = l_file_stream.GetNext();
                            var rb = r_file_stream.GetNext();

                            // The loop runs while both inputs still have a key waiting after the
                            // ones currently held. Then the keys of the input that is not used up
                            // that sort before the other held key are written, then the two held
                            // keys, and then whatever is left of either file.
                            while (l_file_stream.HasNext() && r_file_stream.HasNext())
                            {
                                if (lb.SequenceCompareTo(rb) <= 0)
                                {
                                    o_file_stream.Write(lb);
                                    lb = l_file_stream.GetNext();
                                }
                                else
                                {
                                    o_file_stream.Write(rb);
                                    rb = r_file_stream.GetNext();
                                }
                            }

                            while (r_file_stream.HasNext() && lb.SequenceCompareTo(rb) > 0)
                            {
                                o_file_stream.Write(rb);
                                rb = r_file_stream.GetNext();
                            }
                            while (l_file_stream.HasNext() && lb.SequenceCompareTo(rb) <= 0)
                            {
                                o_file_stream.Write(lb);
                                lb = l_file_stream.GetNext();
                            }

                            if (lb.SequenceCompareTo(rb) <= 0)
                            {
                                o_file_stream.Write(lb);
                                o_file_stream.Write(rb);
                            }
                            else
                            {
                                o_file_stream.Write(rb);
                                o_file_stream.Write(lb);
                            }

                            while (r_file_stream.HasNext())
                                o_file_stream.Write(r_file_stream.GetNext());

                            while (l_file_stream.HasNext())
                                o_file_stream.Write(l_file_stream.GetNext());
                        }
                    }
                }

                // Each iteration writes its own slot of mergedChunks, so the parallel iterations
                // do not share any entry.
                mergedChunks[i] = f_name;
                File.Delete(l_file);
                File.Delete(r_file);
            });
            if (_Chunks.Length % 2 == 1)
            {
                mergedChunks[^1] = _Chunks[^1];
            }

            _Chunks = mergedChunks;
        }

        /// <summary>
        /// Uses the same merge pattern as MergeChunks, but adds each key's row index to PositionSet
        /// in merged order instead of writing a file. Each input gets a quarter of the memory limit
        /// as buffer. Cancellation is checked per row in the main and tail loops but not in the
        /// catch-up loops.
        /// </summary>
        private void FinalMerge()
        {
            string l_file = _Chunks[0];
            string r_file = _Chunks[1];

            long bufferSize = Table.Database.MergeSortMaxMemoryInBytes / 4;
            bufferSize = bufferSize / SortKeyLength * SortKeyLength;
            using (var l_file_stream = new BufferedSortKeyFile(l_file, SortKeyLength, bufferSize))
            {
                using (var r_file_stream = new BufferedSortKeyFile(r_file, SortKeyLength, bufferSize))
                {
                    var lb = l_file_stream.GetNext();
                    var rb = r_file_stream.GetNext();
                    int cnt = 0;
                    DateTime _statTime = DateTime.Now;
                    bool act = false;

                    while (!act && l_file_stream.HasNext() && r_file_stream.HasNext())
                    {
                        if (lb.SequenceCompareTo(rb) <= 0)
                        {
                            PositionSet.AddIndex(GetIndexFromSortKey(lb));
                            lb = l_file_stream.GetNext();
                        }
                        else
                        {
                            PositionSet.AddIndex(GetIndexFromSortKey(rb));
                            rb = r_file_stream.GetNext();
                        }
                        act = Table.Database.CancelCallback(cnt, cnt, Table.RowCount, _statTime);
                        cnt++;
                    }

                    // The input that is not used up gives first its keys that sort before the
                    // other held key.
                    while (!act && r_file_stream.HasNext() && lb.SequenceCompareTo(rb) > 0)
                    {
                        PositionSet.AddIndex(GetIndexFromSortKey(rb));
                        rb = r_file_stream.GetNext();
                        cnt++;
                    }
                    while (!act && l_file_stream.HasNext() && lb.SequenceCompareTo(rb) <= 0)
                    {
                        PositionSet.AddIndex(GetIndexFromSortKey(lb));
                        lb = l_file_stream.GetNext();
                        cnt++;
                    }

                    if (lb.SequenceCompareTo(rb) <= 0)
                    {
                        PositionSet.AddIndex(GetIndexFromSortKey(lb));
                        PositionSet.AddIndex(GetIndexFromSortKey(rb));
                    }
                    else
                    {
                        PositionSet.AddIndex(GetIndexFromSortKey(rb));
                        PositionSet.AddIndex(GetIndexFromSortKey(lb));
                    }
                    cnt += 2;

                    while (!act && r_file_stream.HasNext())
                    {
                        PositionSet.AddIndex(GetIndexFromSortKey(r_file_stream.GetNext()));
                        act = Table.Database.CancelCallback(cnt, cnt, Table.RowCount, _statTime);
                        cnt++;
                    }

                    while (!act && l_file_stream.HasNext())
                    {
                        PositionSet.AddIndex(GetIndexFromSortKey(l_file_stream.GetNext()));
                        act = Table.Database.CancelCallback(cnt, cnt, Table.RowCount, _statTime);
                        cnt++;
                    }
                }
            }

            // PositionSet.Finish runs even after a cancel.
            PositionSet.Finish();
        }

        /// <summary>
        /// Uses the same merge as FinalMerge, but routes every row index through
        /// MergeSortPositionBuffer. The buffer reorders runs of long-text rows by their full
        /// values, which it reads through cons while the merge runs. Each Insert returns the cancel
        /// result.
        /// </summary>
        private void FinalMergeWithLongTexts()
        {
            string l_file = _Chunks[0];
            string r_file = _Chunks[1];

            MergeSortPositionBuffer positionBuffer = new MergeSortPositionBuffer(Table);
            bool[] sortOrder = GetSortOrder();
            ColumnConnector cons = Table.GetColumnConnector(GetColumnNames());
            long bufferSize = Table.Database.MergeSortMaxMemoryInBytes / 4;
            bufferSize = bufferSize / SortKeyLength * SortKeyLength;
            try
            {
                cons.StartReading();
                using (var l_file_stream = new BufferedSortKeyFile(l_file, SortKeyLength, bufferSize))
                {
                    using (var r_file_stream = new BufferedSortKeyFile(r_file, SortKeyLength, bufferSize))
                    {
                        var lb = l_file_stream.GetNext();
                        var rb = r_file_stream.GetNext();
                        int cnt = 0;
                        DateTime _statTime = DateTime.Now;
                        bool act = false;

                        while (!act && l_file_stream.HasNext() && r_file_stream.HasNext())
                        {
                            if (lb.SequenceCompareTo(rb) <= 0)
                            {
                                act = positionBuffer.Insert(GetIndexFromSortKey(lb), cons, sortOrder, PositionSet, LongTextDict, cnt, _statTime);
                                lb = l_file_stream.GetNext();
                            }
                            else
                            {
                                act = positionBuffer.Insert(GetIndexFromSortKey(rb), cons, sortOrder, PositionSet, LongTextDict, cnt, _statTime);
                                rb = r_file_stream.GetNext();
                            }
                            cnt++;
                        }

                        if (!act)
                        {
                            // The input that is not used up gives first its keys that sort before
                            // the other held key.
                            while (!act && r_file_stream.HasNext() && lb.SequenceCompareTo(rb) > 0)
                            {
                                act = positionBuffer.Insert(GetIndexFromSortKey(rb), cons, sortOrder, PositionSet, LongTextDict, cnt, _statTime);
                                rb = r_file_stream.GetNext();
                                cnt++;
                            }
                            while (!act && l_file_stream.HasNext() && lb.SequenceCompareTo(rb) <= 0)
                            {
                                act = positionBuffer.Insert(GetIndexFromSortKey(lb), cons, sortOrder, PositionSet, LongTextDict, cnt, _statTime);
                                lb = l_file_stream.GetNext();
                                cnt++;
                            }

                            if (lb.SequenceCompareTo(rb) <= 0)
                            {
                                positionBuffer.Insert(GetIndexFromSortKey(lb), cons, sortOrder, PositionSet, LongTextDict, cnt, _statTime);
                                act = positionBuffer.Insert(GetIndexFromSortKey(rb), cons, sortOrder, PositionSet, LongTextDict, cnt, _statTime);
                            }
                            else
                            {
                                positionBuffer.Insert(GetIndexFromSortKey(rb), cons, sortOrder, PositionSet, LongTextDict, cnt, _statTime);
                                act = positionBuffer.Insert(GetIndexFromSortKey(lb), cons, sortOrder, PositionSet, LongTextDict, cnt, _statTime);
                            }
                            cnt += 2;

                            while (!act && r_file_stream.HasNext())
                            {
                                act = positionBuffer.Insert(GetIndexFromSortKey(r_file_stream.GetNext()), cons, sortOrder, PositionSet, LongTextDict, cnt, _statTime);
                                cnt++;
                            }

                            while (!act && l_file_stream.HasNext())
                            {
                                act = positionBuffer.Insert(GetIndexFromSortKey(l_file_stream.GetNext()), cons, sortOrder, PositionSet, LongTextDict, cnt, _statTime);
                                cnt++;
                            }
                        }
                    }
                }
            }
            finally
            {
                cons.FinishReading();
            }

            // Whatever positions are still buffered are added after the merge, also when it was
            // cancelled.
            foreach (var posIdx in positionBuffer.Positions)
            {
                PositionSet.AddIndex(posIdx);
            }
            positionBuffer.Cleanup();

            PositionSet.Finish();
        }

        /// <summary>
        /// Splits the merge of two sorted key files into p ranges that can be merged independently.
        /// DiagonalIntersection finds each range's start in both files, and each task writes its
        /// range into its own slice of a memory-mapped output sized to hold all keys. For example,
        /// 6 and 4 keys with p = 2 give dist = 5, so the second task starts writing at key 5.
        /// </summary>
        private string ParallelMerge(string l, string r, int p)
        {
            int l_capacity = Convert.ToInt32(new FileInfo(l).Length / SortKeyLength);
            int r_capacity = Convert.ToInt32(new FileInfo(r).Length / SortKeyLength);
            string a = Path.GetFileNameWithoutExtension(l).Split("-")[0];
            string b = Path.GetFileNameWithoutExtension(r).Split("-")[1];
            string f_merge = Path.Combine(WorkingDir, a + "-" + b + ".bin");

            (int l, int r)[] intersections = new (int, int)[p + 1];
            for (int i = 0; i < p; i++)
            {
                intersections[i] = DiagonalIntersection(l, r, i, p);
            }
            // The final entry marks the end of both files and closes the last range.
            intersections[^1] = (l_capacity, r_capacity);
            int dist = (l_capacity + r_capacity) / p;

            using (FileStream file_stream = new FileStream(f_merge, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                file_stream.SetLength((long)(l_capacity + r_capacity) * SortKeyLength);

                using (MemoryMappedFile mmf = MemoryMappedFile.CreateFromFile(file_stream, a + "-" + b, file_stream.Length, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, false))
                {
                    Task[] tasks = new Task[p];
                    for (int i = 0; i < p; i++)
                    {
                        var (l_start, r_start) = intersections[i];
                        var (l_stop, r_stop) = intersections[i + 1];
                        long offset = ((long)(i * dist)) * SortKeyLength;
                        long size = ((long)(l_stop - l_start + r_stop - r_start)) * SortKeyLength;
                        MemoryMappedViewStream view_stream = mmf.CreateViewStream(offset, size, MemoryMappedFileAccess.Write);
                        tasks[i] = Merge(l, l_start, l_stop, r, r_start, r_stop, view_stream);
                    }
                    // Blocks until every range task has flushed and disposed its view.
                    Task.WhenAll(tasks).Wait();
                }
            }

            return f_merge;
        }

        /// <summary>
        /// Finds, for partition i, the split point (l_start, r_start) on the cross diagonal
        /// i*(L+R)/p, where l_start + r_start equals that diagonal. The keys before the split in
        /// both files are then meant to be the first keys of the merged output. For example, L = 6,
        /// R = 4, p = 2 and i = 1 give diagonal 5. A zero diagonal returns (0,0), and an empty side
        /// puts the whole diagonal on the other file.
        /// </summary>
        private (int, int) DiagonalIntersection(string l_file, string r_file, int i, int p)
        {
            int l_start = 0, r_start = 0;
            using (FileStream l = new FileStream(l_file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (FileStream r = new FileStream(r_file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    int l_capacity = Convert.ToInt32(l.Length / SortKeyLength);
                    int r_capacity = Convert.ToInt32(r.Length / SortKeyLength);
                    int cross_diagonal = i * (l_capacity + r_capacity) / p;
                    if (cross_diagonal >= l_capacity + r_capacity) return (l_start, r_start);
                    else if (cross_diagonal == 0) return (0, 0);
                    else if (l_capacity == 0) return (0, cross_diagonal);
                    else if (r_capacity == 0) return (cross_diagonal, 0);

                    byte[] l_row = new byte[SortKeyLength], lr_row = new byte[SortKeyLength];
                    byte[] r_row = new byte[SortKeyLength], rl_row = new byte[SortKeyLength];

                    int l_diag = Math.Min(l_capacity, cross_diagonal);
                    int r_diag = cross_diagonal > l_capacity ? cross_diagonal - l_capacity : 0;
                    int top = cross_diagonal > Math.Max(l_capacity, r_capacity) ? l_capacity + r_capacity - cross_diagonal : Math.Min(cross_diagonal, Math.Min(l_capacity, r_capacity));
                    int bot = 0;
                    int end = top - 1;

                    // Step m tests l_start = l_diag - m and r_start = r_diag + m. If the left key
                    // there sorts after the right key, the search moves towards taking more from
                    // the right file.
                    while (bot <= end)
                    {
                        int middle = (bot + end) / 2;

                        l_start = l_diag - middle;
                        r_start = r_diag + middle;

                        r.Seek((long)r_start * SortKeyLength, SeekOrigin.Begin);
                        r.ReadExactly(rl_row);
                        if (l_start == l_capacity || r_start == 0)
                        {
                            l.Seek((long)l_start * SortKeyLength - SortKeyLength, SeekOrigin.Begin);
                            l.ReadExactly(lr_row);
                            if (Compare(lr_row, rl_row) > 0)
                            {
                                l_start--;
                                r_start++;
                            }
                            else
                                return (l_start, r_start);

                            if (l_start != 0 && r_start != r_capacity)
                                break;
                            else
                                return (l_start, r_start);
                        }

                        l.Seek((long)l_start * SortKeyLength, SeekOrigin.Begin);
                        l.ReadExactly(l_row);
                        if (Compare(l_row, rl_row) > 0)
                        {
                            bot = middle + 1;
                        }
                        else
                        {
                            end = middle - 1;
                        }
                    }

                    // After the search, the keys on both sides of the split are compared, and the
                    // split is moved one step along the diagonal when it is off by one.
                    l.Seek((long)l_start * SortKeyLength - SortKeyLength, SeekOrigin.Begin);
                    l.ReadExactly(lr_row);
                    l.Seek((long)l_start * SortKeyLength, SeekOrigin.Begin);
                    l.ReadExactly(l_row);

                    r.Seek((long)r_start * SortKeyLength - SortKeyLength, SeekOrigin.Begin);
                    r.ReadExactly(rl_row);
                    r.Seek((long)r_start * SortKeyLength, SeekOrigin.Begin);
                    r.ReadExactly(r_row);

                    int log1 = Compare(l_row, rl_row);
                    int log2 = Compare(lr_row, r_row);
                    if (log1 > 0 && log2 < 0)
                    {
                        return (l_start, r_start);
                    }
                    else if (log1 > 0)
                    {
                        l_start--;
                        r_start++;
                    }
                    else if (log2 < 0)
                    {
                        l_start++;
                        r_start--;
                    }
                }
            }
            return (l_start, r_start);
        }

        /// <summary>
        /// Merges left keys [l_start, l_stop) with right keys [r_start, r_stop) into stream,
        /// writing the left key first on ties. Each side keeps one key read ahead. This method
        /// flushes and disposes stream, so the caller hands over ownership.
        /// </summary>
        private async Task Merge(string l_file, int l_start, int l_stop, string r_file, int r_start, int r_stop, MemoryMappedViewStream stream)
        {
            int l_i = l_start, r_i = r_start;

            using (FileStream l = new FileStream(l_file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (FileStream r = new FileStream(r_file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] l_row = new byte[SortKeyLength];
                    byte[] r_row = new byte[SortKeyLength];

                    l.Seek((long)l_start * SortKeyLength, SeekOrigin.Begin);
                    r.Seek((long)r_start * SortKeyLength, SeekOrigin.Begin);

                    await l.ReadExactlyAsync(l_row);
                    await r.ReadExactlyAsync(r_row);
                    while (l_i < l_stop && r_i < r_stop)
                    {
                        if (Compare(l_row, r_row) <= 0)
                        {
                            await stream.WriteAsync(l_row);
                            await l.ReadExactlyAsync(l_row);
                            l_i++;
                        }
                        else
                        {
                            await stream.WriteAsync(r_row);
                            await r.ReadExactlyAsync(r_row);
                            r_i++;
                        }
                    }
                    while (l_i < l_stop)
                    {
                        await stream.WriteAsync(l_row);
                        await l.ReadExactlyAsync(l_row);
                        l_i++;
                    }
                    while (r_i < r_stop)
                    {
                        await stream.WriteAsync(r_row);
                        await r.ReadExactlyAsync(r_row);
                        r_i++;
                    }
                }
            }

            await stream.FlushAsync();
            stream.Dispose();
        }
    }

    /// <summary>
    /// Collects row positions as they arrive in byte-key order and places long-text rows by
    /// full-row comparison. A row in longTextDict is inserted among the trailing long-text entries
    /// of the buffer. Any other row flushes the whole buffer to posSet and starts a new buffer with
    /// itself. The caller must move the remaining Positions out and call Cleanup at the end.
    /// </summary>
    public class MergeSortPositionBuffer
    {
        private readonly System.Collections.Comparer _comparer;
        private readonly TableHandler _table;
        /// <summary>
        /// Exposes the live list rather than a copy.
        /// </summary>
        public List<int> Positions => _positions;
        /// <summary>
        /// Empties the buffer and gives it a new list so it can be used again.
        /// </summary>
        public void Cleanup()
        {
            _positions.Clear();
            _positions = null;
            _positions = new List<int>();
        }
        private List<int> _positions = new List<int>();
        /// <summary>
        /// Buffers of up to this many entries are scanned linearly from the end; larger buffers use
        /// binary search.
        /// </summary>
        private readonly int _binarySearchThreshold = 50;

        public MergeSortPositionBuffer(TableHandler table)
        {
            _table = table;
            _comparer = new Comparer(_table.Database.Culture);
        }

        /// <summary>
        /// Inserts the value and then returns the database's cancel decision for progress cnt.
        /// </summary>
        public bool Insert(int value, ColumnConnector connector, bool[] ascendingPerColumn, PositionSet posSet, HashSet<int> longTextDict, int cnt, DateTime startTime)
        {
            Insert(value, connector, ascendingPerColumn, posSet, longTextDict);
            return _table.Database.CancelCallback(cnt, cnt, _table.RowCount, startTime);
        }

        public void Insert(int value, ColumnConnector connector, bool[] ascendingPerColumn, PositionSet posSet, HashSet<int> longTextDict)
		{
			if (_positions.Count == 0)
			{
				_positions.Add(value);
				return;
			}
			int idx = _positions.Count - 1;
			// With the buffer [7, 12L, 15L], where L marks long-text rows, a new long-text row 9
			// is first compared with 15. If it sorts before 15 the scan continues; if it sorts
			// after 12 the scan stops at index 1, giving [7, 12, 9, 15]. The scan also stops at
			// the first non-long-text entry.
			if (longTextDict.Contains(value))
			{
				object[] nextRow = connector.GetRowAt(value);
				if (_positions.Count <= _binarySearchThreshold)
				{
					for (; idx >= 0; idx--)
					{
						if (!longTextDict.Contains(_positions[idx]))
						{
							break;
						}
						if (RowCompare(nextRow, connector.GetRowAt(_positions[idx]), ascendingPerColumn, value, _positions[idx]) >= 1)
						{
							break;
						}
					}
				}
				else
				{
					// Searches the whole buffer, from index 0 to Count - 1.
					idx = BinaryIndexSearch(connector, _positions, ascendingPerColumn, value, nextRow, 0, (_positions.Count - 1));
				}
				_positions.Insert(idx + 1, value);
				return;
			}
			// A row that is not long text is placed by its byte key alone, so everything buffered
			// before it is final.
			foreach (var pos in _positions)
			{
				posSet.AddIndex(pos);
			}
			_positions.Clear();
			_positions.Add(value);
		}

        /// <summary>
        /// Returns the index of the last entry the new row does not sort before, or -1 if it sorts
        /// before all of them. The row is then inserted at the result plus one. Recursion depth
        /// grows with log2 of the buffer size.
        /// </summary>
        private int BinaryIndexSearch(ColumnConnector connector, List<int> positionBuffer, bool[] ascendingPerColumn, int value, object[] o_curr, int low, int high)
        {
            if (high >= low)
            {
                int mid = (low + ((high - low) / 2));
                object[] o_mid = connector.GetRowAt(positionBuffer[mid]);

                if (RowCompare(o_curr, o_mid, ascendingPerColumn, value, positionBuffer[mid]) < 0)
                    return BinaryIndexSearch(connector, positionBuffer, ascendingPerColumn, value, o_curr, low, mid - 1);

                return BinaryIndexSearch(connector, positionBuffer, ascendingPerColumn, value, o_curr, mid + 1, high);
            }
            return high;
        }

        /// <summary>
        /// DBNull sorts first and is not flipped by direction. Cells of differing types are skipped
        /// for that column. Strings use the database culture and options, and other values use a
        /// culture-aware Comparer. Ties fall back to the row index.
        /// </summary>
        private int RowCompare(object[] row_A, object[] row_B, bool[] ascendingPerColumn, int idxA, int idxB)
        {
            for (int i = 0; i < row_A.Length; i++)
            {
                var cellA = row_A[i];
                var cellB = row_B[i];
                if (cellA is DBNull)
                {
                    if (cellB is DBNull == false)
                        return -1;

                    continue;
                }

                if (cellB is DBNull)
                    return 1;

                if (cellA.GetType() != cellB.GetType())
                    continue;

                int x = 0;
                if (cellA is string s1 && cellB is string s2)
                    x = string.Compare(s1, s2, _table.Database.Culture, _table.Database.TextCompareOptions);
                else
                    x = _comparer.Compare(cellA, cellB);
                if (x != 0)
                {
                    return ascendingPerColumn[i] ? x : -x;
                }
            }

            return idxA.CompareTo(idxB);
        }
    }

    /// <summary>
    /// Pairs a column name with its direction; true means ascending.
    /// </summary>
    public struct SortSettings
    {
        public readonly string ColumnName;
        public readonly bool Ascending;

        public SortSettings(string columnName, bool ascending)
        {
            ColumnName = columnName;
            Ascending = ascending;
        }
    }
}
