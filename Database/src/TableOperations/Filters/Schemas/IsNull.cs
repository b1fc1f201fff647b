/*
 * Accepts only missing values, either a null reference or DBNull.Value; its DataType is object, so
 * a column of any type can use it.
 */
using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsNull : BaseCondition
    {
        public override Type DataType { get { return typeof(object); } }

        /// <summary>
        /// Condition to check for null values
        /// </summary>
        /// <param name="columnName"></param>
        public IsNull(string columnName)
            : base(columnName)
        {
        }

        public override bool AcceptValue(object value)
        {
            return value == null || value == DBNull.Value;
        }
    }
}
