using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsLongLesserOrEqual : BaseLongFilter
    {
        /// <summary>
        /// Query to find values lesser or equal than a given long number
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsLongLesserOrEqual(string columnName, Int64 compareValue)
            : base(columnName, compareValue)
        {
        }

        /// <summary>
        /// Null and DBNull are accepted, so they count as below every compare value. Non-Int64
        /// values throw on the cast.
        /// </summary>
        public override bool AcceptValue(object value)
        {
            if (value == DBNull.Value || value == null) { return true; }
            else
            {
                return (Int64)value <= CompareValue;
            }
        }
    }
}
