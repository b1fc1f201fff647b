/*
 * Counts the values that are the boolean false and reports the number as a long column named with
 * the prefix NO_.
 */
using Database.Columns;
using System;

namespace Database.TableOperations.Grouping.Schemas
{
    public class CountFalse : BaseAggregate
    {
        protected long Count = 0;
        public override Type ResultColumnType => typeof(LongColumnHandler);

        public CountFalse(string colName) : base(colName)
        {
        }

        public override string ResultNamePrefix => "NO_";

        public override void AddValue(object value)
        {
            // Only boxed bool values count; DBNull, null and text such as "false" are ignored.
            if(value is bool)
            {
                bool cast = (bool)value;
                if (!cast) Count++;
            }
        }

        /// <summary>
        /// The clone starts again from zero.
        /// </summary>
        public override BaseAggregate Clone()
        {
            return new CountFalse(ColName);
        }

        public override object GetResultValue()
        {
            return Count;
        }
    }
}
