/*
 * Accepts a decimal cell equal to CompareValue; null and DBNull.Value are rejected.
 */
using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsDecimalEqual : BaseDecimalFilter
    {
        /// <summary>
        /// Equal query on decimal type
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsDecimalEqual(string columnName, Decimal compareValue)
            : base(columnName, compareValue)
        {
        }

        public override bool AcceptValue(object value)
        {
            if (value == DBNull.Value || value == null) { return false; }
            else
            {
                // The value must be a boxed Decimal; a boxed double or int makes this unboxing
                // cast throw InvalidCastException.
                return (Decimal)value == CompareValue;
            }
        }
    }
}
