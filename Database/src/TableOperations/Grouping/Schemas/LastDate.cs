/*
 * Specialises Last with DateColumnHandler as the type of the result column.
 */
using Database.Columns;
using System;

namespace Database.TableOperations.Grouping.Schemas
{
    public class LastDate : Last
    {
        public LastDate(string colName) : base(colName)
        {
        }

        public override Type ResultColumnType => typeof(DateColumnHandler);

        /// <summary>
        /// The clone carries only ColName, with no value yet.
        /// </summary>
        public override BaseAggregate Clone()
        {
            return new LastDate(ColName);
        }
    }
}
