/*
 * Counts the values that are not DBNull and reports the number as a long column named with the
 * prefix NOTNULL_.
 */
using Database.Columns;
using System;

namespace Database.TableOperations.Grouping.Schemas
{
    public class CountNotNull : BaseAggregate
    {
        protected long Count = 0;
        public override Type ResultColumnType => typeof(LongColumnHandler);

        public CountNotNull(string colName) : base(colName)
        {
        }

        public override string ResultNamePrefix => "NOTNULL_";

        public override void AddValue(object value)
        {
            // The test compares references with DBNull.Value, so a plain null does not match it
            // and is counted.
            if(value != DBNull.Value)
            {
                Count++;
            }
        }

        /// <summary>
        /// The clone starts again from zero.
        /// </summary>
        public override BaseAggregate Clone()
        {
            return new CountNotNull(ColName);
        }

        public override object GetResultValue()
        {
            return Count;
        }
    }
}
