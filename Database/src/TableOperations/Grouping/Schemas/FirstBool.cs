/*
 * Specialises First with BoolColumnHandler as the type of the result column.
 */
using Database.Columns;
using System;

namespace Database.TableOperations.Grouping.Schemas
{
    public class FirstBool : First
    {
        public FirstBool(string colName) : base(colName)
        {
        }

        public override Type ResultColumnType => typeof(BoolColumnHandler);

        /// <summary>
        /// The clone holds no first value yet.
        /// </summary>
        public override BaseAggregate Clone()
        {
            return new FirstBool(ColName);
        }
    }
}
