/*
 * Specialises Last with BoolColumnHandler as the type of the result column.
 */
using Database.Columns;
using System;

namespace Database.TableOperations.Grouping.Schemas
{
    public class LastBool : Last
    {
        public LastBool(string colName) : base(colName)
        {
        }

        public override Type ResultColumnType => typeof(BoolColumnHandler);

        /// <summary>
        /// The clone carries only ColName, with no value yet.
        /// </summary>
        public override BaseAggregate Clone()
        {
            return new LastBool(ColName);
        }
    }
}
