/*
 * Accepts a decimal cell at or below CompareValue, including one equal to it.
 */
using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsDecimalLesserOrEqual : BaseDecimalFilter
    {
        /// <summary>
        /// Lesser or equal query on decimal type
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsDecimalLesserOrEqual(string columnName, Decimal compareValue)
            : base(columnName, compareValue)
        {
        }

        public override bool AcceptValue(object value)
        {
            // Missing values are accepted here, while the equal and greater filters reject them; a
            // boxed value that is not a Decimal makes the cast below throw.
            if (value == DBNull.Value || value == null) { return true; }
            else
            {
                return (Decimal)value <= CompareValue;
            }
        }
    }
}
