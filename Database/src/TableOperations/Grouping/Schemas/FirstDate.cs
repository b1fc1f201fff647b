/*
 * Specialises First with DateColumnHandler as the type of the result column.
 */
using System;
using Database.Columns;

namespace Database.TableOperations.Grouping.Schemas
{
    public class FirstDate : First
    {
        public FirstDate(string colName) : base(colName)
        {
        }

        public override Type ResultColumnType => typeof(DateColumnHandler);

        /// <summary>
        /// The clone holds no first value yet.
        /// </summary>
        public override BaseAggregate Clone()
        {
            return new FirstDate(ColName);
        }
    }
}
