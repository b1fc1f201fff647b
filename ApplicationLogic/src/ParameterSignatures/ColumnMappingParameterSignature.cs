using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.DatabaseWrapper.Columns;
using NordaRa.Attributes;
using static ApplicationLogic.DataObjects.ColumnMappingSettings.ColumnMappingSettings;
using static ApplicationLogic.ParameterSignatures.ColumnMappingParameterSignature;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// Formal parameter to represent column mappings used for the property mapping in the workflow methods
    /// </summary>
    [Serializable]
    public class ColumnMappingParameterSignature : BaseParameterSignature
    {
        /// <summary>
        /// Specifies if the user is able to filter the selected column
        /// </summary>
        public bool CanFilter { get; set; }


        /// <summary>
        /// Specifies if the user is able to aggregate the selected column
        /// </summary>
        public bool CanAggregate { get; set; }

        /// <summary>
        /// Specifies if the user can sort the column
        /// </summary>
        public bool CanSort { get; set; }

        /// <summary>
        /// Flag represents that this is a mapping for an import.
        /// Needed to overwrite the OptionsGUI-Filters to show only the filters, which are usable for imports
        /// </summary>
        public bool IsImportMapping { get; set; }

        /// <summary>
        /// The minimum amount of columns that need to be selected
        /// </summary>
        public int MinColumns { get; set; }

        /// <summary>
        /// The maximum amount of columns that can be selected
        /// </summary>
        public int MaxColumns { get; set; }

        /// <summary>
        /// Column types that are allowed
        /// </summary>
        public AllowedColumnTypes AllowedColumnType { get; set; }

        /// <summary>
        /// Kind that are allowed
        /// </summary>
        [Serializable]
        public enum AllowedColumnTypes
        {
            /// <summary>
            /// All datatypes are allowed
            /// </summary>
            All,
            /// <summary>
            /// Text columns are allowed
            /// </summary>
            Text,
            /// <summary>
            /// Number columns are allowed
            /// </summary>
            Number,
            /// <summary>
            /// Date columns are allowed
            /// </summary>
            Date,
            /// <summary>
            /// Time columns are allowed
            /// </summary>
            Time,
            /// <summary>
            /// Guid columns are allowed
            /// </summary>
            Guid,
            /// <summary>
            /// Bool columns are allowed
            /// </summary>
            Bool
        }

        #region Constructors

        /// <summary>
        /// Protected constructor just for serialization purposes
        /// </summary>
        protected ColumnMappingParameterSignature() : base() { }

        /// <summary>
        /// Constructor setting the name and an id not present in any project
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="id">ID not present in any project</param>
        /// <param name="allowedColumnType">The allowed <see cref="AllowedColumnTypes"/></param>
        public ColumnMappingParameterSignature(string name, long id, AllowedColumnTypes allowedColumnType) : base(name, id) 
        {
            // By default one to 1000 columns may be selected; ValidateAssignments enforces only
            // the minimum.
            this.AllowedColumnType = allowedColumnType;
            this.MinColumns = 1;
            this.MaxColumns = 1000;
        }
        #endregion

        /// <summary>
        /// Defines the datatype of the object for the UI.
        /// </summary>
        [ExcludeFromSignature()]
        public override Type DataObjectType { get { return typeof(ColumnMappingDataObject); } }

        /// <summary>
        /// Image key for the GUI
        /// </summary>
        [ExcludeFromSignature()]
        public override string ImageKey { get { return "table_field"; } }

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
                // Either a column mapping or a list of data objects passes the type check;
                // anything else ends validation with a type mismatch.
                if (assignment.AssignedValue is ColumnMappingDataObject || assignment.AssignedValue is List<BaseDataObject>)
                {
                    // check if enough columns are selected
                    var assignedValue = assignment.AssignedValue as ColumnMappingDataObject;
                    // The minimum column count is checked before the assignment's own status, so
                    // too few columns is reported first even when the mapping is otherwise
                    // invalid; a list value skips this check.
                    if (assignedValue != null && assignedValue.AllSelectedColumnNames.Count < this.MinColumns)
                    {
                        return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.DataObjectInvalid, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_NotEnoughColumnsSelected, DisplayName, MinColumns));
                    }

                    // NotAssignedButOptional from the assignment leads to validating the mapping
                    // itself instead of failing.
                    var assignmentStatus = assignment.IsValid();
                    if (assignmentStatus.Code == DataTypes.Validation.ValidationStatus.ValidationCode.NotAssignedButOptional)
                    {
                        if (assignedValue != null)
                        {
                            var assignedValueStatus = assignedValue.IsValid();
                            if (assignedValueStatus.Code != DataTypes.Validation.ValidationStatus.ValidationCode.Valid)
                                return assignedValueStatus;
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
        /// Assigns a default (empty) value
        /// </summary>
        /// <returns></returns>
        public override DataObjects.BaseDataObject AssignDefaultValue(Project project)
        {
            // Without a configured default, an empty mapping with no column lanes is assigned,
            // which fails validation while MinColumns is at least one.
            if (DefaultValue == null)
            {
                var defaultMapping = new ColumnMappingDataObject(project);
                AddAssignment(new ValueAssignment(defaultMapping, project));
                return defaultMapping;
            }
            else
                return base.AssignDefaultValue(project);
        }

        /// <summary>
        /// Checks if a given value can be assigned to this parameter
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool AcceptsValue(object value, Type colType)
        {
            // Reference-only and context-disabled parameters reject every column before its type
            // is considered.
            if (MustBeReferenced)
                return false;
            if (!UseContextValue)
                return false;
            // All accepts any column type, including types not listed below.
            if (AllowedColumnType == AllowedColumnTypes.All)
                return true;
            // Each allowed kind matches only its own column classes, and Number covers both long
            // and decimal columns.
            if (AllowedColumnType == AllowedColumnTypes.Text && colType == typeof(TextColumn))
                return true;
            else if (AllowedColumnType == AllowedColumnTypes.Number)
            {
                if (colType == typeof(LongColumn) || colType == typeof(DecimalColumn))
                    return true;
            }
            else if (AllowedColumnType == AllowedColumnTypes.Date && colType == typeof(DateColumn))
                return true;
            else if (AllowedColumnType == AllowedColumnTypes.Time && colType == typeof(TimeColumn))
                return true;
            else if (AllowedColumnType == AllowedColumnTypes.Guid && colType == typeof(GuidColumn))
                return true;
            else if (AllowedColumnType == AllowedColumnTypes.Bool && colType == typeof(BoolColumn))
                return true;

            // An unknown column type, or a match with the wrong kind, ends up here.
            return false; // type not like this signature
        }

        /// <summary>
        /// Assigns a single value to this signature and returns the corresponding object
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override DataObjects.BaseDataObject AssignValue(object value, string tableName, string columnName, Type colType, PropertyReference reference, Project project)
        {
            // The mapping starts with a single lane holding the one clicked column.
            var columnMapping = new ColumnMappingDataObject(project, reference);
            var colSetting = new ColumnMappingSettings(columnName);
            columnMapping.ColumnLanes.Add(new List<ColumnMappingSettings>() { colSetting });

            // Filtering takes precedence: when both CanFilter and CanAggregate are set, only the
            // filter is built and no aggregate is added.
            if (CanFilter)
            {
                // DBNull becomes a Null criterion with a placeholder compare value (empty string,
                // 0 or DateTime.MinValue); any other value becomes EqualTo and is cast, so a value
                // not matching the column type throws here.
                if (colType == typeof(TextColumn))
                    colSetting.FilterSettings = new TextFilterSettings() { CompareValue = value == DBNull.Value ? "" : value as string, Criteria = value == DBNull.Value ? TextFilterSettings.FilterCriteria.Null : TextFilterSettings.FilterCriteria.Equal };
                else if (colType == typeof(LongColumn))
                    colSetting.FilterSettings = new LongFilterSettings() { CompareValue = value == DBNull.Value ? 0 : (long)value, Criteria = value == DBNull.Value ? NumberFilterSettings.FilterCriteria.Null : NumberFilterSettings.FilterCriteria.Equal };
                else if (colType == typeof(DecimalColumn))
                    colSetting.FilterSettings = new DecimalFilterSettings() { CompareValue = value == DBNull.Value ? 0 : (decimal)value, Criteria = value == DBNull.Value ? NumberFilterSettings.FilterCriteria.Null : NumberFilterSettings.FilterCriteria.Equal };
                else if (colType == typeof(BoolColumn))
                {
                    // Bool columns have no compare value, so the value picks the criterion
                    // directly: Null, True or False.
                    if (value == DBNull.Value)
                        colSetting.FilterSettings = new BoolFilterSettings() { Criteria = BoolFilterSettings.FilterCriteria.Null };
                    else if ((bool)value)
                        colSetting.FilterSettings = new BoolFilterSettings() { Criteria = BoolFilterSettings.FilterCriteria.True };
                    else
                        colSetting.FilterSettings = new BoolFilterSettings() { Criteria = BoolFilterSettings.FilterCriteria.False };
                }
                else if (colType == typeof(DateColumn))
                    colSetting.FilterSettings = new DateFilterSettings() { CompareValue = value == DBNull.Value ? DateTime.MinValue : (DateTime)value, Criteria = value == DBNull.Value ? DateFilterSettings.FilterCriteria.Null : DateFilterSettings.FilterCriteria.Equal };
                else if (colType == typeof(TimeColumn))
                    colSetting.FilterSettings = new TimeFilterSettings() { CompareValue = value == DBNull.Value ? DateTime.MinValue : (DateTime)value, Criteria = value == DBNull.Value ? DateFilterSettings.FilterCriteria.Null : DateFilterSettings.FilterCriteria.Equal };
                else if (colType == typeof(GuidColumn))
                    colSetting.FilterSettings = new GuidFilterSettings();
            }
            else if (CanAggregate)
            {              
                // Numeric columns default to Sum, while every other type defaults to Count.
                if (colType == typeof(TextColumn))
                    colSetting.AggregateSettings = new TextAggregateSettings() { Aggregate = TextAggregateSettings.AggregateTypes.Count };
                else if (colType == typeof(LongColumn))
                    colSetting.AggregateSettings = new LongAggregateSettings() { Aggregate = NumberAggregateSettings.AggregateTypes.Sum };
                else if (colType == typeof(DecimalColumn))
                    colSetting.AggregateSettings = new DecimalAggregateSettings() { Aggregate = NumberAggregateSettings.AggregateTypes.Sum };
                else if (colType == typeof(BoolColumn))
                    colSetting.AggregateSettings = new BoolAggregateSettings() { Aggregate = BoolAggregateSettings.AggregateTypes.Count };
                else if (colType == typeof(DateColumn))
                    colSetting.AggregateSettings = new DateAggregateSettings() { Aggregate = DateAggregateSettings.AggregateTypes.Count };
                else if (colType == typeof(TimeColumn))
                    colSetting.AggregateSettings = new TimeAggregateSettings() { Aggregate = DateAggregateSettings.AggregateTypes.Count };
                else if (colType == typeof(GuidColumn))
                    colSetting.AggregateSettings = new GuidAggregateSettings() { Aggregate = GuidAggregateSettings.AggregateTypes.Count };
            }
            // The mapping is added as a new assignment, and an unrecognized column type leaves the
            // setting without filter or aggregate.
            AddAssignment(new ValueAssignment(columnMapping, project));
            return columnMapping;
        }
    }
}
