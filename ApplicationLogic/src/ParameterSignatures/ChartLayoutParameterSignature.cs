using NordaRa.Attributes;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// Parameter Signature to represent standalone chart layouts
    /// </summary>
    [Serializable]
    public class ChartLayoutParameterSignature : LayoutParameterSignature
    {
        /// <summary>
        /// Defines the datatype of the object for the UI.
        /// </summary>
        [ExcludeFromSignature()]
        public override Type DataObjectType { get { return typeof(DataObjects.ChartLayoutDataObject); } }

        /// <summary>
        /// Image key for the GUI
        /// </summary>
        [ExcludeFromSignature()]
        public override string ImageKey { get { return "charts_color-paint"; } }

        #region Constructors

        /// <summary>
        /// Protected constructor just for serialization purposes
        /// </summary>
        protected ChartLayoutParameterSignature() : base() { }

        /// <summary>
        /// Constructor setting the name and an id not present in any project.
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="id">ID not present in any project</param>
        public ChartLayoutParameterSignature(string name, long id) : base(name, id) { }

        #endregion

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
                // Either a chart layout object or a list of data objects passes the type check;
                // anything else ends validation with a type mismatch.
                if (assignment.AssignedValue is DataObjects.ChartLayoutDataObject || assignment.AssignedValue is List<DataObjects.BaseDataObject>)
                {
                    // NotAssignedButOptional from the assignment is not a failure here, so the
                    // layout object it holds is validated directly.
                    var assignmentStatus = assignment.IsValid();
                    if (assignmentStatus.Code == DataTypes.Validation.ValidationStatus.ValidationCode.NotAssignedButOptional)
                    {
                        // A list value yields null here and skips the inner layout check.
                        var assignedValue = assignment.AssignedValue as DataObjects.ChartLayoutDataObject;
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
                    // Validation stops at the first assignment of the wrong type.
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
            // No context value is ever accepted, which keeps AssignValue below from being reached
            // through context assignment.
            return false;
        }

        /// <summary>
        /// Chart Layouts can never be assigned directly from a context value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override DataObjects.BaseDataObject AssignValue(object value, string tableName, string columnName, Type colType, PropertyReference reference, Project project)
        {
            // Reaching this means AcceptsValue was bypassed, since it always returns false.
            throw new NotImplementedException("AssignValue not implemented for ChartLayoutParameterSignature");
        }
    }
}
