using System;

namespace Database.TableOperations.Filters.Schemas
{
    /// <summary>
    /// Takes no typed compare value. DataType is object because any column type can be tested.
    /// </summary>
    public sealed class IsNotNull : BaseCondition
    {
        public override Type DataType { get { return typeof(object); } }

        /// <summary>
        /// Condition to check for not null values
        /// </summary>
        /// <param name="columnName"></param>
        public IsNotNull(string columnName)
            : base(columnName)
        {
        }

        public override bool AcceptValue(object value)
        {
            // Both CLR null and DBNull count as null, so values from either source are treated
            // alike.
            return !(value == null || value == DBNull.Value);
        }
    }
}
