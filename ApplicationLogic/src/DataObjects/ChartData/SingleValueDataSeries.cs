/*
 * Abstract base for chart series of single-value points; subclasses listed in XmlInclude produce
 * SingleValueDataPoint sequences for a property reference, with optional grouping and
 * cancellation.
 */
using System.Threading;
using System.Xml.Serialization;
using ApplicationLogic.DataObjects.ChartData.DataPoints;

namespace ApplicationLogic.DataObjects.ChartData
{
    /// <summary>
    /// Series of points with one value each.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(SingleValueColumnDataSeries))]
    [XmlInclude(typeof(CustomSingleValueDataSeries))]
    public abstract class SingleValueDataSeries : BaseDataSeries
    {
        /// <summary>
        /// Gives derived series a parameterless base to chain to, which XmlSerializer needs to
        /// create them.
        /// </summary>
        protected SingleValueDataSeries() { }

        public SingleValueDataSeries(string name) : base(name) { }

        /// <summary>
        /// grouper and ct default to null and an empty token, so callers can skip grouping and
        /// cancellation.
        /// </summary>
        public abstract IEnumerable<SingleValueDataPoint> GetSeriesPoints(Project project, PropertyReference reference, int amount, DataPointGroupHandler grouper = null, CancellationToken ct = default);
    }
}
