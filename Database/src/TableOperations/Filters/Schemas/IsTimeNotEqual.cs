using System;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class IsTimeNotEqual : IsDateNotEqual
    {
        /// <summary>
        /// Custom query by time (e.g. TimeOfDay) where date is ignored
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public IsTimeNotEqual(string columnName, DateTime compareValue)
            : base(columnName, compareValue)
        {
            // The date part is pinned to one fixed day, so two values compare by time of day
            // alone; the day after MinValue is used.
            DateTime neutralDate = DateTime.MinValue.AddDays(1);
            // Example: 2020-05-03 14:30:00 becomes 0001-01-02 14:30:00. Because of the base
            // constructor, CompareValue is overwritten here.
            CompareValue = neutralDate.AddMilliseconds(compareValue.TimeOfDay.TotalMilliseconds);
        }
    }
}
