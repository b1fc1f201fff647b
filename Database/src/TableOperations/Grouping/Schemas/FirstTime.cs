/*
 * Specialises First with TimeColumnHandler as the type of the result column.
 */
using Database.Columns;
using System;

namespace Database.TableOperations.Grouping.Schemas
{
    public class FirstTime : First
    {
        public FirstTime(string colName) : base(colName)
        {
        }

        public override Type ResultColumnType => typeof(TimeColumnHandler);

        /// <summary>
        /// The clone holds no first value yet.
        /// </summary>
        public override BaseAggregate Clone()
        {
            return new FirstTime(ColName);
        }
    }
}
