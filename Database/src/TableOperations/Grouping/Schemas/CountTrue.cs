/*
 * Counts the values that are the boolean true and reports the number as a long column named with
 * the prefix YES_.
 */
using System;
using Database.Columns;

namespace Database.TableOperations.Grouping.Schemas
{
    public class CountTrue : BaseAggregate
    {
        protected long Count = 0;
        public override Type ResultColumnType => typeof(LongColumnHandler);

        public CountTrue(string colName) : base(colName)
        {
        }

        public override string ResultNamePrefix => "YES_";

        public override void AddValue(object value)
        {
            // Only boxed bool values count; DBNull, null and text such as "true" are ignored.
            if(value is bool)
            {
                bool cast = (bool)value;
                if (cast) Count++;
            }
        }

        /// <summary>
        /// The clone starts again from zero.
        /// </summary>
        public override BaseAggregate Clone()
        {
            return new CountTrue(ColName);
        }

        public override object GetResultValue()
        {
            return Count;
        }
    }
}
