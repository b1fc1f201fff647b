using System;

using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes;
using ApplicationLogic.DataTypes.Validation;

using NordaRa.Attributes;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// Table layout reference parameter for use in document parameter signatures.
    /// </summary>
    [Serializable]
    public class TableReferenceParameterSignature : BaseParameterSignature
    {
        /// <summary>
        /// Should only be called by deserialization.
        /// </summary>
        protected TableReferenceParameterSignature() : base() { }

        /// <summary>
        /// Create a <see cref="TableReferenceParameterSignature"/> with a given name and Id.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="id">The Id of the parameter.</param>
        public TableReferenceParameterSignature(string name, long id) : base(name, id) { }

        /// <summary>
        /// Overriden to return the type of the data object that this parameter accepts.
        /// </summary>
        [ExcludeFromSignature]
        public override Type DataObjectType => typeof(TableReferenceDataObject);

        /// <summary>
        /// Overriden to return the image key (in Application.App.Images) that this parameter will get in icon lists.
        /// </summary>
        [ExcludeFromSignature]
        public override string ImageKey { get { return "table-link"; } }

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
                ValidationStatus asgnStatus = asgn.IsValid();
                // No type check is made on the assigned value. An optional assignment counts when
                // it carries a TableReferenceDataObject, and that data object then decides the
                // outcome.
                if (asgnStatus.Code == ValidationStatus.ValidationCode.NotAssignedButOptional)
                {
                    TableReferenceDataObject objDo = asgn.AssignedValue as TableReferenceDataObject;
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
            // Only UseContextValue matters here; the value and colType are not looked at.
            if (UseContextValue == false)
            {
                return false;
            }

            return true;
        }

        public override BaseDataObject AssignValue(object value, string tableName, string columnName, Type colType, PropertyReference reference, Project project = null)
        {
            // The value and column arguments are ignored; only the reference is stored.
            AddAssignment(new ReferenceAssignment(reference, project));
            // Returns null because a reference assignment creates no data object of its own.
            return null;
        }

        public override BaseDataObject AssignDefaultValue(Project project)
        {
            return base.AssignDefaultValue(project);
        }
    }
}
