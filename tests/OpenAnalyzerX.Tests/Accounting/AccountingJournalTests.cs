/*
 * Checks the state-specific account classification and the booking record that feeds a data table.
 * The theory builds each state's position mapping by reflection and compares what Kontentyp
 * returns for an account string, with "?" as the fallback. The second test passes account values
 * that are not strings. The third fills a Record, sets its f11_Kontentyp from the record's own
 * state mapping and reads the values back from the resulting table row.
 */
using System.Data;
using AccountingJournal2.Doppik.hfpBuchungsformat;
using AccountingJournal2.Doppik.Zuordnungen;
using Xunit;
using Record = AccountingJournal2.Doppik.hfpBuchungsformat.Record;

namespace OpenAnalyzerX.Tests.Accounting;

public class AccountingJournalTests
{
    [Theory]
    [InlineData("Bayern", "0815", "Aktiva")]
    [InlineData("Bayern", "3100", "Passiva")]
    [InlineData("Bayern", "8000", "?")]
    [InlineData("Hessen", "2000", "Aktiva")]
    [InlineData("Hessen", "8200", "Einzahlung")]
    [InlineData("Hessen", "8500", "?")]
    [InlineData("BadenWürttemberg", "5310", "Ertrag")]
    [InlineData("BadenWürttemberg", "5320", "Aufwand")]
    [InlineData("MecklenburgVorpommern", "2110", "Aktiva")]
    [InlineData("MecklenburgVorpommern", "2010", "Passiva")]
    public void Kontentyp_ClassifiesByStatePrefixes(string state, string konto, string expected)
    {
        // The state name is appended to the namespace of Bayern's assembly, so a misspelt
        // InlineData state makes GetType return null and CreateInstance throw before any assertion
        // runs.
        var zuordnung = (BundeslandPositionZuordnung)Activator.CreateInstance(
            typeof(Bayern).Assembly.GetType("AccountingJournal2.Doppik.Zuordnungen." + state));
        Assert.Equal(expected, zuordnung.Kontentyp(konto, "?"));
    }

    [Fact]
    public void Kontentyp_NonStringAccountGetsDefault()
    {
        var bayern = new Bayern();
        // An int account number, null and DBNull all get the default, so account numbers must be
        // passed as strings to be classified.
        Assert.Equal("?", bayern.Kontentyp(4010, "?"));
        Assert.Equal("?", bayern.Kontentyp(null, "?"));
        Assert.Equal("?", bayern.Kontentyp(DBNull.Value, "?"));
    }

    [Fact]
    public void Record_FillsBookingTable()
    {
        DataTable table = Record.GetTableSchema();
        var rec = new Record(new Hessen())
        {
            f01_Haushaltsjahr = "2024", f03_Konto = "5100", f04_Wert = 12.5m, f06_SH = "S",
            f13_Buchungsdatum = new DateTime(2024, 3, 1), f16_Storno = false,
        };
        // The type comes from the record's own AktuellesBundesland, here Hessen, so "5100" is
        // classified as "Ertrag" before the row is built.
        rec.f11_Kontentyp = rec.AktuellesBundesland.Kontentyp(rec.f03_Konto, "");
        table.Rows.Add(rec.ToArray());

        DataRow row = table.Rows[0];
        // GetTableSchema gives 23 columns. ToArray must yield one value per column, in the same
        // order, for Rows.Add to fill them.
        Assert.Equal(23, table.Columns.Count);
        Assert.Equal("Ertrag", row["Kontentyp"]);
        Assert.Equal(12.5m, row["Wert"]);
        Assert.Equal(new DateTime(2024, 3, 1), row["Buchungsdatum"]);
        // Fälligkeit was never set, and it reaches the row as DBNull, not as a default DateTime.
        Assert.Equal(DBNull.Value, row["Fälligkeit"]);
    }
}
