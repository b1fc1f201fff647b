using System;
using System.Collections.Generic;
using System.Globalization;

using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.Exceptions;

using NordaRa.Attributes;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// Text parameter for use in document parameter signatures.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(FileReferenceParameterSignature))]
    public class TextParameterSignature : ValueListParameterSignature, IAssignableFromString
    {
        /// <summary>
        /// Protected default ctor, only to be used implicitly by (de)serializers
        /// </summary>
        protected TextParameterSignature() : base() { }

        /// <summary>
        /// Create a <see cref="TextParameterSignature"/> with a given name and Id.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="id">The Id of the parameter.</param>
        public TextParameterSignature(string name, long id) : base(name, id) { }

        /// <summary>
        /// Overriden to return the type of the data object that this parameter accepts.
        /// </summary>
        [ExcludeFromSignature]
        public override Type DataObjectType => typeof(TextDataObject);

        /// <summary>
        /// Overriden to return the image key (in Application.App.Images) that this parameter will get in icon lists.
        /// </summary>
        [ExcludeFromSignature]
        public override string ImageKey { get { return "format_text"; } }

        /// <summary>
        /// Check if this signature has valid Assignments.
        /// </summary>
        /// <returns>true if and only if this signature has valid Assignments.</returns>
        public override ValidationStatus ValidateAssignments()
        {
            // An unassigned parameter is checked before the count or the contents, so an optional
            // one yields NotAssignedButOptional instead of an error.
            if (IsAssigned == false)
            {
                if (IsOptional == true)
                {
                    return new ValidationStatus(ValidationStatus.ValidationCode.NotAssignedButOptional,
                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentMissingButOptional,
                            this.DisplayName));
                }
                else
                {
                    return new ValidationStatus(ValidationStatus.ValidationCode.NotAssigned,
                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentMissing,
                            this.DisplayName));
                }
            }

            // More assignments than MaxAssignments fail the whole signature before any single
            // assignment is inspected.
            if (Assignments.Count > MaxAssignments)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.TooManyAssignments,
                    string.Format(Application.LanguageHandler.AllText.Messages.Errors.T3_ParamCheck_TooManyAssignments,
                        this.DisplayName, MaxAssignments, this.Assignments.Count));
            }

            foreach (BaseAssignment asgn in Assignments)
            {
                // Each assigned value must be either a TextDataObject or a List of BaseDataObject;
                // anything else is a type mismatch.
                if ((asgn.AssignedValue is TextDataObject) == false)
                {
                    if ((asgn.AssignedValue is List<BaseDataObject>) == false)
                    {
                        return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectTypeMissmatch,
                            string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentPropertyTypeMissmatch,
                                this.DisplayName));
                    }
                }

                ValidationStatus asgnStatus = asgn.IsValid();
                // An optional assignment still counts when it carries a TextDataObject, and that
                // data object then decides the outcome.
                if (asgnStatus.Code == ValidationStatus.ValidationCode.NotAssignedButOptional)
                {
                    TextDataObject objDo = asgn.AssignedValue as TextDataObject;
                    if (objDo != null)
                    {
                        ValidationStatus dataObjectStatus = objDo.IsValid();
                        if (dataObjectStatus.Code == ValidationStatus.ValidationCode.Valid)
                        {
                            continue;
                        }

                        return dataObjectStatus;
                    }

                    continue;
                }
                else
                if (asgnStatus.Code != ValidationStatus.ValidationCode.Valid)
                {
                    // The first failing assignment ends the loop, so later ones are never
                    // reported.
                    return asgnStatus;
                }
            }

            return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
        }

        /// <summary>
        /// Check if this ParameterSignature is able to accept given value and its system type.
        /// </summary>
        /// <param name="value">The accept candidate value.</param>
        /// <param name="colType">The .net type of __value__</param>
        /// <returns>True if and only if <paramref name="value"/> is allowed to be assigned to this <see cref="BaseParameterSignature"/>.</returns>
        public override bool AcceptsValue(object value, Type colType)
        {
            // If this parameter is a TableReference or a provider of a valuelist, then it cannot be assigned values directly, just reference assignments.
            if (MustBeReferenced == true)
            {
                return false;
            }

            if (UseContextValue == false)
            {
                return false;
            }

            // A parameter restricted to its value list never takes free values from context.
            if (OnlyAllowValuesFromValueList == true)
            {
                return false;
            }

            // Null and DBNull are refused here, so AssignValue is not reached with an empty
            // database value when callers check this first.
            if (value == null || value == DBNull.Value)
            {
                return false;
            }

            // Only a real string is accepted; numbers and other types are refused, not converted.
            if (value is string)
            {
                return true;
            }

            return false;
        }

        public override BaseDataObject AssignValue(object value, string tableName, string columnName, Type colType, PropertyReference reference, Project project)
        {
            // The value is stored without a type check, so callers are expected to have passed it
            // through AcceptsValue.
            TextDataObject textDataObject = new TextDataObject { Value = value };
            AddAssignment(new ValueAssignment(textDataObject, project));
            return textDataObject;
        }

        /// <summary>
        /// Sets the ParameterSignature's assigned value from a string
        /// </summary>
        /// <param name="value">The string containing the value to assign</param>
        /// <param name="project">The project, which is assign to the internally created ValueAssignment</param>
        /// <param name="cult">Unused culture information</param>
        public void AssignFromString(string value, Project project, CultureInfo cult = null)
        {
            // The string is stored as it is, with no trimming; each call adds a further assignment
            // without checking MaxAssignments.
            TextDataObject textDataObject = new TextDataObject { Value = value };
            AddAssignment(new ValueAssignment(textDataObject, project));
        }

        /// <summary>
        /// Sets the ParameterSignature's assigned value from a delimited string (creating multiple assignments) 
        /// </summary>
        /// <param name="listValue">The delimited string where each value, delimited will create a assignment with that value</param>
        /// <param name="listDelimiter">The delimiter</param>
        /// <param name="project">The project, which is assign to the internally created ValueAssignments</param>
        /// <param name="cult">Unused culture information</param>
        public void AssignFromStringList(string listValue, string listDelimiter, Project project, CultureInfo cult = null)
        {
            // A null list or an empty delimiter adds nothing and raises no error.
            if (listValue != null && string.IsNullOrEmpty(listDelimiter) == false)
            {
                // Empty pieces are kept, so "a,,b" split on "," gives three assignments, one of
                // them empty.
                string[] values = listValue.Split(listDelimiter);
                // Only the count of this split is checked, not assignments added earlier. With
                // MaxAssignments 2, "a;b;c" throws before any assignment is added.
                if (values.Length > MaxAssignments)
                {
                    throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ParameterMaxAssignments, this.Name, this.MaxAssignments), 1000);
                }
                foreach (string value in values)
                {
                    AssignFromString(value, project, cult);
                }
            }
        }

        /// <summary>
        /// This interface function is not implemented for this ParameterSignature.
        /// </summary>
        /// <param name="value">Unused string</param>
        /// <param name="project">Unused string</param>
        /// <param name="cult">Unused CultureInfo</param>
        /// <param name="formatString">Unused string</param>
        public void AssignFromStringParseExact(string value, Project project, CultureInfo cult, string formatString)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This interface function is not implemented for this ParameterSignature.
        /// </summary>
        /// <param name="listValue">Unused string</param>
        /// <param name="listDelimiter">Unused string</param>
        /// <param name="project">Unused string</param>
        /// <param name="cult">Unused CultureInfo</param>
        /// <param name="formatString">Unused string</param>
        public void AssignFromStringListParseExact(string listValue, string listDelimiter, Project project, CultureInfo cult, string formatString)
        {
            throw new NotImplementedException();
        }
    }
}
