/*
 * Accepts a decimal cell at or above CompareValue, so a cell equal to it passes; null and
 * DBNull.Value never pass.
 */
using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsDecimalGreaterOrEqual : BaseDecimalFilter
    {
        /// <summary>
        /// Greater or equal query on decimal type
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsDecimalGreaterOrEqual(string columnName, Decimal compareValue)
            : base(columnName, compareValue)
        {
        }

        public override bool AcceptValue(object value)
        {
            // Missing values are rejected here, unlike the lesser and not-equal filters, which
            // accept them.
            if (value == DBNull.Value || value == null) { return false; }
            else
            {
                return (Decimal)value >= CompareValue;
            }
        }
    }
}
