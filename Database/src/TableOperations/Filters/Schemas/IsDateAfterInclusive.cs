/*
 * Condition accepting a DateTime equal to or after CompareValue; as in the exclusive form, a null
 * or DBNull value is accepted.
 */
using System;
using Database.Columns;

namespace Database.TableOperations.Filters.Schemas
{
	public class IsDateAfterInclusive : BaseDateFilter
	{
		public IsDateAfterInclusive(string columnName, DateTime compareValue) : base(columnName, compareValue)
		{
		}

		public override bool AcceptValue(object? value)
		{
			if (value == DBNull.Value || value == null)
			{
				return true;
			}
			return ((DateTime)value) >= CompareValue;
		}
	}
}
