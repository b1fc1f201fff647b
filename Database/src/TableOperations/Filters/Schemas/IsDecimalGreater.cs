/*
 * Accepts a decimal cell strictly above CompareValue: with CompareValue 5, a cell of 5 is rejected
 * and 5.01 accepted. Nulls are rejected.
 */
using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsDecimalGreater : BaseDecimalFilter
    {
        /// <summary>
        /// Greater query on decimal type
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsDecimalGreater(string columnName, Decimal compareValue)
            : base(columnName, compareValue)
        {
        }

        public override bool AcceptValue(object value)
        {
            if (value == DBNull.Value || value == null) { return false; }
            else
            {
                // Unboxing requires an exact Decimal; other numeric types throw
                // InvalidCastException.
                return (Decimal)value > CompareValue;
            }
        }
    }
}
