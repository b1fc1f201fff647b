using ApplicationLogic.DataTypes;
using ApplicationLogic.DataTypes.Validation;
using Database;
using Database.Columns;
using System;
using System.Data.SqlTypes;
using System.Reflection.Emit;
using System.Xml.Serialization;

namespace ApplicationLogic
{
    /// <summary>
    /// A reference can be taken on a defined Apply facet node at run time, or on a specific configuration
    /// file node during build time. Implementing classes must implement referencing this node.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(AppNodeReference))]
    public abstract class BaseReference : IReference, IValidated
    {
        /// <summary>
        /// Deep clone the refence
        /// </summary>
        /// <returns>The clone object</returns>
        public abstract BaseReference Clone();
        
        /// <summary>
        /// Resolve the reference on the defined project, return value depends on defined reference type
        /// </summary>
        /// <param name="project">The project containing the object being referenced</param>
        /// <returns>The referenced value</returns>
        public abstract object Resolve(Project project);

        /// <summary>
        /// Validates if the reference is valid and refers to an existing object in the parameter structure of the application.
        /// </summary>
        /// <param name="project">The project that contains the application that contains the reference</param>
        /// <returns>Validation Status of the reference. It depends on the actual type of the reference if a valid reference is not possible,
        /// e.g., in case of external config file nodes</returns>
        public abstract ValidationStatus Validate(Project project);

        /// <summary>
        /// Computed state, not part of the serialized form.
        /// </summary>
        [XmlIgnore]
        public abstract bool IsNullReference { get; } 
    }
}
