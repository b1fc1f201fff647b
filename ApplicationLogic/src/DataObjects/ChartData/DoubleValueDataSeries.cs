/*
 * Abstract base for chart series whose points carry two numeric values. Subclasses implement
 * GetSeriesPoints, and the XmlInclude lets XML serialization of this type handle the column-backed
 * subclass.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using ApplicationLogic.DataObjects.ChartData.DataPoints;
using System.Threading;

namespace ApplicationLogic.DataObjects.ChartData
{
    [Serializable()]
    [XmlInclude(typeof(DoubleValueColumnDataSeries))]
    public abstract class DoubleValueDataSeries : BaseDataSeries
    {
        protected DoubleValueDataSeries() { }

        public DoubleValueDataSeries(string name) : base(name) { }

        public abstract IEnumerable<DoubleValueDataPoint> GetSeriesPoints(Project project, PropertyReference reference, int amount, DataPointGroupHandler grouper = null, CancellationToken ct = default);

    }
}
