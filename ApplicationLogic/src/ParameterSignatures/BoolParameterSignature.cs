using ApplicationLogic.DataObjects;
using System.Globalization;
using NordaRa.Attributes;
using static ApplicationLogic.DataObjects.ColumnMappingSettings.ColumnMappingSettings;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// Formal parameter to represent Bool values for assignments in a routine (i.e. option in a method)
    /// </summary>
    [Serializable]
    public class BoolParameterSignature : BaseParameterSignature, IAssignableFromString
    {
        #region Constructors

        /// <summary>
        /// Protected constructor just for serialization purposes
        /// </summary>
        protected BoolParameterSignature() : base() { }

        /// <summary>
        /// Constructor setting the name and an id not present in any project
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="id">ID not present in any project</param>
        public BoolParameterSignature(string name, long id) : base(name, id) { }

        #endregion

        /// <summary>
        /// Defines the datatype of the object for the UI.
        /// </summary>
        [ExcludeFromSignature()]
        public override Type DataObjectType { get { return typeof(BoolDataObject); } }

        /// <summary>
        /// Image key for the GUI
        /// </summary>
        [ExcludeFromSignature()]
        public override string ImageKey { get { return "control_check_box"; } }

        /// <summary>
        /// Check all assignments for data integrity and correctness
        /// </summary>
        /// <returns>Negative validation status depending on where the issues arises</returns>
        public override DataTypes.Validation.ValidationStatus ValidateAssignments()
        {
            // Check assignments
            if (!IsAssigned)
                if (IsOptional)
                    return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.NotAssignedButOptional, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentMissingButOptional, DisplayName));
                else
                    return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.NotAssigned, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentMissing, DisplayName));
            else if (Assignments.Count > MaxAssignments)
                return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.TooManyAssignments, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T3_ParamCheck_TooManyAssignments, DisplayName, MaxAssignments, Assignments.Count));

            // Check parameter type and validate assignments (must not be null because IsAssigned passed)
            foreach (Assignments.BaseAssignment assignment in Assignments)
            { 
                // Either a single bool object or a list of data objects passes the type check;
                // anything else ends validation with a type mismatch on the first such assignment.
                if (assignment.AssignedValue is BoolDataObject || assignment.AssignedValue is List <BaseDataObject>)
                {
                    // An assignment reporting NotAssignedButOptional is not a failure by itself,
                    // so the bool object it holds is validated directly instead.
                    var assignmentStatus = assignment.IsValid();
                    if (assignmentStatus.Code == DataTypes.Validation.ValidationStatus.ValidationCode.NotAssignedButOptional)
                    {
                        // A list value yields null here, so a list under an optional assignment
                        // skips the inner check and counts as valid.
                        var assignedValue = assignment.AssignedValue as BoolDataObject;
                        if (assignedValue != null)
                        {
                            var pictStatus = assignedValue.IsValid();
                            if (pictStatus.Code != DataTypes.Validation.ValidationStatus.ValidationCode.Valid)
                                return pictStatus;
                        }
                    }
                    else if (assignmentStatus.Code != DataTypes.Validation.ValidationStatus.ValidationCode.Valid)
                        return assignmentStatus;
                }
                else
                {
                    // Validation stops at the first assignment of the wrong type; later
                    // assignments are not inspected.
                    return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectTypeMissmatch, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentPropertyTypeMissmatch, DisplayName));
                }
            }
            return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.Valid, "");
        }

        /// <summary>
        /// Checks if a given value can be assigned to this parameter
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool AcceptsValue(object value, Type colType)
        {
            // A referenced-only parameter never takes a literal context value, whatever its type.
            if (MustBeReferenced)
                return false;
            if (!UseContextValue)
                return false;
            // Null and DBNull are refused, so a database null never becomes a bool assignment
            // through this path.
            if (value == null || value == DBNull.Value)
                return false;
            // Only a boxed bool is accepted; strings such as "true" must go through
            // AssignFromString instead.
            if (value is bool)
                return true;
            return false; // type not like this signature
        }

        /// <summary>
        /// Assigns a single value to this signature and returns the corresponding bool data object
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override DataObjects.BaseDataObject AssignValue(object value, string tableName, string columnName, Type colType, PropertyReference reference, Project project)
        {
            // The value is stored as given without a bool check, so callers should first pass it
            // through AcceptsValue.
            var boolDataObject = new BoolDataObject() { Value=value };
            AddAssignment(new Assignments.ValueAssignment(boolDataObject, project));
            return boolDataObject;
        }

        /// <summary>
        /// Assign a value to this signature by string representation
        /// </summary>
        /// <param name="value">string of value to set</param>
        /// <param name="cult">culture info for string parsing operations</param>
        public void AssignFromString(string value, Project project, CultureInfo? cult = null)
        {
            // Parse
            bool val;
            // Trimming and lowercasing are skipped for null or blank input, which then falls
            // through to false below.
            if (!string.IsNullOrWhiteSpace(value))
                value = value.Trim().ToLower();

            // Matching is exact after lowercasing: "Yes" and " J " give true, while "1", "on" or a
            // null value give false, never an error.
            val = value switch
            {
                "yes" => true,
                "true" => true,
                "wahr" => true,
                "ja" => true,
                "j" => true,
                "t" => true,
                "w" => true,
                "y" => true,
                _ => false
            };

            // Every call adds a new assignment instead of replacing the old one, so repeated calls
            // can exceed MaxAssignments until validation.
            var boolDataObject = new BoolDataObject() { Value = val };
            AddAssignment(new Assignments.ValueAssignment(boolDataObject, project));
        }

        /// <summary>
        /// Assign a value to this signature by string representation
        /// </summary>
        /// <param name="listValue">string of value to set</param>
        /// <param name="cult">culture info for string parsing operations</param>
        public void AssignFromStringList(string listValue, string listDelimiter, Project project, CultureInfo cult = null)
        {
            // A null list or an empty delimiter assigns nothing and raises no error.
            if (listValue != null && !string.IsNullOrEmpty(listDelimiter))
            {
                // Empty items are kept, so "yes;;no" yields three values, with the empty one
                // parsed as false.
                string[] stringArr = listValue.Split(listDelimiter);

                // The count is checked before any item is assigned, so an oversized list adds
                // nothing at all.
                if (stringArr.Length > this.MaxAssignments)
                    throw new Exceptions.OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ParameterMaxAssignments, Name, MaxAssignments), 1000, null);

                foreach (string okStr in stringArr)
                {
                    // The culture is passed on but the bool parsing never uses it.
                    AssignFromString(okStr, project, cult);
                }
            }
        }

        /// <summary>
        /// Assign a value to this signature by string representation and exact parsing
        /// </summary>
        /// <param name="value">string of value to set</param>
        /// <param name="cult">culture info for string parsing operations</param>
        /// <param name="formatString">format string for the parsing operations</param>
        public void AssignFromStringParseExact(string value, Project project, CultureInfo cult, string formatString)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Assign a value to this signature by string representation and exact parsing
        /// </summary>
        /// <param name="listValue">string list of value to set</param>
        /// <param name="cult">culture info for string parsing operations</param>
        /// <param name="formatString">format string for the parsing operations</param>
        public void AssignFromStringListParseExact(string listValue, string listDelimiter, Project project, CultureInfo cult, string formatString)
        {
            throw new NotImplementedException();
        }
    }
}
