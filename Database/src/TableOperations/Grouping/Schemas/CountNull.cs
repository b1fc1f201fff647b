/*
 * Counts the values that are DBNull and reports the number as a long column named with the prefix
 * NULL_.
 */
using Database.Columns;
using System;

namespace Database.TableOperations.Grouping.Schemas
{
    public class CountNull : BaseAggregate
    {
        protected long Count = 0;
        public override Type ResultColumnType => typeof(LongColumnHandler);

        public CountNull(string colName) : base(colName)
        {
        }

        public override string ResultNamePrefix => "NULL_";

        public override void AddValue(object value)
        {
            // Only DBNull.Value matches; a plain null is not counted.
            if(value == DBNull.Value)
            {
                Count++;
            }
        }

        /// <summary>
        /// The clone starts again from zero.
        /// </summary>
        public override BaseAggregate Clone()
        {
            return new CountNull(ColName);
        }

        public override object GetResultValue()
        {
            return Count;
        }
    }
}
