/*
 * Exclusive after-check on time of day: the constructor replaces CompareValue with the argument's
 * time placed one day after DateTime.MinValue.
 */
using System;
using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Filters.Schemas
{
	public sealed class IsTimeAfterExculsive : IsDateAfterExclusive
	{
		public IsTimeAfterExculsive(string columnName, DateTime compareValue) : base(columnName, compareValue)
		{
			var correctDateControl = DateTime.MinValue.AddDays(1);
			CompareValue = correctDateControl.AddMilliseconds(compareValue.TimeOfDay.TotalMilliseconds);
		}
	}
}
