/*
 * Tests the account tree and the calculation plan built on it, writing each plan file into a
 * temporary directory that Dispose deletes. A chart of accounts is loaded under a Node root named
 * "*", where each account number becomes a path of its digits, so 4000 is ".*.4.0.0.0". Bookings
 * are imported per year with optional flags and reference objects, and aggregations are then read
 * at any level. Calculation plans put accounts in square brackets and other positions in braces.
 * The tests check plan values under both BilanzSumMode settings, division by empty values, missing
 * accounts, the expression evaluator and the account-to-position mapping table.
 */
using System.Data;
using AccountingTree3;
using Xunit;

namespace OpenAnalyzerX.Tests.AccountingTree;

using Accounting = AccountingTree3.Accounting;

public class AccountingTreeTests : IDisposable
{
    /// <summary>
    /// Each test gets its own class instance and so its own fresh directory, which keeps the
    /// plan.csv files of different tests apart.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("acctree_").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Writes the text to a file in the test directory and returns the full path that the loaders
    /// expect.
    /// </summary>
    private string Write(string name, string text)
    {
        var file = Path.Combine(_dir, name);
        File.WriteAllText(file, text);
        return file;
    }

    // Chart of accounts: account number;short name;long name
    private Node LoadChartOfAccounts()
    {
        var root = new Node("*", "Kontenplan", "", null);
        Accounting.LoadAggregationPlan(root, Write("kontenplan.csv",
            "' Kontenplan\n" +
            "4000;Umsatz;Umsatzerlöse\n" +
            "4010;Umsatz EU;Umsatzerlöse EU\n" +
            "1200;Bank;Bankkonto\n" +
            "1300;Kasse;Kasse\n" +
            "1800;Sonstige;Sonstige Forderungen\n"));
        return root;
    }

    /// <summary>
    /// For 2024 this books 100 and -30 on 4000 (sum 70), 50 on 4010, and 20 plain on 1200. It also
    /// books 500 flagged VORTRAG and 50 flagged ABSCHLUSS on 1200. Only the first booking carries a
    /// reference object.
    /// </summary>
    private static void Book(Node root)
    {
        root.ImportValue(".*.4.0.0.0", "2024", 100m, null, "Beleg 1");
        root.ImportValue(".*.4.0.0.0", "2024", -30m, null, null);
        root.ImportValue(".*.4.0.1.0", "2024", 50m, null, null);
        root.ImportValue(".*.1.2.0.0", "2024", 20m, null, null);
        root.ImportValue(".*.1.2.0.0", "2024", 500m, ["VORTRAG"], null);
        root.ImportValue(".*.1.2.0.0", "2024", 50m, ["ABSCHLUSS"], null);
    }

    [Fact]
    public void ChartOfAccounts_LoadedAndBooked()
    {
        var root = LoadChartOfAccounts();
        Book(root);

        var umsatz = Assert.Single(root.FindNodes(".*.4.0.0.0"));
        Assert.Equal("Umsatz", umsatz.Name);
        Assert.Equal("Umsatzerlöse", umsatz.Description);
        // Sum is read as double and Min as decimal: 100 + -30 gives 70 over 2 bookings, with -30
        // as the minimum.
        Assert.Equal(70d, umsatz.GetAggregation("2024").Sum);
        Assert.Equal(2, umsatz.GetAggregation("2024").Count);
        Assert.Equal(-30m, umsatz.GetAggregation("2024").Min);
        Assert.Equal(new object[] { "Beleg 1" }, umsatz.ReferenceObjects);

        // every level above the account holds the running total of its subtree
        Assert.Equal(120d, Assert.Single(root.FindNodes(".*.4")).GetAggregation("2024").Sum);
        // The root total is 140 = 70 (4000) + 50 (4010) + 20 (plain 1200). The 550 flagged on 1200
        // is not part of it.
        Assert.Equal(140d, root.GetAggregation("2024").Sum);

        // VORTRAG/ABSCHLUSS bookings stay out of the plain sum and are kept per flag
        var bank = Assert.Single(root.FindNodes(".*.1.2.0.0")).GetAggregation("2024");
        Assert.Equal(20d, bank.Sum);
        Assert.Equal(500d, bank.FlagValues["VORTRAG"].getSaldo(AccountValues.TYPES.TOTAL));
        Assert.Equal(50d, bank.FlagValues["ABSCHLUSS"].getSaldo(AccountValues.TYPES.TOTAL));
        Assert.Equal(1, bank.FlagCounts["VORTRAG"]);
    }

    [Fact]
    public void ImportValue_UnknownAccount_CreatesMarkedBranch()
    {
        var root = LoadChartOfAccounts();

        // Neither 8 nor 8.1 is in the chart, so the import creates the branch, names the new node
        // "?" and marks it as created on import.
        root.ImportValue(".*.8.1", "2024", 5m, null, null);

        var created = Assert.Single(root.FindNodes(".*.8.1"));
        Assert.True(created.CreatedOnImport);
        Assert.Equal("?", created.Name);
        Assert.Equal(5d, created.GetAggregation("2024").Sum);

        // ".*.8.1" is no branch of ".*.8.12"
        root.ImportValue(".*.8.12", "2024", 7m, null, null);
        // The new ".*.8.12" gets its own node with 7, and the earlier ".*.8.1" keeps its 5.
        Assert.Equal(7d, Assert.Single(root.FindNodes(".*.8.12")).GetAggregation("2024").Sum);
        Assert.Equal(5d, created.GetAggregation("2024").Sum);
    }

    // Calculation plan: position;short;long;definition. Accounts in [], positions in {}.
    private Item LoadCalculationPlan(Node root, BilanzSumMode mode)
    {
        // With a root named "*", positions are found as ".*.<position>", which the Value helper
        // relies on.
        var plan = new Item("*", "GuV", "", "", null);
        // Traced against Book, Umsatz comes to 120 (70 on 4000 plus 50 on 4010), BankVortrag to
        // the 500 flagged VORTRAG, and BankPlus to 20. Kasse has no bookings, so Quote divides by
        // an empty position.
        Accounting.LoadCalculationPlan(plan, root, Write("plan.csv",
            "' Kalkulationsschema\n" +
            "Umsatz;Umsatz;Umsatzerlöse;[40#0]\n" +
            "Bank;Bank;Bank Bestand;[1200]\n" +
            "BankVortrag;BV;Bank Vortrag;[1200.VORTRAG]\n" +
            "BankPlus;BP;Bank positiv;[1200.+N]\n" +
            "Kasse;Kasse;Kasse;[!1300]\n" +
            "Quote;Quote;Umsatz je Kasse;{Umsatz}/{Kasse}\n" +
            "Ergebnis;Erg;Ergebnis;{Umsatz} * 2 + {Bank}\n"),
            ["1"], mode);
        return plan;
    }

    private static decimal Value(Item plan, string position) =>
        plan.FindItem(".*." + position).GetCalculation("2024").Value;

    /// <summary>
    /// Bank is 570 = 20 + 500 + 50 when both flags count, and 520 = 20 + 500 under NurVortrag.
    /// Ergebnis is then 120 * 2 + bank.
    /// </summary>
    [Theory]
    [InlineData(BilanzSumMode.VortragUndAbschluss, 570)]
    [InlineData(BilanzSumMode.NurVortrag, 520)]
    public void CalculationPlan_Evaluated(BilanzSumMode mode, int bank)
    {
        var root = LoadChartOfAccounts();
        Book(root);

        var plan = LoadCalculationPlan(root, mode);

        Assert.Equal(120m, Value(plan, "Umsatz"));
        Assert.Equal(bank, Value(plan, "Bank"));
        Assert.Equal(500m, Value(plan, "BankVortrag"));
        Assert.Equal(20m, Value(plan, "BankPlus"));
        Assert.Equal(240m + bank, Value(plan, "Ergebnis"));
        // a division by an empty position gives 0 instead of failing
        Assert.Equal(0m, Value(plan, "Quote"));
    }

    [Fact]
    public void CalculationPlan_DivisionByZeroAccountOrAfterASpaceGivesZero()
    {
        var root = LoadChartOfAccounts();
        Book(root);
        var plan = new Item("*", "GuV", "", "", null);

        // No mode is passed here. JeBank coming to 7 with 1200 counted as 570 shows that the
        // default counts both VORTRAG and ABSCHLUSS.
        Accounting.LoadCalculationPlan(plan, root, Write("plan.csv",
            "Umsatz;Umsatz;Umsatzerlöse;[40#0]\n" +
            "Kasse;Kasse;Kasse;[!1300]\n" +
            "JeKonto;JK;Umsatz je Konto 1800;[4000]/[1800]\n" +
            "JeKasse;JP;Umsatz je Kasse;{Umsatz} / {Kasse}\n" +
            "JeBank;JB;Umsatz je Bank;[4000] * 57 / [1200]\n"), ["1"]);

        // Dividing by the unbooked account 1800 gives 0, as dividing by an empty position does.
        Assert.Equal(0m, Value(plan, "JeKonto"));
        // The spaces around the slash here, unlike in Quote's "{Umsatz}/{Kasse}", still give 0.
        Assert.Equal(0m, Value(plan, "JeKasse"));
        Assert.Equal(7m, Value(plan, "JeBank"));            // 70 * 57 / 570
    }

    [Fact]
    public void CalculationPlan_UnderANamedRoot()
    {
        var root = LoadChartOfAccounts();
        Book(root);
        // A named root changes the lookup path to ".GuV.<position>" instead of ".*.<position>".
        var plan = new Item("GuV", "GuV", "", "", null);

        Accounting.LoadCalculationPlan(plan, root, Write("plan.csv",
            "Umsatz;Umsatz;Umsatzerlöse;[40#0]\n" +
            "Ergebnis;Erg;Ergebnis;{Umsatz} * 2\n"), ["1"]);

        Assert.Equal(240m, plan.FindItem(".GuV.Ergebnis").GetCalculation("2024").Value);
    }

    [Fact]
    public void CalculationPlan_MissingAccountIsReported()
    {
        var root = LoadChartOfAccounts();
        var plan = new Item("*", "GuV", "", "", null);

        // Assert.Throws needs exactly Exception, not a subclass, and the message quotes the
        // reference as written in the plan.
        var ex = Assert.Throws<Exception>(() => Accounting.LoadCalculationPlan(plan, root,
            Write("plan.csv", "Miete;Miete;Miete;[6000]\n"), ["1"]));
        Assert.Contains("Konto '[6000]'", ex.Message);
    }

    [Fact]
    public void Evaluator_CompilesExpressionsWithReferences()
    {
        // Expressions are keyed by their braced name, and "{@}" is on the left of each one. All of
        // them are added first and compiled once by CompileClass, and only then invoked by key.
        var evaluator = new ComplexExpressionEvaluator(new Node("*", "", "", null), "2024");
        evaluator.AddExpression("{A}", "{@} = 12.5");
        evaluator.AddExpression("{B}", "{@} = {A} * 4 /({A} - 12.5)");
        evaluator.AddExpression("{C}", "{@} = If({A} > 10, {A} + 1, 0)");
        evaluator.AddExpression("{E}", "{@} = If({A} >= 10, 1, 2)");
        evaluator.CompileClass();

        Assert.Equal(12.5, Convert.ToDouble(evaluator.Invoke("{A}")));
        // {A} - 12.5 is 0, so B divides by zero and evaluates to 0 instead of throwing.
        Assert.Equal(0d, Convert.ToDouble(evaluator.Invoke("{B}")));
        // 12.5 > 10 holds, so If takes the first branch: 12.5 + 1 = 13.5.
        Assert.Equal(13.5, Convert.ToDouble(evaluator.Invoke("{C}")));
        Assert.Equal(1d, Convert.ToDouble(evaluator.Invoke("{E}")));
        // A second statement after a colon is refused when it is added, even after the class has
        // been compiled.
        Assert.Throws<Exception>(() => evaluator.AddExpression("{D}", "{@} = 1 : return 2"));
    }

    [Fact]
    public void AccountToPositionTable()
    {
        var root = LoadChartOfAccounts();
        Book(root);
        var plan = LoadCalculationPlan(root, BilanzSumMode.VortragUndAbschluss);

        // One row per tree node, keyed by Konto, with the root as "". Positionen lists every
        // position that uses the account, including those that use it only through another
        // position: 4000 appears in Umsatz directly, and in Quote and Ergebnis through {Umsatz}.
        DataTable table = Accounting.GetAggregationMappings(root, plan);
        DataRow Row(string konto) => table.Rows.Cast<DataRow>().Single(r => (string)r["Konto"] == konto);

        Assert.Equal("{Umsatz} {Quote} {Ergebnis}", Row("4000")["Positionen"]);
        // For 4000, Gruppe2 holds its first two digits "40" and Laenge its digit count "4", both
        // as strings.
        Assert.Equal("40", Row("4000")["Gruppe2"]);
        Assert.Equal("4", Row("4000")["Laenge"]);
        Assert.Equal(DBNull.Value, Row("4")["Positionen"]);
        // open paths: direct children with an account below them that no position takes (1800)
        Assert.Equal("0", Row("4")["Offene_Pfade"]);
        // Under "1", node 1.8 leads to 1800, which no position takes, so one path is open. Through
        // "1" the root also counts one, while "4" counts none.
        Assert.Equal("1", Row("1")["Offene_Pfade"]);
        Assert.Equal("1", Row("")["Offene_Pfade"]);
        Assert.Equal(DBNull.Value, Row("1800")["Positionen"]);
    }
}
