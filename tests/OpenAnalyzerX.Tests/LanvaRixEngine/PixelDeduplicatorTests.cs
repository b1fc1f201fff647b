/*
 * Checks PixelDeduplicator, which thins chart points for a canvas of given width and height: a
 * large noisy series is cut to a bounded count but keeps its spike, and a small series comes back
 * as the very same list.
 */
using lanvaRix.Engine.Renderer;
using Xunit;

namespace OpenAnalyzerX.Tests.LanvaRixEngine;

public class PixelDeduplicatorTests
{
    [Fact]
    public void ThinsLargeSeries_KeepsSpike()
    {
        var random = new Random(7);
        var points = new List<ChartDataPoint>();
        for (int i = 0; i < 200_000; i++)
            points.Add(new ChartDataPoint { Arg = i, Val = 100 + random.NextDouble() * 10 });
        // One spike far above the 100 to 110 noise, in the middle of the series; it must be among
        // the kept points.
        points[123_456] = new ChartDataPoint { Arg = 123_456, Val = 10_000 };

        var shown = PixelDeduplicator.Deduplicate(points, 1280, 800);

        // The upper bound is MaxRenderPoints plus twice the 1280 canvas width.
        Assert.InRange(shown.Count, 1, PixelDeduplicator.MaxRenderPoints + 2 * 1280);
        Assert.Equal(10_000, shown.Max(p => p.Val));
    }

    [Fact]
    public void OutlierOnACanvasLowerThanItsOutlierBands()
    {
        var points = Enumerable.Range(0, 20_000).Select(i => new ChartDataPoint { Arg = i, Val = i % 100 }).ToList();
        points[500] = new ChartDataPoint { Arg = 500, Val = 10_000 };

        // The canvas is only 3 pixels high; the outlier at index 500 must still survive.
        Assert.Contains(PixelDeduplicator.Deduplicate(points, 1280, 3), p => p.Val == 10_000);
    }

    [Fact]
    public void SmallSeries_Unchanged()
    {
        var points = Enumerable.Range(0, 500).Select(i => new ChartDataPoint { Arg = i, Val = i % 3 }).ToList();

        // Assert.Same demands the same instance, not an equal copy.
        Assert.Same(points, PixelDeduplicator.Deduplicate(points, 100, 50));
    }
}
