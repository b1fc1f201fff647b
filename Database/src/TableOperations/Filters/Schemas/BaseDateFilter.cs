/*
 * Base for DateTime conditions: it stores the comparison value, and the protected setter lets the
 * time subclasses re-anchor it.
 */
using System;
using Database.Columns;

namespace Database.TableOperations.Filters.Schemas
{
	public abstract class BaseDateFilter : BaseCondition
	{
		public DateTime CompareValue { get; protected set; }

		public override Type DataType
		{
			get
			{
				return typeof(DateTime);
			}
		}

		public BaseDateFilter(string columnName, DateTime compareValue) : base(columnName)
		{
			CompareValue = compareValue;
		}
	}
}
