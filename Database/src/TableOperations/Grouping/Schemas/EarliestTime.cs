/*
 * Keeps the smallest DateTime a group receives and reports it as a time column named with the
 * prefix EARLIEST_.
 */
using Database.Columns;
using System;

namespace Database.TableOperations.Grouping.Schemas
{
    public class EarliestTime : BaseAggregate
    {
        protected DateTime? Earliest = null;
        public override Type ResultColumnType => typeof(TimeColumnHandler);

        public EarliestTime(string colName) : base(colName)
        {
        }

        public override string ResultNamePrefix => "EARLIEST_";

        public override void AddValue(object value)
        {
            // The whole DateTime is compared, date part included, and values that are not DateTime
            // are skipped.
            if (value is DateTime time)
            {
                if (Earliest is null || time < Earliest)
                {
                    Earliest = time;
                }
            }
        }

        public override BaseAggregate Clone()
        {
            return new EarliestTime(ColName);
        }

        /// <summary>
        /// If no DateTime arrived, the empty nullable boxes to null.
        /// </summary>
        public override object GetResultValue()
        {
            return Earliest;
        }
    }
}
