using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsGuidEmpty : BaseGuidFilter
    {
        /// <summary>
        /// Guid filter query, looking for the empty guid "00000000-0000-0000-0000-000000000000"
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsGuidEmpty(string columnName, Guid compareValue)
            : base(columnName, Guid.Empty)
        {
        }

        /// <summary>
        /// Null and DBNull do not count as the empty Guid. Non-Guid values throw on the cast.
        /// </summary>
        public override bool AcceptValue(object value)
        {
            if (value == DBNull.Value || value == null) { return false; }
            else
            {
                return (Guid)value == CompareValue;
            }
        }
    }
}
