/*
 * Acts as the top node of the project tree. Its display name comes from the localized labels, and
 * its size comes from the project database's physical size. Executing it returns the branch task
 * from GetBranchExecuteTask, while its own Execute only sets FreshExecute. After load, it re-links
 * every child to itself and rebuilds each one. Removing it and clearing its results or properties
 * do nothing.
 */
using ApplicationLogic.Tasks;
using NordaRa.Common;
using System;

namespace ApplicationLogic.Tree
{ 
    [Serializable]
    public class RootNodeHandler : ExecutableNodeHandler
    {
        override public string DisplayName
        {
            get { return Application.LanguageHandler.AllText.Labels.T_Project; }
            set { }
        }
        override public string DisplayValue { get { return ""; } }
        public string ImageKey { get { return "method"; } }
        override public int ImageHeightWidth { get { return 16; } }
        override public int LargeImageHeightWidth { get { return 48; } }
        override public byte[] DisplayImageBytes { get { return Array.Empty<byte>(); } }
        override public byte[] LargeDisplayImageBytes { get { return Array.Empty<byte>(); } }
        public override object? Item { get { return null; } }

        /// <summary>
        /// Getter für die Dateigröße der Objekt in der Node
        /// </summary>
        public override string SizeOnHardDrive
        {
            // Shows the size of 0 bytes when the project or its database is null.
            get { return StringFunctions.FileSizeNotation(Project?.Database?.GetPhysicalSizeInByte() ?? 0); }
        }

        public override string Runtime { get { return GetTotalRuntime(); } }

        protected RootNodeHandler() { }

        public RootNodeHandler(Project project)
        {
            Project = project;
        }
        public override ExecuteAppTask GetExecuteTask()
        {
            return GetBranchExecuteTask();
        }

        //EVENTS
        //======
        public override void RebuildNodesAfterLoad(Project project, bool registerApp = true, bool assignNewLocalIDs = false)
        {
            Project = project;

            // Each child's ParentHandler is set before its own rebuild runs, so the link is
            // already in place during that rebuild.
            foreach (BaseNodeHandler baseNodeHandler in Children)
            {
                baseNodeHandler.ParentHandler = this;
                baseNodeHandler.RebuildNodesAfterLoad(project, registerApp, assignNewLocalIDs);
            }
        }

        /// <summary>
        /// Only marks FreshExecute; the root does no work of its own here.
        /// </summary>
        internal override void Execute(ExecuteAppTask task)
        {
            FreshExecute = true;
        }

        public override void RemoveSelf()
        {
            //do nothing?!?
        }

        internal override long CalcTotalFileSize()
        {
            return Project?.Database?.GetPhysicalSizeInByte() ?? 0;
        }

        public override void ClearResults()
        {
            //Do nothing!
        }

        public override void ClearProperties()
        {
            //Do nothing!
        }
    }
}
