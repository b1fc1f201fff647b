/*
 * Maps each numeric aggregate choice to an aggregate object for a Decimal column. GetAggregate
 * builds a new aggregate bound to the given column name. It uses Decimal-specific classes for
 * minimum, maximum, sum, median, first and last, and shared number or count classes for the rest.
 */
using System;
using ApplicationLogic.DatabaseWrapper.TableOperations.Grouping.Schemas;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    [Serializable]
    public class DecimalAggregateSettings : NumberAggregateSettings
    {
        public DecimalAggregateSettings() : base() { }

        /// <summary>
        /// Sets only the aggregate choice; everything else keeps the base defaults.
        /// </summary>
        public DecimalAggregateSettings(NumberAggregateSettings.AggregateTypes aggregate)
        {
            this.Aggregate = aggregate;
        }

        /// <summary>
        /// The copy is built from Aggregate alone and keeps the Decimal type.
        /// </summary>
        public override BaseAggregateSettings Clone()
        {
            return new DecimalAggregateSettings(this.Aggregate);
        }

        /// <summary>
        /// Every AggregateTypes value has a case, so the default throws only for a value outside
        /// the enum, such as an integer cast to it.
        /// </summary>
        public override BaseAggregate GetAggregate(string colName)
        {
            switch (Aggregate)
            {
                case AggregateTypes.Minimum:
                    return new MinDecimal(colName);
                case AggregateTypes.Maximum:
                    return new MaxDecimal(colName);
                // Average, the variances and the standard deviations use the same type-neutral
                // classes as LongAggregateSettings.
                case AggregateTypes.Average:
                    return new AverageNumber(colName);
                case AggregateTypes.Sum:
                    return new SumDecimal(colName);
                case AggregateTypes.Count:
                    return new Count(colName);
                case AggregateTypes.CountNull:
                    return new CountNull(colName);
                case AggregateTypes.CountNotNull:
                    return new CountNotNull(colName);
                case AggregateTypes.Median:
                    return new MedianDecimal(colName);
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
                    return new FirstDecimal(colName);
                case AggregateTypes.Last:
                    return new LastDecimal(colName);
                default:
                    throw new System.NotImplementedException($"AggregateType {Aggregate} is not implemented");
            }
        }
    }
}
