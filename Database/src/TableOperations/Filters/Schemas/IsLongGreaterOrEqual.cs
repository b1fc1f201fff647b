using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsLongGreaterOrEqual : BaseLongFilter
    {
        /// <summary>
        /// Query to find values greater or equal to a given long number
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsLongGreaterOrEqual(string columnName, Int64 compareValue)
            : base(columnName, compareValue)
        {
        }

        /// <summary>
        /// Null and DBNull are rejected. Any other value must unbox exactly as Int64, or the cast
        /// throws InvalidCastException.
        /// </summary>
        public override bool AcceptValue(object value)
        {
            if (value == DBNull.Value || value == null) { return false; }
            else
            {
                return (Int64)value >= CompareValue;
            }
        }
    }
}
