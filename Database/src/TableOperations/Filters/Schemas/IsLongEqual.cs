/*
 * Accepts an Int64 cell equal to CompareValue; null and DBNull.Value are rejected.
 */
using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsLongEqual : BaseLongFilter
    {
        /// <summary>
        /// Query for equal long values
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsLongEqual(string columnName, Int64 compareValue)
            : base(columnName, compareValue)
        {
        }

        public override bool AcceptValue(object value)
        {
            if (value == DBNull.Value || value == null) { return false; }
            else
            {
                // The cast unboxes, so the cell must be a boxed Int64; a boxed Int32 such as 5
                // throws InvalidCastException even though it would compare equal.
                return (Int64)value == CompareValue;
            }
        }
    }
}
