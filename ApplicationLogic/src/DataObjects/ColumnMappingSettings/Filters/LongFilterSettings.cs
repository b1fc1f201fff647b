/*
 * Filters long integer columns with the numeric criteria of NumberFilterSettings, comparing each
 * cell against a compare value stored in the inherited Assignment. GetFilterFunction caches that
 * value in a field and returns one predicate. GetSettingsDisplayString renders the criterion
 * symbol and the value through GetComparisonString.
 */
using ApplicationLogic.Assignments;
using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    [Serializable]
    public class LongFilterSettings : NumberFilterSettings
    {
        /// <summary>
        /// Snapshot read by the predicates. It changes only when GetFilterFunction runs, so edits
        /// to Assignment after that call do not reach an existing delegate.
        /// </summary>
        protected long _CompareValue;

        [System.Xml.Serialization.XmlIgnore]
        public long CompareValue
        {
            // With no assigned object, Convert.ToInt64(null) yields 0, so an unset filter compares
            // against zero.
            get { return Convert.ToInt64(Assignment?.FirstAssignedDataObject?.Value); }
            set { Assignment = new ValueAssignment(new NumberDataObject(value)); }
        }

        public override Type DataType { get { return typeof(long); } }

        public LongFilterSettings() : base()
        {
        }

        /// <summary>
        /// Passes the criterion to the base constructor and stores the number as a fixed value
        /// assignment.
        /// </summary>
        public LongFilterSettings(FilterCriteria filterCriteria, long compareValue) : base(filterCriteria)
        {
            Assignment = new ValueAssignment(new NumberDataObject(compareValue));
        }

        public override Func<object, bool> GetFilterFunction()
        {
            // Taken once for every criterion, even Null and NotNull, before the switch picks the
            // predicate. Criteria not listed throw NotImplementedException.
            _CompareValue = CompareValue;
            switch (Criteria)
            {
                case FilterCriteria.Equal:
                    return Equal;
                case FilterCriteria.NotEqual:
                    return NotEqual;
                case FilterCriteria.Greater:
                    return Greater;
                case FilterCriteria.GreaterOrEqual:
                    return GreaterOrEqual;
                case FilterCriteria.Lesser:
                    return Lesser;
                case FilterCriteria.LesserOrEqual:
                    return LesserOrEqual;
                case FilterCriteria.Null:
                    return Null;
                case FilterCriteria.NotNull:
                    return NotNull;
                default:
                    throw new NotImplementedException($"Criteria {Criteria} is not implemented");
            }
        }

        /// <summary>
        /// Example: LesserOrEqual with 10 gives "&lt;= 10", and a reference assignment adds the
        /// reference text in braces after the number.
        /// </summary>
        public override string GetSettingsDisplayString()
        {
            if (Assignment is ReferenceAssignment refAssignment)
                return GetComparisonString(CompareValue.ToString() + " {" + refAssignment.Reference.ToString(refAssignment.Project) + "}");

            return GetComparisonString(CompareValue.ToString());
        }

        private bool Equal(object value)
        {
            // Null and DBNull never match.
            if (value == DBNull.Value || value == null)
                return false;

            // The cast unboxes, so the cell must hold a boxed long. A boxed int throws
            // InvalidCastException even though the value would fit.
            long compare = (long)value;
            if (compare == _CompareValue)
                return true;

            return false;
        }

        private bool NotEqual(object value)
        {
            // Missing values count as different from the compare value and pass.
            if (value == DBNull.Value || value == null)
                return true;

            long compare = (long)value;
            return compare != _CompareValue;
        }

        private bool Greater(object value)
        {
            // Both Greater predicates reject missing values.
            if (value == DBNull.Value || value == null)
                return false;

            long compare = (long)value;
            if (compare > _CompareValue)
                return true;

            return false;
        }

        private bool GreaterOrEqual(object value)
        {
            if (value == DBNull.Value || value == null)
                return false;

            long compare = (long)value;
            if (compare >= _CompareValue)
                return true;

            return false;
        }

        private bool Lesser(object value)
        {
            // Both Lesser predicates let missing values pass, the opposite of the Greater pair.
            if (value == DBNull.Value || value == null)
                return true;

            long compare = (long)value;
            if (compare < _CompareValue)
                return true;

            return false;

        }

        private bool LesserOrEqual(object value)
        {
            if (value == DBNull.Value || value == null)
                return true;

            long compare = (long)value;
            if (compare <= _CompareValue)
                return true;

            return false;
        }
        public override BaseFilterSettings Clone()
        {
            // The clone gets the criterion and a copy of Assignment but starts with an empty
            // snapshot until GetFilterFunction is called on it.
            return new LongFilterSettings() { Criteria = Criteria, Assignment = Assignment?.Clone() };
        }

    }

}
