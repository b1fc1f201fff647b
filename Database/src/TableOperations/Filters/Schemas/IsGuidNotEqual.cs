using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsGuidNotEqual : BaseGuidFilter
    {
        /// <summary>
        /// Guid filter, looking for values that are not equal
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsGuidNotEqual(string columnName, Guid compareValue)
            : base(columnName, compareValue)
        {
        }

        /// <summary>
        /// Null and DBNull are accepted, so a missing value counts as not equal to the compare
        /// value.
        /// </summary>
        public override bool AcceptValue(object value)
        {
            if (value == DBNull.Value || value == null) { return true; }
            else
            {
                return (Guid)value != CompareValue;
            }
        }
    }
}
