using ApplicationLogic.Assignments;
using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    /// <summary>
    /// Shared base for long and decimal filters. The XmlInclude attributes let the serializer write
    /// and read the concrete subclasses.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(LongFilterSettings))]
    [System.Xml.Serialization.XmlInclude(typeof(DecimalFilterSettings))]
    public abstract class NumberFilterSettings : BaseFilterSettings
    {
        /// <summary>
        /// The criteria is stored here so that both subclasses share one enum and one display
        /// mapping.
        /// </summary>
        public FilterCriteria Criteria { get; set; }

        public NumberFilterSettings() : base()
        {
        }

        public NumberFilterSettings(FilterCriteria criteria) : base()
        {
            Criteria = criteria;
        }

        /// <summary>
        /// Turns the criteria into an operator and joins it to the value, for example "&lt;= 42".
        /// For Null and NotNull the passed value is replaced with "&lt;NULL&gt;".
        /// </summary>
        protected string GetComparisonString(string value)
        {
            string comparisonString;

            switch (Criteria)
            {
                case FilterCriteria.Equal:
                    comparisonString = "=";
                    break;
                case FilterCriteria.NotEqual:
                    comparisonString = "<>";
                    break;
                case FilterCriteria.Greater:
                    comparisonString = ">";
                    break;
                case FilterCriteria.GreaterOrEqual:
                    comparisonString = ">=";
                    break;
                case FilterCriteria.Lesser:
                    comparisonString = "<";
                    break;
                case FilterCriteria.LesserOrEqual:
                    comparisonString = "<=";
                    break;
                case FilterCriteria.Null:
                    comparisonString = "=";
                    value = "<NULL>";
                    break;
                case FilterCriteria.NotNull:
                    comparisonString = "<>";
                    value = "<NULL>";
                    break;
                default:
                    throw new NotImplementedException($"Criteria {Criteria} is not implemented");
            }


            return comparisonString + " " + value;
        }


        /// <summary>
        /// Members are serialized by name, so renaming a member breaks saved settings, while
        /// reordering them does not.
        /// </summary>
        [System.Xml.Serialization.XmlType("NumberFilterCriteria")]
        public enum FilterCriteria
        {
            /// <summary>
            /// Number values must be greater than the specified number.
            /// </summary>
            Greater,
            /// <summary>
            /// Number values must be lesser than the specified number.
            /// </summary>
            Lesser,
            /// <summary>
            /// Number values must be greater or equal to the specified number.
            /// </summary>
            GreaterOrEqual,
            /// <summary>
            /// Number values must be lesser or equal to the specified number.
            /// </summary>
            LesserOrEqual,
            /// <summary>
            /// Number values must be equal to the specified number.
            /// </summary>
            Equal,
            /// <summary>
            /// Number values must be not equal to the specified number.
            /// </summary>
            NotEqual,
            /// <summary>
            /// Null values
            /// </summary>
            Null,
            /// <summary>
            /// Not null values
            /// </summary>
            NotNull,
        }
    }

}
