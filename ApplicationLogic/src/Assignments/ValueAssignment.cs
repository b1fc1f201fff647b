/*
 * Holds a fixed data object that is saved with the project. Reading, display and validation all go
 * to that object. Cloning copies the object, and reloading passes the project on to it.
 */
using System.Xml.Serialization;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes.Validation;

namespace ApplicationLogic.Assignments
{
    /// <summary>
    /// A fixed value: the data object is saved with the project.
    /// </summary>
    [Serializable]
    public class ValueAssignment : BaseAssignment
    {
        /// <summary>
        /// Unlike the ignored base member, this override is written to the XML under the name
        /// DataObject, so the value survives a save and load.
        /// </summary>
        [XmlElement("DataObject")]
        public override BaseDataObject DataObject { get; set; }

        [XmlIgnore]
        public override object AssignedValue
        {
            get { return DataObject; }
        }

        [XmlIgnore]
        public override string DisplayValue
        {
            get { return DataObject?.GetValueDisplayString() ?? string.Empty; }
        }

        public ValueAssignment()
        {
        }

        /// <summary>
        /// Leaves Project null until RebuildAfterLoad runs or a caller sets it.
        /// </summary>
        public ValueAssignment(BaseDataObject dataObject)
        {
            DataObject = dataObject;
        }

        public ValueAssignment(BaseDataObject dataObject, Project project)
            : base(project)
        {
            DataObject = dataObject;
        }

        public override ValidationStatus IsValid()
        {
            if (DataObject == null)
            {
                // A missing object is reported as EmptyAssignment. Otherwise the object's own
                // validation decides.
                return new ValidationStatus(ValidationStatus.ValidationCode.EmptyAssignment, Application.LanguageHandler.AllText.Messages.Informations.T_ParameterNotAssigned);
            }
            return DataObject.IsValid();
        }

        public override BaseAssignment Clone()
        {
            // The copy shares the Project but gets its own cloned data object. A null object stays
            // null.
            return new ValueAssignment(DataObject?.Clone(), Project);
        }

        public override void RebuildAfterLoad(Project project)
        {
            base.RebuildAfterLoad(project);
            // The project is set on the assignment first. It is then handed on so the data object
            // can restore its own project links.
            DataObject?.RebuildAfterLoad(project);
        }
    }
}
