/*
 * Infers one column's type from a stream of values. SupportedTypes is an ordered ladder from
 * DBNull to string, and the detected type only moves forward along it. A suggestion matching the
 * current type counts as a confirmation; one further along replaces the type and restarts the
 * count at one; an earlier one is ignored. Text is parsed with the configured culture, while typed
 * input is judged by its runtime type. Detection is finished once confirmations reach
 * ConfirmThreshold.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Reflection.Emit;
using System.Text.RegularExpressions;

namespace Database.TableUtility
{
    public class TypeDetector
    {
        /// <summary>
        /// List index is the rank DetectType compares; string comes last and accepts any text.
        /// </summary>
        public static readonly List<System.Type> SupportedTypes = new List<System.Type>()
            {
                typeof(DBNull),
                typeof(bool),
                typeof(Guid),
                typeof(long),
                typeof(decimal),
                typeof(DateTime),
                typeof(string)
            };

        internal System.Type? _DataType;
        private int _ConfirmedTypeCount;
        private bool _TextInputNotNull;
        private bool _ValueAsText;
        public bool Finished { get; private set; }
        public int ConfirmThreshold { get; set; }

        /// <summary>
        /// Starts at DBNull's index 0, so leading nulls change nothing: DBNull is not further along
        /// than itself, and with _DataType still null no confirmation is counted.
        /// </summary>
        private int _CurrentTypeIndex = 0;
        private CultureInfo Culture;
        private HashSet<char> _RxDateSeparatorsAllowed = new HashSet<char>() { '/', '-', '.' };
        private Regex? _RxNumberGroup;

        public TypeDetector(bool valueAsText, int confirmThreshold) : this(valueAsText, confirmThreshold, CultureInfo.CurrentCulture)
        { }

        public TypeDetector(bool valueAsText, int confirmThreshold, CultureInfo cultInfo)
        {
            _ValueAsText = valueAsText;
            // A threshold of 0 or less behaves like 1.
            ConfirmThreshold = Math.Max(1, confirmThreshold);
            Finished = false;
            Culture = cultInfo;

            // A dot is a regex metacharacter and gets escaped, so de-DE yields \.(\d+) while en-US
            // yields ,(\d+).
            if (Culture.NumberFormat.NumberGroupSeparator.Equals("."))
                _RxNumberGroup = new Regex(string.Format(@"\{0}(\d+)", Culture.NumberFormat.NumberGroupSeparator));
            else
                _RxNumberGroup = new Regex(string.Format(@"{0}(\d+)", Culture.NumberFormat.NumberGroupSeparator));
        }

        /// <summary>
        /// Never run this while DetectType is running!!
        /// </summary>
        public Type GetDetectedType()
        {
            // A column that saw only nulls, or no values, is reported as string.
            if (_DataType == typeof(DBNull))
                return typeof(string);

            return _DataType ?? typeof(string);
        }

        public void DetectType(object? value)
        {
            if (_ValueAsText)
                _TextInputNotNull = value != null;

            // Example with threshold 2 and en-US text. "1" suggests long, so the type becomes long
            // with count 1. "2" confirms it, the count reaches 2 and the detector is Finished.
            // "1.5" is not a long, and decimal is allowed after long, so the type becomes decimal
            // with count 1 and Finished is false again.
            var suggestion = SuggestType(value);

            if (_DataType == suggestion)
                _ConfirmedTypeCount++;
            else
            {
                var suggIndex = SupportedTypes.IndexOf(suggestion);
                if (suggIndex > _CurrentTypeIndex)
                {
                    _CurrentTypeIndex = suggIndex;
                    _DataType = suggestion;
                    _ConfirmedTypeCount = 1;
                }
            }

            Finished = _ConfirmedTypeCount >= ConfirmThreshold;
        }

        private Type? SuggestType(object? value)
        {
            if (_ValueAsText)
            {
                // DetectType set _TextInputNotNull from this same value, so a null text value
                // always suggests DBNull.
                if (value is null && !_TextInputNotNull)
                    return typeof(DBNull);

                Type? foundType = null;
                string? stringValue = (value is null) ? null : value.ToString();

                bool needsToFindAnotherType = false;
                if (_DataType is not null)
                {
                    if (value == null || IsStringOfType(stringValue, _DataType))
                        foundType = _DataType;
                    else
                    {
                        // We have found a type already, but this value is different
                        // => we need to confirm it
                        needsToFindAnotherType = true;
                    }
                }
                else
                {
                    // No type was found yet
                    needsToFindAnotherType = true;
                }

                // There was a type found before, but this value is not so find another one
                // In case of DBNull, the last found type will be used
                if (needsToFindAnotherType)
                {
                    // The search starts at the current rank, so it never suggests an earlier type.
                    // String at the end always qualifies, so some type is always found.
                    for (int i = _CurrentTypeIndex; i < SupportedTypes.Count; i++)
                    {
                        if (CanHoldEarlierValues(SupportedTypes[i]) && IsStringOfType(stringValue, SupportedTypes[i]))
                        {
                            foundType = SupportedTypes[i];
                            break;
                        }
                    }
                }

                // Exception for long types starting with 0000
                if (foundType == typeof(long) && (stringValue is not null) && stringValue.StartsWith("0") && stringValue.Length > 1)
                {
                    // Since string is the last rank, "007" turns the column into string
                    // permanently; a single "0" stays long.
                    return typeof(string);
                }

                return foundType;
            }
            else
            {
                // Typed input must have exactly one of the supported runtime types, so an int, for
                // example, throws.
                if (value is not null)
                    if (SupportedTypes.Contains(value.GetType()))
                        return value.GetType();
                    else
                        throw new Exception("Type " + value.GetType().Name + " is not supported by the Database");
                else
                    return typeof(DBNull);
            }
        }

        private bool CanHoldEarlierValues(Type t)
        {
            // Values already accepted as the current type must still parse as the new one.
            if (_DataType is null || _DataType == typeof(DBNull) || t == typeof(string) || t == _DataType)
                return true;

            // Beyond nulls, string and the same type, the only widening allowed is long to
            // decimal. After bool, a value like "5" therefore becomes string rather than long.
            return _DataType == typeof(long) && t == typeof(decimal);
        }

        private bool IsStringOfType(string? value, Type t)
        {
            if (t == typeof(string))
                return true;

            if (string.IsNullOrWhiteSpace(value))
                return false;

            if (t == typeof(long))
                return long.TryParse(value, NumberStyles.Integer, Culture, out _);

            if (t == typeof(decimal))
            {
                if (_RxNumberGroup is not null)
                {
                    // For a dot or comma group separator, every group after a separator must have
                    // exactly three digits. So "1,234.5" passes under en-US, while "1,23" is
                    // rejected before parsing.
                    if (Culture.NumberFormat.NumberGroupSeparator.Equals(".") || Culture.NumberFormat.NumberGroupSeparator.Equals(","))
                    {
                        if (value.Contains(Culture.NumberFormat.NumberGroupSeparator))
                        {
                            foreach (Match match in _RxNumberGroup.Matches(value))
                            {
                                try
                                {
                                    if (match.Groups.Count == 2)
                                    {
                                        if (match.Groups[^1].Value.Length != 3)
                                            return false;

                                    }
                                }
                                catch (Exception)
                                { }
                            }
                        }
                    }
                }

                return decimal.TryParse(value, NumberStyles.Number, Culture, out _);
            }

            if (t == typeof(DateTime))
            {
                // With a single dot, "1.5" is never taken as a date.
                if (!IsPossibleDateString(value))
                    return false;

                return DateTime.TryParse(value, Culture, DateTimeStyles.None, out _);
            }

            if (t == typeof(bool))
                return bool.TryParse(value, out _);

            if (t == typeof(Guid))
                return Guid.TryParse(value, out _);

            return false;
        }

        /// <summary>
        /// The first separator from the set that occurs in the value decides, and it must appear
        /// exactly twice. So "2024-01-05" passes, while "1-2" and "1-2-3-4" fail.
        /// </summary>
        private bool IsPossibleDateString(string value)
        {
            // Check if its even possible to be a date input String
            if (!string.IsNullOrWhiteSpace(value))
            {
                // This contains a possible date string format
                foreach (var c in _RxDateSeparatorsAllowed)
                    if (value.Contains(c))
                    {
                        int counter = 0;
                        foreach (var f in value)
                        {
                            if (f.Equals(c))
                                counter++;
                            if (counter > 2)
                                return false;
                        }

                        if (counter == 2)
                            return true;
                        else
                            return false;
                    }
            }

            return false;
        }

        public void SetCulture(CultureInfo info)
        {
            // A null culture keeps the current one; the regex is rebuilt either way.
            if (info is not null)
                Culture = info;

            if (Culture.NumberFormat.NumberGroupSeparator.Equals("."))
                _RxNumberGroup = new Regex(string.Format(@"\{0}(\d+)", Culture.NumberFormat.NumberGroupSeparator));
            else
                _RxNumberGroup = new Regex(string.Format(@"{0}(\d+)", Culture.NumberFormat.NumberGroupSeparator));
        }
    }
}
