/*
 * Holds one free-text filter and decides whether a table cell value matches it. IsMatch turns the
 * cell into text with GetCellString. When the pattern looks like a culture-formatted number, it
 * first tries GetCellStringNumeric. DoPatternCompare then picks the comparison by Criterion: the
 * Visual Basic Like operator for wildcards, invariant string comparison for equal, contains,
 * starts-with and ends-with, the cached Regex in IsRegexMatch, or IsConditionMatch. Setting
 * Pattern refreshes the empty and numeric flags that matching reads, but condition matching reads
 * the Conditions list, which only CheckCondition rebuilds from Pattern. CheckWildcard and
 * CheckRegex only check that the pattern loads. FreeTextFilterCondition holds one parsed operator
 * and value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Filters = ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
namespace ApplicationLogic.DataTypes.DataObjects
{
    /// <summary>
    /// Table column filter settings as free text
    /// ---> Handles different search modes, normal contains, wildcard and regex mode
    /// </summary>
    [Serializable]
    public class FreeTextFilterSettings : BaseValueMatchChecker
    {
        //PRIVATE
        [System.Xml.Serialization.XmlIgnore]
        private System.Text.RegularExpressions.Regex? _useRegex;

        /// <summary>
        /// Gets if input pattern string is either NULL || empty || white spaces
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsPatternEmpty
        {
            get
            {
                return _patternEmpty;
            }
        }

        /// <summary>
        /// Set by CheckPatternNumeric when the pattern is a culture-formatted number; IsMatch then
        /// tries decimal and long cells in thousand-grouped form before the plain form.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private bool _isPatternNumeric = false;

        /// <summary>
        /// Gets or sets a WILDCARD, CONTAINS, REGEX depending on setting
        /// </summary>
        public string Pattern
        {
            get
            {
                return _pattern;
            }
            set
            {
                this._pattern = value;
                // Null, empty and whitespace-only patterns all count as empty, so IsPatternEmpty
                // is true for "   " as well.
                this._patternEmpty = string.IsNullOrWhiteSpace(this._pattern);
                //Additions for numeric/decimal patterns
                CheckPatternNumeric();
            }
        }

        /// <summary>
        /// The pattern counts as numeric only when it contains the current culture's decimal or
        /// group separator and parses as a decimal in that culture. With '.' as decimal and ',' as
        /// group separator, "1,234" parses to 1234 and sets the flag. "1234" has no separator and
        /// does not set it, so plain digits go through ordinary string matching.
        /// </summary>
        private void CheckPatternNumeric()
        {
            if (!string.IsNullOrWhiteSpace(_pattern))
            {
                string spat = _pattern.Trim().ToLower();
                decimal checkDecimal = decimal.MinusOne;
                if (spat.Contains(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) || spat.Contains(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator))
                {
                    // checkDecimal starts at -1 as well, so a pattern that parses to -1 does not
                    // set the flag.
                    if (decimal.TryParse(spat, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out checkDecimal) && checkDecimal != decimal.MinusOne)
                    {
                        _isPatternNumeric = true;
                    }
                }
            }
        }

        public PropertyReference? Reference { get; set; }

        /// <summary>
        /// Gets or sets to Trim (remove whitespaces) from each string VALUE before comparision
        /// </summary>
        public bool Trim { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string? RowIndexColumnName { get; set; }

        /// <summary>
        /// Gets or sets if this filter was just part of auto search matching
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsAutoSearchMatch { get; set; }

        /// <summary>
        /// Gets if input matches the regex pattern (only in regex mode)
        /// </summary>
        /// <returns></returns>
        public bool IsRegexMatch(string input)
        {
            // Outside Regex mode no regex is built and every input fails. DoPatternCompare calls
            // this method for the Regex criterion, so that criterion only matches when Mode is
            // Regex too.
            if (this.Mode != SearchMode.Regex)
            {
                return false;
            }

            // Null becomes an empty string so the regex runs on "" rather than on null; CheckRegex
            // relies on calling with "" to force construction.
            if (string.IsNullOrEmpty(input))
            {
                input = string.Empty;
            }

            // The regex is built on first use and cached. It is rebuilt when Pattern or
            // IgnoreCase no longer match the cached one.
            if (_useRegex == null || _useRegex.ToString() != this.Pattern || ((_useRegex.Options & System.Text.RegularExpressions.RegexOptions.IgnoreCase) != 0) != this.IgnoreCase)
            {
                // Constructing a Regex from an invalid pattern throws ArgumentException;
                // CheckRegex wraps that in an OAException.
                if (this.IgnoreCase)
                {
                    _useRegex = new System.Text.RegularExpressions.Regex(this.Pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
                else
                {
                    _useRegex = new System.Text.RegularExpressions.Regex(this.Pattern);
                }
            }

            return _useRegex.IsMatch(input);
        }

        /// <summary>
        /// Check if filter wildcard pattern is valid and us loadable
        /// </summary>
        public void CheckWildcard()
        {
            try
            {
                if (this.Mode != SearchMode.WildCard)
                {
                    return;
                }

                // The Like operator raises an error for a pattern it cannot parse, such as an
                // unclosed bracket list, so matching a fixed word is enough to test the pattern.
                // The boolean result is not used.
                bool bIsMatch = Microsoft.VisualBasic.CompilerServices.LikeOperator.LikeString("foo", "*" + this.Pattern + "*", Microsoft.VisualBasic.CompareMethod.Text);

            }
            catch (Exception ex)
            {
                // Any failure surfaces as an OAException with code 100 that wraps the original
                // exception; the other Check methods report failures the same way.
                throw new Exceptions.OAException("FreeTextFilterSettings, CheckWildcard(): FAILED.", 100, ex);
            }
        }
        
        /// <summary>
        /// Accepts input only when it fits one of the exact formats from
        /// BuildAllowedDateTimeFormats, first with invariant month names and separators, then with
        /// the current culture's. A bare number such as "5" or "12.5" fits none of them, which is
        /// what lets CheckCondition and IsConditionMatch tell dates from numbers.
        /// </summary>
        private bool IsValidDate(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            if ((DateTime.TryParseExact(input, _allowedDateTimeFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _)) 
                || 
                (DateTime.TryParseExact(input, _allowedDateTimeFormats, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out _))
                )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Splits a condition pattern on '&amp;' into separate expressions, which IsConditionMatch
        /// later requires to hold together. Runs of '&amp;' first collapse to one, and empty or
        /// blank pieces are dropped, so "&gt;=10 &amp;&amp; &lt;20 &amp;" yields ["&gt;=10",
        /// "&lt;20"]. A blank pattern yields an empty list.
        /// </summary>
        private List<string> GetConditionPatterns(string checkPattern)
        {
            List<string> lExprs = new List<string>();

            if (string.IsNullOrWhiteSpace(checkPattern))
            {
                return lExprs;
            }
            checkPattern = System.Text.RegularExpressions.Regex.Replace(checkPattern, "&+", "&").Trim();

            if (!checkPattern.Contains("&"))
            {
                lExprs.Add(checkPattern);
            }
            else
            {
                lExprs.AddRange(checkPattern.Split("&",
                StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            }

            return lExprs;
        }

        /// <summary>
        /// Check if filter condition pattern is valid and us loadable
        /// Condition is an expression with OPERATOR OPERAND like: >=100 or <abc or =xyz
        /// </summary>
        public void CheckCondition()
        {
            try
            {
                // Only Condition mode is parsed; in any other mode Conditions is left as it is.
                if (this.Mode != SearchMode.Condition)
                {
                    return;
                }

                string checkPattern = this.Pattern;
                List<string> conditionPatterns = GetConditionPatterns(checkPattern.Trim());
                // A blank pattern gives no expressions and is rejected as invalid syntax.
                if (conditionPatterns.Count == 0)
                {
                    throw new Exceptions.OAException("FreeTextFilterSettings, CheckCondition(): FAILED.", 100, new Exception($"CONDITION Syntax invalid: {this.Pattern}"));
                }

                // Splits one expression into an optional leading '#' (group 1), an optional run of
                // operator characters (group 2) and the rest as the value (group 3). "# >= 100"
                // gives "#", ">=" and "100", and "abc" gives no operator and the value "abc".
                // "=>5" gives the operator "=>", which the allowed-operator check then rejects.
                var regExOpVal = new System.Text.RegularExpressions.Regex(@"^(#)?\s*([><=!]+)?\s*(.+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);

                // Cleared before parsing, so a repeated check replaces the conditions of an
                // earlier pattern instead of appending to them.
                this.Conditions.Clear();
                foreach (string cPattern in conditionPatterns)
                {
                    if (regExOpVal.IsMatch(cPattern))
                    {
                        var m = new FreeTextFilterCondition();

                        var match = regExOpVal.Match(cPattern);
                        string exprNumDateOnly = match.Groups[1].Value;
                        string exprOperator = match.Groups[2].Value;
                        string exprValue = match.Groups[3].Value;

                        // A missing operator means equality, so "100" is read as "==100".
                        if (string.IsNullOrWhiteSpace(exprOperator))
                        {
                            exprOperator = "==";
                        }

                        // A '#' prefix marks a condition that IsConditionMatch fails for string
                        // and Guid cell types.
                        if (!string.IsNullOrWhiteSpace(exprNumDateOnly))
                        {
                            m.IsNumDateOnly = true;
                        }

                        if (!string.IsNullOrWhiteSpace(exprOperator) && !string.IsNullOrWhiteSpace(exprValue))
                        {
                            // The operator must equal one of _condAllowedOps exactly, so sequences
                            // such as ">>" or "=<" throw here.
                            exprOperator = exprOperator.Trim().ToLower();
                            exprValue = exprValue.Trim();
                            if (!_condAllowedOps.Contains(exprOperator))
                            {
                                throw new Exceptions.OAException("FreeTextFilterSettings, CheckCondition(): FAILED.", 100, new Exception($"CONDITION Syntax invalid (invalid OPERATOR '{exprOperator}'): {this.Pattern}"));
                            }

                            // The date test comes first. A value fitting one of the exact date
                            // formats is stored as ValueDate. Anything else must parse as a
                            // decimal in the current culture or the expression is rejected. With
                            // '.' as decimal separator, "<=1.5" stores ValueDecimal 1.5, while
                            // "==abc" throws.
                            if (!IsValidDate(exprValue))
                            {
                                decimal tryDec = decimal.MinusOne;
                                if (!decimal.TryParse(exprValue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out tryDec))
                                {
                                    throw new Exceptions.OAException("FreeTextFilterSettings, CheckCondition(): FAILED.", 100, new Exception($"CONDITION Syntax invalid (invalid VALUE '{exprValue}'): {this.Pattern}"));
                                }
                                m.ValueDecimal = tryDec;

                            }
                            else
                            {
                                var tryDate = DateTime.MinValue;
                                // The exact-format test only decides that the value is a date; the
                                // stored DateTime comes from this culture parse, and if it fails
                                // the expression is rejected although the format test passed.
                                if (!DateTime.TryParse(exprValue, System.Globalization.CultureInfo.CurrentCulture, out tryDate))
                                {
                                    throw new Exceptions.OAException("FreeTextFilterSettings, CheckCondition(): FAILED.", 100, new Exception($"CONDITION Syntax invalid (invalid VALUE '{exprValue}'): {this.Pattern}"));
                                }
                                m.IsValueDate = true;
                                m.ValueDate = tryDate;
                            }

                            m.Operator = exprOperator;
                            // ExpressionValue keeps the trimmed text; IsConditionMatch treats a
                            // condition with a blank operator or value as no match.
                            m.ExpressionValue = exprValue;
                            this.Conditions.Add(m);
                        }
                        else
                        {
                            throw new Exceptions.OAException("FreeTextFilterSettings, CheckCondition(): FAILED.", 100, new Exception($"CONDITION Syntax invalid (is not 'OPERATOR VALUE'): {this.Pattern}"));
                        }

                    }
                    else
                    {
                        throw new Exceptions.OAException("FreeTextFilterSettings, CheckCondition(): FAILED.", 100, new Exception($"CONDITION Syntax invalid: {this.Pattern}"));
                    }
                }

            }
            catch (Exception ex)
            {
                // Every failure, including the OAExceptions thrown inside the loop, is wrapped
                // once more here, so the specific syntax message sits in the inner exception
                // chain.
                throw new Exceptions.OAException("FreeTextFilterSettings, CheckCondition(): FAILED.", 100, ex);
            }
        }

        /// <summary>
        /// Check if filter regex pattern is valid and us loadable (checks with empty input)
        /// </summary>
        public void CheckRegex()
        {
            try
            {
                if (this.Mode != SearchMode.Regex)
                {
                    return;
                }

                // Calling IsRegexMatch with an empty input builds and caches the Regex, so an
                // invalid pattern throws here; the match result is discarded.
                this.IsRegexMatch("");
            }
            catch (Exception ex)
            {
                throw new Exceptions.OAException("FreeTextFilterSettings, CheckRegex(): FAILED.", 100, ex);
            }
        }

        /// <summary>
        /// Builds a key from the auto-search flag, Criterion, Pattern, IgnoreCase, Trim and an MD5
        /// hash of the table-search column names joined by '|'. With no table-search columns the
        /// hash part is empty and the key ends in "TableSearchCols=".
        /// </summary>
        private string GetIDString()
        {
            string searchMode = string.Empty;
            if (this.IsAutoSearchMatch)
            {
                searchMode = "AutoSearchFormat__";
            }

            string sCols = string.Empty;
            if (this.ColumnNamesTableSearch != null && this.ColumnNamesTableSearch.Count > 0)
            {
                sCols = ApplicationLogic.Helper.StringHelper.GetMD5HashString(string.Join("|", this.ColumnNamesTableSearch).Trim());
            }

            return $"{searchMode}FreeText | {this.Criterion.ToString()} | '{this.Pattern}' | IgnCase={this.IgnoreCase.ToString()}, Trim={this.Trim.ToString()} | TableSearchCols={sCols}";
        }

        /// <summary>
        /// Gets distinct setup string as key/hash for this auto filter / can be used for distinct filter setup
        /// </summary>
        public override string IDString
        {
            get
            {
                // Recomputed on every read; nothing is cached.
                return GetIDString();
            }
        }

        /// <summary>
        /// Gets setup as display string
        /// </summary>
        public string SetupDisplayString
        {
            get
            {
                return $"{this.Criterion.ToString()} | {this.Pattern} | IgnCase={this.IgnoreCase.ToString()}";
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<string> ColumnNamesMatches { get; set; } = new List<string>();
        /// <summary>
        /// Gets or sets all Columnname light objects for the filter matches
        /// </summary>
        public List<string> ColumnNames { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets all Columnname light objects for the filter matches
        /// </summary>
        public HashSet<string> ColumnNamesTableSearch { get; set; } = new HashSet<string>();

        /// <summary>
        /// Written only through the Pattern setter and its initializer, so _patternEmpty and
        /// _isPatternNumeric stay in step with it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private string _pattern = string.Empty;

        /// <summary>
        /// Starts true to agree with the empty initial pattern.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private bool _patternEmpty = true;

        /// <summary>
        /// Filled by the constructor with the exact formats that IsValidDate accepts.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private string[] _allowedDateTimeFormats = new string[] { };

        /// <summary>
        /// Object value matching criteria
        /// </summary>
        public ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.TextFilterSettings.FilterCriteria Criterion { get; set; } = ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.TextFilterSettings.FilterCriteria.Contains;

        /// <summary>
        /// Is searching with ignored case sensitive
        /// </summary>
        public bool IgnoreCase { get; set; } = true;

        /// <summary>
        /// Gets or sets the "processing" (search) mode for the matching of OBJECT VALUE DATA from table ("Normal" compare, regex, wildcard ..)
        /// </summary>
        public SearchMode Mode { get; set; } = SearchMode.WildCard;

        /// <summary>
        /// Gets or sets the list CONDITIONS for the object values table data matching
        /// </summary>
        public List<FreeTextFilterCondition> Conditions { get; set; } = new List<FreeTextFilterCondition>();

        /// <summary>
        /// "&lt;&gt;" is accepted here and is handled as not-equal by the condition match.
        /// </summary>
        private HashSet<string> _condAllowedOps = new HashSet<string>()
        {
            ">",
            ">=",
            "<",
            "<=",
            "=",
            "==",
            "!",
            "!=",
            "<>",
        };

        /// <summary>
        /// IsValidDate reads the formats built here, so they exist before any condition is checked
        /// or matched.
        /// </summary>
        public FreeTextFilterSettings()
        {
            BuildAllowedDateTimeFormats();
        }

        /// <summary>
        /// Each date part is added on its own and again with each time part after one space. That
        /// gives 29 × (1 + 6) = 203 exact formats, for example "d. MMM yyyy HH:mm:ss.ff". Every
        /// format puts either the day or the year first.
        /// </summary>
        private void BuildAllowedDateTimeFormats()
        {
            HashSet<string> hsOutPattern = new HashSet<string>();
            HashSet<string> hsDateParts = new HashSet<string>();
            HashSet<string> hsTimeParts = new HashSet<string>();

            hsDateParts.Add("dd.MM.yy");
            hsDateParts.Add("dd MMM yy");
            hsDateParts.Add("dd. MMM yy");
            hsDateParts.Add("dd MMMM yy");
            hsDateParts.Add("dd. MMMM yy");
            hsDateParts.Add("dd.MM.yyyy");
            hsDateParts.Add("dd MMM yyyy");
            hsDateParts.Add("dd. MMM yyyy");
            hsDateParts.Add("dd MMMM yyyy");
            hsDateParts.Add("dd. MMMM yyyy");
            hsDateParts.Add("yyyy-MM-dd");
            hsDateParts.Add("yyyy MMM dd");
            hsDateParts.Add("yyyy MMMM dd");
            hsDateParts.Add("yy-MM-dd");
            hsDateParts.Add("yy MMM dd");
            hsDateParts.Add("yy MMMM dd");
            hsDateParts.Add("dd/MM/yyyy");
            hsDateParts.Add("dd/MM/yy");
            hsDateParts.Add("d.M.yyyy");
            hsDateParts.Add("d MMM yyyy");
            hsDateParts.Add("d. MMM yyyy");
            hsDateParts.Add("d MMMM yyyy");
            hsDateParts.Add("d. MMMM yyyy");
            hsDateParts.Add("d.M.yy");
            hsDateParts.Add("d M yy");
            hsDateParts.Add("d MMM yy");
            hsDateParts.Add("d. MMM yy");
            hsDateParts.Add("d MMMM yy");
            hsDateParts.Add("d. MMMM yy");

            hsTimeParts.Add("HH:mm");
            hsTimeParts.Add("HH:mm:ss");
            hsTimeParts.Add("HH:mm:ss.f");
            hsTimeParts.Add("HH:mm:ss.ff");
            hsTimeParts.Add("HH:mm:ss.fff");
            hsTimeParts.Add("HH:mm:ss.ffff");

            foreach (string dp in hsDateParts)
            {
                hsOutPattern.Add(dp);
                foreach (string tp in hsTimeParts)
                {
                    hsOutPattern.Add($"{dp} {tp}");
                }
            }

            // The sets keep each format string once; only the array is kept afterwards.
            _allowedDateTimeFormats = hsOutPattern.ToArray();

            hsOutPattern.Clear();
            hsOutPattern = null;
            hsDateParts.Clear();
            hsDateParts = null;
            hsTimeParts.Clear();
            hsTimeParts = null;
        }

        /// <summary>
        /// Search table criterion enum type
        /// </summary>
        public enum SearchMode
        {
            /// <summary>
            /// Search for table with contains pattern/setting
            /// </summary>
            Contains = 0,
            /// <summary>
            /// Search for table wildcard
            /// </summary>
            WildCard = 1,
            /// <summary>
            /// Search for table regex
            /// </summary>
            Regex = 2,
            /// <summary>
            /// Search for table using conditions
            /// </summary>
            Condition = 3,
        }

        /// <summary>
        /// Gets an informal (language dependent) text string on current filter criteria
        /// </summary>
        public string CriterionDisplayString
        {
            get
            {
                // Criteria without a case here, such as Condition, show the enum name.
                switch (this.Criterion)
                {
                    case Filters.TextFilterSettings.FilterCriteria.Contains:
                        return Application.LanguageHandler.AllText.Labels.T_Contains;
                    case Filters.TextFilterSettings.FilterCriteria.Equal:
                        return Application.LanguageHandler.AllText.Labels.T_Equals;
                    case Filters.TextFilterSettings.FilterCriteria.StartsWith:
                        return Application.LanguageHandler.AllText.Labels.T_StartsWith;
                    case Filters.TextFilterSettings.FilterCriteria.EndsWith:
                        return Application.LanguageHandler.AllText.Labels.T_EndsWith;
                    case Filters.TextFilterSettings.FilterCriteria.Regex:
                        // TrimEnd removes any trailing colons from the mode labels.
                        return Application.LanguageHandler.AllText.Labels.T_SearchTableModeRegex.TrimEnd(':');
                    case Filters.TextFilterSettings.FilterCriteria.WildCard:
                        {
                            // The WildCard criterion is labelled by Mode: Contains mode shows the
                            // contains label, and every other mode shows the wildcard label.
                            switch (Mode)
                            {
                                case SearchMode.Contains:
                                    return Application.LanguageHandler.AllText.Labels.T_SearchTableModeContains.TrimEnd(':');
                                case SearchMode.WildCard:
                                default:
                                    return Application.LanguageHandler.AllText.Labels.T_SearchTableModeWildcard.TrimEnd(':');
                            }
                        }
                    default:
                        return this.Criterion.ToString();
                }
            }
        }

        /// <summary>
        /// Gets an informal (fixed for app job config parameter language, Language independent!) text string on current filter criteria
        /// </summary>
        public string CriterionDisplayStringAppParam
        {
            get
            {
                // Unlike CriterionDisplayString, WildCard shows the wildcard label whatever the
                // Mode, and Condition has its own label.
                switch (this.Criterion)
                {
                    case Filters.TextFilterSettings.FilterCriteria.Contains:
                        return Application.LanguageHandler.AllText.Labels.T_Contains;
                    case Filters.TextFilterSettings.FilterCriteria.Equal:
                        return Application.LanguageHandler.AllText.Labels.T_Equals;
                    case Filters.TextFilterSettings.FilterCriteria.StartsWith:
                        return Application.LanguageHandler.AllText.Labels.T_StartsWith;
                    case Filters.TextFilterSettings.FilterCriteria.EndsWith:
                        return Application.LanguageHandler.AllText.Labels.T_EndsWith;
                    case Filters.TextFilterSettings.FilterCriteria.Regex:
                        return Application.LanguageHandler.AllText.Labels.T_SearchTableModeRegex.TrimEnd(':');
                    case Filters.TextFilterSettings.FilterCriteria.WildCard:
                        return Application.LanguageHandler.AllText.Labels.T_SearchTableModeWildcard.TrimEnd(':');
                    case Filters.TextFilterSettings.FilterCriteria.Condition:
                        return Application.LanguageHandler.AllText.Labels.T_SearchTableModeCondition.TrimEnd(':');
                    default:
                        return this.Criterion.ToString();
                }
            }
        }

        /// <summary>
        /// Gets if value is matching the criterion respectively the pattern settings
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool IsMatch(object value)
        {
            // DBNull, null and bool values fail before any pattern is looked at.
            if (value == System.DBNull.Value || value == null || value is bool)
            {
                return false;
            }

            //Try special numeric match using local culture format
            if (_isPatternNumeric)
            {
                // Decimal and long cells are first compared in grouped form. With ',' grouping and
                // '.' decimals, pattern "1,234" against 1234m renders "1,234.00" and matches under
                // Contains. Only if that comparison fails is the plain form "1234.00" tried.
                if (value is decimal || value is long)
                {
                    if (DoPatternCompare(GetCellStringNumeric(value), value.GetType()))
                    {
                        return true;
                    }
                }
            }

            //Default
            return DoPatternCompare(GetCellString(value), value.GetType());
        }

        /// <summary>
        /// Decimals use "N" (grouping, two decimals) and longs "N0" (grouping, no decimals), both
        /// in the current culture. Other types give an empty string, which DoPatternCompare treats
        /// as no match.
        /// </summary>
        private string GetCellStringNumeric(object cellVal)
        {
            string res = string.Empty;

            if (cellVal != null && cellVal != System.DBNull.Value)
            {
                if (cellVal is decimal)
                {
                    res = ((decimal)cellVal).ToString("N", System.Globalization.CultureInfo.CurrentCulture);
                }
                else if (cellVal is long)
                {
                    res = ((long)cellVal).ToString("N0");
                }

                return res;
            }
            return string.Empty;
        }

        /// <summary>
        /// Only string, decimal, long, DateTime and bool values get text. Any other type, for
        /// example int or double, yields an empty string and so never matches.
        /// </summary>
        private string GetCellString(object? cellVal)
        {
            if (cellVal != null && cellVal != System.DBNull.Value)
            {
                bool bApplyUpperLower = false;
                bool bApplyTrim = false;
                string _ss = string.Empty;
                
                if (cellVal is string)
                {
                    _ss = (string)cellVal;
                    bApplyUpperLower = true;
                    bApplyTrim = true;
                }
                else if (cellVal is decimal)
                {
                    // "F" gives fixed two decimals, so 5m becomes "5.00" with '.' as separator,
                    // and an Equal filter with pattern "5" does not match it.
                    _ss = ((decimal)cellVal).ToString("F", System.Globalization.CultureInfo.CurrentCulture);
                }
                else if (cellVal is long)
                {
                    _ss = ((long)cellVal).ToString("D");
                }
                else if (cellVal is DateTime)
                {
                    // "d" is the current culture's short date pattern, so the cell text and any
                    // comparison against it depend on that culture.
                    _ss = ((DateTime)cellVal).ToString("d");
                }
                else if (cellVal is bool)
                {
                    var _bb = (bool)cellVal;
                    bApplyUpperLower = true;
                    if (_bb)
                    {
                        _ss = "Ja";
                    }
                    else
                    {
                        _ss = "Nein";
                    }
                }

                if (!string.IsNullOrEmpty(_ss))
                {
                    // Lowercasing applies to strings under IgnoreCase except for the Regex and
                    // WildCard criteria. Those handle case through RegexOptions.IgnoreCase and
                    // CompareMethod.Text instead.
                    if (bApplyUpperLower)
                    {
                        if (this.IgnoreCase)
                        {
                            if (this.Criterion != Filters.TextFilterSettings.FilterCriteria.Regex)
                            {
                                if (this.Criterion != Filters.TextFilterSettings.FilterCriteria.WildCard)
                                {
                                    _ss = _ss.ToLower();
                                }
                            }
                        }
                    }

                    // Trim applies only to string cells and is skipped for the Regex criterion, so
                    // regex patterns still see leading and trailing whitespace.
                    if (bApplyTrim)
                    {
                        if (this.Trim)
                        {
                            if (this.Criterion != Filters.TextFilterSettings.FilterCriteria.Regex)
                            {
                                _ss = _ss.Trim();
                            }
                        }
                    }

                }
                return _ss;
            }
            else
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Do compare of positive cellval
        /// </summary>
        /// <param name="thisValStr"></param>
        /// <returns></returns>
        private bool DoPatternCompare(string thisValStr, System.Type valType)
        {
            // Empty cell text fails before any criterion is tried, which covers empty strings and
            // unsupported value types.
            if (string.IsNullOrEmpty(thisValStr))
            {
                return false;
            }

            //Special mode with handler
            if (this.Criterion == Filters.TextFilterSettings.FilterCriteria.Regex)
            {
                // IsRegexMatch also requires Mode to be Regex, otherwise it returns false.
                return IsRegexMatch(thisValStr);
            }

            bool _isMatch = false;
            switch (this.Criterion)
            {
                case Filters.TextFilterSettings.FilterCriteria.WildCard:
                    {
                        if (this.IgnoreCase)
                        {
                            // Like matches the whole value, not a substring: "ab*" matches "abc"
                            // but not "xabc". CompareMethod.Text ignores case and Binary does not.
                            _isMatch = Microsoft.VisualBasic.CompilerServices.LikeOperator.LikeString(thisValStr, this.Pattern, Microsoft.VisualBasic.CompareMethod.Text);
                        }
                        else
                        {
                            _isMatch = Microsoft.VisualBasic.CompilerServices.LikeOperator.LikeString(thisValStr, this.Pattern, Microsoft.VisualBasic.CompareMethod.Binary);
                        }
                        break;
                    }
                case Filters.TextFilterSettings.FilterCriteria.Equal:
                    {
                        if (this.IgnoreCase)
                        {
                            _isMatch = string.Equals(thisValStr, this.Pattern, StringComparison.InvariantCultureIgnoreCase);
                        }
                        else
                        {
                            _isMatch = string.Equals(thisValStr, this.Pattern, StringComparison.InvariantCulture);
                        }
                        break;
                    }
                case Filters.TextFilterSettings.FilterCriteria.Contains:
                    {
                        if (this.IgnoreCase)
                        {
                            _isMatch = thisValStr.Contains(this.Pattern, StringComparison.InvariantCultureIgnoreCase);
                        }
                        else
                        {
                            _isMatch = thisValStr.Contains(this.Pattern, StringComparison.InvariantCulture);
                        }
                        break;
                    }
                case Filters.TextFilterSettings.FilterCriteria.StartsWith:
                    {
                        if (this.IgnoreCase)
                        {
                            _isMatch = thisValStr.StartsWith(this.Pattern, StringComparison.InvariantCultureIgnoreCase);
                        }
                        else
                        {
                            _isMatch = thisValStr.StartsWith(this.Pattern, StringComparison.InvariantCulture);
                        }
                        break;
                    }
                case Filters.TextFilterSettings.FilterCriteria.EndsWith:
                    {
                        if (this.IgnoreCase)
                        {
                            _isMatch = thisValStr.EndsWith(this.Pattern, StringComparison.InvariantCultureIgnoreCase);
                        }
                        else
                        {
                            _isMatch = thisValStr.EndsWith(this.Pattern, StringComparison.InvariantCulture);
                        }
                        break;
                    }
                // Uses the Conditions that CheckCondition parsed earlier; with none,
                // IsConditionMatch returns false.
                case Filters.TextFilterSettings.FilterCriteria.Condition:
                    {
                        if (this.IgnoreCase)
                        {
                            // Under IgnoreCase the text is lowercased before IsConditionMatch
                            // parses it as a number or date.
                            _isMatch = IsConditionMatch(thisValStr.ToLower(), valType);
                        }
                        else
                        {
                            _isMatch = IsConditionMatch(thisValStr, valType);
                        }
                        break;
                    }
                case Filters.TextFilterSettings.FilterCriteria.Regex:
                    {
                        break;
                    }
                case Filters.TextFilterSettings.FilterCriteria.NotEqual:
                    {
                        break;
                    }
                case Filters.TextFilterSettings.FilterCriteria.ContainsNot:
                    {
                        break;
                    }
                case Filters.TextFilterSettings.FilterCriteria.NotStartsWith:
                    {
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return _isMatch;
        }

        /// <summary>
        /// Checks the cell text against every parsed condition and returns true only when all of
        /// them pass. "&gt;=10 &amp; &lt;20" matches "15" but not "25", because the second
        /// condition fails and ends the loop with false. Null entries are skipped, and an empty
        /// list gives false.
        /// </summary>
        private bool IsConditionMatch(string input, System.Type valType)
        {

            if (string.IsNullOrWhiteSpace(input) || this.Conditions == null || this.Conditions.Count == 0)
            {
                return false;
            }

            foreach (var m in this.Conditions)
            {
                if (m != null)
                {
                    // '#' conditions fail for string and Guid cells. "#>5" does not match the text
                    // "7" in a string column, but it does match a long 7, whose text "7" is above
                    // 5.
                    if (m.IsNumDateOnly)
                    {
                        if (valType == typeof(string) || valType == typeof(Guid))
                        {
                            return false;
                        }
                    }

                    // A condition with a blank operator or value fails the whole match.
                    if (string.IsNullOrWhiteSpace(m.Operator) || string.IsNullOrWhiteSpace(m.ExpressionValue))
                    {
                        return false;
                    }

                    // A date condition needs the cell text itself to fit one of the exact date
                    // formats. Text from DateTime cells comes from the short date pattern, so it
                    // only qualifies when that pattern is among the formats.
                    if (m.IsValueDate)
                    {
                        try
                        {
                            if (IsValidDate(input))
                            {
                                var inDate = DateTime.MinValue;
                                if (!DateTime.TryParse(input, System.Globalization.CultureInfo.CurrentCulture, out inDate))
                                {
                                    return false;
                                }
                                bool cmpRes = true;
                                switch (m.Operator)
                                {
                                    case ">":
                                        cmpRes = inDate > m.ValueDate;
                                        break;

                                    case ">=":
                                        cmpRes = inDate >= m.ValueDate;
                                        break;

                                    case "<":
                                        cmpRes = inDate < m.ValueDate;
                                        break;

                                    case "<=":
                                        cmpRes = inDate <= m.ValueDate;
                                        break;

                                    case "=":
                                    case "==":
                                        cmpRes = inDate == m.ValueDate;
                                        break;

                                    // '!', '!=' and '<>' all mean not equal.
                                    case "!=":
                                    case "<!=>":
                                    case "<>":
                                    case "!":
                                        cmpRes = inDate != m.ValueDate;
                                        break;

                                    default:
                                        break;
                                }

                                if (!cmpRes)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        catch
                        {
                            return false;
                        }

                        // A passed date condition moves on to the next condition without the
                        // numeric comparison below.
                        continue;
                    }

                    try
                    {

                        decimal inDec = decimal.MinusOne;
                        // Non-date conditions need the cell text to parse as a decimal in the
                        // current culture. Grouped text such as "1,234.50" parses under ','
                        // grouping, while "abc" fails outright.
                        if (!decimal.TryParse(input, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out inDec))
                        {
                            return false;
                        }
                        bool cmpRes = true;
                        switch (m.Operator)
                        {
                            case ">":
                                cmpRes = inDec > m.ValueDecimal;
                                break;

                            case ">=":
                                cmpRes = inDec >= m.ValueDecimal;
                                break;

                            case "<":
                                cmpRes = inDec < m.ValueDecimal;
                                break;

                            case "<=":
                                cmpRes = inDec <= m.ValueDecimal;
                                break;

                            case "=":
                            case "==":
                                cmpRes = inDec == m.ValueDecimal;
                                break;

                            case "!=":
                            case "<!=>":
                            case "<>":
                            case "!":
                                cmpRes = inDec != m.ValueDecimal;
                                break;

                            default:
                                break;
                        }

                        if (!cmpRes)
                        {
                            return false;
                        }

                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            // Reached only when every non-null condition passed.
            return true;
        }
    }

    /// <summary>
    /// One parsed expression from a condition pattern: Operator and ExpressionValue as text, plus
    /// ValueDecimal or, when IsValueDate is set, ValueDate. Before CheckCondition fills them, the
    /// numeric and date values hold -1 and DateTime.MinValue.
    /// </summary>
    [Serializable]
    public class FreeTextFilterCondition
    {
        public string Operator { get; set; } = string.Empty;
        public string ExpressionValue { get; set; } = string.Empty;
        public bool IsValueDate { get; set; }
        public bool IsNumDateOnly { get; set; }
        public decimal ValueDecimal { get; set; } = decimal.MinusOne;
        public DateTime ValueDate { get; set; } = DateTime.MinValue;
        public FreeTextFilterCondition()
        {

        }
    }
}
