/*
 * Rebuilds a WPF TreeView from a DotNetSolution: a root solution node, then a node for each
 * top-level project, where solution folders recurse into their child projects and ordinary
 * projects get a Dependencies branch, their sorted files, folders and resources. Before clearing
 * the tree it records the dot-joined header paths of expanded nodes, of the selected node and of
 * the first top-level item. After rebuilding it matches the new nodes against those paths to
 * restore expansion and selection. BuildNode places each node by walking its relative path into
 * folder nodes, then regroups designer, resource and XAML code-behind files under their form or
 * XAML node. The fields current, langExt and baseDir are overwritten per project as
 * BuildProjectNode runs, so the grouping depends on which project is being built at that moment.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Veldevik.Common;
using Veldevik.Common.Projects.DotNet;
using Veldevik.Common.Wpf;

namespace Veldevik.Editor.Common.Wpf
{
    /// <summary>
    /// Fills treeview with project nodes.
    /// </summary>
    public partial class SolutionExplorer
    {
        /// <summary>
        /// Header texts for the fixed nodes of each project's Dependencies branch and its
        /// References and Frameworks sub-branches.
        /// </summary>
        private const string Dependencies = "Dependencies";
        private const string References = "References";
        private const string Frameworks = "Frameworks";
        /// <summary>
        /// Icon file names, loaded through relative "Images/..." URIs into a node's DataContext.
        /// </summary>
        private const string ReferencesImageName = "Reference_16x.png";
        private const string DependenciesImageName = "DependencyGraph_16x.png";
        private const string FrameworksImageName = "Frameworks_16x.png";
        /// <summary>
        /// Target tree; UpdateExplorer does nothing while this is null, and most other methods
        /// dereference it with the null-forgiving operator.
        /// </summary>
        private TreeView? explorer;
        /// <summary>
        /// Dot-joined header paths captured by BeforeRefresh and looked up again in AfterRefresh;
        /// empty when nothing was selected or no first container existed.
        /// </summary>
        private string selectedNode = string.Empty;
        private string topNode = string.Empty;
        /// <summary>
        /// Default extension of the last non-folder project built, stored without a leading dot;
        /// "cs" picks the C# icon and any other value picks the VB icon.
        /// </summary>
        private string langExt = string.Empty;
        /// <summary>
        /// Directory of the solution or project file with a trailing "/", used as the base URI when
        /// computing each file's relative folder path.
        /// </summary>
        private string baseDir = string.Empty;
        private DotNetSolution solution;
        /// <summary>
        /// Project whose files are being added; BuildNode reads its IsWpf and IsMaui flags, so it
        /// must be assigned before any BuildNode call for that project.
        /// </summary>
        private DotNetProject current;
        /// <summary>
        /// Shell icons cached by extension (as Path.GetExtension returns it, dot included), so each
        /// extension is extracted from disk only once per explorer instance.
        /// </summary>
        private IDictionary<string, System.Drawing.Icon> standardIcons
            = new Dictionary<string, System.Drawing.Icon>();

        /// <summary>
        /// Initializes instance.
        /// </summary>
        public SolutionExplorer()
        {
        }

        /// <summary>
        /// Gets or sets explorer tree.
        /// </summary>
        public TreeView? ExplorerTree
        {
            get
            {
                return explorer;
            }

            set
            {
                explorer = value;
            }
        }

        /// <summary>
        /// Updates explorer.
        /// </summary>
        /// <param name="solution">Solution to display.</param>
        public void UpdateExplorer(DotNetSolution solution)
        {
            // Without a tree the solution is not stored either, so the next call after
            // ExplorerTree is set must pass it again.
            if (explorer is null)
                return;
            this.solution = solution;
            BuildSyntaxTree(explorer);
        }

        /// <summary>
        /// Counts TreeViewItem ancestors in the logical tree until a TreeView is reached; for
        /// example, a project node under the solution node gives 1 and a file under that project
        /// gives 2.
        /// </summary>
        private int FindTreeLevel(DependencyObject? control)
        {
            int result = 0;
            if (control is not null)
            {
                for (var tree = LogicalTreeHelper.GetParent(control);
                     tree is not TreeView;
                     tree = LogicalTreeHelper.GetParent(tree))
                {
                    if (tree is TreeViewItem)
                        result++;
                    // Reaching the top of the logical tree without finding a TreeView ends the
                    // walk with the count gathered so far.
                    if (tree is null)
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the nearest TreeViewItem ancestor and skips any other logical parents; a
        /// top-level item yields null.
        /// </summary>
        private TreeViewItem? GetParentItem(TreeViewItem item)
        {
            for (var parent = LogicalTreeHelper.GetParent(item);
                 parent is not null;
                 parent = LogicalTreeHelper.GetParent(parent))
            {
                if (parent is TreeViewItem result)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Joins headers from the root down with dots, e.g. "MySln*", "App", "Form1.cs" gives
        /// "MySln.App.Form1.cs" after the asterisk is removed.
        /// </summary>
        private string GetFullPath(TreeViewItem node)
        {
            if (node is null)
                throw new System.ArgumentNullException();
            var result = System.Convert.ToString(node.Header);
            var parent = GetParentItem(node);
            while (parent is not null)
            {
                var parentStr = parent.Header?.ToString();
                result = $"{parentStr}.{result}";
                parent = GetParentItem(parent);
            }

            // Removing the modified marker keeps a node's path equal before and after a save, so
            // its expansion and selection still match on the next rebuild.
            return result.Replace("*", string.Empty);
        }

        /// <summary>
        /// Records every expanded node depth-first and descends only into expanded nodes, so an
        /// expanded child of a collapsed parent is not remembered.
        /// </summary>
        private void BeforeRefresh(IList<string> list, ItemCollection nodes)
        {
            foreach (TreeViewItem treeNode in nodes)
            {
                if (!treeNode.IsExpanded)
                    continue;
                var selPath = GetFullPath(treeNode);
                list.Add(selPath);
                if (treeNode.Items.Count > 0)
                    BeforeRefresh(list, treeNode.Items);
            }
        }

        /// <summary>
        /// Must run while the old tree is still populated, because it reads the current containers
        /// and the selection before BuildSyntaxTree clears the items.
        /// </summary>
        private void BeforeRefresh(IList<string> list)
        {
            // ContainerFromIndex yields null when no container was generated for the first item,
            // which leaves topNode empty.
            var treeNode = explorer!.ItemContainerGenerator.ContainerFromIndex(0) as
                TreeViewItem;
            topNode = treeNode is not null ? GetFullPath(treeNode) :
                string.Empty;
            // The cast relies on every item being added directly as a TreeViewItem, which holds
            // for all nodes this class builds.
            selectedNode = explorer.SelectedItem is not null ? GetFullPath(
                (TreeViewItem)explorer.SelectedItem) : string.Empty;
            list.Clear();
            BeforeRefresh(list, explorer.Items);
        }

        /// <summary>
        /// Visits the whole new tree, not only expanded nodes, and keeps the first depth-first
        /// match for the selected and top paths through the ref parameters; every node whose path
        /// was recorded is expanded, so duplicate paths all expand.
        /// </summary>
        private void AfterRefresh(IList<string> list, ItemCollection nodes,
            ref TreeViewItem? selNode, ref TreeViewItem? treeNode)
        {
            foreach (TreeViewItem item in nodes)
            {
                var itemPath = GetFullPath(item);
                if (selNode is null && itemPath == selectedNode)
                    selNode = item;
                if (treeNode is null && itemPath == topNode)
                    treeNode = item;
                if (list.Contains(itemPath))
                    item.IsExpanded = true;
                if (item.Items.Count > 0)
                    AfterRefresh(list, item.Items, ref selNode, ref treeNode);
            }
        }

        /// <summary>
        /// Searches direct children by reference first and selects, scrolls to and focuses a match;
        /// only then does it descend into each child that has items.
        /// </summary>
        private bool ExpandAndSelectItem(ItemsControl container, object itemToSelect)
        {
            foreach (var item in container.Items)
            {
                if (item == itemToSelect)
                {
                    if (container.ItemContainerGenerator.ContainerFromItem(item)
                        is TreeViewItem containerAsTVI)
                    {
                        containerAsTVI.IsSelected = true;
                        containerAsTVI.BringIntoView();
                        containerAsTVI.Focus();
                        return true;
                    }
                }
            }

            foreach (var item in container.Items)
            {
                if (container.ItemContainerGenerator.ContainerFromItem(item)
                    is TreeViewItem containerAsTVI && containerAsTVI.Items.Count > 0)
                {
                    var oldVal = containerAsTVI.IsExpanded;
                    // The child is expanded while it is searched, and restored to its earlier
                    // state when the item is not below it, so only the branch that leads to the
                    // target stays open.
                    containerAsTVI.IsExpanded = true;
                    if (!ExpandAndSelectItem(containerAsTVI, itemToSelect))
                    {
                        containerAsTVI.IsExpanded = oldVal;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Restores the state captured by BeforeRefresh onto the freshly built items.
        /// </summary>
        private void AfterRefresh(IList<string> list)
        {
            TreeViewItem? treeNode = null;
            TreeViewItem? selNode = null;
            AfterRefresh(list, explorer!.Items, ref selNode, ref treeNode);
            // The top-level items, which here means the solution node, are expanded whatever their
            // saved state was.
            foreach (var item in explorer.Items)
            {
                ((TreeViewItem)item).IsExpanded = true;
            }

            if (selNode is not null)
            {
                // Selection goes through the recursive search from the tree root, which also
                // expands the ancestors of the selected node.
                ExpandAndSelectItem(explorer, selNode);
            }

            if (treeNode is not null)
            {
                treeNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// A case-sensitive suffix test, so "photo.PNG" is not treated as an image.
        /// </summary>
        private bool IsImageFile(string fileName)
        {
            return fileName.EndsWith(".png") || fileName.EndsWith(".jpg")
                || fileName.EndsWith(".jpeg") || fileName.EndsWith(".gif")
                || fileName.EndsWith(".bmp") || fileName.EndsWith(".tiff")
                || fileName.EndsWith(".jpe");
        }

        /// <summary>
        /// The order of the checks matters: with langExt "cs", "Form1.Designer.cs" gets the
        /// generated-file icon before the ".cs" test would give it the C# icon. An empty result
        /// tells BuildNode to try the shell icon instead.
        /// </summary>
        private string GetImageIndex(string fileName)
        {
            if (IsImageFile(fileName))
                return "Image_16x.png";
            if (fileName.EndsWith(".txt"))
                return "TextFile_16x.png";
            if (fileName.EndsWith(".settings"))
                return "SettingsFile_16x.png";
            if (fileName.EndsWith(".config"))
                return "ConfigurationFile_16x.png";
            if (fileName.EndsWith($"Designer.{langExt}"))
                return "GenerateFile_16x.png";
            if (fileName.EndsWith($".{langExt}"))
            {
                if (langExt.Equals("cs"))
                    return "CS_16x.png";
                return "VB_16x.png";
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps a resource file to its form's base name: "Form1.resx" gives "Form1" and
        /// "Form1.de.resx" gives "Form1.de" and then "Form1". newName is written only when true is
        /// returned.
        /// </summary>
        private bool IsResourceNode(string nodeName, ref string newName)
        {
            if (nodeName.EndsWith(".resx"))
            {
                newName = Path.GetFileNameWithoutExtension(nodeName);
                if (newName.Contains("."))
                    newName = Path.GetFileNameWithoutExtension(newName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// With langExt "cs", "Form1.Designer.cs" gives "Form1"; newName is left unchanged for
        /// other names.
        /// </summary>
        private bool IsDesignerNode(string nodeName, ref string newName)
        {
            var str = $".Designer.{langExt}";
            if (nodeName.EndsWith(str))
            {
                newName = nodeName.Replace(str, string.Empty);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the file's directory with a "/" appended, e.g. "C:\App\Views\Main.xaml" gives
        /// "C:\App\Views/", and a bare file name gives an empty string.
        /// </summary>
        private string GetFilePath(string file)
        {
            var result = Path.GetDirectoryName(file);
            if (result != string.Empty)
                result += @"/";
            return result;
        }

        private bool IsNugetReference(string reference)
        {
            return reference.StartsWith(StringConsts.NugetPrefix);
        }

        /// <summary>
        /// NuGet entries are named from reference.Name; all others are named from FullName.
        /// </summary>
        private string GetReferenceName(
            DotNetProject.AssemblyReference reference)
        {
            return GetReferenceName(IsNugetReference(reference.FullName) ?
                reference.Name : reference.FullName);
        }

        private string GetReferenceName(string reference)
        {
            if (!Path.IsPathRooted(reference))
            {
                System.Reflection.AssemblyName name
                    = new(Path.GetFileName(reference));

                if (name.Version != null)
                    return name.Name;
            }

            if (!reference.EndsWith(".dll"))
                return Path.GetFileName(reference);
            return Path.GetFileNameWithoutExtension(reference);
        }

        private void BuildProjectNode(ItemCollection nodes, DotNetProject? project,
            bool isDefault)
        {
            if (project is not null)
            {
                // Set first so that every BuildNode call for this project, including solution
                // items, sees its flags; recursive calls for child projects replace it.
                current = project;
                if (project.IsFolder)
                {
                    string projName = project.ProjectName;
                    var projItem = BuildNode(nodes, string.Empty, projName,
                        "CS_ProjectSENode_16x.png");
                    if (isDefault)
                    {
                        projItem.FontFamily = explorer!.FontFamily;
                        projItem.FontSize = explorer.FontSize;
                        projItem.FontWeight = FontWeights.Bold;
                    }

                    projItem.Tag = project;
                    foreach (var childProject in project.SolutionSettings
                        .Nodes)
                    {
                        BuildProjectNode(projItem.Items, childProject,
                            false);
                    }

                    // Child projects built just above overwrite baseDir with their own directory,
                    // so it is reset to the solution directory before the solution items are
                    // placed.
                    baseDir = Path.GetDirectoryName(solution.SolutionFileName) +
                        "/";
                    foreach (var solutionItem in project.SolutionItems)
                    {
                        var dirName = Path.GetFileName(solutionItem);
                        // Relative solution items are resolved against the solution directory
                        // before the folder path is derived.
                        var filePath = (Path.IsPathRooted(solutionItem)) ?
                            solutionItem :
                            Path.GetFullPath(Path.Combine(baseDir,
                            solutionItem));
                        // MakeRelativeUri turns the item's directory into a path under the
                        // solution directory, e.g. base "C:/Sln/" and item
                        // "C:/Sln/docs/readme.txt" give "docs/", which becomes a docs folder node;
                        // escaped characters such as "%20" are unescaped.
                        var itemPath = GetFilePath(filePath);
                        var path = string.Empty;
                        var uriBase = new System.Uri(baseDir);
                        if (Path.IsPathRooted(itemPath))
                        {
                            System.Uri uri = new(itemPath);
                            path = System.Uri.UnescapeDataString(uriBase
                                .MakeRelativeUri(uri).ToString());
                        }

                        // Items outside the solution directory produce "../" paths and are shown
                        // directly under the folder node instead.
                        if (path.Contains("../"))
                            path = string.Empty;
                        var node = BuildNode(projItem.Items, path,
                            dirName!, GetImageIndex(dirName), filePath);

                        // BuildNode may already have set a FormNodeData tag; the raw path is used
                        // only when it has not.
                        node.Tag ??= filePath;
                    }
                }
                else
                {
                    baseDir = Path.GetDirectoryName(project.ProjectFileName) + @"/";
                    // langExt has to be set before any BuildNode call, because icons and designer
                    // grouping compare file names against it.
                    langExt = project is not null ? project.DefaultExtension : string.Empty;

                    // The trailing asterisk marks unsaved changes; GetFullPath strips it so
                    // refresh matching is unaffected.
                    string projName = project!.IsModified ?
                        $"{project.ProjectName}*" :
                        project.ProjectName;
                    var projItem = BuildNode(nodes, string.Empty, projName,
                        "CS_ProjectSENode_16x.png");
                    if (isDefault)
                    {
                        projItem.FontFamily = explorer!.FontFamily;
                        projItem.FontSize = explorer.FontSize;
                        projItem.FontWeight = FontWeights.Bold;
                    }

                    projItem.Tag = project;
                    // Every non-folder project gets a Dependencies node, even when it has no
                    // references or framework references.
                    var dependencyNode = BuildNode(projItem.Items, string.Empty,
                        Dependencies, DependenciesImageName);

                    // Explicit and automatic references are shown together in one sorted list.
                    var references = current.References
                        .Concat(current.AutoReferences).ToArray();

                    var files = project.Files.ToList();
                    // The sort puts a form's code file before its resx and designer files, and a
                    // .xaml file before its .xaml.cs code-behind, so the parent node already
                    // exists when BuildNode looks for it.
                    files.Sort(new FileComparer(langExt));
                    foreach (var file in files)
                    {
                        var internalFile = Path.GetFileName(file);
                        var filePath = GetFilePath(file);
                        string path = filePath;

                        // With baseDir "C:/Src/App/", the file "C:\Src\App\Views\Main.xaml" gives
                        // "Views/", which BuildNode turns into a Views folder node.
                        if (!string.IsNullOrEmpty(baseDir))
                        {
                            System.Uri uriBase = new System.Uri(baseDir);
                            System.Uri uri = new System.Uri(filePath);
                            path = System.Uri.UnescapeDataString(uriBase
                                .MakeRelativeUri(uri)
                                .ToString());
                        }

                        // Files outside the project directory would produce "../" paths, so they
                        // are shown at the project root instead.
                        if (path.Contains("../"))
                            path = string.Empty;
                        var node = BuildNode(projItem.Items, path,
                            internalFile!, GetImageIndex(internalFile), file);
                        node.Tag ??= file;
                    }

                    if (references.Length > 0)
                    {
                        // Sorted by the Name property; the text shown comes from GetReferenceName.
                        var allRefs = references.OrderBy(x => x.Name).ToList();

                        var refNode = BuildNode(dependencyNode.Items,
                            string.Empty, References, ReferencesImageName);
                        foreach (var reference in allRefs)
                        {
                            string referenceName = GetReferenceName(reference);
                            var refItem = BuildNode(refNode.Items, string.Empty,
                                referenceName, ReferencesImageName);
                            refItem.Tag ??= reference;
                        }
                    }

                    // Builds a three-level branch: Frameworks, then each framework by name, then
                    // its assemblies with each assembly object kept in the item's Tag.
                    if (current.FrameworkReferences.Count > 0)
                    {
                        var frameworksRefs = current.FrameworkReferences
                            .OrderBy(x => x.Name).ToList();
                        var frameworsNode = BuildNode(dependencyNode.Items,
                            string.Empty, Frameworks,
                            FrameworksImageName);

                        foreach (var framework in frameworksRefs)
                        {
                            var frameworkNode = BuildNode(
                                frameworsNode.Items,
                                string.Empty, framework.Name,
                                FrameworksImageName);
                            foreach (var reference in framework.Assemblies)
                            {
                                var refItem = BuildNode(frameworkNode.Items,
                                    string.Empty, reference.Name,
                                    ReferencesImageName);
                                refItem.Tag ??= reference;
                            }
                        }
                    }

                    if (project.Folders.Count > 0)
                    {
                        // Each folder string is looked up or created as one child of the project
                        // node, with the whole string as its header, so empty folders still
                        // appear.
                        foreach (var path in project.Folders)
                        {
                            GetFolder(projItem.Items, path);
                        }
                    }

                    // Resources are placed by their relative directory like files, always use the
                    // generated-file icon and get no Tag.
                    foreach (var resource in project.Resources)
                    {
                        var internalRes = Path.GetFileName(resource);
                        var filePath = GetFilePath(resource);
                        var uriBase = new System.Uri(baseDir);
                        var uri = new System.Uri(filePath);
                        var path = System.Uri.UnescapeDataString(uriBase
                            .MakeRelativeUri(uri).ToString());
                        if (path.Contains("../"))
                            path = string.Empty;
                        BuildNode(projItem.Items, path,
                            internalRes!, "GenerateFile_16x.png");
                    }
                }
            }
        }

        private void BuildSyntaxTree(TreeView treeView)
        {
            // The expanded paths are collected before the tree is cleared, and the finally block
            // restores them even when the solution is empty or building throws.
            IList<string> expandList = new List<string>();
            BeforeRefresh(expandList);
            try
            {
                treeView.Items.Clear();
                // An empty or missing solution leaves the tree with no items, and AfterRefresh
                // then finds nothing to restore.
                if (solution is null || solution.IsEmpty)
                    return;

                string solName = solution.IsModified ?
                    $"{solution.SolutionName}*" :
                    solution.SolutionName;
                var solNode = BuildSolutionNode(treeView.Items, string.Empty,
                    solName, "VisualStudioSolution_16x.png");
                // BuildSolutionNode only creates the node, so it is added here.
                treeView.Items.Add(solNode);
                foreach (var project in solution.Projects)
                {
                    // Only root-level projects start here; nested ones are reached through their
                    // parent folder's SolutionSettings.Nodes, and the default project is drawn in
                    // bold.
                    if (project.Parent is null)
                        BuildProjectNode(solNode.Items, project,
                            project == solution.DefaultProject);
                }
            }
            finally
            {
                AfterRefresh(expandList);
            }
        }

        /// <summary>
        /// Properties gets its own icon, and every other folder starts with the closed-folder icon.
        /// </summary>
        private string FolderIcon(string folderName)
        {
            if (folderName.Equals("Properties"))
                return "Property_16x.png";
            return "folder_Closed_16xLG.png";
        }

        /// <summary>
        /// Header keeps the display text, while Name is reduced to an identifier-like string
        /// because FrameworkElement.Name rejects other values.
        /// </summary>
        private TreeViewItem CreateNewNode(string nodeName, string imageName)
        {
            var item = new TreeViewItem
            {
                Header = nodeName
            };

            // For example, "System.Xml, Version=4.0" loses its dots and spaces and is cut at the
            // comma to "SystemXml", and "2D Assets" becomes "2DAssets" and then "_2DAssets".
            nodeName = nodeName.Replace(".", string.Empty)
                .Replace(" ", string.Empty)
                .Replace("+", string.Empty)
                .Replace("*", string.Empty);
            if (nodeName.Contains(","))
                nodeName = nodeName[..nodeName.IndexOf(',')];
            nodeName = new string(nodeName
                .Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
            if (nodeName.Length > 0 && char.IsDigit(nodeName[0]))
                nodeName = "_" + nodeName;
            item.Name = nodeName;
            // Set explicitly so that children of the bold default-project node don't inherit its
            // bold weight.
            item.FontWeight = FontWeights.Normal;
            // With no image name, DataContext stays unset so that TryGetIcon can supply a shell
            // icon later.
            if (imageName != string.Empty)
                item.DataContext = new BitmapImage(new System.Uri($@"Images/{
                    imageName}", System.UriKind.Relative));
            return item;
        }

        /// <summary>
        /// Add path to folders tree nodes list.
        /// </summary>
        /// <param name="nodes">Tree collection.</param>
        /// <param name="folderName">Folder relative path.</param>
        private ItemCollection GetFolder(ItemCollection nodes, string folderName)
        {
            // An existing folder with the same header is reused, so files in one directory share a
            // single folder node.
            var foundNode = FindNode(nodes, folderName);
            if (foundNode is not null)
                return foundNode.Items;

            var newItem = CreateNewNode(folderName, FolderIcon(folderName));
            // Properties keeps its fixed icon, so it gets no open/closed icon handlers.
            if (!folderName.Equals("Properties"))
            {
                newItem.Expanded += new RoutedEventHandler(
                    FolderNode_Expanded);
                newItem.Collapsed += new RoutedEventHandler(
                    FolderNode_Collapsed);
            }

            nodes.Add(newItem);
            // The tag marks the node as a folder rather than a file or project.
            newItem.Tag = StringConsts.FolderNode;
            return newItem.Items;
        }

        private void FolderNode_Collapsed(object sender, RoutedEventArgs e)
        {
            // Swaps the folder icon back to closed; the sender is the node whose handler is
            // running.
            if (sender is TreeViewItem sen)
            {
                sen.DataContext = new BitmapImage(new System.Uri(@$"Images/{
                    "folder_Closed_16xLG.png"
                    }", System.UriKind.Relative));
            }
        }

        private void FolderNode_Expanded(object sender, RoutedEventArgs e)
        {
            // Swaps the folder icon to open when the node expands.
            if (sender is TreeViewItem sen)
            {
                sen.DataContext = new BitmapImage(new System.Uri(@$"Images/{
                    "folder_Open_16xLG.png"
                    }", System.UriKind.Relative));
            }
        }

        /// <summary>
        /// Linear search over direct children by exact, case-sensitive header text; the first match
        /// wins and nested levels are not searched.
        /// </summary>
        private TreeViewItem? FindNode(ItemCollection nodes, string nodeName)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] is TreeViewItem item)
                {
                    if (nodes[i] is TreeViewItem node &&
                        (string)node.Header == nodeName)
                    {
                        return (TreeViewItem)nodes[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the sibling whose header without extension equals the form name, e.g. "Form1"
        /// matches "Form1.cs", and gives it the form icon.
        /// </summary>
        private TreeViewItem? FindParentFormNode(ItemCollection nodes,
            string nodeName)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                TreeViewItem par = (TreeViewItem)nodes[i];
                if (par is null)
                    continue;
                if (Path.GetFileNameWithoutExtension(
                    (string)par.Header).Equals(nodeName))
                {
                    par.DataContext = new BitmapImage(new System.Uri(@$"Images/{
                        "WindowsForm_16x.png"
                        }", System.UriKind.Relative));
                    // The tag is still the raw path only on the first match, so the code child
                    // node is added once even when both Form1.resx and Form1.Designer.cs arrive
                    // later.
                    if (par.Tag is string path)
                    {
                        if (par.Items.Count == 0)
                        {
                            // There is no code node, so add it.
                            var codeNode = CreateNewNode(nodeName,
                                GetImageIndex(path));
                            par.Items.Add(codeNode);
                            codeNode.Tag = new FormNodeData(path, path,
                                FormOpenMode.Code);
                        }

                        // After this the form node opens in design mode, while its child opens the
                        // same file in code mode.
                        par.Tag = new FormNodeData(path, path,
                            FormOpenMode.Design);
                    }

                    return par;
                }
            }

            return null;
        }

        private bool ProcessResourcesNode(ItemCollection nodes,
            string nodeName, ref TreeViewItem? node)
        {
            bool result = false;

            // On Windows Forms, we have such nodes structure:
            // Resource(.Designer).cs
            // Resource.resx
            // If huge file is handled as single file, VS makes such changes:
            // Resource.cs
            // Resource.Designer.cs
            // Resources
            // Resources.resx
            if (nodeName.Equals("Resources.resx"))
            {
                var designerNode = FindNode(nodes, $@"Resources.Designer.{
                    langExt}");

                if (designerNode is not null)
                {
                    // The designer node is detached from its current owner before being re-added,
                    // because a WPF element can have only one logical parent and adding it twice
                    // throws.
                    var collection = ItemsControl.ItemsControlFromItemContainer(designerNode);
                    if (collection is not null)
                        collection.Items.Remove(designerNode);

                    node = CreateNewNode(nodeName, "FileGroup_16x.png");
                    nodes.Add(node);
                    node.Items.Add(designerNode);
                    designerNode.DataContext = new BitmapImage(
                        new System.Uri(@$"Images/{
                            "GenerateFile_16x.png"}", System.UriKind.Relative));
                    result = true;
                }
            }

            return result;
        }

        private void ProcessDesignNode(ItemCollection nodes,
            TreeViewItem node, string nodeName)
        {
            // On Windows Forms, we have such nodes structure:
            // Resource.cs
            // Resource.Designer.cs
            // Resource.resx

            // On WPF, we have such nodes structure:
            // Resource.xaml.cs
            // Resource.Designer.cs
            // Resource.resx
            // Resource.xaml
            if (nodeName.EndsWith(langExt) &&
                !nodeName.Contains("Designer"))
            {
                var file = Path.GetFileNameWithoutExtension(nodeName);
                var designerNode = FindNode(nodes, $@"{file}.Designer.{
                    langExt}");
                if (designerNode is not null)
                {
                    var collection = ItemsControl.ItemsControlFromItemContainer(designerNode);
                    if (collection is not null)
                        collection.Items.Remove(designerNode);

                    node.Items.Add(designerNode);
                }
            }
        }

        private void ProcessWpfDesignNode(ItemCollection nodes, TreeViewItem xamlNode)
        {
            // For the XAML node "MainWindow.xaml" with langExt "cs", the sibling
            // "MainWindow.xaml.cs" is moved under it.
            var designerName = $@"{xamlNode.Header}.{langExt}";
            var designerNode = FindNode(nodes, designerName);
            if (designerNode is not null)
            {
                designerNode.DataContext = new BitmapImage(
                    new System.Uri(@$"Images/{
                        "GenerateFile_16x.png"
                        }", System.UriKind.Relative));
                var collection = ItemsControl.ItemsControlFromItemContainer(designerNode);
                if (collection is not null)
                    collection.Items.Remove(designerNode);

                xamlNode.Items.Add(designerNode);
                // The XAML file's path is rebuilt from the code-behind's directory and the XAML
                // header, so it relies on the code-behind's Tag still being its path string.
                string file = designerNode.Tag as string;
                file = Path.Combine(Path.GetDirectoryName(file), xamlNode.Header.ToString());

                xamlNode.Tag = new FormNodeData(file, file,
                    FormOpenMode.Design);
            }
        }

        private TreeViewItem? FindXamlNode(ItemCollection nodes, TreeViewItem node,
            string nodeName)
        {
            // For "MainWindow.xaml.cs" the last extension is dropped to get "MainWindow.xaml", and
            // a sibling with that header is given the WPF icon and returned.
            if (nodeName.EndsWith(langExt) && nodeName.Contains(".xaml"))
            {
                var file = Path.GetFileNameWithoutExtension(nodeName);
                var designerNode = FindNode(nodes, file);
                if (designerNode is not null)
                {
                    designerNode.DataContext = new BitmapImage(
                        new System.Uri(@$"Images/{
                            "WPFApplication_16x.png"
                            }", System.UriKind.Relative));
                    return designerNode;
                }
            }

            return null;
        }

        private TreeViewItem BuildSolutionNode(ItemCollection nodes,
            string path, string nodeName, string imageName)
        {
            var solNode = CreateNewNode(nodeName, imageName);
            // The Tag holds the solution object; the caller adds the node to the tree.
            solNode.Tag = solution;
            return solNode;
        }

        private void TryGetIcon(TreeViewItem node, string file)
        {
            if (!string.IsNullOrEmpty(file))
            {
                string ext = Path.GetExtension(file);
                // A missing file with an uncached extension gets no icon, and the node keeps
                // whatever DataContext it had.
                if (!standardIcons.TryGetValue(ext, out System.Drawing.Icon icon) &&
                    File.Exists(file))
                {
                    icon = System.Drawing.Icon.ExtractAssociatedIcon(file);
                    standardIcons.Add(ext, icon);
                }

                if (icon is not null)
                    node.DataContext = ImageUtility.FromSystemDrawingIcon(icon, 16, 16);
            }
        }

        /// <summary>
        /// Nodes built through this overload have no backing file, so they never get a shell icon.
        /// </summary>
        private TreeViewItem BuildNode(ItemCollection nodes, string path,
            string nodeName, string imageName)
        {
            return BuildNode(nodes, path, nodeName, imageName, string.Empty);
        }

        private TreeViewItem BuildNode(ItemCollection nodes, string path,
            string nodeName, string imageName, string file)
        {
            TreeViewItem? node = null;

            if (path != string.Empty)
            {
                // Both separators are accepted, and the walk stops at the first empty segment,
                // e.g. "Views/Dialogs/" creates or reuses Views and then Dialogs and stops at the
                // trailing empty part.
                var folders = path.Split(new char[] { '\\', '/' });
                for (int i = 0; i < folders.Length; i++)
                {
                    if (folders[i] == string.Empty)
                        break;
                    nodes = GetFolder(nodes, folders[i]);
                }
            }

            // In non-XAML projects the Resources.resx grouping is tried first, and its group node
            // replaces normal creation.
            if (!current.IsWpf && !current.IsMaui &&
                ProcessResourcesNode(nodes, nodeName, ref node))
                return node;

            node = CreateNewNode(nodeName, imageName);

            if (current.IsWpf || current.IsMaui)
            {
                // For a code-behind such as "Main.xaml.cs", the "Main.xaml" node becomes a design
                // node and the code-behind is nested under it with a code-mode tag for its own
                // file.
                var parentXamlNode = FindXamlNode(nodes, node, nodeName);
                if (parentXamlNode is not null)
                {
                    string path2 = parentXamlNode.Tag as string;
                    parentXamlNode.Tag = new FormNodeData(path2, path2,
                        FormOpenMode.Design);
                    nodes = parentXamlNode.Items;
                    node.DataContext = new BitmapImage(
                        new System.Uri(@$"Images/{
                            "GenerateFile_16x.png"
                            }", System.UriKind.Relative));
                    node.Tag = new FormNodeData(path2,
                        Path.Combine(Path.GetDirectoryName(path2),
                        nodeName), FormOpenMode.Code);

                    // InitializeComponent node.
                    TreeViewItem newNode = CreateNewNode(nodeName, imageName);
                    newNode.Header = parentXamlNode.Header;
                    newNode.Tag = new FormNodeData(path2, path2,
                        FormOpenMode.Code);
                    newNode.DataContext = new BitmapImage(
                        new System.Uri(@$"Images/{
                            "GenerateFile_16x.png"
                            }", System.UriKind.Relative));
                    parentXamlNode.Items.Add(newNode);
                }

                // For a XAML file, any code-behind already present is pulled under it before the
                // node itself is added.
                ProcessWpfDesignNode(nodes, node);
                nodes.Add(node);
            }
            else // WinForms or Console.
            {
                TreeViewItem? parentFormNode = null;
                string fileName = nodeName;
                // Resource and designer files are nested under the matching form node and given a
                // code-mode tag that keeps the form's id, with a path in the form's directory.
                if (IsResourceNode(nodeName, ref fileName) ||
                    IsDesignerNode(nodeName, ref fileName))
                {
                    parentFormNode = FindParentFormNode(nodes, fileName);
                    if (parentFormNode is not null)
                    {
                        nodes = parentFormNode.Items;
                        var formData = (FormNodeData)parentFormNode.Tag;
                        node.Tag = new FormNodeData(formData.FormId,
                            Path.Combine(Path.GetDirectoryName(formData.FileName),
                            nodeName), FormOpenMode.Code);
                    }
                }

                nodes.Add(node);
                // Runs after the node is added, so an earlier designer sibling can be moved
                // beneath this code file.
                ProcessDesignNode(nodes, node, nodeName);
            }

            // The shell icon is used only when no built-in image applies and the file is not
            // .xaml; an empty file path makes TryGetIcon do nothing.
            if (string.IsNullOrEmpty(imageName) && !file.EndsWith(".xaml"))
                TryGetIcon(node, file);

            return node;
        }
    }
}
