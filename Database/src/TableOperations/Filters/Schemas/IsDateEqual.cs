/*
 * Condition accepting a DateTime exactly equal to CompareValue, tick for tick; it rejects a null
 * or DBNull value.
 */
using System;
using Database.Columns;

namespace Database.TableOperations.Filters.Schemas
{
	public class IsDateEqual : BaseDateFilter
	{
		public IsDateEqual(string columnName, DateTime compareValue) : base(columnName, compareValue)
		{
		}

		public override bool AcceptValue(object? value)
		{
			if (value == DBNull.Value || value == null)
			{
				return false;
			}
			return ((DateTime)value) == CompareValue;
		}
	}
}
