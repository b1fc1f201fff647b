using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsLongGreater : BaseLongFilter
    {
        /// <summary>
        /// Query to find values greater than a given long number
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsLongGreater(string columnName, Int64 compareValue)
            : base(columnName, compareValue)
        {
        }

        /// <summary>
        /// Null and DBNull never match. Any other value must unbox exactly as Int64, or the cast
        /// throws.
        /// </summary>
        public override bool AcceptValue(object value)
        {
            if (value == DBNull.Value || value == null) { return false; }
            else
            {
                return (Int64)value > CompareValue;
            }
        }
    }
}
