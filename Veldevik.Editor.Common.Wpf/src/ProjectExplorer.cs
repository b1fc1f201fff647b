using Veldevik.Common.Wpf;
using Veldevik.Editor.Common;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Linq;
using System;
using Veldevik.Common;
using Veldevik.Common.Projects;

namespace Veldevik.Editor.Common.Wpf;

/// <summary>
/// Represents a project explorer class.
/// </summary>
public class ProjectExplorer
{
    /// <summary>
    /// Gets or sets a project in the project explorer.
    /// </summary>
    protected Project project;

    private TreeView? explorer;

    /// <summary>
    /// Gets or sets a lang extension in the project explorer.
    /// </summary>
    protected string? langExt = string.Empty;

    /// <summary>
    /// Gets or sets a base directory in the project explorer.
    /// </summary>
    protected string? baseDir = string.Empty;

    private string selectedNode = string.Empty;
    private string topNode = string.Empty;

    private IDictionary<string, System.Drawing.Icon> standardIcons
        = new Dictionary<string, System.Drawing.Icon>();

    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectExplorer"/> class.
    /// </summary>
    public ProjectExplorer()
    {
    }

    /// <summary>
    /// Orders project files so forms come out in the order BuildNode needs: directory first, then
    /// base name, then extension, with the language's own extension ranked first. For "Form1.cs"
    /// and "Form1.resx" this puts Form1.cs first, so the form node exists when its resource file is
    /// nested under it.
    /// </summary>
    internal class FileComparer : IComparer<string>
    {
        private string langExt = string.Empty;

        public FileComparer(string langExt)
        {
            this.langExt = langExt;
        }

        public int Compare(string? x, string? y)
        {
            // y is compared with x here, so directory order is descending: files in "Forms" come
            // before files directly in the project folder, whose directory is empty.
            int result = string.Compare(
                Path.GetDirectoryName(y),
                Path.GetDirectoryName(x),
                StringComparison.InvariantCultureIgnoreCase);

            if (result == 0)
            {
                var fileName1 = Path.GetFileNameWithoutExtension(x);
                var fileName2 = Path.GetFileNameWithoutExtension(y);

                result = string.Compare(
                    fileName1,
                    fileName2,
                    StringComparison.OrdinalIgnoreCase);
            }

            if (result == 0)
            {
                var ext1 = GetExtension(x);
                var ext2 = GetExtension(y);
                result = string.Compare(
                    ext1,
                    ext2,
                    StringComparison.OrdinalIgnoreCase);
            }

            return result;
        }

        /// <summary>
        /// Maps the language extension to an empty string so the plain source file sorts before any
        /// other file with the same base name; "X.Designer.cs" keeps its whole double extension.
        /// </summary>
        private string GetExtension(string? file)
        {
            string? ext = Path.GetExtension(file);
            string extDesigner = string.Format(
                ".Designer.{0}",
                langExt);

            if (file!.EndsWith(extDesigner))
                ext = extDesigner;
            else if (ext == "." + langExt)
                return string.Empty;
            return ext!;
        }
    }

    /// <summary>
    /// Gets or sets the explorer tree view.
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
    /// Gets file name from tree node.
    /// </summary>
    /// <param name="node">Node.</param>
    /// <returns>File name.</returns>
    public static string GetFileNameFromNode(TreeViewItem node)
    {
        // Form and nested nodes carry FormNodeData; file nodes carry the path string. A folder
        // node returns the folder marker, and the project node returns null.
        object? value = node.Tag;
        string? result = null;

        FormNodeData? form = value as FormNodeData;
        if (form is not null)
        {
            result = form.FileName;
        }
        else
        {
            result = value as string;
        }

        return result!;
    }

    /// <summary>
    /// Determines whether it is project folder.
    /// </summary>
    /// <param name="node">Node.</param>
    /// <returns>true if it is project folder; otherwise, false.</returns>
    public static bool IsProjectFolder(TreeViewItem node)
    {
        return string.Compare(
            node?.Tag as string,
            StringConsts.FolderNode) == 0;
    }

    /// <summary>
    /// Updates <see cref="ProjectExplorer"/>.
    /// </summary>
    /// <param name="project">Project.</param> 
    public virtual void UpdateExplorer(Project project)
    {
        // Does nothing until ExplorerTree has been set, because every later step uses it.
        if (this.explorer is null)
            return;

        this.project = project;
        // A null project clears the tree and leaves langExt empty.
        langExt = project is not null ? project.DefaultExtension : string.Empty;
        BuildSyntaxTree(explorer);
    }

    /// <summary>
    /// Determines project node image.
    /// </summary>
    /// <returns>Image of the node.</returns>
    protected virtual string GetProjectImage() => "CS_ProjectSENode_16x.png";

    /// <summary>
    /// Builds syntax tree view from project items.
    /// </summary>
    /// <param name="treeView">Tree view control.</param>
    protected virtual void BuildSyntaxTree(TreeView treeView)
    {
        IList<string> nodes = new List<string>();

        // Expansion, selection and the first node are captured before Clear. They are restored in
        // finally, so the tree keeps its state even if building fails part way.
        BeforeRefresh(nodes);

        try
        {
            treeView.Items.Clear();

            if (project is not null)
            {
                baseDir = Path.GetDirectoryName(project.ProjectFileName);

                if (!string.IsNullOrEmpty(baseDir))
                {
                    // The trailing "/" makes Uri treat the project folder as a directory. Without
                    // it, MakeRelativeUri resolves against the parent folder and every relative
                    // path gains the folder's own name.
                    baseDir += "/";
                }

                // The "*" marks unsaved changes. GetFullPath strips it so saved expansion state
                // still matches after the project is saved.
                string? name = project.IsModified
                    ? $"{project.ProjectName}*"
                    : project.ProjectName;

                var newNode = BuildNode(
                    treeView.Items,
                    string.Empty,
                    name!,
                    GetProjectImage());

                newNode.Tag = project;
                BuildSyntaxTree(newNode);
            }
        }
        finally
        {
            AfterRefresh(nodes);
        }
    }

    /// <summary>
    /// Builds syntax tree view from project items.
    /// </summary>
    /// <param name="root">Tree view control.</param>
    protected virtual void BuildSyntaxTree(TreeViewItem root)
    {
        List<string?> list = project.Files.ToList();
        list.Sort(new FileComparer(langExt!));

        foreach (string? file in list)
        {
            string? fileName = Path.GetFileName(file);
            string? filePath = GetFilePath(file!);
            string? newPath = filePath;

            if (!string.IsNullOrEmpty(baseDir))
            {
                // Both paths must be absolute for these Uri constructors. For example, base
                // "C:/P/" and file directory "C:/P/Forms/" give "Forms/".
                Uri baseUri = new(baseDir);
                Uri fileUri = new(filePath);
                // Unescaping turns "%20" back into spaces so folder headers show the real names.
                newPath = Uri.UnescapeDataString(
                    baseUri.MakeRelativeUri(fileUri).ToString());
            }

            // Files outside the project folder are added directly under the project node instead
            // of under "../" folders.
            if (newPath is not null && newPath.Contains("../"))
            {
                newPath = string.Empty;
            }

            var newNode = BuildNode(
                root.Items,
                newPath!,
                fileName!,
                GetImageIndex(fileName!),
                file!);

            // BuildNode has already set a FormNodeData tag on nested designer and resource files;
            // every other node gets the plain file path.
            if (newNode.Tag is null)
            {
                newNode.Tag = file;
            }
        }
    }

    /// <summary>
    /// Builds <see cref="TreeViewItem"/>.
    /// </summary>
    /// <param name="nodes">Tree view control items.</param>
    /// <param name="path">File path of node to be created.</param>
    /// <param name="nodeName">Node name.</param>
    /// <param name="imageName">Image name.</param>
    protected virtual TreeViewItem BuildNode(
        ItemCollection nodes,
        string path,
        string nodeName,
        string? imageName)
    {
        return BuildNode(nodes, path, nodeName, imageName, string.Empty);
    }

    /// <summary>
    /// Builds <see cref="TreeViewItem"/>.
    /// </summary>
    /// <param name="nodes">Tree view control items.</param>
    /// <param name="path">File path of node to be created.</param>
    /// <param name="nodeName">Node name.</param>
    /// <param name="imageName">Image name.</param>
    /// <param name="file">File name.</param>
    protected virtual TreeViewItem BuildNode(
        ItemCollection nodes,
        string path,
        string nodeName,
        string? imageName,
        string file)
    {
        TreeViewItem? newFolder = null;

        if (path != string.Empty)
        {
            // manage child nodes
            string[] dirs = path.Split('\\', '/');

            for (int i = 0; i < dirs.Length; i++)
            {
                // A path from GetFilePath ends with "/", so the split yields a trailing empty
                // segment that ends the walk. For example, "Forms/Sub/" creates or reuses "Forms",
                // then "Sub".
                if (dirs[i] == string.Empty)
                    break;

                nodes = GetFolder(nodes, dirs[i]);
            }
        }

        newFolder = CreateNewNode(nodeName, imageName!);

        TreeViewItem? parent = null;
        string newName = nodeName;

        // Resource and designer files are nested under the node whose header without extension
        // equals newName. For example, "Form1.resx" and "Form1.Designer.cs" go under "Form1.cs".
        // If no such node is in the same folder, the file stays a plain sibling.
        if (IsResourceNode(nodeName, ref newName) ||
            IsDesignerNode(nodeName, ref newName))
        {
            parent = FindParentFormNode(nodes!, newName);
            if (parent is not null)
            {
                nodes = parent.Items;
                FormNodeData? form = (FormNodeData?)parent.Tag;

                string? filename = Path.Combine(
                    Path.GetDirectoryName(form!.FileName)!,
                    nodeName);

                // The nested node takes the form's id and a path made from the form's directory
                // plus its own name, and opens in code mode.
                newFolder!.Tag = new FormNodeData(
                    form!.FormId!,
                    filename,
                    FormOpenMode.Code);
            }
        }

        nodes.Add(newFolder);
        // Runs after Add, so a designer file that was placed before its source file is moved under
        // that source file now.
        ProcessDesignNode(nodes, newFolder, nodeName);

        // Files without a built-in image get the shell icon associated with their extension; .xaml
        // files get none.
        if (string.IsNullOrEmpty(imageName) &&
            !file!.EndsWith(".xaml"))
        {
            TryGetIcon(newFolder, file!);
        }

        return newFolder;
    }

    /// <summary>
    /// Perform some operations before refresh.
    /// </summary>
    /// <param name="list">List of string.</param>
    /// <param name="nodes">Item collection.</param>
    protected virtual void BeforeRefresh(
        IList<string> list,
        ItemCollection nodes)
    {
        // Only expanded nodes are recorded and searched, so expanded children of a collapsed node
        // are not remembered.
        foreach (TreeViewItem node in nodes)
        {
            if (node.IsExpanded)
            {
                list.Add(GetFullPath(node));
                BeforeRefresh(list, node.Items);
            }
        }
    }

    /// <summary>
    /// Perform some operations before refresh.
    /// </summary>
    /// <param name="list">List of string.</param>
    protected virtual void BeforeRefresh(IList<string> list)
    {
        // Save info about current expandings of the tree view
        TreeViewItem? firstTop =
            explorer!.ItemContainerGenerator.ContainerFromIndex(0)
            as TreeViewItem;

        // ContainerFromIndex returns null when the first container is not generated yet; in that
        // case no top node is restored.
        topNode = firstTop is not null ? GetFullPath(firstTop) : string.Empty;

        selectedNode = explorer.SelectedItem is not null
            ? GetFullPath((TreeViewItem)explorer.SelectedItem)
            : string.Empty;

        // save
        list.Clear();
        BeforeRefresh(list, explorer.Items);
    }

    /// <summary>
    /// Perform some operations after refresh.
    /// </summary>
    /// <param name="list">List of string.</param>
    /// <param name="nodes">Item collection.</param>
    /// <param name="selNode">Selected node.</param>
    /// <param name="treeNode">Tree node.</param>
    protected virtual void AfterRefresh(
        IList<string> list,
        ItemCollection nodes,
        ref TreeViewItem? selNode,
        ref TreeViewItem? treeNode)
    {
        foreach (TreeViewItem node in nodes)
        {
            string path = GetFullPath(node);

            // For both the selection and the top node, the first node whose full path matches
            // wins.
            if (selNode is null && path == selectedNode)
            {
                selNode = node;
            }

            if (treeNode is null && path == topNode)
            {
                treeNode = node;
            }

            // Expansion is restored by full path, so a node that was renamed or moved to another
            // folder comes back collapsed.
            if (list.Contains(GetFullPath(node)))
            {
                node.IsExpanded = true;
            }

            AfterRefresh(list, node.Items, ref selNode, ref treeNode);
        }
    }

    /// <summary>
    /// Perform some operations after refresh.
    /// </summary>
    /// <param name="list">List of string.</param>
    protected virtual void AfterRefresh(IList<string> list)
    {
        TreeViewItem? firstTop = null;
        TreeViewItem? selected = null;

        AfterRefresh(list, explorer!.Items, ref selected, ref firstTop);

        // Top-level nodes, normally just the project, are always expanded after a rebuild.
        foreach (var item in explorer.Items)
        {
            var node = (TreeViewItem)item;
            node.IsExpanded = true;
        }

        if (selected is not null)
        {
            ExpandAndSelectItem(explorer, selected);
        }

        if (firstTop is not null)
        {
            firstTop.IsExpanded = true;
        }
    }

    /// <summary>
    /// Gets image index for the tree view based on filename.
    /// </summary>
    /// <param name="fileName">File name.</param>
    /// <returns>Image name.</returns>
    protected virtual string? GetImageIndex(string fileName)
    {
        if (IsImageFile(fileName))
        {
            return "Image_16x.png";
        }
        else if (fileName.EndsWith(".txt"))
        {
            return "TextFile_16x.png";
        }
        else if (fileName.EndsWith(".settings"))
        {
            return "SettingsFile_16x.png";
        }
        else if (fileName.EndsWith(".config"))
        {
            return "ConfigurationFile_16x.png";
        }
        else if (fileName.EndsWith(string.Format("Designer.{0}", langExt)))
        {
            return "GenerateFile_16x.png";
        }
        else if (fileName.EndsWith(string.Format(".{0}", langExt)))
        {
            if (langExt!.Equals("cs"))
            {
                return "CS_16x.png";
            }
            else
            {
                return "VB_16x.png";
            }
        }
        else
        {
            // An empty image name makes BuildNode fall back to the file's associated icon.
            return string.Empty;
        }
    }

    /// <summary>
    /// Determines whether it is resource node.
    /// </summary>
    /// <param name="nodeName">Node name.</param>
    /// <param name="newName">New name.</param>
    /// <returns>true if it is resource node; otherwise, false.</returns>
    protected virtual bool IsResourceNode(string nodeName, ref string newName)
    {
        if (nodeName.EndsWith(".resx"))
        {
            // Strips ".resx" and then one more extension. "Form1.de.resx" becomes "Form1", and
            // "A.b.c.resx" becomes "A.b".
            newName = Path.GetFileNameWithoutExtension(nodeName);

            if (newName.Contains("."))
                newName = Path.GetFileNameWithoutExtension(newName);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines whether it is designer node.
    /// </summary>
    /// <param name="nodeName">Node name.</param>
    /// <param name="newName">New name.</param>
    /// <returns>true if it is designer node; otherwise, false.</returns>
    protected virtual bool IsDesignerNode(
        string nodeName,
        ref string newName)
    {
        string designerFile = string.Format(
            ".Designer.{0}",
            langExt);

        if (nodeName.EndsWith(designerFile))
        {
            // "Form1.Designer.cs" becomes "Form1".
            newName = nodeName.Replace(designerFile, string.Empty);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets file path.
    /// </summary>
    /// <param name="file">File.</param>
    /// <returns>File path.</returns>
    protected virtual string GetFilePath(string file)
    {
        string? filePath = Path.GetDirectoryName(file);

        if (filePath != string.Empty)
        {
            filePath += "/";
        }

        return filePath!;
    }

    /// <summary>
    /// Creates new node.
    /// </summary>
    /// <param name="nodeName">Node name.</param>
    /// <param name="imageName">Image name.</param>
    /// <returns>New <see cref="TreeViewItem"/>.</returns>
    protected virtual TreeViewItem CreateNewNode(
        string nodeName,
        string imageName)
    {
        TreeViewItem newNode = new();
        newNode.Header = nodeName;

        // FrameworkElement.Name accepts only identifier-like names, so dots, spaces, '+', '*' and
        // '#' are removed and everything from the first comma is dropped. "My Form.Designer.cs"
        // becomes "MyFormDesignercs"; Header keeps the original text.
        nodeName = nodeName.Replace(".", string.Empty);
        nodeName = nodeName.Replace(" ", string.Empty);
        nodeName = nodeName.Replace("+", string.Empty);
        nodeName = nodeName.Replace("*", string.Empty);
        nodeName = nodeName.Replace("#", string.Empty);

        if (nodeName.Contains(","))
        {
            nodeName = nodeName.Substring(0, nodeName.IndexOf(','));
        }

        // Any other character that is not a letter, digit or underscore is removed too, and a
        // leading digit gets an underscore in front.
        nodeName = new string(nodeName.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
        if (nodeName.Length > 0 && char.IsDigit(nodeName[0]))
        {
            nodeName = "_" + nodeName;
        }

        newNode.Name = nodeName;

        // The node icon travels in DataContext. An empty image name leaves the icon to TryGetIcon.
        if (imageName != string.Empty)
        {
            newNode.DataContext = new BitmapImage(
                new Uri(string.Format("Images/{0}", imageName), UriKind.Relative));
        }

        return newNode;
    }

    /// <summary>
    /// Gets folder from item collection using folder name.
    /// </summary>
    /// <param name="nodes">Item collection.</param>
    /// <param name="folderName">Folder name.</param>
    /// <returns>Item collection.</returns>
    protected virtual ItemCollection GetFolder(
        ItemCollection nodes,
        string folderName)
    {
        // Folders are reused by exact header match, so each name has one folder node per level.
        TreeViewItem? newFolder = FindNode(nodes, folderName);

        if (newFolder is not null)
            return newFolder.Items;

        newFolder = CreateNewNode(
            folderName,
            FolderIcon(folderName)!);

        // The Properties folder keeps its fixed icon, so it gets no open/closed handlers.
        if (!folderName.Equals("Properties"))
        {
            newFolder.Expanded += FolderNode_Expanded;
            newFolder.Collapsed += FolderNode_Collapsed;
        }

        nodes.Add(newFolder);
        // This marker is what IsProjectFolder tests for.
        newFolder.Tag = StringConsts.FolderNode;
        return newFolder.Items;
    }

    /// <summary>
    /// Finds node.
    /// </summary>
    /// <param name="nodes">Item collection.</param>
    /// <param name="nodeName">Node name.</param>
    /// <returns>Tree view item.</returns>
    protected virtual TreeViewItem? FindNode(
        ItemCollection nodes,
        string nodeName)
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i] is TreeViewItem && (string)((TreeViewItem)nodes[i]).Header == nodeName)
            {
                return (TreeViewItem)nodes[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Finds parent form node.
    /// </summary>
    /// <param name="nodes">Item collection.</param>
    /// <param name="nodeName">Node name.</param>
    /// <returns>
    /// Returns parent form node if found; otherwise null.
    /// </returns>
    protected virtual TreeViewItem? FindParentFormNode(
        ItemCollection nodes,
        string nodeName)
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            // Every item here is cast to TreeViewItem. Headers are compared case-sensitively,
            // without their extension.
            var node = (TreeViewItem)nodes[i];

            if (node != null &&
                Path.GetFileNameWithoutExtension(
                    (string)node.Header).Equals(nodeName))
            {
                node.DataContext = new BitmapImage(
                    new Uri(
                        string.Format("Images/{0}", "WindowsForm_16x.png"),
                        UriKind.Relative));

                // A string tag is replaced only the first time a node is used as a form. A code
                // child named after the form is added when the node has no children yet, and the
                // node itself switches to design mode. Later lookups see a FormNodeData tag and
                // leave it as it is.
                if (node.Tag is string file)
                {
                    if (node.Items.Count == 0)
                    {
                        TreeViewItem newNode = CreateNewNode(
                            nodeName,
                            GetImageIndex(file)!);

                        node.Items.Add(newNode);

                        newNode.Tag = new FormNodeData(file, file,
                            FormOpenMode.Code);
                    }

                    node.Tag = new FormNodeData(file, file,
                        FormOpenMode.Design);
                }

                return node;
            }
        }

        return null;
    }

    /// <summary>
    /// Makes sure that the designer node is just under the design node in the explorer.
    /// </summary>
    /// <param name="nodes">Item collection.</param>
    /// <param name="node">Tree view item.</param>
    /// <param name="nodeName">Node name.</param>
    protected virtual void ProcessDesignNode(
        ItemCollection nodes,
        TreeViewItem node,
        string nodeName)
    {
        if (nodeName.EndsWith(langExt!) && !nodeName.Contains("Designer"))
        {
            string? designerFileName = Path.GetFileNameWithoutExtension(nodeName);
            TreeViewItem? designerNode = FindNode(
                nodes,
                $"{designerFileName}.Designer.{langExt}");

            if (designerNode is not null)
            {
                // A TreeViewItem can have only one logical parent, so it is detached from its
                // current collection before it is added under the source node.
                var collection = ItemsControl.ItemsControlFromItemContainer(designerNode);
                collection?.Items.Remove(designerNode);
                node?.Items.Add(designerNode);
            }
        }
    }

    /// <summary>
    /// Try to get node icon.
    /// </summary>
    /// <param name="node">Tree view item.</param>
    /// <param name="file">File name.</param>
    protected virtual void TryGetIcon(TreeViewItem node, string file)
    {
        if (!string.IsNullOrEmpty(file))
        {
            string extension = Path.GetExtension(file);
            //	Find the icon for the Extension

            System.Drawing.Icon? icon = null;
            // Icons are cached per extension, and only for files that exist, so a missing file is
            // tried again on the next build. Keys are case-sensitive, so ".CS" and ".cs" are
            // cached separately.
            if (!standardIcons.TryGetValue(extension, out icon))
            {
                if (File.Exists(file))
                {
                    icon = System.Drawing.Icon.ExtractAssociatedIcon(file);
                    standardIcons.Add(extension, icon!);
                }
            }

            if (icon is not null)
            {
                node.DataContext = ImageUtility.FromSystemDrawingIcon(icon, 16, 16);
            }
        }
    }

    private int FindTreeLevel(DependencyObject? control)
    {
        int result = 0;

        if (control is not null)
        {
            var obj = LogicalTreeHelper.GetParent(control);

            while ((obj is not TreeView) && obj is not null)
            {
                if (obj is TreeViewItem)
                    result++;

                obj = LogicalTreeHelper.GetParent(obj);
            }
        }

        return result;
    }

    private TreeViewItem? GetParentItem(TreeViewItem item)
    {
        // Walks up the logical parents until it reaches a TreeViewItem. Top-level items return
        // null, because their parent is the TreeView.
        var obj = LogicalTreeHelper.GetParent(item);
        while (obj is not null)
        {
            if (obj is TreeViewItem)
                return (TreeViewItem)obj;

            obj = LogicalTreeHelper.GetParent(obj);
        }

        return null;
    }

    private string GetFullPath(TreeViewItem node)
    {
        if (node is null)
        {
            throw new ArgumentNullException();
        }

        string? fullPath = Convert.ToString(node.Header);

        TreeViewItem? parent = GetParentItem(node);
        while (parent is not null)
        {
            // Headers are joined from the root with dots. Project "App*", folder "Forms" and file
            // "Form1.cs" give "App*.Forms.Form1.cs", which becomes "App.Forms.Form1.cs" once the
            // "*" is removed.
            fullPath = $"{parent.Header}.{fullPath}";
            parent = GetParentItem(parent);
        }

        return fullPath!.Replace("*", string.Empty);
    }

    private bool ExpandAndSelectItem(ItemsControl container, object itemToSelect)
    {
        foreach (object item in container.Items)
        {
            if (item == itemToSelect)
            {
                if (container.ItemContainerGenerator
                    .ContainerFromItem(item) is TreeViewItem tvi)
                {
                    tvi.IsSelected = true;
                    tvi.BringIntoView();
                    tvi.Focus();
                    return true;
                }
            }
        }

        foreach (object item in container.Items)
        {
            if (container.ItemContainerGenerator
                .ContainerFromItem(item) is TreeViewItem tvi)
            {
                if (tvi.Items.Count > 0)
                {
                    // Each node is expanded while it is searched and set back to its earlier state
                    // if the item is not below it, so only the path to the selection stays open.
                    bool canExpand = tvi.IsExpanded;
                    tvi.IsExpanded = true;

                    if (!ExpandAndSelectItem(tvi, itemToSelect))
                    {
                        tvi.IsExpanded = canExpand;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private bool IsImageFile(string fileName)
    {
        return fileName.EndsWith(".png") ||
            fileName.EndsWith(".jpg") ||
            fileName.EndsWith(".jpeg") ||
            fileName.EndsWith(".gif") ||
            fileName.EndsWith(".bmp") ||
            fileName.EndsWith(".tiff") ||
            fileName.EndsWith(".jpe");
    }

    private void FolderNode_Collapsed(object? sender, RoutedEventArgs e)
    {
        if (sender is TreeViewItem item)
        {
            item.DataContext = new BitmapImage(
                new Uri(
                    string.Format("Images/{0}", "folder_Closed_16xLG.png"),
                    UriKind.Relative));
        }
    }

    private void FolderNode_Expanded(object? sender, RoutedEventArgs e)
    {
        if (sender is TreeViewItem item)
        {
            item.DataContext = new BitmapImage(
                new Uri(
                    string.Format("Images/{0}", "folder_Open_16xLG.png"),
                    UriKind.Relative));
        }
    }

    private string? FolderIcon(string folderName)
    {
        if (!folderName.Equals("Properties"))
            return "folder_Closed_16xLG.png";
        else
            return "Property_16x.png";
    }
}
