/*
 * Binds date values to a named parameter: raw DateTime values, single strings and delimited lists
 * of strings each become a DateDataObject, which is added through AddAssignment as a
 * ValueAssignment tied to the project. AssignValue relies on an earlier AcceptsValue check rather
 * than testing the value again. The string list methods split the input, enforce MaxAssignments on
 * the number of pieces, then pass each piece to the matching single-string method.
 * ValidateAssignments later inspects the collected assignments and returns the first failing
 * status it finds, or Valid.
 */
using Microsoft.VisualBasic;
using NLog;
using NordaRa.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using static Database.DatabaseDataModel;


namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read TimeParameterSignature instances held through
    /// this type.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(TimeParameterSignature))]
    public class DateParameterSignature : ValueListParameterSignature, IAssignableFromString
    {
        protected DateParameterSignature() { }

        public DateParameterSignature(string name, long id)
            : base(name, id)
        {
        }
        [ExcludeFromSignature()]
        public override Type DataObjectType
        {
            get { return typeof(DataObjects.DateDataObject); }
        }
        [ExcludeFromSignature()]
        public override string ImageKey
        {
            get
            {
                return "date";
            }
        }
        /// <summary>
        /// Checks run in order and the first failure wins: no assignments (reported as optional or
        /// not), then more assignments than MaxAssignments, then each assignment's value type and
        /// its validity.
        /// </summary>
        public override DataTypes.Validation.ValidationStatus ValidateAssignments()
        {
            if (!this.IsAssigned)
            {
                if (this.IsOptional)
                    return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.NotAssignedButOptional,
                    string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentMissingButOptional, this.DisplayName));
                else
                    return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.NotAssigned,
                    string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentMissing, this.DisplayName));
            }
            if (this.Assignments.Count > this.MaxAssignments)
            {
                return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.TooManyAssignments,
                    string.Format(Application.LanguageHandler.AllText.Messages.Errors.T3_ParamCheck_TooManyAssignments, this.DisplayName, this.MaxAssignments, this.Assignments.Count));
            }
            foreach (Assignments.BaseAssignment asgnmt in this.Assignments)
            {
                // A list of data objects passes the type check as well as a single date, and such
                // list values skip the date-specific check below.
                if (!(asgnmt.AssignedValue is DataObjects.DateDataObject) && !(asgnmt.AssignedValue is List<DataObjects.BaseDataObject>))
                {
                    return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectTypeMissmatch,
                    string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentPropertyTypeMissmatch, this.DisplayName));
                }
                else
                {
                    var asgnValidStatus = asgnmt.IsValid();
                    // When the assignment reports NotAssignedButOptional, the date object's own
                    // IsValid decides instead, so an invalid date still fails even though the
                    // assignment itself allowed it.
                    if (asgnValidStatus.Code == DataTypes.Validation.ValidationStatus.ValidationCode.NotAssignedButOptional)
                    {
                        var dateObj = asgnmt.AssignedValue as DataObjects.DateDataObject;
                        if (dateObj == null) continue;
                        var dataObjValStatus = dateObj.IsValid();
                        if (dataObjValStatus.Code == DataTypes.Validation.ValidationStatus.ValidationCode.Valid)
                            continue;
                        else
                            return dataObjValStatus;
                    }
                    else if (asgnValidStatus.Code != DataTypes.Validation.ValidationStatus.ValidationCode.Valid)
                        return asgnValidStatus;
                }
            }
            return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.Valid, "");
        }
        /// <summary>
        /// Returns true only for a DateTime value, and only when the parameter need not be
        /// referenced, takes context values and is not limited to its value list; null and DBNull
        /// are refused.
        /// </summary>
        public override bool AcceptsValue(object value, Type colType)
        {
            //Validation check: We dont want dependencies here...
            if (this.MustBeReferenced) return false;
            if (!this.UseContextValue) return false;
            if (this.OnlyAllowValuesFromValueList) return false;

            if (value == null) return false;
            if (value == DBNull.Value) return false;
            if (value is DateTime) return true;

            return false;
        }

        /// <summary>
        /// Expects a value for which AcceptsValue returned true; tableName, columnName, colType and
        /// reference are not used here. The new data object is both stored as an assignment and
        /// returned to the caller.
        /// </summary>
        public override ApplicationLogic.DataObjects.BaseDataObject AssignValue(object value, string tableName, string columnName, Type colType, PropertyReference reference, Project project)
        {
            //value ist guaranteed not null, DBNull and DateTime because we checked it in AcceptsValue.

            DataObjects.DateDataObject obj = new DataObjects.DateDataObject
            {
                Value = value
            };
            this.AddAssignment(new ApplicationLogic.Assignments.ValueAssignment(obj, project));
            return obj;
        }

        /// <summary>
        /// Without a culture, DateTime.TryParse uses the current culture. A string that fails to
        /// parse adds no assignment and raises no error, so callers cannot tell from this method
        /// whether anything was assigned.
        /// </summary>
        public void AssignFromString(string value, Project project, CultureInfo cult = null)
        {
            if (cult != null)
            {
                DateTime d;
                if (DateTime.TryParse(value, cult, out d))
                {
                    DataObjects.DateDataObject obj = new DataObjects.DateDataObject
                    {
                        Value = d
                    };
                    this.AddAssignment(new ApplicationLogic.Assignments.ValueAssignment(obj, project));
                }
            }
            else
            {
                DateTime d;
                if (DateTime.TryParse(value, out d))
                {
                    DataObjects.DateDataObject obj = new DataObjects.DateDataObject
                    {
                        Value = d
                    };
                    this.AddAssignment(new ApplicationLogic.Assignments.ValueAssignment(obj, project));
                }
            }
        }
        public void AssignFromStringList(string listValue, string listDelimiter, Project project, CultureInfo cult = null)
        {
            // A null list or an empty delimiter does nothing.
            if ((listValue != null) && (!String.IsNullOrEmpty(listDelimiter)))
            {
                string[] values = listValue.Split(listDelimiter);
                // The count is checked before any value is assigned, so with MaxAssignments 2 the
                // input "a;b;c" split on ";" gives 3 pieces and throws without adding any;
                // assignments already present are not counted.
                if (values.Length > this.MaxAssignments)
                    throw new Exceptions.OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ParameterMaxAssignments, this.Name, this.MaxAssignments), 1000, null);
                foreach (string v in values)
                {
                    AssignFromString(v, project, cult);
                }
            }
        }
        public void AssignFromStringParseExact(string value, Project project, CultureInfo cult, string formatString)
        {
            // The format is checked on every call, including each per-piece call made by the list
            // variant.
            if (string.IsNullOrWhiteSpace(formatString))
                throw new ApplicationLogic.Exceptions.OAException("AssignFromStringParseExact(): formatString may not be empty or null.", 100, null);

            DateTime d;
            // DateTimeStyles.None means the text must match formatString exactly, with no leading
            // or trailing white space allowed; on a mismatch nothing is assigned.
            if (DateTime.TryParseExact(value, formatString, cult, DateTimeStyles.None, out d))
            {
                DataObjects.DateDataObject obj = new DataObjects.DateDataObject
                {
                    Value = d
                };
                this.AddAssignment(new ApplicationLogic.Assignments.ValueAssignment(obj, project));
            }
        }
        public void AssignFromStringListParseExact(string listValue, string listDelimiter, Project project, CultureInfo cult, string formatString)
        {
            // The format is checked before the list, so an empty format throws even when listValue
            // is null.
            if (string.IsNullOrWhiteSpace(formatString))
                throw new ApplicationLogic.Exceptions.OAException("AssignFromStringParseExact(): formatString may not be empty or null.", 100, null);

            if ((listValue != null) && (!String.IsNullOrEmpty(listDelimiter)))
            {
                string[] values = listValue.Split(listDelimiter);
                if (values.Length > this.MaxAssignments)
                    throw new Exceptions.OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ParameterMaxAssignments, this.Name, this.MaxAssignments), 1000, null);
                foreach (string v in values)
                {
                    AssignFromStringParseExact(v, project, cult, formatString);
                }
            }
        }
    }
}
