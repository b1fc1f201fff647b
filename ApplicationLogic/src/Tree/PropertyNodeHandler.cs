using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// A node handler for property nodes in the project tree.
    /// </summary>
    [Serializable]
    public sealed class PropertyNodeHandler : BaseNodeHandler
    {
        //Data that needs to be (de)serialized
        public BaseDataObject DataObject { get; set; }
        public string PropertyName { get; set; }
        /// <summary>
        /// The setter ignores assignments; the name always comes from PropertyName.
        /// </summary>
        public override string DisplayName { get { return PropertyName; } set { } }

        //background properties (maybe need to be serialized?)
        public string ImageKey { get { return DataObject.ImageKey; } }
        public int ImageSize { get { return 16; } }
        public int ImageSizeLarge { get { return 48; } }
        public override byte[] DisplayImageBytes { get { return []; } }
        public override byte[] LargeDisplayImageBytes { get { return []; } }
        public override object? Item { get { return DataObject; } }

        //references caching
        //empty cause they have none!

        //Properties not needing backing fields
        [XmlIgnore]
        public string LocalID { get; private set; }
        public override string? DisplayValue { get { return DataObject?.GetValueDisplayString(); } }

        /// <summary>
        /// Parameterless constructor for XmlSerializer.
        /// </summary>
        internal PropertyNodeHandler() { }

        public PropertyNodeHandler(string localID, BaseApp app, string propertyName,
            Project project) : base(project)
        {
            LocalID = localID;
            PropertyName = propertyName;

            //get reference to actual property DataObject in App, so XMLSerializer writes it directly here
            DataObject = app.Properties[propertyName];
        }

        //EVENTS
        public override void RebuildNodesAfterLoad(Project project, bool registerApps, bool assignNewLocalIDs = false)
        {
            Project = project;
        }
    }
}
