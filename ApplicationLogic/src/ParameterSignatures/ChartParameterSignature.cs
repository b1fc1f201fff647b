using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes.Validation;
using NordaRa.Attributes;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// Parameter Signature to represent single charts
    /// </summary>
    [Serializable]
    public class ChartParameterSignature : BaseParameterSignature
    {
        /// <summary>
        /// Layout for the Chart
        /// </summary>
        [ExcludeFromSignature]
        public ChartLayoutDataObject ChartLayout { get; set; }
        /// <summary>
        /// Default chart layout (used when resetting the method in the workflow gui)
        /// </summary>
        public ChartLayoutDataObject? DefaultLayout { get; set; }

        #region Constructors

        /// <summary>
        /// Protected constructor just for serialization purposes
        /// </summary>
        protected ChartParameterSignature() : base() { }

        /// <summary>
        /// Constructor setting the name and an id not present in any project.
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="id">ID not present in any project</param>
        public ChartParameterSignature(string name, long id) : base(name, id)
        {
            // A chart parameter holds exactly one chart by default, so a second assignment fails
            // validation with TooManyAssignments.
            MaxAssignments = 1;
        }

        /// <summary>
        /// Defines the datatype of the object for the UI.
        /// </summary>
        [ExcludeFromSignature()]
        public override Type DataObjectType { get { return typeof(DataObjects.ChartDataObject); } }

        /// <summary>
        /// Image key for the GUI
        /// </summary>
        [ExcludeFromSignature()]
        public override string ImageKey { get { return "charts_color"; } }

        #endregion

        /// <summary>
        /// Checks if a given value can be assigned to this parameter
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool AcceptsValue(object value, Type colType)
        {
            // Any value and column type is accepted when context values are enabled, because
            // AssignValue never reads the value.
            return UseContextValue;
        }

        /// <summary>
        /// Assigns a single value to this signature and returns the corresponding object
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override DataObjects.BaseDataObject AssignValue(object value, string tableName, string columnName, Type colType, PropertyReference reference, Project project)
        {
            // The chart is built only from the project and reference; value, table and column are
            // ignored.
            var chart = new DataObjects.ChartDataObject(project, reference);
            AddAssignment(new Assignments.ValueAssignment(chart, project));
            return chart;
        }

        /// <summary>
        /// Assigns a default (empty) value
        /// </summary>
        /// <returns></returns>
        public override DataObjects.BaseDataObject AssignDefaultValue(Project project)
        {
            // The layout is reset before the value is assigned, so both branches below leave
            // ChartLayout set from DefaultLayout.
            AssignDefaultLayout();
            if (DefaultValue == null)
            {
                // Without a configured default, an empty chart is assigned instead of the base
                // default handling.
                var chart = new DataObjects.ChartDataObject(project);
                AddAssignment(new Assignments.ValueAssignment(chart, project));
                return chart;
            }
            return base.AssignDefaultValue(project);
        }

        /// <summary>
        /// Resets (or sets) the layout to the default given in SetDefaultLayout or to an empty layout if it is null
        /// </summary>
        public void AssignDefaultLayout()
        {
            // The default layout is cloned, so edits to ChartLayout leave DefaultLayout unchanged
            // for the next reset.
            var chartLayout = this.DefaultLayout?.Clone() ?? new ChartLayoutDataObject();
            this.ChartLayout = chartLayout as ChartLayoutDataObject;
        }

        /// <summary>
        /// Check all assignments for data integrity and correctness
        /// </summary>
        /// <returns>Negative validation status depending on where the issues arises</returns>
        public override ValidationStatus ValidateAssignments()
        {
            // Check assignments
            if (!IsAssigned)
                if (IsOptional)
                    return new ValidationStatus(ValidationStatus.ValidationCode.NotAssignedButOptional, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentMissingButOptional, DisplayName));
                else
                    return new ValidationStatus(ValidationStatus.ValidationCode.NotAssigned, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentMissing, DisplayName));
            else if (Assignments.Count > MaxAssignments)
                return new ValidationStatus(ValidationStatus.ValidationCode.TooManyAssignments, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T3_ParamCheck_TooManyAssignments, DisplayName, MaxAssignments, Assignments.Count));

            // Check parameter type and validate assignments (must not be null because IsAssigned passed)
            foreach (BaseAssignment assignment in Assignments)
            {
                // Either a chart object or a list of data objects passes the type check; anything
                // else ends validation with a type mismatch.
                if (assignment.AssignedValue is DataObjects.ChartDataObject || assignment.AssignedValue is List<DataObjects.BaseDataObject>)
                {
                    // NotAssignedButOptional from the assignment leads to validating the chart
                    // object itself instead of failing.
                    var assignmentStatus = assignment.IsValid();
                    if (assignmentStatus.Code == ValidationStatus.ValidationCode.NotAssignedButOptional)
                    {
                        // A list value yields null here and skips the inner chart check.
                        var assignedValue = assignment.AssignedValue as DataObjects.ChartDataObject;
                        if (assignedValue != null)
                        {
                            var pictStatus = assignedValue.IsValid();
                            if (pictStatus.Code != ValidationStatus.ValidationCode.Valid)
                                return pictStatus;
                        }
                    }
                    else if (assignmentStatus.Code != ValidationStatus.ValidationCode.Valid)
                        return assignmentStatus;
                }
                else
                {
                    // Validation stops at the first assignment of the wrong type.
                    return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectTypeMissmatch, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_AssignmentPropertyTypeMissmatch, DisplayName));
                }
            }
            return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
        }
    }
}
