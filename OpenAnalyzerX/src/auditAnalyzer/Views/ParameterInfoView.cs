/*
 * Lists the project's app nodes that have parameters in a tree, ordered by display name, with one
 * child per parameter showing its name, a project-parameter mark and its assigned values.
 * BuildTree clears and rebuilds everything. UpdateTree rewrites the headers in place and falls
 * back to BuildTree when nodes or parameter counts no longer match. Both read the project from the
 * window at each call, and a missing project leaves an empty tree.
 */
using System.Linq;
using System.Windows.Controls;
using ApplicationLogic;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;

namespace auditAnalyzer.Views
{
    /// <summary>
    /// The parameter panel of the project view: the app nodes of the project with their parameters and assigned
    /// values, the project parameters marked.
    /// </summary>
    public class ParameterInfoView : UserControl
    {
        private readonly MainWindow _window;
        private readonly System.Windows.Controls.TreeView _tree = new System.Windows.Controls.TreeView();

        public ParameterInfoView(MainWindow window)
        {
            _window = window;
            Content = _tree;
        }

        /// <summary>
        /// Builds the tree of the nodes and their parameters anew.
        /// </summary>
        public void BuildTree()
        {
            // Clearing comes before the project check, so a project without a root node also
            // leaves an empty tree.
            _tree.Items.Clear();
            Project project = _window.ProjectController?.Project;
            if (project?.RootNode == null)
            {
                return;
            }
            foreach (AppNodeHandler node in project.AppNodes.Values.OrderBy(n => n.DisplayName))
            {
                // UpdateTree must apply the same filter when it counts nodes, or every update
                // would rebuild the tree.
                if (node.App == null || node.App.ParameterSignatures.Count == 0)
                {
                    continue;
                }
                TreeViewItem nodeItem = new TreeViewItem { Header = node.DisplayName, Tag = node, IsExpanded = true };
                foreach (BaseParameterSignature signature in node.App.ParameterSignatures)
                {
                    nodeItem.Items.Add(new TreeViewItem { Header = GetHeader(project, signature), Tag = signature });
                }
                _tree.Items.Add(nodeItem);
            }
        }

        /// <summary>
        /// Shows the current values (and project parameter marks) again; nodes or parameters that came or went
        /// rebuild the tree.
        /// </summary>
        public void UpdateTree()
        {
            Project project = _window.ProjectController?.Project;
            if (project == null)
            {
                _tree.Items.Clear();
                return;
            }
            foreach (TreeViewItem nodeItem in _tree.Items.OfType<TreeViewItem>())
            {
                // A node that is no longer in AppNodes (a null LocalID is looked up as empty) or
                // whose parameter count changed forces a rebuild. BuildTree replaces the items
                // being enumerated, so the loop returns straight after it.
                if (nodeItem.Tag is not AppNodeHandler node || !project.AppNodes.ContainsKey(node.LocalID ?? string.Empty)
                    || node.App.ParameterSignatures.Count != nodeItem.Items.Count)
                {
                    BuildTree();
                    return;
                }
                nodeItem.Header = node.DisplayName;
                foreach (TreeViewItem item in nodeItem.Items.OfType<TreeViewItem>())
                {
                    item.Header = GetHeader(project, (BaseParameterSignature)item.Tag);
                }
            }
            // This catches nodes that gained parameters, which the loop cannot see; for example,
            // two items against three qualifying nodes rebuilds.
            if (_tree.Items.Count != project.AppNodes.Values.Count(n => n.App?.ParameterSignatures.Count > 0))
            {
                BuildTree();
            }
        }

        private static string GetHeader(Project project, BaseParameterSignature signature)
        {
            // Values 5 and 7 give "Rate [P] = 5; 7"; a null DataObject leaves an empty slot, and
            // no assignments give "Rate = ".
            string values = string.Join("; ", signature.Assignments.Select(a => a.DataObject?.GetValueDisplayString()));
            string mark = project.Is_ProjectParameter(signature) ? " [P]" : string.Empty;
            return $"{signature.DisplayName}{mark} = {values}";
        }
    }
}
