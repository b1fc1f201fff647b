/*
 * Checks the rules the database jobs rest on: type detection and widening, insert and naming
 * errors, and nulls in filters and joins. It also checks that keys of several columns don't merge
 * in joins and grouping, and covers sort direction, culture and chunking, and the checks
 * RestoreTable runs on backup archives. A DatabaseJobTests instance supplies a fresh database per
 * test and is disposed with this class. That class's static Insert, Rows and Col helpers come in
 * through using static. Some tests save, close and reload the database, and the chunked merge sort
 * also checks that its temporary files are gone.
 */
using System.Globalization;
using Database;
using Database.Columns;
using Database.Exceptions;
using Database.TableOperations.Filters;
using Database.TableOperations.Filters.Schemas;
using Database.TableOperations.Grouping;
using Database.TableOperations.Grouping.Schemas;
using Database.TableOperations.Joins;
using Database.TableOperations.Sorts;
using Database.TableUtility;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using static OpenAnalyzerX.Tests.Database.DatabaseJobTests;

namespace OpenAnalyzerX.Tests.Database
{
    /// <summary>
    /// The rules and error paths the database jobs rest on.
    /// </summary>
    public class DatabaseRuleTests : IDisposable
    {
        /// <summary>
        /// Creating DatabaseJobTests directly gives this class its own database folder; disposing
        /// it deletes that folder.
        /// </summary>
        private readonly DatabaseJobTests _ctx = new();
        private DatabaseHandler Db => _ctx.Db;

        public void Dispose() => _ctx.Dispose();

        [Theory]
        [InlineData("en-US", typeof(long), "1", "-20", "300")]
        [InlineData("en-US", typeof(decimal), "1", "2.5", "1,234.75")]
        [InlineData("en-US", typeof(string), "1.5", "1,23")]        // a group of two digits is no number
        [InlineData("en-US", typeof(string), "0042", "17")]         // leading zeros stay text
        [InlineData("de-DE", typeof(decimal), "1.234,5", "7")]
        [InlineData("de-DE", typeof(DateTime), "31.01.2024", "29.02.2024")]
        [InlineData("en-US", typeof(DateTime), "2024-01-31", "12/24/2023")]
        [InlineData("en-US", typeof(string), "2024-01-31", "2024")]  // a number after a date widens to text
        [InlineData("en-US", typeof(bool), "true", "False")]
        [InlineData("en-US", typeof(string), "true", "5")]           // a number after a truth value widens to text
        [InlineData("en-US", typeof(string), null, null)]            // only nulls: text
        public void TypeDetection_WidensToTheFirstTypeThatTakesAllValues(string culture, Type expected, params string[] values)
        {
            // Each value goes to DetectType in order, and GetDetectedType gives the first type in
            // the widening order that took them all. For example, under en-US "1.5" makes the
            // column decimal, then "1,23" widens it to text because of its two-digit group.
            var detector = new TypeDetector(true, 100, CultureInfo.GetCultureInfo(culture));
            foreach (var v in values)
                detector.DetectType(v);

            Assert.Equal(expected, detector.GetDetectedType());
        }

        [Fact]
        public void Insert_ValueNotFittingTheDetectedType_ThrowsWriteException()
        {
            var table = Db.CreateTable("T");
            var inserter = new DynamicTableInserter(table, true, CultureInfo.InvariantCulture, 1);
            inserter.SetHeaders(["Nr"]);
            inserter.InsertRecord(["5"]);                     // detection depth 1: Nr is a long column now
            inserter.InsertRecord(["$6"]);                    // a currency sign is taken

            // "abc" fits neither a long nor the currency form. The exception names the column and
            // Position 2, the third record counting from zero, and wraps a FormatException.
            var ex = Assert.Throws<WriteException>(() => inserter.InsertRecord(["abc"]));
            Assert.Equal("Nr", ex.ColumnName);
            Assert.Equal(2, ex.Position);
            Assert.IsType<FormatException>(ex.InnerException);
            // Two values for one header is a record error, not a write error.
            Assert.Throws<RecordException>(() => inserter.InsertRecord(["1", "2"]));
        }

        [Fact]
        public void Table_NameAndColumnErrors()
        {
            var t = _ctx.Bookings();

            // Creating a taken name and renaming onto one are both refused with ArgumentException;
            // after the failed rename, Buchungen is still the same table object.
            Assert.Throws<ArgumentException>(() => Db.CreateTable("Buchungen"));
            Db.CreateTable("Zweite");
            Assert.Throws<ArgumentException>(() => Db.RenameTable("Zweite", "Buchungen"));
            Assert.Same(t, Db.GetTable("Buchungen"));
            Assert.True(Db.TableExists("Zweite"));                     // neither table is lost
            Assert.Throws<ArgumentException>(() => Db.GetTable("fehlt"));
            // Asking a connector for an unknown column names that column and its table in the
            // exception.
            var notFound = Assert.Throws<ColumnNotFoundException>(() => t.GetColumnConnector("Konto", "Fehlt"));
            Assert.Equal(("Fehlt", "Buchungen", 100), (notFound.ColumnName, notFound.TableName, notFound.Priority));
            // A clone of an existing column is refused as a duplicate.
            Assert.Throws<DuplicateColumnException>(() => t.AddColumn(t.GetColumn("Konto").Clone()));
            // A new, empty temp folder holds no database, so Load throws.
            Assert.Throws<ArgumentException>(() => DatabaseHandler.Load(Directory.CreateTempSubdirectory().FullName));
        }

        [Fact]
        public void Filter_NullsNeverMatchComparisonsButMatchIsNull()
        {
            var t = Insert(Db, "N", ["K", "V"], ["a", "3"], ["b", null], ["c", "10"]);

            // Row b's V is null: IsLongGreater leaves it out, and IsNull selects only it.
            var greater = new FilterBySchema(t, new FilterSchema().AddCondition(new IsLongGreater("V", 1))).ToTable("g");
            var nulls = new FilterBySchema(t, new FilterSchema().AddCondition(new IsNull("V"))).ToTable("n");

            Assert.Equal(["a", "c"], Col(greater, "K"));
            Assert.Equal(["b"], Col(nulls, "K"));
        }

        [Fact]
        public void Joins_DuplicateKeysMultiplyAndNullKeysNeverMatch()
        {
            var left = Insert(Db, "L", ["K", "X"], ["1", "a"], [null, "b"], ["2", "c"]);
            var right = Insert(Db, "R", ["K", "Y"], ["1", "r1"], ["1", "r2"], [null, "rn"]);

            // "X" and "Y" choose the output columns. Left key 1 matches both right rows with key
            // 1, giving two rows; the null keys on the two sides don't match each other, and key 2
            // has no partner.
            var inner = new InnerJoin(left, right, ["K"], ["K"], "X", "Y").ToTable("i");
            var leftJoin = new LeftJoin(left, right, ["K"], ["K"], "X", "Y").ToTable("l");

            Assert.Equal([["a", "r1"], ["a", "r2"]], Rows(inner));
            // The left join keeps the unmatched rows b and c, with DBNull in Y.
            Assert.Equal([["a", "r1"], ["a", "r2"], ["b", DBNull.Value], ["c", DBNull.Value]], Rows(leftJoin));
        }

        [Fact]
        public void Joins_TwoKeyColumnsDoNotMatchAcrossTheirBorder()
        {
            // Run together as text, left row a's keys "1"+"23" and right row r1's "12"+"3" would
            // both read "123". Compared column by column, only b and r2 match.
            var left = Insert(Db, "L2", ["K1", "K2", "X"], ["1", "23", "a"], ["1", "2", "b"]);
            var right = Insert(Db, "R2", ["K1", "K2", "Y"], ["12", "3", "r1"], ["1", "2", "r2"]);

            var inner = new InnerJoin(left, right, ["K1", "K2"], ["K1", "K2"], "X", "Y").ToTable("i2");

            Assert.Equal([["b", "r2"]], Rows(inner));
        }

        [Fact]
        public void GroupBy_TwoKeyColumnsDoNotMergeAcrossTheirBorder()
        {
            // Run together with "_", both rows' keys would read 4400_1_A, yet they must stay two
            // groups.
            var t = Insert(Db, "G2", ["K1", "K2", "N"], ["4400_1", "A", "1"], ["4400", "1_A", "2"]);
            var schema = new GroupSchema();
            schema.Aggregates.Add(new Count("N"));

            var bySchema = new GroupBySchema(t, ["K1", "K2"], schema).ToTable("gs");
            var sum = BaseColumnHandler.CreateColumnHandler(Db, "Summe", typeof(LongColumnHandler), true);
            // The lambda adds each row's first calc field, N, to the running value, starting from
            // 0 while the result is still null.
            var byFunction = new GroupByFunction(t, ["K1", "K2"], ["N"], (res, val) => res[0] = (long)(res[0] ?? 0L) + (long)val[0], null, sum).ToTable("gf");

            Assert.Equal([["4400", "1_A", 1L], ["4400_1", "A", 1L]], Rows(bySchema));     // sorted by the group values
            // GroupByFunction gives these two groups in input order, with sums 1 and 2.
            Assert.Equal([["4400_1", "A", 1L], ["4400", "1_A", 2L]], Rows(byFunction));
        }

        [Fact]
        public void GroupByFunction_HandsTheCalcFieldsInTheirListedOrder()
        {
            var t = Insert(Db, "GF", ["K", "N"], ["a", "2"], ["a", "3"]);
            var sum = BaseColumnHandler.CreateColumnHandler(Db, "Summe", typeof(LongColumnHandler), true);

            // With calc fields N then K, val[0] is N and the two rows add up to 5; in the other
            // order val[0] would be the text "a", and the cast to long would throw.
            var result = new GroupByFunction(t, ["K"], ["N", "K"], (res, val) => res[0] = (long)(res[0] ?? 0L) + (long)val[0], null, sum).ToTable("gfo");

            Assert.Equal([["a", 5L]], Rows(result));
        }

        [Fact]
        public void MergeSort_NegativeDecimalsByValueAndNullsFirst()
        {
            var t = Insert(Db, "D", ["Betrag"], ["-0.5"], ["0.25"], [null], ["-1.5"], ["2"]);

            // AddSortCriteria with true sorts ascending.
            var sort = new MergeSort(t, 2);
            sort.AddSortCriteria("Betrag", true);

            // Values are compared as numbers, whereas as text "-0.5" would come before "-1.5"; the
            // null comes first.
            Assert.Equal([DBNull.Value, -1.5m, -0.5m, 0.25m, 2m], Col(sort.ToTable("sd"), "Betrag"));
        }

        [Fact]
        public void FixedDirectionSorts_KeepTheDirectionOfAnAddedCriteria()
        {
            var t = Insert(Db, "AD", ["K", "V"], ["a", "1"], ["a", "2"], ["b", "3"]);

            // The added criterion keeps its own direction. Ascending K with V descending gives 2,
            // 1 for the a rows, then 3; descending K with V ascending gives b's 3, then 1, 2.
            var ascending = new AscendingSort(t, ["K"]);
            ascending.AddSortCriteria("V", false);
            var descending = new DescendingSort(t, ["K"]);
            descending.AddSortCriteria("V", true);

            Assert.Equal([2L, 1L, 3L], Col(ascending.ToTable("ad1"), "V"));
            Assert.Equal([3L, 1L, 2L], Col(descending.ToTable("ad2"), "V"));
        }

        [Fact]
        public void Load_SortsWithTheSavedCompareCulture()
        {
            // The culture is set before the insert and saved with the database; Swedish orders Ä
            // after Z.
            Db.StringCompareCultureName = "sv-SE";
            Insert(Db, "W", ["Name"], ["Zebra"], ["Äpple"], ["Apa"]);
            Db.Save();
            Db.Close();

            // Sorting the reloaded table puts Äpple last, so the reloaded database uses the saved
            // culture.
            var loaded = DatabaseHandler.Load(Db.RootDir);
            try
            {
                var result = new MergeSort(loaded.GetTable("W"), ["Name"], true).ToTable("sortiert");
                Assert.Equal(["Apa", "Zebra", "Äpple"], Col(result, "Name"));
            }
            finally { loaded.Close(); }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MergeSort_ManyChunksWithTextsLongerThanTheSortSlice(bool ascending)
        {
            // Texts cut to 3 characters in the key; their order is settled on the full text.
            Db.StringSortSliceLength = 3;
            // Many names share "abc", which is all the 3-character key shows, so their order has
            // to come from the full text; in the second set the first name is already longer than
            // the slice.
            string[][] nameSets = [["abcZ", "b", "abcB", "abcd", "a", "abcA", "zz", "abcC", "abd", "abcY", "m"], ["abcZ", "abcB", "abd"]];   // the second starts with a long text
            for (int i = 0; i < nameSets.Length; i++)
            {
                string[] names = nameSets[i];
                var t = Insert(Db, "S" + i, ["Name"], names.Select(n => new[] { n }).ToArray());

                var sort = new MergeSort(t, 2);
                sort.AddSortCriteria("Name", ascending);
                var result = sort.ToTable("sorted" + i);

                // The expected order comes from a case-sensitive comparer of the database's
                // culture on the full strings, reversed for descending.
                var expected = names.OrderBy(n => n, StringComparer.Create(Db.Culture, false)).ToList();
                if (!ascending) expected.Reverse();
                Assert.Equal(expected, Col(result, "Name"));
            }
            Assert.Empty(Directory.GetFileSystemEntries(Db.TmpDir));   // the chunk files are gone
        }

        [Fact]
        public void Restore_RejectsMissingFileBadMetadataAndEntriesOutsideTheBackupFolder()
        {
            // A backup name not present in the backup folder throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => Db.RestoreTable("fehlt.oabk"));

            WriteZip("ohnekommentar.oabk", "abc/x.table", null);
            // An archive without a comment is refused with FileLoadException.
            Assert.Throws<FileLoadException>(() => Db.RestoreTable("ohnekommentar.oabk"));

            // An entry path climbing out of the backup folder is refused, and no file of that name
            // appears beside the database folder.
            WriteZip("boese.oabk", "../../boese.txt", "T|abc");
            Assert.Throws<FileLoadException>(() => Db.RestoreTable("boese.oabk"));
            Assert.False(File.Exists(Path.Combine(Db.RootDir, "..", "boese.txt")));

            WriteZip("pfad.oabk", "abc/x.table", "T|../../x");
            // A climbing path inside the comment is refused too.
            Assert.Throws<FileLoadException>(() => Db.RestoreTable("pfad.oabk"));
        }

        private void WriteZip(string name, string entry, string comment)
        {
            // The archive goes into Db.BackupDir, where the bare names passed to RestoreTable
            // above are looked up; the using disposes the stream when the method returns,
            // finishing the file before it is read.
            using var zip = new ZipOutputStream(File.Create(Path.Combine(Db.BackupDir, name)));
            if (comment != null) zip.SetComment(comment);
            zip.PutNextEntry(new ZipEntry(entry));
            // Each archive holds one entry containing the single byte "x".
            zip.Write("x"u8);
            zip.CloseEntry();
        }
    }
}
