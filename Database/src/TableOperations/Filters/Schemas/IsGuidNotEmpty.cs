using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsGuidNotEmpty : BaseGuidFilter
    {
        /// <summary>
        /// Guid filter where the values are check for not being the empty guid "00000000-0000-0000-0000-000000000000"
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsGuidNotEmpty(string columnName, Guid compareValue)
            : base(columnName, Guid.Empty)
        {
        }

        /// <summary>
        /// Null and DBNull are rejected here, unlike IsGuidNotEqual, which accepts them.
        /// </summary>
        public override bool AcceptValue(object value)
        {
            if (value == DBNull.Value || value == null) { return false; }
            else
            {
                return (Guid)value != CompareValue;
            }
        }
    }
}
