/*
 * Folder-like tree node that groups other nodes and has no item or image of its own. Its size and
 * runtime are totals over its subtree. Execution is handed to a branch task rather than done by
 * the node, and results and properties are cleared by recursing into executable children.
 * Table-layout lookups go upward to the nearest app ancestor, while layout inheritance is pushed
 * downward through app and group children.
 */
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.Helper;
using ApplicationLogic.Tasks;
using System;
using System.Collections.Generic;

using System.Xml.Serialization;

using NordaRa.Common;


namespace ApplicationLogic.Tree
{
    [Serializable]
    public sealed class GroupNodeHandler : ExecutableNodeHandler
    {
        #region properties
        public override string SizeOnHardDrive => GetTotalFileSize();
        public override string Runtime => GetTotalRuntime();

        public override string DisplayName { get; set; }

        public override string DisplayValue =>
            DisplayName;

        public string ImageKey => "folder";

        public override int ImageHeightWidth { get { return 16; } }
        public override int LargeImageHeightWidth => 32;
        public override byte[] DisplayImageBytes { get { return Array.Empty<byte>(); } }
        public override byte[] LargeDisplayImageBytes { get { return Array.Empty<byte>(); } }

        public override object Item { get { return null; } }
        #endregion

        internal GroupNodeHandler() : base() { }

        /// <summary>
        /// Stores the project and takes the initial display name from the language handler's label
        /// texts.
        /// </summary>
        public GroupNodeHandler(Project project)
        {
            Project = project;
            DisplayName = Application.LanguageHandler.AllText.Labels.T_Group;
        }

        /// <summary>
        /// Running a group means running its branch, because Execute on the group itself is empty.
        /// </summary>
        public override ExecuteAppTask GetExecuteTask() =>
            base.GetBranchExecuteTask();

        /// <summary>
        /// Each child's ParentHandler is set to this group before the child rebuilds, so the parent
        /// chain is already in place when that child's own subtree is processed.
        /// </summary>
        public override void RebuildNodesAfterLoad(Project project, bool registerApp = true, bool assignNewLocalIDs = false)
        {
            Project = project;

            foreach (var node in Children)
            {
                node.ParentHandler = this;
                node.RebuildNodesAfterLoad(project, registerApp, assignNewLocalIDs);
            }
        }

        /// <summary>
        /// Climbs through nested parent groups until it reaches an AppNodeHandler, which answers
        /// the query. A group at the root, or any other parent type, yields null.
        /// </summary>
        public TableLayoutInheritanceWrapper GetCompatibleTableLayout(List<BaseColumn> columns, string lookforTabRefName = null)
        {
            if (ParentHandler != null)
            {
                var appNode = ParentHandler as AppNodeHandler;
                if (appNode != null)
                    return appNode.GetCompatibleTableLayout(columns, lookforTabRefName);
            }
            if (ParentHandler != null)
            {
                var groupNode = ParentHandler as GroupNodeHandler;
                if (groupNode != null)
                    return groupNode.GetCompatibleTableLayout(columns, lookforTabRefName);
            }

            return null;
        }

        /// <summary>
        /// Returns true when any direct app child has a table-reference result whose layout has
        /// PullParentTableLayout set, or when any direct child is a group. Deeper nodes are not
        /// inspected here.
        /// </summary>
        private bool DropLayoutDownwardsRequired()
        {
            foreach (var node in Children)
            {
                var appNode = node as AppNodeHandler;
                if (appNode != null)
                {
                    foreach (var result in appNode.App.Results)
                    {
                        var tabRefRes = result as TableReferenceResult;
                        if ((tabRefRes != null) && (tabRefRes.Layout != null) && (tabRefRes.Layout.PullParentTableLayout))
                            return true;
                    }
                }
                else if (node is GroupNodeHandler)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// When pushing is needed, each app child re-applies its layout inheritance with true and
        /// then recurses into its own children, while group children recurse only if they are
        /// non-empty. If the check fails, nothing below this group is touched.
        /// </summary>
        public void ProcessLayoutInheritanceChainDownwards()
        {
            if (DropLayoutDownwardsRequired())
            {
                foreach (var node in Children)
                {
                    var appNode = node as AppNodeHandler;
                    if (appNode != null)
                    {
                        appNode.ProcessLayoutInheritance(true);
                        if (appNode.Children.Count > 0)
                            appNode.ProcessLayoutInheritanceChainDownwards();
                    }
                    else
                    {
                        var groupNode = node as GroupNodeHandler;
                        if (groupNode != null && groupNode.Children.Count > 0)
                            groupNode.ProcessLayoutInheritanceChainDownwards();
                    }
                }
            }
        }

        #region methods
        internal override void Execute(ExecuteAppTask task) { }

        /// <summary>
        /// Direct app children are summed, and nested groups add the totals of their own subtrees.
        /// </summary>
        internal override long CalcTotalFileSize()
        {
            // For example, two app children of 100 and 200 bytes plus a nested group totalling 50
            // give 350, and other node types add nothing.
            long fileSize = 0;
            foreach (var node in Children)
            {
                var appNode = node as AppNodeHandler;
                if (appNode != null)
                    fileSize += appNode.CalcTotalFileSize();
                else
                {
                    var groupNode = node as GroupNodeHandler;
                    if (groupNode != null)
                        fileSize += groupNode.CalcTotalFileSize();
                }
            }
            return fileSize;
        }

        public override void ClearResults()
        {
            // Runtime is recomputed from the children on each read, so its change is announced and
            // each executable child then clears its own results.
            UpdateProperty("Runtime");
            foreach (var node in Children)
            {
                var execNode = node as ExecutableNodeHandler;
                if (execNode != null)
                    execNode.ClearResults();
            }
        }

        public override void ClearProperties()
        {
            UpdateProperty("Runtime");
            foreach (var node in Children)
            {
                var execNode = node as ExecutableNodeHandler;
                if (execNode != null)
                    execNode.ClearProperties();
            }
        }
        #endregion
    }
}
