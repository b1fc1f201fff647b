/*
 * Counts every value it is handed and reports the total as a long column named with the prefix
 * COUNT_.
 */
using System;
using Database.Columns;

namespace Database.TableOperations.Grouping.Schemas
{
    public class Count : BaseAggregate
    {
        protected long _Count = 0;
        public override Type ResultColumnType => typeof(LongColumnHandler);

        public Count(string colName) : base(colName)
        {
        }

        public override string ResultNamePrefix => "COUNT_";

        /// <summary>
        /// No value is inspected, so null and DBNull are counted too.
        /// </summary>
        public override void AddValue(object value)
        {
            _Count++;
        }

        /// <summary>
        /// The clone starts again from zero.
        /// </summary>
        public override BaseAggregate Clone()
        {
            return new Count(ColName);
        }

        public override object GetResultValue()
        {
            return _Count;
        }
    }
}
