using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsLongNotEqual : BaseLongFilter
    {
        /// <summary>
        /// Query to find values not equal than a given long number
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsLongNotEqual(string columnName, Int64 compareValue)
            : base(columnName, compareValue)
        {
        }

        /// <summary>
        /// Null and DBNull are accepted, because a missing value is treated as different from the
        /// compare value.
        /// </summary>
        public override bool AcceptValue(object value)
        {
            if (value == DBNull.Value || value == null) { return true; }
            else
            {
                return (Int64)value != CompareValue;
            }
        }
    }
}
