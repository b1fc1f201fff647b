using System;

namespace Database.TableOperations.Filters.Schemas
{
    /// <summary>
    /// Base class for Guid conditions. CompareValue is set once in the constructor.
    /// </summary>
    public abstract class BaseGuidFilter : BaseCondition
    {
        public override Type DataType { get { return typeof(Guid); } }
        public Guid CompareValue { get; protected set; }

        /// <summary>
        /// Guid filter (used as a base class)
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public BaseGuidFilter(string columnName, Guid compareValue)
            : base(columnName)
        {
            CompareValue = compareValue;
        }
    }
}
