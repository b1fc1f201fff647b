/*
 * Keeps the smallest DateTime a group receives and reports it as a date column named with the
 * prefix EARLIEST_.
 */
using System;
using Database.Columns;

namespace Database.TableOperations.Grouping.Schemas
{
    public class EarliestDate : BaseAggregate
    {
        protected DateTime? Earliest = null;
        public override Type ResultColumnType => typeof(DateColumnHandler);

        public EarliestDate(string colName) : base(colName)
        {
        }

        public override string ResultNamePrefix => "EARLIEST_";

        public override void AddValue(object value)
        {
            // Values that are not DateTime, such as DBNull or text, are skipped; the first
            // DateTime seen sets the minimum.
            if (value is DateTime date)
            {
                if (Earliest is null || date < Earliest)
                {
                    Earliest = date;
                }
            }
        }

        public override BaseAggregate Clone()
        {
            return new EarliestDate(ColName);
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
