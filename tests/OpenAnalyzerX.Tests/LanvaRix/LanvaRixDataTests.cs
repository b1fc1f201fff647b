using lanvaRix.Data;
using Xunit;

namespace OpenAnalyzerX.Tests.LanvaRix;

public class LanvaRixDataTests
{
    [Fact]
    public void Container_HoldsTypedSeries()
    {
        var data = new ChartDataContainer();
        var months = new DataSeries<string>("Monat", new[] { "Jan", "Feb", "Mär" });
        var sales = new DataSeries<decimal>("Umsatz");
        sales.Add(10.5m);
        sales.Add((object)DBNull.Value);
        data.AddSeries(months);
        data.AddSeries(sales);

        Assert.Equal(3, data.RowCount);
        Assert.Equal(new[] { "Monat", "Umsatz" }, data.SeriesNames);
        Assert.Equal(SeriesDataType.Decimal, data.GetSeries("Umsatz").DataType);
        Assert.Equal(new[] { 10.5m, 0m }, data.GetSeries<decimal>("Umsatz").Values);
        Assert.Equal("Feb", data.GetSeries("Monat").GetValueString(1));
        Assert.Equal("", data.GetSeries("Monat").GetValueString(3));
        Assert.Equal(new object[] { "Jan", "Feb", "Mär" }, data.GetSeries("Monat").ValuesAsObjects);
        Assert.True(data.TryGetSeries("Monat", out var found) && found == months);
        Assert.True(data.RemoveSeries("Monat"));
        Assert.False(data.ContainsSeries("Monat"));
        Assert.Equal(2, data.RowCount);
    }

    [Fact]
    public void Container_RejectsDuplicatesWrongTypesAndMissingSeries()
    {
        var data = new ChartDataContainer();
        data.AddSeries(new DataSeries<long>("A"));
        Assert.Throws<ArgumentException>(() => data.AddSeries(new DataSeries<int>("A")));
        data.AddSeries(new DataSeries<int>("a"));
        Assert.Throws<InvalidCastException>(() => data.GetSeries<int>("A"));
        Assert.Throws<KeyNotFoundException>(() => data.GetSeries<long>("B"));
        // No conversion: a boxed int does not go into a long series.
        Assert.Throws<ArgumentException>(() => data.GetSeries("A").Add((object)5));
        Assert.Throws<NotSupportedException>(() => new DataSeries<int?>("N"));
    }
}
