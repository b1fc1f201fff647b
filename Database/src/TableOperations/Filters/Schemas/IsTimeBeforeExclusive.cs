/*
 * Exclusive before-check on time of day: CompareValue keeps only the argument's time, added to
 * DateTime.MinValue plus one day, and null values are rejected.
 */
using System;
using Database.Columns;
using Database.TableUtility;

namespace Database.TableOperations.Filters.Schemas
{
	public sealed class IsTimeBeforeExclusive : IsDateBeforeExclucive
	{
		public IsTimeBeforeExclusive(string columnName, DateTime compareValue) : base(columnName, compareValue)
		{
			var correctDateControl = DateTime.MinValue.AddDays(1);
			CompareValue = correctDateControl.AddMilliseconds(compareValue.TimeOfDay.TotalMilliseconds);
		}
	}
}
