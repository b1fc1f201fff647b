/*
 * Holds chart points supplied in code rather than read from a table. AddDataPoint appends to an
 * in-memory list, and GetSeriesPoints ignores its project, reference, grouper and token arguments;
 * it sorts that list and returns at most amount points from its start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ApplicationLogic.DataObjects.ChartData.DataPoints;

namespace ApplicationLogic.DataObjects.ChartData
{
    public class CustomSingleValueDataSeries : SingleValueDataSeries
    {
        protected List<SingleValueDataPoint> Series { get; set; }

        public CustomSingleValueDataSeries() : base()
        {
            Series = new List<SingleValueDataPoint>();
        }

        public override IEnumerable<SingleValueDataPoint> GetSeriesPoints(Project project, PropertyReference reference, int amount, DataPointGroupHandler grouper = null, CancellationToken ct = default)
        {
            // The sort reorders the stored list itself, so later calls and later additions start
            // from this order.
            Series.Sort();
            int amnt = Math.Min(amount, Series.Count);
            return Series.Take(amnt);
        }

        public void AddDataPoint(double value, List<object> groupValues)
        {
            Series.Add(new SingleValueDataPoint(value, groupValues));
        }
    }
}
