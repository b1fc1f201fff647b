/*
 * Holds one argument's text together with the settings for reading it: whether it is a list, which
 * delimiter splits it, a culture and a date-time format. The delimiter starts as the shared
 * default ";".
 */
using System;
using System.Globalization;

namespace HeadlessFramework
{
    class ParameterArgsWrapper
    {
        public bool IsList { get; set; }

        public bool IsCustomListDelimiter
        {
            get
            {
                // True for any delimiter other than ";", including the empty string that a null or
                // empty assignment stores.
                return !_defaultListDelimiter.Equals(_listLimiter);
            }
        }

        public string ListDelimiter
        {
            get
            {
                return _listLimiter;
            }
            set
            {
                // Null and empty both store "", so the getter never returns null.
                if (!string.IsNullOrEmpty(value))
                {
                    _listLimiter = value;
                }
                else
                {
                    _listLimiter = "";
                }
            }
        }

        public string ArgValueString { get; set; }

        public CultureInfo Culture { get; set; }

        public string DateTimeParseFormat { get; set; }

        private static string _defaultListDelimiter = ";";
        private string _listLimiter = _defaultListDelimiter;

        public ParameterArgsWrapper(string psArgString)
        {
            // Whitespace-only input is not empty here, so it trims to "" rather than becoming
            // null.
            if (!string.IsNullOrEmpty(psArgString))
            {
                ArgValueString = psArgString.Trim();
            }
            else
            {
                ArgValueString = null;
            }
            // Every wrapper starts as a non-list; callers switch list handling on afterwards.
            IsList = false;
        }
    }
}
