/*
 * Specialises Last with TimeColumnHandler as the type of the result column.
 */
using System;
using Database.Columns;

namespace Database.TableOperations.Grouping.Schemas
{
    public class LastTime : Last
    {
        public LastTime(string colName) : base(colName)
        {
        }

        public override Type ResultColumnType => typeof(TimeColumnHandler);

        /// <summary>
        /// The clone carries only ColName, with no value yet.
        /// </summary>
        public override BaseAggregate Clone()
        {
            return new LastTime(ColName);
        }
    }
}
