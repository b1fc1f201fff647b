/*
 * Maps each numeric aggregate choice to an aggregate object for a long column. GetAggregate builds
 * a new aggregate bound to the given column name. It uses long-specific classes for minimum,
 * maximum, sum, median, first and last, and for the rest it uses the number and count classes
 * shared with DecimalAggregateSettings.
 */
using System;
using ApplicationLogic.DatabaseWrapper.TableOperations.Grouping.Schemas;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    [Serializable]
    public class LongAggregateSettings : NumberAggregateSettings
    {
        public LongAggregateSettings() : base() { }

        /// <summary>
        /// Sets only the aggregate choice, which both GetAggregate and the inherited display string
        /// read.
        /// </summary>
        public LongAggregateSettings(NumberAggregateSettings.AggregateTypes aggregate)
        {
            this.Aggregate = aggregate;
        }

        /// <summary>
        /// The copy keeps the concrete long type, so it still builds long aggregates.
        /// </summary>
        public override BaseAggregateSettings Clone()
        {
            return new LongAggregateSettings(this.Aggregate);
        }

        /// <summary>
        /// All fifteen AggregateTypes values have a case, so the default throws only for a value
        /// outside the enum.
        /// </summary>
        public override BaseAggregate GetAggregate(string colName)
        {
            switch (Aggregate)
            {
                case AggregateTypes.Minimum:
                    return new MinLong(colName);
                case AggregateTypes.Maximum:
                    return new MaxLong(colName);
                // Average, variance and standard deviation use type-neutral number classes.
                case AggregateTypes.Average:
                    return new AverageNumber(colName);
                case AggregateTypes.Sum:
                    return new SumLong(colName);
                case AggregateTypes.Count:
                    return new Count(colName);
                case AggregateTypes.CountNull:
                    return new CountNull(colName);
                case AggregateTypes.CountNotNull:
                    return new CountNotNull(colName);
                case AggregateTypes.Median:
                    return new MedianLong(colName);
                case AggregateTypes.Variance:
                    return new VarianceNumber(colName);
                case AggregateTypes.SampleVariance:
                    return new SampleVarianceNumber(colName);
                case AggregateTypes.SD:
                    return new SDNumber(colName);
                case AggregateTypes.SampleSD:
                    return new SampleSDNumber(colName);
                case AggregateTypes.CountDistinct:
                    return new CountDistinct(colName);
                case AggregateTypes.First:
                    return new FirstLong(colName);
                case AggregateTypes.Last:
                    return new LastLong(colName);
                default:
                    throw new NotImplementedException($"AggregateType {Aggregate} is not implemented");
            }
        }
    }
}
