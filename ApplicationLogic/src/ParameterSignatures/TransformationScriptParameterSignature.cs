/*
 * Defines a value-list parameter signature whose assignments hold TransformationScriptDataObject
 * values, and a PatternDefinition type that describes highlighting rules. Assigning a value or a
 * default creates a new script object, wraps it in a ValueAssignment and passes it to
 * AddAssignment. ValidateAssignments then walks those assignments in order, checking count, type,
 * script content and assignment settings, and returns the first failure. A PatternDefinition holds
 * either a raw regex pattern or a token list. Its Regex property builds a fresh compiled Regex on
 * every read, joining escaped tokens into one alternation when tokens are present.
 */
using System;
using System.Collections.Generic;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.DataObjects;
using NordaRa.Attributes;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.Assignments;
using NordaRa;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class TransformationScriptParameterSignature : ValueListParameterSignature
	{
        [ExcludeFromSignature]
        public override Type DataObjectType => typeof(TransformationScriptDataObject);

        [ExcludeFromSignature]
        public override string ImageKey => "script";

        /// <summary>
        /// Patterns for highlighting in this Script editor
        /// </summary>
        [ExcludeFromSignature]
        public List<PatternDefinition> Patterns { get; set; }

        /// <summary>
        /// Code snippets for this Script editor
        /// </summary>
        [ExcludeFromSignature]
        public List<ValueListItem> CodeSnippets { get; set; }

        /// <summary>
        /// Patterns and CodeSnippets are not created here, so they stay null unless a caller or a
        /// deserializer sets them.
        /// </summary>
        protected TransformationScriptParameterSignature()
        {
            // Default-constructor needed for Clone()-Handling
        }

        public TransformationScriptParameterSignature(string name, long id)
            : base(name, id)
        {
            // Limits the signature to one assignment; ValidateAssignments reports
            // TooManyAssignments when Assignments.Count exceeds this value.
            MaxAssignments = 1;
            Patterns = new List<PatternDefinition>();
            CodeSnippets = new List<ValueListItem>();
        }

        /// <summary>
        /// Every value and column type is accepted; neither argument is inspected.
        /// </summary>
        public override bool AcceptsValue(object value, Type colType)
        {
            return true;
        }

        /// <summary>
        /// Ignores value, tableName, columnName and colType: the new script object gets only the
        /// property reference and project. The same object that is wrapped and added is returned.
        /// </summary>
        public override BaseDataObject AssignValue(object value, string tableName, string columnName, Type colType, PropertyReference rference, Project project)
        {
            // Assign reference to value list
            BaseDataObject tmpValue = new TransformationScriptDataObject(project);
            ((TransformationScriptDataObject)tmpValue).Reference = rference;

            AddAssignment(new ValueAssignment(tmpValue, project));

            return tmpValue;
        }

        /// <summary>
        /// Works like AssignValue but sets no reference on the new script object.
        /// </summary>
        public override BaseDataObject AssignDefaultValue(Project project)
        {
            BaseDataObject tmpValue = new TransformationScriptDataObject(project);

            AddAssignment(new ValueAssignment(tmpValue, project));

            return tmpValue;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins: missing assignment, then count
        /// above MaxAssignments, then for each assignment its type, its script content and its own
        /// settings.
        /// </summary>
        public override ValidationStatus ValidateAssignments()
        {
            // With no assignment, the result depends only on IsOptional: NotAssignedButOptional or
            // NotAssigned, with the display name in the localized message.
            if (!IsAssigned)
            {
                if (IsOptional)
                {
                    return new ValidationStatus(ValidationStatus.ValidationCode.NotAssignedButOptional, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentMissingButOptional, DisplayName));
                }
                else
                {
                    return new ValidationStatus(ValidationStatus.ValidationCode.NotAssigned, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentMissing, DisplayName));
                }
            }
            else
            {
                // Example: MaxAssignments 1 with two assignments gives TooManyAssignments, with
                // the name, 1 and 2 filled into the message.
                if (Assignments.Count > MaxAssignments)
                {
                    return new ValidationStatus(ValidationStatus.ValidationCode.TooManyAssignments, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T3_ParamCheck_TooManyAssignments, DisplayName, MaxAssignments, Assignments.Count));
                }
                else
                {
                    foreach (BaseAssignment assgn in Assignments)
                    {
                        // A List<BaseDataObject> value passes this type check, but the script
                        // check below applies only to TransformationScriptDataObject values.
                        if (!(assgn.AssignedValue is TransformationScriptDataObject) && !(assgn.AssignedValue is List<BaseDataObject>))
                        {
                            return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectTypeMissmatch, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentPropertyTypeMissmatch, DisplayName));
                        }

                        // Check assignment settings
                        ValidationStatus assgnStatus = assgn.IsValid();

                        // Script content is validated only when the assignment did not report
                        // NotAssignedButOptional, so an optional empty assignment skips the script
                        // check.
                        if (assgnStatus.Code != ValidationStatus.ValidationCode.NotAssignedButOptional)
                        {
                            // Check value
                            if (assgn.AssignedValue is TransformationScriptDataObject)
                            {
                                ValidationStatus valueStatus = ((TransformationScriptDataObject)assgn.AssignedValue).IsValid();

                                if (valueStatus.Code != ValidationStatus.ValidationCode.Valid)
                                {
                                    // A script error is returned before the assignment's own
                                    // status, so it takes precedence over any other non-Valid
                                    // assignment code.
                                    return valueStatus;
                                }
                            }
                        }

                        // Any non-Valid assignment status ends the loop, including
                        // NotAssignedButOptional, which then becomes the overall result instead of
                        // Valid.
                        if (assgnStatus.Code != ValidationStatus.ValidationCode.Valid)
                        {
                            return assgnStatus;
                        }
                    }

                    // Reached only when every assignment passed all checks; the message is empty.
                    return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
                }
            }
        }
    }

    /// <summary>
    /// Describes one highlighting rule as either a regex pattern or a list of literal tokens, plus
    /// a colour and bold and italic flags. Regex has no setter, so XML serialization skips it and
    /// stores only the pattern, tokens and style.
    /// </summary>
    [Serializable]
    public class PatternDefinition
    {
        /// <summary>
        /// Needed for XML-Serialization
        /// Regex has no default constructor!
        /// </summary>
        public string RegexPattern { get; set; }

        /// <summary>
        /// When non-null and non-empty, Tokens replace RegexPattern in the Regex getter.
        /// </summary>
        public List<string> Tokens { get; set; }

        /// <summary>
        /// Defaults to false, so the parameterless and regex-pattern constructors give
        /// case-insensitive matching, while the token-list overload without a flag passes true.
        /// </summary>
        public bool IsCaseSensitive { get; set; }

        public DataTypes.DataObjects.ColorContainer HighlightColor { get; set; }

        public bool Bold { get; set; }

        public bool Italic { get; set; }

        /// <summary>
        /// Parameterless for XML serialization; ".*" applies until a stored pattern replaces it,
        /// and Tokens stays null.
        /// </summary>
        public PatternDefinition()
        {
            RegexPattern = ".*";
        }

        public PatternDefinition(string regexPattern, DataTypes.DataObjects.ColorContainer color, bool bold = false, bool italic = false)
        {
            // Only null or empty is rejected; a whitespace-only pattern is accepted.
            if (string.IsNullOrEmpty(regexPattern))
            {
                throw new ArgumentException("regex pattern must not be null or empty", "regexPattern");
            }

            // ensure tokens is at least non-null empty list for serialization
            this.Tokens = new List<string>();

            RegexPattern = regexPattern;
            HighlightColor = color;
            Bold = bold;
            Italic = italic;
        }

        public PatternDefinition(List<string> tokens, DataTypes.DataObjects.ColorContainer color, bool bold = false, bool italic = false)
            : this(true, tokens, color, bold, italic)
        {
        }


        public PatternDefinition(bool caseSensitive, List<string> tokens, DataTypes.DataObjects.ColorContainer color, bool bold = false, bool italic = false)
        {
            // Set as a fallback, but it is not used while Tokens yields at least one entry.
            RegexPattern = ".*";
            if (tokens == null) throw new ArgumentNullException("tokens");
            IsCaseSensitive = caseSensitive;
            // The caller's list is stored by reference, so later changes to it change the Regex
            // built on the next read.
            Tokens = tokens;

            // build escaped parts for tokens (prefix with \b for word start if token starts with letter/digit)
            var escapedParts = new List<string>();
            foreach (var t in tokens)
            {
                var trimmed = t.Trim();
                if (string.IsNullOrEmpty(trimmed)) continue;
                var esc = System.Text.RegularExpressions.Regex.Escape(trimmed);
                if (esc.Length > 0 && char.IsLetterOrDigit(esc[0]))
                {
                    escapedParts.Add(string.Format("\\b{0}\\b", esc));
                }
                else
                {
                    escapedParts.Add(esc);
                }
            }

            HighlightColor = color;
            Bold = bold;
            Italic = italic;
        }

        /// <summary>
        /// Gets a regex object for this pattern definition
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.Text.RegularExpressions.Regex Regex
        { 
            get 
            {
                // Each read builds a new compiled Regex; IgnoreCase is added only when
                // IsCaseSensitive is false.
                var options = System.Text.RegularExpressions.RegexOptions.Compiled;
                if (!IsCaseSensitive)
                {
                    options |= System.Text.RegularExpressions.RegexOptions.IgnoreCase;
                }

                // Both a null and an empty Tokens list fall back to RegexPattern.
                if (Tokens != null && Tokens.Count > 0)
                {
                    var escapedParts = new List<string>();
                    foreach (var t in Tokens)
                    {
                        var trimmed = t.Trim();
                        if (string.IsNullOrEmpty(trimmed)) continue;
                        var esc = System.Text.RegularExpressions.Regex.Escape(trimmed);
                        // Tokens starting with a letter or digit get word boundaries, so "int"
                        // becomes \bint\b and does not match inside "print". "+=" escapes to \+=
                        // with no boundaries.
                        if (esc.Length > 0 && char.IsLetterOrDigit(esc[0]))
                        {
                            escapedParts.Add(string.Format("\\b{0}\\b", esc));
                        }
                        else
                        {
                            escapedParts.Add(esc);
                        }
                    }
                    // Example: tokens "if", " else " and "==" give \bif\b|\belse\b|==. If every
                    // token is blank, the pattern is empty and matches at every position.
                    var combined = string.Join("|", escapedParts);
                    return new System.Text.RegularExpressions.Regex(combined, options);
                }
                else
                {
                    // RegexPattern is not checked beforehand; an invalid pattern makes the Regex
                    // constructor throw ArgumentException.
                    return new System.Text.RegularExpressions.Regex(RegexPattern, options); 
                }
            } 
        }
    }
}
