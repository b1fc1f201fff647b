/*
 * Adapts the date filter to times of day: both constructors store the compare value as a time data
 * object. GetSettingsDisplayString renders that value with the culture's long time pattern after a
 * localized label. Criteria, CompareValue and _CompareValue are inherited from DateFilterSettings.
 */
using ApplicationLogic.Assignments;
using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
	[Serializable()]
	public class TimeFilterSettings : DateFilterSettings
	{
        public TimeFilterSettings()
        {
            // The default compare value is the current time of day placed on the second day of
            // year one, e.g. at 14:30 it is 0001-01-02 14:30:00.
            var compareValue = DateTime.MinValue.AddDays(1).AddMilliseconds(DateTime.Now.TimeOfDay.TotalMilliseconds);
            Assignment = new ValueAssignment(new TimeDataObject(compareValue));
        }

        public override string GetSettingsDisplayString()
        {
            // CompareValue is read and formatted before the switch, even for Null and NotNull,
            // which then replace the text with <NULL>. "T" gives the long time pattern, e.g.
            // 2:30:00 PM in en-US, and the value is not quoted.
            _CompareValue = CompareValue;
            string compare = CompareValue.ToString("T");
            string[] disp = new string[2];
            switch (Criteria)
            {
                case FilterCriteria.Equal:
					disp[0] = Application.LanguageHandler.AllText.Labels.T_Equals;
					break;
                case FilterCriteria.NotEqual:
					disp[0] = Application.LanguageHandler.AllText.Labels.T_NotEquals;
					break;
                case FilterCriteria.BeforeExclusive:
					disp[0] = Application.LanguageHandler.AllText.Labels.T_Before;
					break;
                case FilterCriteria.BeforeIncusive:
					disp[0] = Application.LanguageHandler.AllText.Labels.T_UpTo;
					break;
                case FilterCriteria.AfterExclusive:
					disp[0] = Application.LanguageHandler.AllText.Labels.T_After;
					break;
                case FilterCriteria.AfterInclusive:
					disp[0] = Application.LanguageHandler.AllText.Labels.T_From;
					break;
                case FilterCriteria.Null:
					disp[0] = Application.LanguageHandler.AllText.Labels.T_Equals;
                    compare = "<NULL>";
					break;
                case FilterCriteria.NotNull:
					disp[0] = Application.LanguageHandler.AllText.Labels.T_NotEquals;
                    compare = "<NULL>";
					break;
                default:
					throw new NotImplementedException($"Criteria {Criteria} not implemented");
            }
            return disp[0] + " " + compare;
        }

        public TimeFilterSettings(FilterCriteria filterCriteria, DateTime compareValue)
        {
            Criteria = filterCriteria;
            // The given DateTime is stored whole, date part included, without the day-one
            // placement the parameterless constructor applies.
            Assignment = new ValueAssignment(new TimeDataObject(compareValue));
        }
    }
}
