using System;

namespace Database.TableOperations.Filters.Schemas
{
    /// <summary>
    /// Each constructor sets either CompareValue or CompareLength, and the other keeps its default
    /// of null or 0.
    /// </summary>
    public abstract class BaseTextFilter : BaseCondition
    {
        public override Type DataType { get { return typeof(string); } }
        public string CompareValue { get; protected set; }
        public int CompareLength { get; protected set; }
        /// <summary>
        /// CaseSensitive defaults to false. Each subclass decides whether it uses it.
        /// </summary>
        public bool CaseSensitive { get; set; }

        /// <summary>
        /// Base class for various string comparison methods
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public BaseTextFilter(string columnName, string compareValue)
            : base(columnName)
        {
            CompareValue = compareValue;
        }

        /// <summary>
        /// Base class for various string comparison methods
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareLength"></param>
        public BaseTextFilter(string columnName, int compareLength)
            : base(columnName)
        {
            // This constructor is for length-based tests, so CompareValue stays null.
            CompareLength = compareLength;
        }
    }
}
