/*
 * Accepts a decimal cell that differs from CompareValue.
 */
using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsDecimalNotEqual : BaseDecimalFilter
    {
        /// <summary>
        /// Not equal query on decimal type
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsDecimalNotEqual(string columnName, decimal compareValue)
            : base(columnName, compareValue)
        {
        }

        public override bool AcceptValue(object value)
        {
            // A missing value counts as different from any compare value, so null and DBNull.Value
            // are accepted.
            if (value == DBNull.Value || value == null) { return true; }
            else
            {
                // Decimal equality ignores trailing zeros, so 1.0 and 1.00 are equal and rejected
                // when CompareValue is 1.
                return (decimal)value != CompareValue;
            }
        }
    }
}
