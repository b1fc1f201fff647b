using System;

namespace Database.TableOperations.Filters.Schemas
{
    /// <summary>
    /// Base class for Int64 conditions. Column values must unbox exactly as long.
    /// </summary>
    public abstract class BaseLongFilter : BaseCondition
    {
        public override Type DataType { get { return typeof(Int64); } }
        public Int64 CompareValue { get; protected set; }

        /// <summary>
        /// Long value filter query (used as base class)
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public BaseLongFilter(string columnName, Int64 compareValue)
            : base(columnName)
        {
            CompareValue = compareValue;
        }
    }
}
