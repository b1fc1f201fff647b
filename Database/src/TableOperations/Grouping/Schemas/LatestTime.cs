/*
 * Keeps the largest DateTime a group receives and reports it as a time column named with the
 * prefix LATEST_.
 */
using Database.Columns;
using System;

namespace Database.TableOperations.Grouping.Schemas
{
    public class LatestTime : BaseAggregate
    {
        protected DateTime? Latest = null;
        public override Type ResultColumnType => typeof(TimeColumnHandler);

        public LatestTime(string colName) : base(colName)
        {
        }

        public override string ResultNamePrefix => "LATEST_";

        public override void AddValue(object value)
        {
            // The whole DateTime is compared, date part included, and values that are not DateTime
            // are skipped.
            if (value is DateTime time)
            {
                if (Latest is null || time > Latest)
                {
                    Latest = time;
                }
            }
        }

        public override BaseAggregate Clone()
        {
            return new LatestTime(ColName);
        }

        /// <summary>
        /// If no DateTime arrived, the empty nullable boxes to null.
        /// </summary>
        public override object GetResultValue()
        {
            return Latest;
        }
    }
}
