using System.Xml.Serialization;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes.Validation;

namespace ApplicationLogic.Assignments
{
    /// <summary>
    /// One value given to a parameter signature: either a fixed data object (ValueAssignment) or
    /// a reference to a node, property or parameter of the project (ReferenceAssignment).
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ValueAssignment))]
    [XmlInclude(typeof(ReferenceAssignment))]
    public abstract class BaseAssignment
    {
        /// <summary>
        /// Not saved; set again by RebuildAfterLoad.
        /// </summary>
        [XmlIgnore]
        public Project Project { get; set; }

        /// <summary>
        /// The value as the scripts see it: a BaseDataObject, a List of BaseDataObject or, for a
        /// node reference, the referenced node.
        /// </summary>
        [XmlIgnore]
        public abstract object AssignedValue { get; }

        /// <summary>
        /// The assigned data object; for a list the first element.
        /// </summary>
        [XmlIgnore]
        public abstract BaseDataObject DataObject { get; set; }

        [XmlIgnore]
        public BaseDataObject FirstAssignedDataObject
        {
            get
            {
                object value = AssignedValue;
                if (value is List<BaseDataObject> list)
                {
                    return list.Count > 0 ? list[0] : null;
                }
                return value as BaseDataObject;
            }
        }

        [XmlIgnore]
        public abstract string DisplayValue { get; }

        protected BaseAssignment()
        {
        }

        protected BaseAssignment(Project project)
        {
            Project = project;
        }

        public abstract ValidationStatus IsValid();

        public abstract BaseAssignment Clone();

        public virtual void RebuildAfterLoad(Project project)
        {
            Project = project;
        }

        public override string ToString()
        {
            return DisplayValue ?? string.Empty;
        }
    }
}
