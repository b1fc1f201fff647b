/*
 * Keeps the largest DateTime a group receives and reports it as a date column named with the
 * prefix LATEST_.
 */
using Database.Columns;
using System;

namespace Database.TableOperations.Grouping.Schemas
{
    public class LatestDate : BaseAggregate
    {
        protected DateTime? Latest = null;
        public override Type ResultColumnType => typeof(DateColumnHandler);

        public LatestDate(string colName) : base(colName)
        {
        }

        public override string ResultNamePrefix => "LATEST_";

        public override void AddValue(object value)
        {
            // Values that are not DateTime, such as DBNull or text, are skipped; the first
            // DateTime seen sets the maximum.
            if (value is DateTime date)
            {
                if (Latest is null || date > Latest)
                {
                    Latest = date;
                }
            }
        }

        public override BaseAggregate Clone()
        {
            return new LatestDate(ColName);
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
