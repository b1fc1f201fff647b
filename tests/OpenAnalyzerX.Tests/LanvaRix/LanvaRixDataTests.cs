/*
 * Checks the rules that ChartDataContainer and DataSeries enforce: series names are unique with
 * case taken into account, typed access needs the stored element type, unknown names throw, boxed
 * values are not converted, and nullable element types are refused.
 */
using lanvaRix.Data;
using Xunit;

namespace OpenAnalyzerX.Tests.LanvaRix;

public class LanvaRixDataTests
{
    [Fact]
    public void Container_RejectsDuplicatesWrongTypesAndMissingSeries()
    {
        var data = new ChartDataContainer();
        data.AddSeries(new DataSeries<long>("A"));
        Assert.Throws<ArgumentException>(() => data.AddSeries(new DataSeries<int>("A")));
        // "a" differs from "A" in case and is accepted.
        data.AddSeries(new DataSeries<int>("a"));
        Assert.Throws<InvalidCastException>(() => data.GetSeries<int>("A"));
        Assert.Throws<KeyNotFoundException>(() => data.GetSeries<long>("B"));
        // No conversion: a boxed int does not go into a long series.
        Assert.Throws<ArgumentException>(() => data.GetSeries("A").Add((object)5));
        Assert.Throws<NotSupportedException>(() => new DataSeries<int?>("N"));
    }
}
