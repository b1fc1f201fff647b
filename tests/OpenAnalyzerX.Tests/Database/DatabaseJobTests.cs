/*
 * Runs each table job of the column-file database on small tables filled through
 * DynamicTableInserter and checks the column names and values of the result. The jobs are schema
 * filter, grouping, in-memory and merge sort, inner and left join, save and load, and table backup
 * and restore. Each class instance makes its own DatabaseHandler in a new temp folder and deletes
 * it in Dispose. DatabaseRuleTests creates an instance of this class to use its database, and
 * shares the internal helpers Insert, Rows, Col and Bookings.
 */
using System.Globalization;
using Database;
using Database.TableOperations.Filters;
using Database.TableOperations.Filters.Schemas;
using Database.TableOperations.Grouping;
using Database.TableOperations.Grouping.Schemas;
using Database.TableOperations.Joins;
using Database.TableOperations.Sorts;
using Xunit;

namespace OpenAnalyzerX.Tests.Database
{
    /// <summary>
    /// The column-file database (004) on its IO files (021): one test per job.
    /// </summary>
    public class DatabaseJobTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each test its own database folder under the temp path.
        /// </summary>
        internal readonly string Root = Path.Combine(Path.GetTempPath(), "oax-db-" + Guid.NewGuid().ToString("N"));
        internal readonly DatabaseHandler Db;

        public DatabaseJobTests()
        {
            Db = new DatabaseHandler("testdb", Root);
        }

        public void Dispose()
        {
            // Errors from Delete are caught and dropped, so cleanup never fails a test; tests that
            // closed the database themselves also reach this call.
            try { Db.Delete(); } catch { }
        }

        /// <summary>
        /// Inserts text records through the program's DynamicTableInserter (type detection).
        /// </summary>
        internal static TableHandler Insert(DatabaseHandler db, string name, string[] headers, params string[][] rows)
        {
            var table = db.CreateTable(name);
            // Empty cells as null, as the program's import does (wrapper emptyAsNull).
            var inserter = new global::Database.TableUtility.DynamicTableInserter(table, true, CultureInfo.InvariantCulture, 100, emptyAsNull: true);
            inserter.SetHeaders(headers.ToList());
            // InsertRecord takes object values, so each string row is cast element by element.
            foreach (var row in rows)
                inserter.InsertRecord(row.Cast<object>().ToList());
            inserter.FinishInserting();
            return table;
        }

        internal static List<object[]> Rows(TableHandler table)
        {
            var list = new List<object[]>();
            // Rows are read in order between StartReading and FinishReading; the finally runs
            // FinishReading even when a read throws.
            var con = table.GetColumnConnector();
            con.StartReading();
            try
            {
                for (int i = 0; i < con.Count(); i++)
                    list.Add(con.GetNextRow());
            }
            finally { con.FinishReading(); }
            return list;
        }

        /// <summary>
        /// Looks up the column's index by name for each row and returns that column's values in row
        /// order.
        /// </summary>
        internal static List<object> Col(TableHandler table, string name) =>
            Rows(table).Select(r => r[table.GetColumnNames().IndexOf(name)]).ToList();

        /// <summary>
        /// Four booking rows; the tests read Menge back as long and Betrag as decimal, with row C's
        /// empty amount stored as null.
        /// </summary>
        internal TableHandler Bookings() => Insert(Db, "Buchungen",
            ["Konto", "Betrag", "Menge", "Datum", "Storno", "Beleg", "PLZ"],
            ["A", "10.5", "3", "2024-01-31", "false", "6f9619ff-8b86-d011-b42d-00c04fc964ff", "01067"],
            ["B", "2.25", "7", "2024-02-29", "true", "7f9619ff-8b86-d011-b42d-00c04fc964ff", "10115"],
            ["A", "1", "12", "2023-12-01", "false", "8f9619ff-8b86-d011-b42d-00c04fc964ff", "20095"],
            ["C", "", "5", "2024-03-01", "true", "9f9619ff-8b86-d011-b42d-00c04fc964ff", "80331"]);

        [Fact]
        public void FilterBySchema_OrOfAndGroups()
        {
            var t = Bookings();
            // The first group is Konto A AND Menge > 5; BeginNewANDCondition starts a second
            // group, Storno true, OR'd with the first. Traced: A/3 fails both groups, B/7 and C/5
            // pass the second, A/12 passes the first, giving Menge 7, 12, 5 in row order.
            var schema = new FilterSchema()
                .AddCondition(new IsTextEqual("Konto", "A")).AddCondition(new IsLongGreater("Menge", 5))
                .BeginNewANDCondition().AddCondition(new IsTrue("Storno"));

            // The trailing names choose the result columns and their order.
            var result = new FilterBySchema(t, schema, "Konto", "Menge").ToTable("gefiltert");

            Assert.Equal(["Konto", "Menge"], result.GetColumnNames());
            Assert.Equal([7L, 12L, 5L], Col(result, "Menge"));
        }

        [Fact]
        public void GroupBySchema_SumAndCount()
        {
            var t = Bookings();
            var schema = new GroupSchema();
            schema.Aggregates.Add(new SumDecimal("Betrag"));
            schema.Aggregates.Add(new Count("Betrag"));

            // Groups come out in key order A, B, C. A sums 10.5 + 1 = 11.5 over 2 rows, and C's
            // null amount is expected to sum to 0 while still being counted once.
            var result = new GroupBySchema(t, ["Konto"], schema).ToTable("gruppiert");

            Assert.Equal(["Konto", "SUM_Betrag", "COUNT_Betrag"], result.GetColumnNames());
            var rows = Rows(result);
            Assert.Equal(["A", 11.5m, 2L], rows[0]);
            Assert.Equal(["B", 2.25m, 1L], rows[1]);
            Assert.Equal(["C", 0m, 1L], rows[2]);
        }

        [Fact]
        public void Sort_InMemoryAscendingAndDescending()
        {
            var t = Bookings();

            var asc = new AscendingSort(t, ["Datum"]).ToTable("auf");
            var desc = new DescendingSort(t, ["Menge"]).ToTable("ab");

            // Sorted by date, the one row from the earlier year (Menge 12) comes first, then the
            // rest in month order: 12, 3, 7, 5.
            Assert.Equal([12L, 3L, 7L, 5L], Col(asc, "Menge"));
            Assert.Equal([12L, 7L, 5L, 3L], Col(desc, "Menge"));
        }

        [Fact]
        public void MergeSort_OneChunkTextDescending()
        {
            var t = Insert(Db, "Namen", ["Name"], ["Meier"], ["Schulz"], ["Albers"], ["Müller"]);

            // false sorts descending.
            var result = new MergeSort(t, ["Name"], false).ToTable("sortiert");

            Assert.Equal(["Schulz", "Müller", "Meier", "Albers"], Col(result, "Name"));
        }

        [Fact]
        public void Joins_InnerAndLeft()
        {
            var t = Bookings();
            var accounts = Insert(Db, "Konten", ["Nr", "Bezeichnung"], ["A", "Kasse"], ["B", "Bank"], ["D", "Forderungen"]);

            var inner = new InnerJoin(t, accounts, ["Konto"], ["Nr"]).ToTable("inner");
            var left = new LeftJoin(t, accounts, ["Konto"], ["Nr"]).ToTable("left");

            // The inner join keeps A, B, A: C has no account and D no booking. Nine columns are
            // the seven booking columns plus both account columns, so the key Nr stays in the
            // result. The left join keeps C with DBNull.
            Assert.Equal(["Kasse", "Bank", "Kasse"], Col(inner, "Bezeichnung"));
            Assert.Equal(9, inner.ColumnCount);
            Assert.Equal(["Kasse", "Bank", "Kasse", DBNull.Value], Col(left, "Bezeichnung"));
            Assert.Equal(["A", "B", "A", "C"], Col(left, "Konto"));
        }

        [Fact]
        public void SaveAndLoad_KeepsTablesAndSettings()
        {
            var t = Bookings();
            var expected = Rows(t);
            // The slice length is changed before Save, so the reload can show that the setting was
            // stored.
            Db.StringSortSliceLength = 40;
            Db.Save();
            // The handler is closed before Load opens the same folder.
            Db.Close();

            var loaded = DatabaseHandler.Load(Root);
            try
            {
                Assert.Equal("testdb", loaded.Name);
                Assert.Equal(40, loaded.StringSortSliceLength);
                var lt = loaded.GetTable("Buchungen");
                Assert.Equal(t.GetColumnNames(), lt.GetColumnNames());
                Assert.Equal(expected, Rows(lt));
            }
            finally { loaded.Close(); }
        }

        [Fact]
        public void BackupAndRestore_Table()
        {
            var t = Bookings();
            // Without a column list the filter keeps all columns.
            var filtered = new FilterBySchema(t, new FilterSchema().AddCondition(new IsTextEqual("Konto", "A"))).ToTable("nurA");

            string file = Db.BackupTable("nurA");
            Db.DropTable("nurA");
            var restored = Db.RestoreTable(file);

            // BackupTable returns only the file name, and RestoreTable takes that name as it is.
            Assert.Equal("nurA.oabk", file);
            Assert.Equal("nurA", restored.Name);
            Assert.Equal(filtered.GetColumnNames(), restored.GetColumnNames());
            // The restored rows equal the source's A rows, in their order.
            Assert.Equal(Rows(t).Where(r => (string)r[0] == "A"), Rows(restored));
        }
    }
}
