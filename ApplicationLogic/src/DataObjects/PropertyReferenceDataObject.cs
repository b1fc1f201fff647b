using System;
using System.Collections.Generic;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// For serialization of references to {Project}/Scripts/{ScriptName}
    /// </summary>
    [Serializable()]
    [System.Xml.Serialization.XmlInclude(typeof(ApplicationLogic.DataObjects.ColumnMappingDataObject))]
    [System.Xml.Serialization.XmlInclude(typeof(ApplicationLogic.DataObjects.ChartDataObject))]
    [System.Xml.Serialization.XmlInclude(typeof(ApplicationLogic.DataObjects.TransformationScriptDataObject))]
    public abstract class PropertyReferenceDataObject : BaseDataObject
    {
        /// <summary>
        /// due to serialization size constraints, the project reference will
        /// always be de-serialized from the session it is embedded to. 
        /// There it will also be rebuilt using the built-in method.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Project Project { get; set; } = null;
        /// <summary>
        /// serialized
        /// </summary>
        public PropertyReference Reference { get; set; } = null;


        /// <summary>
        /// Returns invalid references
        /// </summary>
        /// <returns></returns>
        public virtual List<AppNodeReference> GetInvalidReferences()
        {
            List<AppNodeReference> rtnList = new List<AppNodeReference>();
            if (this.Reference != null)
            {
                if (Reference.Validate(this.Project).Code == DataTypes.Validation.ValidationStatus.ValidationCode.ReferencedObjectMissing)
                {
                    rtnList.Add(this.Reference);
                }
            }
            return rtnList;
        }
    }
}
