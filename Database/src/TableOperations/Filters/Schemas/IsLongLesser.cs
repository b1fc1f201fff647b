using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsLongLesser : BaseLongFilter
    {
        /// <summary>
        /// Query to find values lesser than a given long number
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsLongLesser(string columnName, Int64 compareValue)
            : base(columnName, compareValue)
        {
        }

        /// <summary>
        /// Null and DBNull are accepted, so they count as lower than any compare value. The greater
        /// filters reject them.
        /// </summary>
        public override bool AcceptValue(object value)
        {
            if (value == DBNull.Value || value == null) { return true; }
            else
            {
                return (Int64)value < CompareValue;
            }
        }
    }
}
