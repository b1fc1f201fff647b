using System.Xml.Serialization;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes.Validation;

namespace ApplicationLogic.Assignments
{
    /// <summary>
    /// A reference to a node, a property (result) or a parameter of another app node; the value is
    /// resolved in the project each time it is read.
    /// </summary>
    [Serializable]
    public class ReferenceAssignment : BaseAssignment
    {
        public AppNodeReference Reference { get; set; }

        [XmlIgnore]
        public override object AssignedValue
        {
            get
            {
                if (Reference == null || Project == null)
                {
                    return null;
                }
                return Reference.Resolve(Project);
            }
        }

        /// <summary>
        /// The resolved data object; it cannot be set, the reference decides it.
        /// </summary>
        [XmlIgnore]
        public override BaseDataObject DataObject
        {
            get { return FirstAssignedDataObject; }
            set { }
        }

        [XmlIgnore]
        public override string DisplayValue
        {
            get
            {
                if (Reference == null)
                {
                    return string.Empty;
                }
                return Project != null ? Reference.ToString(Project) : Reference.ToString();
            }
        }

        public ReferenceAssignment()
        {
        }

        public ReferenceAssignment(AppNodeReference reference, Project project)
            : base(project)
        {
            Reference = reference;
        }

        public override ValidationStatus IsValid()
        {
            if (Reference == null || Reference.IsNullReference)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.ReferenceInvalid, Application.LanguageHandler.AllText.Messages.Informations.T_ParameterNotAssigned);
            }
            return Reference.Validate(Project);
        }

        public override BaseAssignment Clone()
        {
            return new ReferenceAssignment(Reference?.Clone(), Project);
        }
    }
}
