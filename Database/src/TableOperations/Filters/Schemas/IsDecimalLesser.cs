/*
 * Accepts a decimal cell strictly below CompareValue: with CompareValue 5, 4.99 passes and 5
 * fails.
 */
using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsDecimalLesser : BaseDecimalFilter
    {
        /// <summary>
        /// Lesser query on decimal types
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsDecimalLesser(string columnName, Decimal compareValue)
            : base(columnName, compareValue)
        {
        }
        public override bool AcceptValue(object value)
        {
            // Null and DBNull.Value count as accepted, so rows with no value always pass this
            // filter.
            if (value == DBNull.Value || value == null) { return true; }
            else
            {
                return (Decimal)value < CompareValue;
            }
        }
    }
}
