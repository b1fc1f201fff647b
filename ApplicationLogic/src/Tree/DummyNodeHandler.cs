/*
 * Placeholder tree node that carries only a name and an image key: it has no item and no image
 * bytes, its display value is empty, and rebuilding after load does nothing.
 */
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tasks;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.Tree
{
    [Serializable]
    public sealed class DummyNodeHandler : BaseNodeHandler
    {
        #region property
        public string Name { get; set; }
        /// <summary>
        /// DisplayName is a second view of Name, so setting either one changes both.
        /// </summary>
        public override string DisplayName { get { return Name; } set { Name = value; } }
        public string ImageKey { get; set; }
        public int ImageSize { get { return 16; } }
        public int ImageSizeLarge { get { return 48; } }

        public override byte[] DisplayImageBytes { get { return Array.Empty<byte>(); } }
        public override byte[] LargeDisplayImageBytes { get { return Array.Empty<byte>(); } }
        public override object Item { get { return null; } }
        public override string DisplayValue { get { return ""; } }
        #endregion

        public DummyNodeHandler()
        {
        }

        public DummyNodeHandler(string name, string imageKey, Project project)
            : base(project)
        {
            this.Name = name;
            this.ImageKey = imageKey;
        }

        /// <summary>
        /// There are no children or references to restore, so the body is empty.
        /// </summary>
        public override void RebuildNodesAfterLoad(Project project, bool registerApps, bool assignNewLocalIDs = false)
        {
        }

    }
}
