/*
 * Condition accepting a DateTime equal to or before CompareValue; like the exclusive form, it
 * rejects a null or DBNull value.
 */
using System;
using Database.Columns;

namespace Database.TableOperations.Filters.Schemas
{
	public class IsDateBeforeInclusive : BaseDateFilter
	{
		public IsDateBeforeInclusive(string columnName, DateTime compareValue) : base(columnName, compareValue) { }

		public override bool AcceptValue(object? value)
		{
			if (value == DBNull.Value || value == null)
			{
				return false;
			}
			return ((DateTime)value) <= CompareValue;
		}
	}
}
