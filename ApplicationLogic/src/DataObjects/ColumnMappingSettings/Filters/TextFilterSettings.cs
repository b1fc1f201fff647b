/*
 * Builds predicates that test a single column value as text. GetFilterFunction reads Criteria,
 * prepares the compare text or length once, and returns one of the private test methods as a
 * Func<object, bool>. The compare data lives in the inherited Assignment, which CompareValue and
 * CompareLength both read and overwrite, so setting one replaces the other. CaseSensitive and
 * TrimText shape both the compare text and each tested value through ApplyTextOptions. The
 * prepared values sit in shared fields, so a later GetFilterFunction call changes what previously
 * returned delegates compare against.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using ApplicationLogic.Assignments;
using NordaRa.Common;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;

[Serializable]
public class TextFilterSettings : BaseFilterSettings
{
    /// <summary>
    /// The XmlType attribute gives this nested enum a distinct XML type name, and members are
    /// written by name, so renaming one breaks saved filters; WildCard and Condition have no case
    /// in GetFilterFunction or GetSettingsDisplayString, so both methods throw for them.
    /// </summary>
    [System.Xml.Serialization.XmlType("TextFilterCriteria")]
    public enum FilterCriteria
    {
        Equal, NotEqual, Contains, ContainsNot, StartsWith, NotStartsWith, EndsWith, NotEndsWith,
        ContainsTextThatSoundsLike,
        DoesNotContainTextThatSoundsLike, SoundsLike, SoundsNotLike, Regex, LengthEquals, LengthEqualsNot, LongerThan,
        ShorterThan, Null, NotNull,
        IsNumeric, IsNotNumeric, IsNotDate, IsDate,
        WildCard, Condition
    }

    /// <summary>
    /// The data that defines the filter criteria
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public string CompareValue
    {
        // Reads the first assigned object's value as text, giving null when there is no assignment
        // or no value; the setter replaces the whole Assignment, including a reference assignment.
        get { return Assignment?.FirstAssignedDataObject?.Value?.ToString(); }
        set { Assignment = new ValueAssignment(new TextDataObject(value)); }
    }

    /// <summary>
    /// Snapshot of CompareLength taken by GetFilterFunction for the length criteria; the length
    /// tests read this field rather than the property.
    /// </summary>
    protected int _CompareLength;

    /// <summary>
    /// Compare text after ApplyTextOptions, set by GetFilterFunction for the text and sound
    /// criteria; every returned delegate reads it, so it always holds the value from the most
    /// recent call.
    /// </summary>
    private string EffectiveCompareValue;

    /// <summary>
    /// The length for length filters
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public int CompareLength
    {
        // Convert.ToInt32 turns a missing value into 0, so with no assignment the length tests
        // compare against 0; a non-numeric text value makes it throw a FormatException.
        get { return Convert.ToInt32(Assignment?.FirstAssignedDataObject?.Value); }
        set { Assignment = new ValueAssignment(new NumberDataObject(value)); }
    }

    /// <summary>
    /// True if the comparison should be case sensitive
    /// </summary>
    public bool CaseSensitive { get; set; }

    /// <summary>
    /// True if the comparison should be trim sensitive (ignore spaces at the start and end of the text)
    /// </summary>
    public bool TrimText { get; set; }

    /// <summary>
    /// the filter criteria
    /// </summary>
    public FilterCriteria Criteria { get; set; }

    /// <summary>
    /// The input data type of values handled by this filter
    /// </summary>
    public override Type DataType { get { return typeof(string); } }

    /// <summary>
    /// Simple ctor
    /// </summary>
    public TextFilterSettings()
    {
        // Each constructor must fill the culture list; with an empty list IsNumeric's loop never
        // runs and no numeric text is accepted.
        InitCultInfoList();
    }

    /// <summary>
    /// Field initializers run before any constructor body, so this list exists when
    /// InitCultInfoList adds to it, even though it is declared after a constructor.
    /// </summary>
    private List<CultureInfo> _cultList = new();

    /// <summary>
    /// Simple ctor
    /// </summary>
    /// <param name="filterCriteria">The filter criteria</param>
    /// <param name="compareValue">The comparison value for string comparisons</param>
    public TextFilterSettings(FilterCriteria filterCriteria, string compareValue)
    {
        InitCultInfoList();
        Criteria = filterCriteria;
        // The compare text is stored as a text data object; reading CompareLength afterwards
        // converts that text to an int.
        Assignment = new ValueAssignment(new TextDataObject(compareValue));
    }

    /// <summary>
    /// Simple ctor
    /// </summary>
    /// <param name="filterCriteria">The filter criteria</param>
    /// <param name="compareLength">The length to compare to</param>
    public TextFilterSettings(FilterCriteria filterCriteria, int compareLength)
    {
        InitCultInfoList();
        Criteria = filterCriteria;
        // Storing a number means CompareValue returns its string form, which
        // GetSettingsDisplayString shows for the length criteria.
        Assignment = new ValueAssignment(new NumberDataObject(compareLength));
    }

    /// <summary>
    /// Eight cultures with differing decimal and thousands separators; IsNumeric tries them in this
    /// order and stops at the first one that parses.
    /// </summary>
    private void InitCultInfoList()
    {
        _cultList.Add(CultureInfo.CreateSpecificCulture("en-US"));
        _cultList.Add(CultureInfo.CreateSpecificCulture("en-GB"));
        _cultList.Add(CultureInfo.CreateSpecificCulture("de-DE"));
        _cultList.Add(CultureInfo.CreateSpecificCulture("de-AT"));
        _cultList.Add(CultureInfo.CreateSpecificCulture("de-CH"));
        _cultList.Add(CultureInfo.CreateSpecificCulture("fr-FR"));
        _cultList.Add(CultureInfo.CreateSpecificCulture("it-IT"));
        _cultList.Add(CultureInfo.CreateSpecificCulture("it-CH"));
    }

    /// <summary>
    /// NumberStyles.Any accepts surrounding whitespace, a leading or trailing sign, parentheses,
    /// thousands separators, a decimal point, an exponent and a currency symbol.
    /// </summary>
    private System.Globalization.NumberStyles _styleAny = System.Globalization.NumberStyles.Any;
    /// <summary>
    /// NumberStyles.HexNumber accepts hex digits with surrounding whitespace but no 0x prefix, so
    /// IsNumeric strips the prefix before parsing.
    /// </summary>
    private System.Globalization.NumberStyles _styleHex = System.Globalization.NumberStyles.HexNumber;

    /// <summary>
    /// Retrieves the filter function for the filter
    /// </summary>
    /// <returns>The filter function for the filter</returns>
    public override Func<object, bool> GetFilterFunction()
    {
        // Text and sound criteria normalize the compare value once, using the same trim and case
        // rules later applied to each tested value, so both sides match in form. Regex reads
        // CompareValue unchanged on each call, and the null, numeric and date tests need no
        // compare data.
        switch (Criteria)
        {
            case FilterCriteria.Equal:
                EffectiveCompareValue = ApplyTextOptions(CompareValue);
                return Equal;
            case FilterCriteria.NotEqual:
                EffectiveCompareValue = ApplyTextOptions(CompareValue);
                return NotEqual;
            case FilterCriteria.Contains:
                EffectiveCompareValue = ApplyTextOptions(CompareValue);
                return Contains;
            case FilterCriteria.ContainsNot:
                EffectiveCompareValue = ApplyTextOptions(CompareValue);
                return NotContains;
            case FilterCriteria.StartsWith:
                EffectiveCompareValue = ApplyTextOptions(CompareValue);
                return StartsWith;
            case FilterCriteria.NotStartsWith:
                EffectiveCompareValue = ApplyTextOptions(CompareValue);
                return NotStartsWith;
            case FilterCriteria.EndsWith:
                EffectiveCompareValue = ApplyTextOptions(CompareValue);
                return EndsWith;
            case FilterCriteria.NotEndsWith:
                EffectiveCompareValue = ApplyTextOptions(CompareValue);
                return NotEndsWith;
            case FilterCriteria.LengthEquals:
                // Length criteria copy the number once; only trimming applies to tested values,
                // since case has no effect on length.
                _CompareLength = CompareLength;
                return LenghtEquals;
            case FilterCriteria.LengthEqualsNot:
                _CompareLength = CompareLength;
                return LenghtEqualsNot;
            case FilterCriteria.LongerThan:
                _CompareLength = CompareLength;
                return LongerThan;
            case FilterCriteria.ShorterThan:
                _CompareLength = CompareLength;
                return ShorterThan;
            case FilterCriteria.Null:
                return Null;
            case FilterCriteria.NotNull:
                return NotNull;
            case FilterCriteria.ContainsTextThatSoundsLike:
                EffectiveCompareValue = ApplyTextOptions(CompareValue);
                return ContainsTextThatSoundsLike;
            case FilterCriteria.DoesNotContainTextThatSoundsLike:
                EffectiveCompareValue = ApplyTextOptions(CompareValue);
                return DoesNotContainTextThatSoundsLike;
            case FilterCriteria.SoundsLike:
                EffectiveCompareValue = ApplyTextOptions(CompareValue);
                return SoundsLike;
            case FilterCriteria.SoundsNotLike:
                EffectiveCompareValue = ApplyTextOptions(CompareValue);
                return SoundsNotLike;
            case FilterCriteria.Regex:
                return Matches;
            case FilterCriteria.IsNumeric:
                return IsNumeric;
            case FilterCriteria.IsNotNumeric:
                return IsNotNumeric;
            case FilterCriteria.IsDate:
                return IsDate;
            case FilterCriteria.IsNotDate:
                return IsNotDate;
        }

        // Reached for criteria without a case, namely WildCard and Condition, and for values
        // outside the enum.
        throw new NotImplementedException($"Criteria {Criteria} is not implemented");
    }

    /// <summary>
    /// Retrieves a speaking representation of the settings
    /// </summary>
    /// <returns></returns>
    public override string GetSettingsDisplayString()
    {
        // The result is the label followed by the value in single quotes, e.g. Contains with "abc"
        // gives the Contains label, then 'abc'; for a length criterion the value is the stored
        // number as text.
        var dispArray1 = CompareValue;
        // A reference assignment appends its reference text in braces after the compare value,
        // rendered for the project it belongs to.
        if (Assignment is ReferenceAssignment refAss)
        {
            dispArray1 += " {" + refAss.Reference.ToString(refAss.Project) + "}";
        }

        var dispArray2 = "";
        switch (Criteria)
        {
            case FilterCriteria.Equal:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_Equals;
                break;
            case FilterCriteria.NotEqual:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_NotEquals;
                break;
            case FilterCriteria.Contains:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_Contains;
                break;
            case FilterCriteria.ContainsNot:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_ContainsNot;
                break;
            case FilterCriteria.StartsWith:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_StartsWith;
                break;
            case FilterCriteria.NotStartsWith:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_NotStartsWith;
                break;
            case FilterCriteria.EndsWith:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_EndsWith;
                break;
            case FilterCriteria.NotEndsWith:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_NotEndsWith;
                break;
            case FilterCriteria.LengthEquals:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_LengthEquals;
                break;
            case FilterCriteria.LengthEqualsNot:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_LengthNotEquals;
                break;
            case FilterCriteria.LongerThan:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_LongerThan;
                break;
            case FilterCriteria.ShorterThan:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_ShorterThan;
                break;
            case FilterCriteria.Null:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_Equals;
                // Null and NotNull reuse the equals and not-equals labels and show a <NULL> marker
                // in place of the compare value.
                dispArray1 = "<NULL>";
                break;
            case FilterCriteria.NotNull:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_NotEquals;
                dispArray1 = "<NULL>";
                break;
            case FilterCriteria.ContainsTextThatSoundsLike:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_ContainsTextThatSoundsLike;
                break;
            case FilterCriteria.DoesNotContainTextThatSoundsLike:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_DoesNotContainTextThatSoundsLike;
                break;
            case FilterCriteria.SoundsLike:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_SoundsLike;
                break;
            case FilterCriteria.SoundsNotLike:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_SoundsNotLike;
                break;
            case FilterCriteria.Regex:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_MatchesPattern;
                break;
            case FilterCriteria.IsNumeric:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_IsNumeric;
                // The numeric and date tests take no compare value, so an empty pair of quotes
                // follows the label.
                dispArray1 = "";
                break;
            case FilterCriteria.IsNotNumeric:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_IsNotNumeric;
                dispArray1 = "";
                break;
            case FilterCriteria.IsDate:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_IsDate;
                dispArray1 = "";
                break;
            case FilterCriteria.IsNotDate:
                dispArray2 = Application.LanguageHandler.AllText.Labels.T_IsNotDate;
                dispArray1 = "";
                break;
            default:
                throw new NotImplementedException($"Criteria {Criteria} is not implemented");
        }

        return dispArray2 + " '" + dispArray1 + "'";
    }

    /// <summary>
    /// Null or empty input comes back unchanged; otherwise the text is lower-cased with the current
    /// culture unless CaseSensitive is set.
    /// </summary>
    private string ToCaseSensitive(string text)
    {
        if ((string.IsNullOrEmpty(text)))
        {
            return text;
        }

        if (!CaseSensitive)
        {
            return text.ToLower();
        }

        return text;
    }

    /// <summary>
    /// Null or empty input comes back unchanged; whitespace is stripped from both ends only when
    /// TrimText is set.
    /// </summary>
    private string ToTrimText(string text)
    {
        if ((string.IsNullOrEmpty(text)))
        {
            return text;
        }

        if (TrimText)
        {
            return text.Trim();
        }

        return text;
    }

    private string ApplyTextOptions(string text)
    {
        // Trimming runs before case folding, and both the compare value and each tested value pass
        // through here: with TrimText set and CaseSensitive off, compare " Abc " becomes "abc",
        // and a tested "ABC " also becomes "abc", so Equal returns true.
        return ToCaseSensitive(ToTrimText(text));
    }

    private bool Equal(object value)
    {
        // The positive tests treat DBNull and null as no match, while their Not counterparts
        // return true for them, so null values always land on the negative side.
        if (((value == DBNull.Value) || (value == null)))
        {
            return false;
        }

        // A Guid is compared through its string form; any other non-string value becomes null
        // through the as cast and so equals the compare value only when that is null too.
        if (value is Guid)
        {
            value = ((Guid)value).ToString();
        }

        // String == compares ordinally, so culture plays no part beyond the optional lower-casing.
        return EffectiveCompareValue == ApplyTextOptions(value as string);
    }

    private bool NotEqual(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            return true;
        }

        if (value is Guid)
        {
            value = ((Guid)value).ToString();
        }

        return EffectiveCompareValue != ApplyTextOptions(value as string);
    }

    private bool Contains(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            return false;
        }

        if (value is Guid)
        {
            value = ((Guid)value).ToString();
        }

        // Contains(string) compares ordinally, whereas the StartsWith and EndsWith calls below,
        // given a string argument, use the current culture's comparison.
        return ApplyTextOptions(value as string).Contains(EffectiveCompareValue);
    }

    private bool NotContains(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            return true;
        }

        if (value is Guid)
        {
            value = ((Guid)value).ToString();
        }

        return !(ApplyTextOptions(value as string).Contains(EffectiveCompareValue));
    }

    private bool StartsWith(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            return false;
        }

        if (value is Guid)
        {
            value = ((Guid)value).ToString();
        }

        return ApplyTextOptions(value as string).StartsWith(EffectiveCompareValue);
    }

    private bool NotStartsWith(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            return true;
        }

        if (value is Guid)
        {
            value = ((Guid)value).ToString();
        }

        return !((ApplyTextOptions(value as string)).StartsWith(EffectiveCompareValue));
    }

    private bool EndsWith(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            return false;
        }

        if (value is Guid)
        {
            value = ((Guid)value).ToString();
        }

        return ApplyTextOptions(value as string).EndsWith(EffectiveCompareValue);
    }

    private bool NotEndsWith(object value)
    {
        if ((value == DBNull.Value) || (value == null))
        {
            return true;
        }

        if (value is Guid)
        {
            value = ((Guid)value).ToString();
        }

        return !((ApplyTextOptions(value as string)).EndsWith(EffectiveCompareValue));
    }

    private bool LenghtEquals(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            return false;
        }

        if (value is Guid)
        {
            value = ((Guid)value).ToString();
        }

        // Length is taken after optional trimming but without case folding; a Guid counts as its
        // 36-character string form, so LengthEquals 36 matches every Guid. Any other non-string
        // value makes the string cast throw.
        return _CompareLength == ToTrimText((string)value).Length;
    }

    private bool LenghtEqualsNot(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            return true;
        }

        if (value is Guid)
        {
            value = ((Guid)value).ToString();
        }

        return !(_CompareLength == ToTrimText((string)value).Length);
    }

    private bool LongerThan(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            return false;
        }

        if (value is Guid)
        {
            value = ((Guid)value).ToString();
        }

        return ToTrimText((string)value).Length > _CompareLength;
    }

    private bool ShorterThan(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            // Null counts as shorter than any length and returns true, while LongerThan returns
            // false for it.
            return true;
        }

        if (value is Guid)
        {
            value = ((Guid)value).ToString();
        }

        return ToTrimText((string)value).Length < _CompareLength;
    }

    private bool ContainsTextThatSoundsLike(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            return false;
        }

        if (value is Guid)
        {
            var valAsGUID = (Guid)value;
            return false;
        }

        // The tested value is coded as it is, without the trim or case options, while the compare
        // side uses the already normalized EffectiveCompareValue.
        var val1 = StringFunctions.KoelnerPhonetic(value as string);
        var val2 = StringFunctions.KoelnerPhonetic(EffectiveCompareValue);
        // Both codes are trimmed when they hold non-blank text; the test is whether the value's
        // code contains the compare value's code.
        if (!(string.IsNullOrWhiteSpace(val1)))
        {
            val1 = val1.Trim();
        }

        if (!(string.IsNullOrWhiteSpace(val2)))
        {
            val2 = val2.Trim();
        }

        return val1.Contains(val2);
    }

    private bool DoesNotContainTextThatSoundsLike(object value)
    {
        // A Guid returns false here as in the positive test, so Guids pass neither test; null
        // reaches the negation and returns true.
        if (value is Guid)
        {
            var valAsGUID = (Guid)value;
            return false;
        }

        return !ContainsTextThatSoundsLike(value);
    }

    private bool SoundsLike(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            return false;
        }

        if (value is Guid)
        {
            var valAsGUID = (Guid)value;
            return false;
        }

        // The value and the compare text sound alike when their phonetic codes are equal.
        return StringFunctions.KoelnerPhonetic(value as string) ==
               StringFunctions.KoelnerPhonetic(EffectiveCompareValue);
    }

    private bool SoundsNotLike(object value)
    {
        // Guids return false before the negation, so they fail both SoundsLike and SoundsNotLike;
        // null returns true through the negation.
        if (value is Guid)
        {
            var valAsGUID = (Guid)value;
            return false;
        }

        return !SoundsLike(value);
    }

    private bool Matches(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            return false;
        }

        if (value is Guid)
        {
            value = ((Guid)value).ToString();
        }

        // The pattern is CompareValue as entered, without case folding or trimming, so case
        // matters unless the pattern itself says otherwise. IsMatch finds a match anywhere in the
        // value, so the pattern "ab" accepts "xaby" unless it is anchored with ^ and $.
        return Regex.IsMatch(ToTrimText((string)value), CompareValue);
    }

    private bool IsNumeric(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            return false;
        }

        // Boxed int, long, short and byte values count as numeric without any parsing.
        if ((value is int) || (value is long) || (value is short) || (value is byte))
        {
            return true;
        }

        if ((value is double) || (value is decimal) || (value is float))
        {
            // true für double, decimal, float
            return true;
        }

        if (value is Guid)
        {
            var valAsGUID = (Guid)value;
            return false;
        }

        // Anything VB's IsDate accepts, whether a DateTime or date-like text, is ruled out as
        // numeric before any parsing, so such text never reaches the culture loop.
        if ((IsDate(value)))
        {
            return false;
        }

        // Ansonsten ggf. Sting, das Zahl enthält...
        var valReturn = false;
        // Only non-blank strings are parsed; any other type still left ends as false.
        if ((value is string val) && (!(string.IsNullOrWhiteSpace(val))))
        {
            val = val.Trim();
            // The prefix check runs once on the trimmed text, so the hex parse is tried only for
            // input that carried the prefix; "0x" alone is too short to count.
            var hasHexPrefix = val.ToLower().StartsWith("0x") && val.Length > 2;
            // Each culture tries hex, then double, then decimal before the next culture is tried.
            // For "1.234,5", en-US and en-GB reject a group separator after the decimal point, and
            // de-DE then reads it as 1234.5.
            foreach (var oneCult in _cultList)
            {
                decimal decVal = 0;
                double doubleVal = double.NaN;
                int intVal = int.MinValue;
                // The strip changes val for every later culture too, so after the first pass the
                // text is already bare; e.g. "0x1F" becomes "1F", which the hex parse reads as 31.
                if (val.ToLower().StartsWith("0x") && val.Length > 2)
                {
                    val = val.Substring(2);
                }

                // HexNumber is only tried for text that carried an "0x" prefix, so words made of
                // hex letters alone are not taken as numbers.
                if (hasHexPrefix && int.TryParse(val, _styleHex, oneCult, out intVal))
                {
                    valReturn = true;
                    break;
                }

                // Locale haben wir manchmal zickig (Leerzeichen im text, andere Trennzeichen, etc.)
                if (double.TryParse(val, _styleAny, oneCult, out doubleVal))
                {
                    valReturn = true;
                    break;
                }

                if (decimal.TryParse(val, _styleAny, oneCult, out decVal))
                {
                    valReturn = true;
                    break;
                }
            }
        }

        // False when no culture parses the text, and for blank strings.
        return valReturn;
    }

    private bool IsNotNumeric(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            // Null is neither numeric nor non-numeric, so it fails both IsNumeric and
            // IsNotNumeric, and Guids likewise fail both.
            return false;
        }

        if (value is Guid)
        {
            var valAsGUID = (Guid)value;
            return false;
        }

        return !IsNumeric(value);
    }

    private bool IsDate(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            return false;
        }

        if (value is Guid)
        {
            var valAsGUID = (Guid)value;
            return false;
        }

        // VB's Information.IsDate is true for DateTime values and for text it can convert to a
        // date.
        return Microsoft.VisualBasic.Information.IsDate(value);
    }

    private bool IsNotDate(object value)
    {
        if (((value == DBNull.Value) || (value == null)))
        {
            // As with the numeric pair, null and Guids fail both IsDate and IsNotDate.
            return false;
        }

        if (value is Guid)
        {
            var valAsGUID = (Guid)value;
            return false;
        }

        return !IsDate(value);
    }

    public override BaseFilterSettings Clone()
    {
        // The copy is built through the parameterless constructor, so it gets its own culture
        // list, and the Assignment is cloned. The prepared compare fields are not copied; they are
        // set when the copy's GetFilterFunction runs.
        return new TextFilterSettings
        {
            Criteria = Criteria,
            Assignment = Assignment?.Clone(),
            CaseSensitive = this.CaseSensitive,
            TrimText = this.TrimText
        };
    }
}
