/*
 * Filters date columns by pairing a comparison criterion with a compare value kept in the
 * inherited Assignment, which holds either a date or an integer depending on the criterion.
 * GetFilterFunction copies that value into a field and returns one of the predicate methods.
 * Callers then apply that predicate to each cell value, and each predicate checks for DBNull and
 * null before casting. GetSettingsDisplayString builds a readable summary from the same criterion
 * and value, using localized labels. Because the predicates read the cached fields,
 * GetFilterFunction must run before the returned delegate is used, and a later change to the
 * compare value takes effect only after calling it again.
 */
using ApplicationLogic.Assignments;
using System;
namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(TimeFilterSettings))]
    public class DateFilterSettings : BaseFilterSettings
    {
        /// <summary>
        /// Snapshot of CompareValue taken by GetFilterFunction for the six ordering criteria, so
        /// the predicates do not re-read Assignment for every cell.
        /// </summary>
        protected DateTime _CompareValue;
        /// <summary>
        /// Snapshot of CompareNumber set by GetFilterFunction for the DayOfWeek, Month and
        /// DayOfMonth criteria.
        /// </summary>
        protected int _CompareNumber;

        /// <summary>
        /// XmlIgnore keeps this computed view out of the XML, because the value itself lives in
        /// Assignment.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DateTime CompareValue
        {
            // With no Assignment or no assigned object, Convert.ToDateTime receives null and
            // returns DateTime.MinValue. Both properties share one Assignment, so if it holds a
            // number set through CompareNumber, the conversion throws InvalidCastException.
            get { return Convert.ToDateTime(Assignment?.FirstAssignedDataObject?.Value); }
            // Replaces the whole Assignment, so any reference assignment is discarded in favor of
            // a fixed date.
            set { Assignment = new ValueAssignment(new DateDataObject(value)); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int CompareNumber
        {
            // Null converts to 0 here. CompareValue and CompareNumber overwrite each other, so
            // only the one matching Criteria is meaningful.
            get { return Convert.ToInt32(Assignment?.FirstAssignedDataObject?.Value); }
            set { Assignment = new ValueAssignment(new NumberDataObject(value)); }
        }
        /// <summary>
        /// Written by XmlSerializer with the settings. When never set, it defaults to Equal, the
        /// first enum member.
        /// </summary>
        public FilterCriteria Criteria { get; set; }
        public override Type DataType { get { return typeof(DateTime); } }

        public DateFilterSettings() : base()
        {
            // Seeds the compare value with the current local time so that CompareValue has a date
            // to return before anything else is assigned.
            Assignment = new ValueAssignment(new DateDataObject(DateTime.Now));
        }

        public DateFilterSettings(FilterCriteria filterCriteria, DateTime compareValue)
        {
            Criteria = filterCriteria;
            Assignment = new ValueAssignment(new DateDataObject(compareValue));
        }

        /// <summary>
        /// Used for DayOfWeek, Month and DayOfMonth, where the compare value is an integer rather
        /// than a date.
        /// </summary>
        public DateFilterSettings(FilterCriteria filterCriteria, int compareNumber)
        {
            Criteria = filterCriteria;
            Assignment = new ValueAssignment(new NumberDataObject(compareNumber));
        }


        /// <summary>
        /// Picks the predicate for Criteria and first stores the compare value it needs: a date for
        /// the six ordering criteria, an integer for DayOfWeek, Month and DayOfMonth, and nothing
        /// for Null, NotNull and EndOfMonth. The snapshot sits in an instance field, so two
        /// delegates obtained from the same instance share it and the latest call wins. Any
        /// criterion not listed throws NotImplementedException.
        /// </summary>
        public override Func<object, bool> GetFilterFunction()
        {
            switch (Criteria)
            {
                case FilterCriteria.Equal:
                    _CompareValue = CompareValue;
                    return Equal;
                case FilterCriteria.NotEqual:
                    _CompareValue = CompareValue;
                    return NotEqual;
                case FilterCriteria.BeforeExclusive:
                    _CompareValue = CompareValue;
                    return BeforeExclusive;
                case FilterCriteria.BeforeIncusive:
                    _CompareValue = CompareValue;
                    return BeforeInclusive;
                case FilterCriteria.AfterExclusive:
                    _CompareValue = CompareValue;
                    return AfterExclusive;
                case FilterCriteria.AfterInclusive:
                    _CompareValue = CompareValue;
                    return AfterInclusive;
                case FilterCriteria.Null:
                    return Null;
                case FilterCriteria.NotNull:
                    return NotNull;
                case FilterCriteria.DayOfWeek:
                    // Example: with CompareNumber 3 the returned predicate accepts dates that fall
                    // on a Wednesday, since System.DayOfWeek counts Sunday as 0.
                    _CompareNumber = CompareNumber;
                    return DayOfWeek;
                case FilterCriteria.Month:
                    _CompareNumber = CompareNumber;
                    return Month;
                case FilterCriteria.DayOfMonth:
                    _CompareNumber = CompareNumber;
                    return DayOfMonth;
                case FilterCriteria.EndOfMonth:
                    return EndOfMonth;
                default:
                    throw new NotImplementedException($"Criteria {Criteria} not implemented");
            }
        }

        /// <summary>
        /// Builds "label value" from localized labels. Date criteria use the short date pattern
        /// "d", and the weekday and month criteria use culture-aware names. A reference assignment
        /// appends its text in braces.
        /// </summary>
        public override string GetSettingsDisplayString()
        {
            string comparisonStr;
            string valueStr = null;

            int num = 0;
            switch (Criteria)
            {
                case FilterCriteria.Equal:
                    comparisonStr = Application.LanguageHandler.AllText.Labels.T_Equals;
                    valueStr = CompareValue.ToString("d");
                    break;
                case FilterCriteria.NotEqual:
                    comparisonStr = Application.LanguageHandler.AllText.Labels.T_NotEquals;
                    valueStr = CompareValue.ToString("d");
                    break;
                case FilterCriteria.BeforeExclusive:
                    comparisonStr = Application.LanguageHandler.AllText.Labels.T_BeforeDate;
                    valueStr = CompareValue.ToString("d");
                    break;
                case FilterCriteria.BeforeIncusive:
                    comparisonStr = Application.LanguageHandler.AllText.Labels.T_UpToDate;
                    valueStr = CompareValue.ToString("d");
                    break;
                case FilterCriteria.AfterExclusive:
                    comparisonStr = Application.LanguageHandler.AllText.Labels.T_AfterDate;
                    valueStr = CompareValue.ToString("d");
                    break;
                case FilterCriteria.AfterInclusive:
                    comparisonStr = Application.LanguageHandler.AllText.Labels.T_FromDate;
                    valueStr = CompareValue.ToString("d");
                    break;
                case FilterCriteria.Null:
                    comparisonStr = Application.LanguageHandler.AllText.Labels.T_Equals;
                    valueStr = "<NULL>";
                    break;
                case FilterCriteria.NotNull:
                    comparisonStr = Application.LanguageHandler.AllText.Labels.T_NotEquals;
                    valueStr = "<NULL>";
                    break;
                case FilterCriteria.DayOfWeek:
                    comparisonStr = Application.LanguageHandler.AllText.Labels.T_Equals;
                    num = CompareNumber;
                    // Only 0 to 6 map to a System.DayOfWeek name. Any other number, for example 9,
                    // is shown as digits.
                    if (num < 7 && num >= 0)
                        valueStr = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName((System.DayOfWeek)num);
                    else
                        valueStr = num.ToString();
                    break;
                case FilterCriteria.Month:
                    comparisonStr = Application.LanguageHandler.AllText.Labels.T_Equals;
                    num = CompareNumber;
                    // Numbers 1 to 12 are shown as the current culture's month name, for example 3
                    // as the name of March, and any other number appears as digits.
                    if (num < 13 && num > 0)
                        valueStr = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(num);
                    else
                        valueStr = num.ToString();
                    break;
                case FilterCriteria.DayOfMonth:
                    comparisonStr = Application.LanguageHandler.AllText.Labels.T_Equals;
                    // Example: CompareNumber 15 gives "15. " followed by the localized
                    // day-of-month label.
                    valueStr = CompareNumber + ". " + Application.LanguageHandler.AllText.Labels.T_DayOfMonth;
                    break;
                case FilterCriteria.EndOfMonth:
                    // Returns early, so EndOfMonth never gets the reference suffix that is added
                    // below.
                    return Application.LanguageHandler.AllText.Labels.T_EndOfMonth;
                default:
                    throw new NotImplementedException($"Criteria {Criteria} not implemented");
            }

            // For a reference assignment, the value text is followed by the reference's own text
            // in braces, rendered against the assignment's project.
            if (Assignment is ReferenceAssignment refAssignment)
                valueStr += " {" + refAssignment.Reference.ToString(refAssignment.Project) + "}";

            return comparisonStr + " " + valueStr;
        }
        /// <summary>
        /// Null and DBNull never match. The cast is an unboxing conversion, so a cell holding
        /// anything other than a boxed DateTime throws InvalidCastException. The comparison is
        /// exact, including the time of day.
        /// </summary>
        protected bool Equal(object value)
        {
            if (value == DBNull.Value || value == null)
                return false;

            DateTime compare = (DateTime)value;
            if (compare == _CompareValue)
                return true;

            return false;
        }
        /// <summary>
        /// Null and DBNull count as not equal, so they pass this filter.
        /// </summary>
        protected bool NotEqual(object value)
        {
            if (value == DBNull.Value || value == null)
                return true;

            DateTime compare = (DateTime)value;
            if (compare != _CompareValue)
                return true;

            return false;
        }
        /// <summary>
        /// Both Before predicates reject missing values.
        /// </summary>
        protected bool BeforeExclusive(object value)
        {
            if (value == DBNull.Value || value == null)
                return false;

            DateTime compare = (DateTime)value;
            if (compare < _CompareValue)
                return true;

            return false;

        }
        protected bool BeforeInclusive(object value)
        {
            if (value == DBNull.Value || value == null)
                return false;

            DateTime compare = (DateTime)value;
            if (compare <= _CompareValue)
                return true;

            return false;
        }

        /// <summary>
        /// Unlike the Before predicates, both After predicates let missing values pass.
        /// </summary>
        protected bool AfterExclusive(object value)
        {
            if (value == DBNull.Value || value == null)
                return true;

            DateTime compare = (DateTime)value;
            if (compare > _CompareValue)
                return true;

            return false;
        }
        protected bool AfterInclusive(object value)
        {
            if (value == DBNull.Value || value == null)
                return true;

            DateTime compare = (DateTime)value;
            if (compare >= _CompareValue)
                return true;

            return false;
        }

        /// <summary>
        /// Compares the numeric value of the DayOfWeek enum, Sunday 0 through Saturday 6, with the
        /// stored number.
        /// </summary>
        protected bool DayOfWeek(object value)
        {
            if (value == DBNull.Value || value == null)
                return false;

            DateTime cellValue = (DateTime)value;
            int intValue = (int)cellValue.DayOfWeek;

            if (intValue == _CompareNumber)
                return true;

            return false;

        }

        /// <summary>
        /// Reads the month number, 1 to 12, and compares it with CompareNumber, which converts the
        /// current Assignment value on each call.
        /// </summary>
        protected bool Month(object value)
        {
            if (value == DBNull.Value || value == null)
                return false;

            int monthValue = ((DateTime)value).Month;

            if (monthValue == CompareNumber)
                return true;

            return false;
        }

        /// <summary>
        /// Matches the day of the month, 1 to 31. A number above a month's length never matches in
        /// that month.
        /// </summary>
        protected bool DayOfMonth(object value)
        {
            if (value == DBNull.Value || value == null)
                return false;

            int monthValue = ((DateTime)value).Day;

            if (monthValue == CompareNumber)
                return true;

            return false;
        }
        /// <summary>
        /// Decides month end from the month's fixed length rather than a stored value. February
        /// ends on day 29 in leap years and day 28 otherwise, the four 30-day months end on day 30,
        /// and all other months on day 31. Example: day 30 of June passes, but day 30 of July does
        /// not.
        /// </summary>
        protected bool EndOfMonth(object value)
        {
            if (value == DBNull.Value || value == null)
                return false;

            DateTime valueDate = (DateTime)value;
            switch (valueDate.Month)
            {
                case 2:       // February
                    if (DateTime.IsLeapYear(valueDate.Year))
                        return valueDate.Day == 29;
                    return valueDate.Day == 28;
                case 4:     // April
                case 6:     // June
                case 9:     // September
                case 11:    // November
                    return valueDate.Day == 30;
                default:
                    return valueDate.Day == 31;
            }

        }
        /// <summary>
        /// The parameterless constructor seeds the current time, but the copied Assignment then
        /// replaces it. With no Assignment, the clone keeps none.
        /// </summary>
        public override BaseFilterSettings Clone()
        {
            return new DateFilterSettings() { Criteria = Criteria, Assignment = Assignment?.Clone() };
        }

        /// <summary>
        /// Gives the nested enum its own XML type name so it does not clash with the FilterCriteria
        /// enum nested in NumberFilterSettings.
        /// </summary>
        [System.Xml.Serialization.XmlType("DateFilterCriteria")]
        public enum FilterCriteria
        {
            /// <summary>
            /// Date values must be equal to the specified date.
            /// </summary>
            Equal,
            /// <summary>
            /// Date values must not be equal to the specified date.
            /// </summary>
            NotEqual,
            /// <summary>
            /// Date values must be before the specified date (not including).
            /// </summary>
            BeforeExclusive,
            /// <summary>
            /// Date values must be before the specified date (including).
            /// </summary>
            BeforeIncusive,
            /// <summary>
            /// Date values must be after the specified date (not including).
            /// </summary>
            AfterExclusive,
            /// <summary>
            /// Date values must be after the specified date (including).
            /// </summary>
            AfterInclusive,
            /// <summary>
            /// Day of the week corresponds to the specified number (monday = 1, sunday = 0)
            /// </summary>
            DayOfWeek,
            /// <summary>
            /// Month number corresponds to the specified number (january = 1, decemeber = 12)
            /// </summary>
            Month,
            /// <summary>
            /// Day of the month corresponds to the specified number
            /// </summary>
            DayOfMonth,
            /// <summary>
            /// Day is the end day of the month
            /// </summary>
            EndOfMonth,
            /// <summary>
            /// Null values
            /// </summary>
            Null,
            /// <summary>
            /// Not null values
            /// </summary>
            NotNull
        }
    }

}
