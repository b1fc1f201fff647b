/*
 * Base for conditions on decimal columns: DataType reports Decimal and CompareValue holds the
 * value each subclass's AcceptValue compares against.
 */
using System;

namespace Database.TableOperations.Filters.Schemas
{
    public abstract class BaseDecimalFilter : BaseCondition
    {
        public override Type DataType { get { return typeof(Decimal); } }
        /// <summary>
        /// Settable only from subclasses; the constructor assigns it once.
        /// </summary>
        public Decimal CompareValue { get; protected set; }

        /// <summary>
        /// Custom query filtering decimal values
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        protected BaseDecimalFilter(string columnName, Decimal compareValue)
            : base(columnName)
        {
            CompareValue = compareValue;
        }
    }
}
