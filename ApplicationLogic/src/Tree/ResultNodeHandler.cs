using ApplicationLogic.DataObjects.Results;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// A node handler for result nodes in the project tree.
    /// In the tree there are no results that are Results of Results
    /// </summary>
    [Serializable]
    public sealed class ResultNodeHandler : BaseNodeHandler
    {
        //Data that needs to be (de)serialized
        //======================
        public BaseResult Result { get; set; }
        /// <summary>
        /// The name always comes from the result; setting it has no effect.
        /// </summary>
        public override string DisplayName { get { return Result.Name; } set { } }

        //background properties (maybe need to be serialized?)
        //======================
        public string ImageKey { get { return Result.DataObject.ImageKey; } }
        public int ImageSize { get { return 16; } }
        public int ImageSizeLarge { get { return 48; } }
        public override byte[] DisplayImageBytes { get { return Array.Empty<byte>(); } }
        public override byte[] LargeDisplayImageBytes { get { return Array.Empty<byte>(); } }
        public override object? Item { get { return Result; } }
        /// <summary>
        /// Throws if Result or its DataObject is null, for example before deserialization fills
        /// them.
        /// </summary>
        public override string? DisplayValue { get { return Result.DataObject.GetValueDisplayString(); } }

        internal ResultNodeHandler() { }

        public ResultNodeHandler(BaseResult result, Project project) : base(project)
        {
            Result = result;
        }

        //Functions
        //=========
        public override void RebuildNodesAfterLoad(Project project, bool registerApps, bool assignNewLocalIDs = false)
        {
            Project = project;
        }
    }
}
