/*
 * Holds numeric parameters. Database context values are accepted only as boxed long or decimal.
 * Text is parsed as decimal when AllowDecimal is set and as long otherwise, and each parsed value
 * becomes one NumberDataObject assignment. ValidateAssignments checks presence, then count, then
 * each assignment's type and status, and returns the first failure. AssignFromStringList checks
 * the piece count against MaxAssignments and then sends each piece through AssignFromString. The
 * exact-format methods of IAssignableFromString throw for this type.
 */
using NLog;
using NordaRa.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using static Database.DatabaseDataModel;


namespace ApplicationLogic.ParameterSignatures
{
    [Serializable()]
    public partial class NumberParameterSignature : ValueListParameterSignature, IAssignableFromString
    {
        protected NumberParameterSignature() { }

        /// <summary>
        /// AllowDecimal starts false, so a new instance parses text as whole numbers until the flag
        /// is set.
        /// </summary>
        public NumberParameterSignature(string name, long id)
            : base(name, id)
        {
        }

        /// <summary>
        /// Gets/Sets if decimal values are allowed.
        /// </summary>
        [ExcludeFromSignature()]
        public bool AllowDecimal
        {
            // Only AssignFromString reads this flag. AcceptsValue accepts Decimal context values
            // even when it is false.
            get; 
            set;
        }
        /// <summary>
        /// Gets/Sets the editor format mask for assigned data.
        /// </summary>
        [ExcludeFromSignature()]
        public string EditorFormatMask
        {
            get;
            set;
        }

        [ExcludeFromSignature()]
        public override Type DataObjectType
        {
            // Matches the NumberDataObject that AssignValue and AssignFromString create, so the
            // type check in ValidateAssignments accepts what they store.
            get { return typeof(DataObjects.NumberDataObject); }
        }
        [ExcludeFromSignature()]
        public override string ImageKey
        {
            get
            {
                return "format_number";
            }
        }
        public override DataTypes.Validation.ValidationStatus ValidateAssignments()
        {
            // An unassigned parameter returns NotAssignedButOptional or NotAssigned here, before
            // the count and type checks.
            if (!this.IsAssigned)
            {
                if (this.IsOptional)
                    return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.NotAssignedButOptional,
                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentMissingButOptional, this.DisplayName));
                else
                    return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.NotAssigned,
                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentMissing, this.DisplayName));
            }
            // Example: MaxAssignments 3 with four assignments returns TooManyAssignments, and both
            // numbers are passed into the message.
            if (this.Assignments.Count > this.MaxAssignments)
            {
                return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.TooManyAssignments,
                    string.Format(Application.LanguageHandler.AllText.Messages.Errors.T3_ParamCheck_TooManyAssignments, this.DisplayName, this.MaxAssignments, this.Assignments.Count));
            }
            foreach (Assignments.BaseAssignment asgnmt in this.Assignments)
            {
                // A value that is neither a NumberDataObject nor a List<BaseDataObject>, such as a
                // DateDataObject, stops validation with DataObjectTypeMissmatch.
                if (!(asgnmt.AssignedValue is DataObjects.NumberDataObject) && !(asgnmt.AssignedValue is List<DataObjects.BaseDataObject>))
                {
                    return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectTypeMissmatch,
                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentPropertyTypeMissmatch, this.DisplayName));
                }
                else
                {
                    var asgnValidStatus = asgnmt.IsValid();
                    // When the assignment reports NotAssignedButOptional, the number object's own
                    // IsValid decides the result. A list value has no such object and is skipped
                    // through continue.
                    if (asgnValidStatus.Code == DataTypes.Validation.ValidationStatus.ValidationCode.NotAssignedButOptional)
                    {
                        var numObj = asgnmt.AssignedValue as DataObjects.NumberDataObject;
                        if (numObj == null) continue;
                        var dataObjValStatus = numObj.IsValid();
                        if (dataObjValStatus.Code == DataTypes.Validation.ValidationStatus.ValidationCode.Valid)
                            continue;
                        else
                            return dataObjValStatus;
                    }
                    else if (asgnValidStatus.Code != DataTypes.Validation.ValidationStatus.ValidationCode.Valid)
                        return asgnValidStatus;
                }
            }
            // Reached only when every assignment passed. The message is empty.
            return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.Valid, "");
        }
        public override bool AcceptsValue(object value, Type colType)
        {
            //Validation check: We dont want dependencies here...
            if (this.MustBeReferenced) return false;
            // The parameter settings are checked before the value, so a parameter limited to its
            // value list rejects even a valid long.
            if (!this.UseContextValue) return false;
            if (this.OnlyAllowValuesFromValueList) return false;

            if (value == null) return false;
            if (value == DBNull.Value) return false;
            // Exact type match only. Int32, Double and boxed subclasses are all rejected, so
            // database columns must already supply long or decimal.
            if (value.GetType() == typeof(Int64) || value.GetType() == typeof(Decimal)) return true;
            return false;
        }

        /// <summary>
        /// The boxed long or decimal is stored as is, and AllowDecimal is not consulted here, so
        /// the stored type depends on the source column.
        /// </summary>
        public override ApplicationLogic.DataObjects.BaseDataObject AssignValue(object value, string tableName, string columnName, Type colType, PropertyReference reference, Project project)
        {
            //value ist guaranteed not null, DBNull Int64 or Decimal because we checked it in AcceptsValue.

            DataObjects.NumberDataObject obj = new DataObjects.NumberDataObject
            {
                Value = value
            };
            this.AddAssignment(new ApplicationLogic.Assignments.ValueAssignment(obj, project));
            return obj;
        }

        public void AssignFromString(string value, Project project, CultureInfo cult = null)
        {
            // When AllowDecimal is false, "1.5" fails Int64 parsing and is dropped silently rather
            // than rounded. Parse failures never raise an error.
            if (this.AllowDecimal)
            {
                // With a culture, the separators come from that culture. "1,5" parses as 1.5 under
                // de-DE, while under the invariant culture the comma counts as a group separator
                // and the result is 15.
                if (cult != null)
                {
                    decimal d;
                    if (Decimal.TryParse(value, cult, out d))
                    {
                        DataObjects.NumberDataObject obj = new DataObjects.NumberDataObject
                        {
                            Value = d
                        };
                        this.AddAssignment(new ApplicationLogic.Assignments.ValueAssignment(obj, project));
                    }
                }
                else
                {
                    decimal d;
                    // Without a culture, the current thread culture decides which characters act
                    // as decimal and group separators.
                    if (Decimal.TryParse(value, out d))
                    {
                        DataObjects.NumberDataObject obj = new DataObjects.NumberDataObject
                        {
                            Value = d
                        };
                        this.AddAssignment(new ApplicationLogic.Assignments.ValueAssignment(obj, project));
                    }
                }
            }
            else
            {
                if (cult != null)
                {

                    long l;
                    // Int64 parsing with a culture allows only a sign and surrounding whitespace,
                    // so "1,000" or "1.0" fails and nothing is added.
                    if (Int64.TryParse(value, cult, out l))
                    {
                        DataObjects.NumberDataObject obj = new DataObjects.NumberDataObject
                        {
                            Value = l
                        };
                        this.AddAssignment(new ApplicationLogic.Assignments.ValueAssignment(obj, project));
                    }
                }
                else
                {
                    long l;
                    // Out-of-range text such as "9223372036854775808" fails TryParse and adds
                    // nothing.
                    if (Int64.TryParse(value, out l))
                    {
                        DataObjects.NumberDataObject obj = new DataObjects.NumberDataObject
                        {
                            Value = l
                        };
                        this.AddAssignment(new ApplicationLogic.Assignments.ValueAssignment(obj, project));
                    }
                }
            }
        }
        /// <summary>
        /// A null list or empty delimiter is ignored. A list longer than MaxAssignments throws
        /// before any piece is added, and unparsable pieces count toward that limit.
        /// </summary>
        public void AssignFromStringList(string listValue, string listDelimiter, Project project, CultureInfo cult = null)
        {
            if ((listValue != null) && (!String.IsNullOrEmpty(listDelimiter)))
            {
                string[] values = listValue.Split(listDelimiter);
                // With "1;x;3" and MaxAssignments 3, the count check passes, two assignments are
                // added, and "x" is dropped without an error.
                if (values.Length > this.MaxAssignments)
                    throw new Exceptions.OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ParameterMaxAssignments, this.Name, this.MaxAssignments), 1000, null);
                foreach (string v in values)
                {
                    AssignFromString(v, project, cult);
                }
            }
        }
    
        /// <summary>
        /// This interface function is not implemented for this ParameterSignature (numbers have no exact format).
        /// </summary>
        public void AssignFromStringParseExact(string value, Project project, CultureInfo cult, string formatString)
        {
            // Any caller that reaches numbers through IAssignableFromString must avoid this
            // method, because it throws on every call.
            throw new NotImplementedException();
        }

        /// <summary>
        /// This interface function is not implemented for this ParameterSignature (numbers have no exact format).
        /// </summary>
        public void AssignFromStringListParseExact(string listValue, string listDelimiter, Project project, CultureInfo cult, string formatString)
        {
            // The format and list arguments are never examined. Every call throws at once, even
            // with a null list.
            throw new NotImplementedException();
        }
    }
}
