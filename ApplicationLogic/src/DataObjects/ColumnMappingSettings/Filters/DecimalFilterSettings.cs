/*
 * Filters decimal columns with the numeric criteria of NumberFilterSettings, comparing each cell
 * against a compare value stored in the inherited Assignment. GetFilterFunction caches that value
 * in a field and returns one predicate. GetSettingsDisplayString renders the criterion symbol and
 * the value through the shared GetComparisonString.
 */
using ApplicationLogic.Assignments;
using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    [Serializable]
    public class DecimalFilterSettings : NumberFilterSettings
    {
        /// <summary>
        /// Snapshot read by the predicates, refreshed only when GetFilterFunction runs.
        /// </summary>
        private decimal _CompareValue;

        [System.Xml.Serialization.XmlIgnore]
        public decimal CompareValue
        {
            // With no assigned object, Convert.ToDecimal(null) yields 0, so an unset filter
            // compares against zero.
            get { return Convert.ToDecimal(Assignment?.FirstAssignedDataObject?.Value); }
            set { Assignment = new ValueAssignment(new NumberDataObject(value)); }
        }

        public override Type DataType { get { return typeof(decimal); } }

        public DecimalFilterSettings() : base()
        {
        }

        public DecimalFilterSettings(FilterCriteria filterCriteria, decimal compareValue) : base(filterCriteria)
        {
            Assignment = new ValueAssignment(new NumberDataObject(compareValue));
        }

        /// <summary>
        /// Caches the compare value for every criterion, including Null and NotNull, which do not
        /// use it, then returns the matching predicate. Criteria not listed throw
        /// NotImplementedException.
        /// </summary>
        public override Func<object, bool> GetFilterFunction()
        {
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
        /// Example: Greater with 5 gives "&gt; 5", and with a reference assignment it gives "&gt; 5
        /// {reference}". For Null and NotNull, GetComparisonString replaces the whole value, so the
        /// reference text is dropped.
        /// </summary>
        public override string GetSettingsDisplayString()
        {
            if (Assignment is ReferenceAssignment refAssignment)
                return GetComparisonString(CompareValue.ToString() + " {" + refAssignment.Reference.ToString(refAssignment.Project) + "}");

            return GetComparisonString(CompareValue.ToString());
        }

        /// <summary>
        /// The cast unboxes, so only a boxed decimal is accepted. A boxed int or double throws
        /// InvalidCastException.
        /// </summary>
        private bool Equal(object value)
        {
            if (value == DBNull.Value || value == null)
                return false;

            decimal compare = (decimal)value;
            if (compare == _CompareValue)
                return true;

            return false;
        }

        /// <summary>
        /// Missing values are treated as not equal and pass.
        /// </summary>
        private bool NotEqual(object value)
        {
            if (value == DBNull.Value || value == null)
                return true;

            decimal compare = (decimal)value;
            if (compare != _CompareValue)
                return true;

            return false;
        }

        /// <summary>
        /// Both Greater predicates reject missing values.
        /// </summary>
        private bool Greater(object value)
        {
            if (value == DBNull.Value || value == null)
                return false;

            decimal compare = (decimal)value;
            if (compare > _CompareValue)
                return true;

            return false;
        }

        private bool GreaterOrEqual(object value)
        {
            if (value == DBNull.Value || value == null)
                return false;

            decimal compare = (decimal)value;
            if (compare >= _CompareValue)
                return true;

            return false;
        }

        /// <summary>
        /// Both Lesser predicates let missing values pass, the opposite of the Greater pair.
        /// </summary>
        private bool Lesser(object value)
        {
            if (value == DBNull.Value || value == null)
                return true;

            decimal compare = (decimal)value;
            if (compare < _CompareValue)
                return true;

            return false;

        }

        private bool LesserOrEqual(object value)
        {
            if (value == DBNull.Value || value == null)
                return true;

            decimal compare = (decimal)value;
            if (compare <= _CompareValue)
                return true;

            return false;
        }
        /// <summary>
        /// Copies Criteria and Assignment but not the cached snapshot, so the clone needs its own
        /// GetFilterFunction call before its predicates are used.
        /// </summary>
        public override BaseFilterSettings Clone()
        {
            return new DecimalFilterSettings() { Criteria = Criteria, Assignment = Assignment?.Clone() };
        }

    }

}
