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
    /// Time parameter for use in document parameter signatures, implementing a timestamp value parameter signature.
    /// </summary>
    [Serializable]
    public class TimeParameterSignature : DateParameterSignature, IAssignableFromString
    {
        /// <summary>
        /// Protected default ctor, only to be used implicitly by (de)serializers
        /// </summary>
        protected TimeParameterSignature() : base() { }

        /// <summary>
        /// Create a <see cref="TimeParameterSignature"/> with a given name and Id.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="id">The Id of the parameter.</param>
        public TimeParameterSignature(string name, long id) : base(name, id) { }

        /// <summary>
        /// Overriden to return the type of the data object that this parameter accepts.
        /// </summary>
        [ExcludeFromSignature]
        public override Type DataObjectType => typeof(TimeDataObject);

        /// <summary>
        /// Overriden to return the image key (in Application.App.Images) that this parameter will get in icon lists.
        /// </summary>
        [ExcludeFromSignature]
        public override string ImageKey { get { return "clock"; } }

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
                // Each assigned value must be either a TimeDataObject or a List of BaseDataObject;
                // anything else is a type mismatch.
                if ((asgn.AssignedValue is TimeDataObject) == false)
                {
                    if ((asgn.AssignedValue is List<BaseDataObject>) == false)
                    {
                        return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectTypeMissmatch,
                            string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentPropertyTypeMissmatch,
                                this.DisplayName));
                    }
                }

                ValidationStatus asgnStatus = asgn.IsValid();
                // An optional assignment still counts when it carries a TimeDataObject, and that
                // data object then decides the outcome.
                if (asgnStatus.Code == ValidationStatus.ValidationCode.NotAssignedButOptional)
                {
                    TimeDataObject objDo = asgn.AssignedValue as TimeDataObject;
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

            if (OnlyAllowValuesFromValueList == true)
            {
                return false;
            }

            if (value == null || value == DBNull.Value)
            {
                return false;
            }

            // Any other type, a time string or TimeSpan included, is refused.
            if (value is DateTime)
            {
                DateTime dtValue = (DateTime)value;
                // A DateTime counts as a time only when its date part is one day after
                // DateTime.MinValue, that is 0001-01-02. So 0001-01-02 14:30 is accepted, while
                // 2024-05-01 14:30 or 0001-01-01 14:30 is refused.
                if (dtValue.Date == DateTime.MinValue.AddDays(1).Date)
                {
                    return true;
                }
            }

            return false;
        }

        public override BaseDataObject AssignValue(object value, string tableName, string columnName, Type colType, PropertyReference reference, Project project)
        {
            // The value is stored without conversion, so callers are expected to have passed it
            // through AcceptsValue.
            TimeDataObject timeDataObject = new TimeDataObject { Value = value };
            AddAssignment(new ValueAssignment(timeDataObject, project));
            return timeDataObject;
        }

        /// <summary>
        /// Sets the ParameterSignature's assigned value from a string
        /// </summary>
        /// <param name="value">The string containing the value to assign</param>
        /// <param name="project">The project, which is assign to the internally created ValueAssignment</param>
        /// <param name="cult">Culture information for parsing the value string</param>
        public void AssignFromString(string value, Project project, CultureInfo cult = null)
        {
            // With a culture the string is parsed by that culture's rules; without one the current
            // culture is used, so the same text can give different results on different machines.
            if (cult != null)
            {
                // A string that does not parse is dropped without error or assignment, and a list
                // can end up with fewer assignments than pieces.
                if (DateTime.TryParse(value, cult, out DateTime dtValue))
                {
                    // The full parsed DateTime is stored, so a time-only string gets today's date,
                    // not the date AcceptsValue expects.
                    TimeDataObject timeDataObject = new TimeDataObject { Value = dtValue };
                    AddAssignment(new ValueAssignment(timeDataObject, project));
                }
            }
            else
            {
                if (DateTime.TryParse(value, out DateTime dtValue))
                {
                    TimeDataObject timeDataObject = new TimeDataObject { Value = dtValue };
                    AddAssignment(new ValueAssignment(timeDataObject, project));
                }
            }
        }

        /// <summary>
        /// Sets the ParameterSignature's assigned value from a delimited string (creating multiple assignments) 
        /// </summary>
        /// <param name="listValue">The delimited string where each value, delimited will create a assignment with that value</param>
        /// <param name="listDelimiter">The delimiter</param>
        /// <param name="project">The project, which is assign to the internally created ValueAssignments</param>
        /// <param name="cult">Culture information for parsing the value strings</param>
        public void AssignFromStringList(string listValue, string listDelimiter, Project project, CultureInfo cult = null)
        {
            // A null list or an empty delimiter adds nothing and raises no error.
            if (listValue != null && string.IsNullOrEmpty(listDelimiter) == false)
            {
                string[] values = listValue.Split(listDelimiter);
                // Only the count of this split is checked, before parsing. Pieces that later fail
                // to parse still count toward the limit.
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
        /// Sets the ParameterSignature's assigned value from a string
        /// </summary>
        /// <param name="value">The string containing the value to assign</param>
        /// <param name="project">The project, which is assign to the internally created ValueAssignment</param>
        /// <param name="cult">CultureInfo used to parse the given DateTime string</param>
        /// <param name="formatString">The format string determining the parsing method.</param>
        /// <exception cref="OAException">Thrown when the assignment fails</exception>
        public void AssignFromStringParseExact(string value, Project project, CultureInfo cult, string formatString)
        {
            // The format is checked before parsing so a blank format raises an error instead of
            // every value failing to parse without notice.
            if (string.IsNullOrWhiteSpace(formatString))
            {
                throw new OAException("AssignFromStringParseExact(): formatString may not be empty or null.", 100);
            }
            // The value must match formatString exactly, for example "HH:mm" takes "14:30" but not
            // "14:30:00". A value that does not match adds nothing and raises no error.
            if (DateTime.TryParseExact(value, formatString, cult, DateTimeStyles.None, out DateTime dtValue))
            {
                TimeDataObject timeDataObject = new TimeDataObject { Value = dtValue };
                AddAssignment(new ValueAssignment(timeDataObject, project));
            }
        }

        /// <summary>
        /// Sets the ParameterSignature's assigned value from a delimited string (creating multiple assignments) 
        /// </summary>
        /// <param name="listValue">The delimited string where each value, delimited will create a assignment with that value</param>
        /// <param name="listDelimiter">The delimiter</param>
        /// <param name="project">The project, which is assign to the internally created ValueAssignments</param>
        /// <param name="cult">CultureInfo used to parse the given DateTime string</param>
        /// <param name="formatString">The format string determining the parsing method.</param>
        /// <exception cref="OAException">Thrown when the assignment fails</exception>
        public void AssignFromStringListParseExact(string listValue, string listDelimiter, Project project, CultureInfo cult, string formatString)
        {
            // The format is checked first, so a blank format throws even when listValue is null.
            if (string.IsNullOrWhiteSpace(formatString))
            {
                throw new OAException("AssignFromStringParseExact(): formatString may not be empty or null.", 100);
            }

            if (listValue != null && string.IsNullOrEmpty(listDelimiter) == false)
            {
                string[] values = listValue.Split(listDelimiter);
                // Only the count of this split is checked, before parsing; unparsable pieces still
                // count toward the limit.
                if (values.Length > MaxAssignments)
                {
                    throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ParameterMaxAssignments, this.Name, this.MaxAssignments), 1000);
                }
                foreach (string value in values)
                {
                    AssignFromStringParseExact(value, project, cult, formatString);
                }
            }
        }
    }
}
