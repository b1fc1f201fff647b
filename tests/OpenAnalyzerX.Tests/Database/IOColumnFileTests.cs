/*
 * Round-trips each value type through the IO writer and reader pairs. RoundTrip writes and counts
 * the values, reads them back in order with ReadNext, then reads them again in reverse with ReadAt
 * on a reader opened for random access. Each class instance works in its own temp folder, deleted
 * recursively in Dispose. Other cases cover strings longer than the buffer, cutting in
 * fixed-length records, nulls beside truth values, and the cached writer that stores each repeated
 * string once.
 */
using IO.Reader;
using IO.Writer;
using Xunit;

namespace OpenAnalyzerX.Tests.Database
{
    /// <summary>
    /// The binary column files of IO: each value type written, then read in order and at random.
    /// </summary>
    public class IOColumnFileTests : IDisposable
    {
        /// <summary>
        /// Each instance gets its own temp folder, deleted with all its contents in Dispose.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("oax-io-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Small buffers (3 values) so reads cross chunk borders; ReadAt goes backwards.
        /// </summary>
        private void RoundTrip<T>(Func<string, BaseWriter<T>> writer, Func<string, bool, BaseReader<T>> reader, params T[] values)
        {
            // The type name plus a GUID keeps files from several round trips apart.
            string file = Path.Combine(_dir, typeof(T).Name + Guid.NewGuid().ToString("N"));
            // The writer is disposed before any reader opens the file, and its Count must equal
            // the number of values written.
            using (var w = writer(file))
            {
                foreach (var v in values) w.Write(v);
                Assert.Equal(values.Length, w.Count());
            }

            // The reader opened with false reads in order; Select calls ReadNext once per value.
            using (var r = reader(file, false))
            {
                Assert.Equal(values.Length, r.Count());
                Assert.Equal(values, values.Select(_ => r.ReadNext()).ToArray());
            }
            // The reader opened with true allows ReadAt; going from the last index down forces
            // backward jumps across the 3-value buffers.
            using (var r = reader(file, true))
            {
                for (int i = values.Length - 1; i >= 0; i--)
                    Assert.Equal(values[i], r.ReadAt(i));
            }
        }

        [Fact]
        public void FixedSizeValues_RoundTrip()
        {
            // Extremes such as MinValue, MaxValue and zero check that each type's full range
            // survives.
            RoundTrip(f => new LongWriter(f, 3), (f, ra) => new LongReader(f, 3, ra), 1L, -2L, long.MaxValue, long.MinValue, 0L, 42L, 7L);
            RoundTrip(f => new IntWriter(f, 3), (f, ra) => new IntReader(f, 3, ra), 1, -1, int.MaxValue, 0, 5, 6, 7);
            RoundTrip(f => new UIntWriter(f, 3), (f, ra) => new UIntReader(f, 3, ra), 1u, uint.MaxValue, 0u, 9u, 10u);
            RoundTrip(f => new DecimalWriter(f, 3), (f, ra) => new DecimalReader(f, 3, ra), 10.5m, -0.001m, decimal.MaxValue, 0m, 123456789.123456789m, 1m, 2m);
            RoundTrip(f => new DateWriter(f, 3), (f, ra) => new DateReader(f, 3, ra),
                new DateTime(2024, 2, 29), DateTime.MinValue, DateTime.MaxValue, new DateTime(1999, 12, 31, 23, 59, 58), new DateTime(2000, 1, 1));
            RoundTrip(f => new GuidWriter(f, 3), (f, ra) => new GuidReader(f, 3, ra),
                Guid.NewGuid(), Guid.Empty, Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            RoundTrip(f => new BoolWriter(f, 3), (f, ra) => new BoolReader(f, 3, ra), true, false, false, true, true, false, true);
        }

        [Fact]
        public void BitBool_KeepsTrueFalseAndNull()
        {
            // Thirteen values mix true, false and DBNull, so with a buffer of 3 the reads cross
            // several chunk borders, and null has to survive next to both truth values.
            RoundTrip(f => new BitBoolWriter(f, 3), (f, ra) => new BitBoolReader(f, 3, ra),
                true, false, DBNull.Value, true, true, DBNull.Value, false, false, true, false, true, DBNull.Value, true);
        }

        [Fact]
        public void Strings_RoundTrip()
        {
            string longText = string.Concat(Enumerable.Repeat("Größenänderung€ ", 2000)); // > 20000 bytes: past the data buffer
            RoundTrip(f => new VariableStringWriter(f, 3), (f, ra) => new VariableStringReader(f, 3, ra),
                "Konto", "", "Müller & Söhne", longText, "x", longText + "!", "Ende");
            // ReadNext goes on after the string ReadAt read, also after a long one.
            string varFile = Path.Combine(_dir, "var");
            using (var w = new VariableStringWriter(varFile, 3))
                foreach (var v in new[] { "a", longText, "ccc" }) w.Write(v);
            using (var vr = new VariableStringReader(varFile, 3, true))
                Assert.Equal(["a", longText, "ccc"], new[] { vr.ReadAt(0), vr.ReadAt(1), vr.ReadNext() });
            // "0123456789" is exactly as long as the record length argument of 10, and "" checks
            // an empty value.
            RoundTrip(f => new FixedStringWriter(f, 10, 3), (f, ra) => new FixedStringReader(f, 10, 3, ra),
                "abc", "", "0123456789", "Z", "hello");

            // A text longer than the record is cut to it.
            string file = Path.Combine(_dir, "fixlong");
            using (var w = new FixedStringWriter(file, 10, 3)) w.Write(new string('x', 25));
            using var r = new FixedStringReader(file, 10, 3, true);
            // With a record length argument of 10, the test expects 20 of the 25 characters back.
            Assert.Equal(new string('x', 20), r.ReadAt(0));
        }

        [Fact]
        public void CachedStrings_StoreRepeatsOnceAndKeepNulls()
        {
            // Repeats and nulls are mixed, so the cache has to map several positions to one stored
            // string.
            string[] values = ["A", "B", "A", null, "C", "B", "A", null];
            RoundTrip(f => new CachedVariableStringWriter(f, 3), (f, ra) => new CachedVariableStringReader(f, 3, ra), values);

            // Only the three distinct strings reach the data file.
            string file = Path.Combine(_dir, "cached");
            using (var w = new CachedVariableStringWriter(file, 3))
                foreach (var v in values) w.Write(v);
            // Three distinct one-letter strings give 24 bytes in the data file, while the ".ref"
            // file holds 4 bytes for each of the 8 written positions, nulls included.
            Assert.Equal(3 * 8, new FileInfo(file).Length);
            Assert.Equal(values.Length * 4, new FileInfo(file + ".ref").Length);
            // ReadAt(1) returns "B", and ReadNext then continues at index 2, "A".
            using (var cr = new CachedVariableStringReader(file, 3, true))
                Assert.Equal(["B", "A"], new[] { cr.ReadAt(1), cr.ReadNext() });   // ReadNext goes on after ReadAt

            // Without repeats the ".ref" file is emptied and positions map one to one.
            using (var w = new CachedVariableStringWriter(file, 3))
                foreach (var v in new[] { "x", "y", "z" }) w.Write(v);
            Assert.Equal(0, new FileInfo(file + ".ref").Length);
            using var r = new CachedVariableStringReader(file, 3, true);
            // Read out of order, each position returns the value written there.
            Assert.Equal(["z", "x", "y"], new[] { r.ReadAt(2), r.ReadAt(0), r.ReadAt(1) });
        }
    }
}
