using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsGuidEqual : BaseGuidFilter
    {
        /// <summary>
        /// Guid filter where the values are looking for equal guids
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsGuidEqual(string columnName, Guid compareValue)
            : base(columnName, compareValue)
        {
        }

        /// <summary>
        /// Null and DBNull never match. Any other value must unbox as Guid, or the cast throws
        /// InvalidCastException.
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
