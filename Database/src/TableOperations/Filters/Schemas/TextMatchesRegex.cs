/*
 * Accepts text cells in which the pattern given as CompareValue finds a match; null and
 * DBNull.Value are rejected.
 */
using System;
using System.Text.RegularExpressions;

namespace Database.TableOperations.Filters.Schemas
{
    public sealed class TextMatchesRegex : BaseTextFilter
    {
        private Regex _Regex;
        /// <summary>
        /// Query to find strings using a given regex. 
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="compareValue"></param>
        public TextMatchesRegex(string columnName, string compareValue)
            : base(columnName, compareValue)
        {
            // Built once with RegexOptions.Compiled so every row reuses it; an invalid pattern
            // throws ArgumentException here.
            _Regex = new Regex(compareValue, RegexOptions.Compiled);
        }

        public override bool AcceptValue(object value)
        {
            if (value == DBNull.Value || value == null)
            {
                return false;
            }
            else
            {
                // IsMatch succeeds on a match anywhere in the string unless the pattern is
                // anchored, so "ab" matches "cabd".
                return _Regex.IsMatch((string)value);
            }
        }
    }
}
