/*
 * Turns a date aggregate choice into an aggregate object for a time column. Earliest and latest
 * use time-specific classes, and the three counts use the shared count classes. Any other
 * DateAggregateSettings.AggregateTypes value reaches the default branch and throws
 * NotImplementedException.
 */
using System;
using ApplicationLogic.DatabaseWrapper.TableOperations.Grouping.Schemas;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    public class TimeAggregateSettings : DateAggregateSettings
    {
        public TimeAggregateSettings() : base() { }

        public TimeAggregateSettings(DateAggregateSettings.AggregateTypes aggregate)
        {
            this.Aggregate = aggregate;
        }

        /// <summary>
        /// Each call builds a new aggregate bound to colName.
        /// </summary>
        public override BaseAggregate GetAggregate(string colName)
        {
            switch (this.Aggregate)
            {
                case AggregateTypes.Earliest:
                    return new EarliestTime(colName);
                case AggregateTypes.Latest:
                    return new LatestTime(colName);
                case AggregateTypes.Count:
                    return new Count(colName);
                case AggregateTypes.CountNull:
                    return new CountNull(colName);
                case AggregateTypes.CountNotNull:
                    return new CountNotNull(colName);
                default:
                    throw new NotImplementedException($"AggregateType {this.Aggregate} is not implemented");
            }
        }
    }
}
