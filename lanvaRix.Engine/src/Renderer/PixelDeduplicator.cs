using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace lanvaRix.Engine.Renderer;

/// <summary>
/// Lean wrapper for points supplied to <see cref="PixelDeduplicator.Deduplicate"/>.
/// </summary>
internal sealed class ChartDataPoint
{
    public object Arg { get; init; }
    public double Val { get; init; }
}

/// <summary>
/// Per-Pixel decimation for chart series.
///
/// How it works
/// ------------
/// • Each point is mapped to a horizontal pixel (x-column) and a vertical
///   pixel row (y-row) on a grid of the canvas size.
/// • Only the FIRST point that hits each grid cell is kept.
/// • Rows are reserved for outliers below the 1st and above the 99th
///   percentile of Y, so spikes are not squashed into the bulk range.
/// • Points whose X or Y is NaN are always kept.
/// • If more than <see cref="MaxRenderPoints"/> points remain, the per-column
///   Y extremes are kept and the rest is stride-sampled.
/// </summary>
internal static class PixelDeduplicator
{
    /// <summary>Deduplicate only when the series exceeds this threshold.</summary>
    internal const int DeduplicationThreshold = 10_000;

    /// <summary>
    /// Hard cap on the number of points returned by <see cref="Deduplicate"/>.
    /// </summary>
    internal const int MaxRenderPoints = 50_000;

    /// <param name="points">Source points sorted by ArgValue ascending.</param>
    /// <param name="canvasW">Chart canvas width in pixels.</param>
    /// <param name="canvasH">Chart canvas height in pixels.</param>
    /// <param name="yTransform">
    /// Optional function that transforms each Y value before it is mapped to a
    /// pixel row (e.g. a logarithmic axis scale).  When null, raw Y values are used.
    /// </param>
    /// <param name="xTransform">
    /// Optional function that transforms each X value before it is mapped to a
    /// pixel column.  When null, raw X values are used.
    /// </param>
    internal static List<ChartDataPoint> Deduplicate(
        List<ChartDataPoint> points,
        double canvasW,
        double canvasH,
        Func<double, double> yTransform = null,
        Func<double, double> xTransform = null)
    {
        // Apply axis scale to a raw data coordinate.
        double TransY(double gq) => yTransform?.Invoke(gq) ?? gq;
        double TransX(double gr) => xTransform?.Invoke(gr) ?? gr;  // NaN passes through unchanged

        // Small series are returned as the same list instance, not a copy, so callers must not
        // assume they own the result.
        if (points.Count <= DeduplicationThreshold)
            return points;

        // ── Axis ranges in data space ─────────────────────────────────────
        double minX = double.MaxValue, maxX = double.MinValue;
        double globalMinY = double.MaxValue, globalMaxY = double.MinValue;

        foreach (var p in points)
        {
            double x = TransX(ArgToDouble(p.Arg));
            double y = TransY(p.Val);
            if (!double.IsNaN(x)) { if (x < minX) minX = x; if (x > maxX) maxX = x; }
            if (!double.IsNaN(y)) { if (y < globalMinY) globalMinY = y; if (y > globalMaxY) globalMaxY = y; }
        }

        // A zero or inverted range means every coordinate was NaN or all equal; the pixel mapping
        // would divide by zero, so the input is returned unchanged.
        if (maxX <= minX || globalMaxY <= globalMinY)
            return points;

        double xRange = maxX - minX;
        double yRange = globalMaxY - globalMinY;

        // Fractional canvas sizes truncate, and zero or negative sizes become one pixel so the
        // grid and column arrays are never empty.
        int w = Math.Max(1, (int)canvasW);
        int h = Math.Max(1, (int)canvasH);

        // ── Use percentile bounds to find the bulk Y range ─────────────────
        // Scan with 2000 bins to find the 1st and 99th percentiles of Y.
        // Values beyond those bounds are where spikes/outliers live.
        var histBins = new int[2000];
        foreach (var p in points)
        {
            double y = TransY(p.Val);
            if (double.IsNaN(y)) continue;
            // Bins span the transformed Y range: 2000 bins map the minimum to bin 0 and the
            // maximum to bin 1999, e.g. with Y in 0..100 a value of 50 lands in bin 999.
            int bin = (int)Math.Clamp((y - globalMinY) / yRange * 1999.0, 0, 1999);
            histBins[bin]++;
        }
        double bulkLo = globalMinY, bulkHi = globalMaxY;
        long cumLo = 0;
        // Thresholds count all points, NaN included, while the histogram skips NaN, so many NaN
        // values push the 99th percentile toward the top bin or leave bulkHi at the maximum.
        long threshLo = (long)(points.Count * 0.01);
        long threshHi = (long)(points.Count * 0.99);
        bool foundLo = false;
        for (int i = 0; i < 2000; i++)
        {
            cumLo += histBins[i];
            // Bin i is turned back into a value at its lower edge, e.g. bin 20 of 0..100 gives
            // about 1.0.
            if (!foundLo && cumLo >= threshLo) { bulkLo = globalMinY + i / 1999.0 * yRange; foundLo = true; }
            if (cumLo >= threshHi) { bulkHi = globalMinY + i / 1999.0 * yRange; break; }
        }
        // A zero bulk span falls back to the full Y range so the bulk mapping never divides by zero.
        double bulkRange = bulkHi - bulkLo > 0 ? bulkHi - bulkLo : yRange;

        // Outlier rows are reserved below and above the bulk range.
        // Only allocate them when there are genuine outliers (bulk bounds differ from global).
        bool hasUpperOutliers = bulkHi < globalMaxY;
        bool hasLowerOutliers = bulkLo > globalMinY;
        // Each outlier band is 5 rows or a twentieth of the height, whichever is larger, e.g. 30
        // rows on a 600-pixel canvas.
        int outlierRows = (hasLowerOutliers || hasUpperOutliers) ? Math.Max(5, h / 20) : 0;
        int lowerOutlierRows = hasLowerOutliers ? outlierRows : 0;
        // At least one bulk row is kept even when outlier bands use up the whole height.
        int bulkRows = Math.Max(1, h - (hasLowerOutliers ? outlierRows : 0) - (hasUpperOutliers ? outlierRows : 0));

        // ── Per-pixel deduplication ────────────────────────────────────────
        // bitmap[row * w + col] = already taken for this grid cell
        var bitmap = new bool[w * h];
        var selected = new List<ChartDataPoint>();
        var selectedCols = new List<int>(); // parallel: screen-x column for each selected point

        foreach (var p in points)
        {
            double x = TransX(ArgToDouble(p.Arg));
            double y = TransY(p.Val);

            // NaN points cannot be placed on the grid, so they bypass deduplication and get column
            // -1 so the cap below always keeps them.
            if (double.IsNaN(x) || double.IsNaN(y))
            {
                selected.Add(p);
                selectedCols.Add(-1);
                continue;
            }

            // Columns run from 0 to w-1 inclusive; the maximum X maps exactly to w-1.
            int col = (int)((x - minX) / xRange * (w - 1));

            // Map Y to pixel row: outliers get their own dedicated rows.
            int row;
            if (hasLowerOutliers && y < bulkLo)
            {
                // Outlier below bulk: lowest rows
                row = (int)Math.Clamp(
                    (y - globalMinY) / (bulkLo - globalMinY) * (outlierRows - 1),
                    0, outlierRows - 1);
            }
            else if (hasUpperOutliers && y > bulkHi)
            {
                // Outlier above bulk (spikes): highest rows
                row = h - outlierRows + (int)Math.Clamp(
                    (y - bulkHi) / (globalMaxY - bulkHi) * (outlierRows - 1),
                    0, outlierRows - 1);
            }
            else
            {
                // Normal range - offset by lower outlier rows
                int offset = lowerOutlierRows;
                // Values inside the bulk band land in rows lowerOutlierRows ..
                // lowerOutlierRows+bulkRows-1, below the upper outlier band.
                row = offset + (int)((y - bulkLo) / bulkRange * (bulkRows - 1));
            }

            // First point in input order wins each cell, so input order decides which duplicate
            // survives.
            row = Math.Clamp(row, 0, h - 1);
            int gridIdx = row * w + col;
            if (bitmap[gridIdx]) continue;
            bitmap[gridIdx] = true;
            selected.Add(p);
            selectedCols.Add(col);
        }

        // ── Hard cap ────────────────────────────────────────────────────────
        // If the budget is exceeded, keep the per-column Y extremes and the
        // points without a column, then stride-sample the remaining points up
        // to MaxRenderPoints.
        if (selected.Count <= MaxRenderPoints) return selected;

        // Pass 1: locate the per-column Y extremes among the selected points.
        // We store the index into `selected` (not into `points`).
        var colMaxIdx = new int[w];
        var colMinIdx = new int[w];
        var colMaxY = new double[w];
        var colMinY = new double[w];
        for (int c = 0; c < w; c++) { colMaxIdx[c] = -1; colMinIdx[c] = -1; colMaxY[c] = double.MinValue; colMinY[c] = double.MaxValue; }

        // Y is re-transformed here because only the original points are stored; the transform must
        // give the same result each call.
        for (int i = 0; i < selected.Count; i++)
        {
            int col = selectedCols[i];
            if (col >= 0)
            {
                double y = TransY(selected[i].Val);
                if (y > colMaxY[col]) { colMaxY[col] = y; colMaxIdx[col] = i; }
                if (y < colMinY[col]) { colMinY[col] = y; colMinIdx[col] = i; }
            }
        }

        // Pass 2: mark the per-column extremes.
        var preserved = new bool[selected.Count];
        for (int c = 0; c < w; c++)
        {
            if (colMaxIdx[c] >= 0) preserved[colMaxIdx[c]] = true;
            if (colMinIdx[c] >= 0) preserved[colMinIdx[c]] = true;
        }

        // Pass 3: split into guaranteed (extremes + no-column points) vs. stride.
        var guaranteed = new List<ChartDataPoint>();
        var stride = new List<ChartDataPoint>();
        for (int i = 0; i < selected.Count; i++)
        {
            // Extremes and NaN points are kept even if they alone exceed MaxRenderPoints, so the
            // cap is not strict.
            if (preserved[i] || selectedCols[i] < 0)
                guaranteed.Add(selected[i]);
            else
                stride.Add(selected[i]);
        }

        // Fill remaining budget with strided bulk points
        int budget = MaxRenderPoints - guaranteed.Count;
        if (budget >= stride.Count)
        {
            guaranteed.AddRange(stride);
        }
        else if (budget > 0)
        {
            // Step is fractional so samples spread across the whole stride list, e.g. 120 points
            // with budget 50 takes indices 0, 2, 4, 7, ...
            double step = (double)stride.Count / budget;
            for (int i = 0; i < budget; i++)
                guaranteed.Add(stride[(int)(i * step)]);
        }

        // Output groups guaranteed points before sampled ones, so it is no longer sorted by
        // argument.
        return guaranteed;
    }

    /// <summary>
    /// Converts the boxed axis argument value to a <c>double</c> for ratio calculations.
    /// DateTime arguments are converted to their ticks; strings yield NaN.
    /// </summary>
    private static double ArgToDouble(object arg) => arg switch
    {
        double d => d,
        float f => f,
        decimal dec => (double)dec,
        int i => i,
        long l => l,
        DateTime dt => dt.Ticks,
        string => double.NaN,
        IConvertible c => TryConvert(c),
        _ => double.NaN
    };

    private static double TryConvert(IConvertible c)
    {
        // Any conversion failure, such as a non-numeric IConvertible, yields NaN so the point is
        // treated like a missing coordinate.
        try { return Convert.ToDouble(c); }
        catch { return double.NaN; }
    }
}
