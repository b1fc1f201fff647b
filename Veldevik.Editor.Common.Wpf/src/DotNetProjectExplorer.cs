/*
 * Fills a project explorer tree for a .NET project and falls back to the base tree when the loaded
 * project is not a DotNetProject. BuildSyntaxTree adds a Dependencies node with sorted References
 * and Frameworks groups, lets the base class add its items, then adds folders and resources. The
 * BuildNode override walks folder nodes for a path through GetFolder and regroups related files.
 * For WPF and MAUI projects a .xaml file and its code-behind end up nested whichever comes first;
 * for other projects Resources.resx gathers its designer file, and resource or designer files go
 * under their form node. The language extension, project and base directory come from the base
 * class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Veldevik.Common;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Editor.Common.Wpf;

/// <summary>
/// Class <see cref="DotNetProjectExplorer"/> represents a user control tree for dot net project explorer.
/// </summary>
public class DotNetProjectExplorer : ProjectExplorer
{
    private const string Dependencies = "Dependencies";

    private const string References = "References";

    private const string Frameworks = "Frameworks";

    private const string ReferencesImageName = "Reference_16x.png";

    private const string DependenciesImageName = "DependencyGraph_16x.png";

    private const string FrameworksImageName = "Frameworks_16x.png";

    /// <summary>
    /// Gets the value of the Project.
    /// </summary>
    protected DotNetProject? Project => project is DotNetProject item ? item : null;

    /// <inheritdoc/>
    protected override string GetProjectImage()
    {
        // Any extension other than "cs" gets the Visual Basic project icon.
        if (!langExt.Equals("cs"))
            return "VB_ProjectSENode_16x.png";

        return "CS_ProjectSENode_16x.png";
    }

    /// <inheritdoc/>
    protected override void BuildSyntaxTree(TreeViewItem root)
    {
        // processing only .NET project, not simple text project.
        if (Project is null)
        {
            base.BuildSyntaxTree(root);
            return;
        }

        // The Dependencies node is always created for a .NET project, even when it gets no
        // References or Frameworks children.
        var dependenciesNode = BuildNode(root.Items, string.Empty, Dependencies, DependenciesImageName);

        // Read after the null check above, so this point is reached only for a DotNetProject.
        var references = Project.References
                         .Concat(Project.AutoReferences).ToArray();

        // This is called after the Dependencies node is created, so that node is added to
        // root.Items ahead of anything the base class adds.
        base.BuildSyntaxTree(root);

        if (references.Any())
        {
            // Explicit and automatic references are shown together and sorted by Name, though each
            // label comes from GetReferenceName.
            var orderedReferences = references.OrderBy(x => x.Name).ToList();

            var referencesNode = BuildNode(dependenciesNode.Items, string.Empty, References, ReferencesImageName);

            foreach (var reference in orderedReferences)
            {
                var name = GetReferenceName(reference);
                var assemblyNode = BuildNode(referencesNode.Items, string.Empty, name, ReferencesImageName);
                // The reference object goes into Tag only when BuildNode has not already assigned
                // one.
                if (assemblyNode.Tag is null)
                    assemblyNode.Tag = reference;
            }
        }

        // The Frameworks group is created only when there is at least one framework reference;
        // each gets a node with one child per assembly it contains.
        if (Project.FrameworkReferences.Count > 0)
        {
            var orderedReferences = Project.FrameworkReferences.OrderBy(x => x.Name).ToList();

            var frameworksNode = BuildNode(dependenciesNode.Items, string.Empty, Frameworks, FrameworksImageName);

            foreach (var reference in orderedReferences)
            {
                var assemblyNode = BuildNode(frameworksNode.Items, string.Empty, reference.Name, FrameworksImageName);
                foreach (var item in reference.Assemblies)
                {
                    var frameworkNode = BuildNode(assemblyNode.Items, string.Empty, item.Name, ReferencesImageName);
                    if (frameworkNode.Tag is null)
                        frameworkNode.Tag = item;
                }
            }
        }

        if (Project.Folders.Count > 0)
        {
            foreach (var folder in Project.Folders)
            {
                // Each project folder is passed to GetFolder under the root, the same helper
                // BuildNode uses to walk path segments.
                GetFolder(root.Items, folder);
            }
        }

        var orderedResources = Project.Resources.OrderBy(x => x).ToList();
        foreach (var resource in orderedResources)
        {
            var fileName = Path.GetFileName(resource);
            var filePath = GetFilePath(resource);
            var relative = filePath;

            if (!string.IsNullOrEmpty(baseDir))
            {
                var baseUri = new Uri(baseDir);
                var fullUri = new Uri(filePath);
                // MakeRelativeUri returns an escaped, slash-separated path, so it is unescaped to
                // restore characters such as spaces.
                relative = Uri.UnescapeDataString(baseUri.MakeRelativeUri(fullUri).ToString());
            }

            // A resource outside baseDir gives a relative path that climbs with "../". Its path is
            // cleared so the node goes directly under the root.
            if (relative.Contains("../"))
                relative = string.Empty;

            BuildNode(root.Items, relative, fileName, "GenerateFile_16x.png");
        }
    }

    /// <inheritdoc/>
    protected override TreeViewItem BuildNode(ItemCollection nodes, string path, string nodeName, string imageName, string file = "")
    {
        TreeViewItem? newNode = null;

        if (path != string.Empty)
        {
            // Both separators are accepted. The loop stops at the first empty segment, so a
            // trailing separator is ignored and a leading one stops the walk at once.
            string[] folders = path.Split(new char[] { '\\', '/' });

            for (int i = 0; i < folders.Length; i++)
            {
                if (folders[i] == string.Empty)
                    break;
                nodes = GetFolder(nodes, folders[i]);
            }
        }
        // This relies on Project being a DotNetProject. Outside WPF and MAUI, a Resources.resx
        // node whose designer file is found is fully built by ProcessResourcesNode and returned
        // early, which skips the design-node and icon steps below.
        if (!Project!.IsWpf && !Project!.IsMaui && ProcessResourcesNode(nodes, nodeName, ref newNode))
        {
            return newNode;
        }

        newNode = CreateNewNode(nodeName, imageName);

        if (Project!.IsWpf || Project!.IsMaui)
        {
            // For a code-behind name such as MainWindow.xaml.cs, this finds the sibling
            // MainWindow.xaml node already in the tree.
            var xamlDesignerNode = FindXamlNode(nodes, newNode, nodeName);

            if (xamlDesignerNode is not null)
            {
                // The XAML node's Tag holds either its file path as a string or a FormNodeData
                // already set; both become a FormNodeData here.
                string? fileName = xamlDesignerNode.Tag as string;

                if (string.IsNullOrEmpty(fileName))
                    fileName = (xamlDesignerNode.Tag as FormNodeData)?.FileName;

                // App.xaml, and every XAML file in a MAUI project, opens in Design mode; other WPF
                // XAML files open in Code mode.
                xamlDesignerNode.Tag = new FormNodeData(fileName!, fileName!,
                    string.Compare("App.xaml", Path.GetFileName(fileName), true) == 0 || Project!.IsMaui ? FormOpenMode.Design : FormOpenMode.Code);

                // From here the code-behind node is added under the XAML node rather than beside
                // it, with a Tag naming the code file in the XAML file's folder.
                nodes = xamlDesignerNode.Items;

                newNode.DataContext = new BitmapImage(new Uri(string.Format("Images/{0}", "GenerateFile_16x.png"), UriKind.Relative));
                newNode.Tag = new FormNodeData(fileName!, Path.Combine(Path.GetDirectoryName(fileName)!, nodeName), FormOpenMode.Code);

                if (Project!.IsWpf)
                {
                    // WPF only: an extra child with the XAML node's header carries a Tag that
                    // opens the XAML file itself in Code mode.
                    var designerNode = CreateNewNode(nodeName, imageName);
                    designerNode.Header = xamlDesignerNode.Header;
                    designerNode.Tag = new FormNodeData(fileName!, fileName!, FormOpenMode.Code);
                    designerNode.DataContext = new BitmapImage(new Uri(string.Format("Images/{0}", "GenerateFile_16x.png"), UriKind.Relative));

                    xamlDesignerNode.Items.Add(designerNode);
                }
            }
            // Handles the opposite order: when the node being added is the XAML file and its
            // code-behind was added earlier, that node is moved under it.
            ProcessWpfDesignNode(nodes, newNode);
            nodes.Add(newNode);
        }
        else
        {
            // Add Resource and Designer nodes as a child of a proper Form node.
            TreeViewItem? parentNode = null;
            string parentName = nodeName;
            // IsResourceNode and IsDesignerNode set parentName through ref. When no matching form
            // node is found, the file stays at the current level.
            if (IsResourceNode(nodeName, ref parentName) ||
                IsDesignerNode(nodeName, ref parentName))
            {
                parentNode = FindParentFormNode(nodes, parentName);
                if (parentNode != null)
                {
                    nodes = parentNode.Items;

                    // The cast expects the form node's Tag to be a FormNodeData. The new node
                    // shares its FormId and points to its own file in the form's folder.
                    FormNodeData parentNodeData = (FormNodeData)parentNode.Tag;
                    newNode.Tag = new FormNodeData(
                        parentNodeData.FormId, Path.Combine(Path.GetDirectoryName(parentNodeData.FileName)!, nodeName), FormOpenMode.Code);
                }
            }
            nodes.Add(newNode);
        }

        ProcessDesignNode(nodes, newNode, nodeName);

        // Nodes created without an image get one from TryGetIcon, except .xaml files.
        if (string.IsNullOrEmpty(imageName) && !file.EndsWith(".xaml"))
        {
            TryGetIcon(newNode, file);
        }

        return newNode;
    }

    /// <summary>
    /// Returns <b>true</b> if the reference dependency is nuget package.
    /// </summary>
    /// <param name="reference">Full name of dependency.</param>
    /// <returns></returns>
    private bool IsNugetReference(string reference)
    {
        return reference.StartsWith(StringConsts.NugetPrefix);
    }

    private string GetReferenceName(DotNetProject.AssemblyReference reference)
    {
        // NuGet references are labelled by Name and all others by FullName, which the string
        // overload then shortens.
        return GetReferenceName(IsNugetReference(reference.FullName) ? reference.Name : reference.FullName);
    }

    private string GetReferenceName(string reference)
    {
        if (!Path.IsPathRooted(reference))
        {
            var assemblyName = new AssemblyName(Path.GetFileName(reference));
            if (assemblyName.Version != null)
            {
                return assemblyName.Name!;
            }
        }

        // Rooted paths and names without a version fall back to the file name, dropping a ".dll"
        // extension: C:\libs\Foo.dll gives Foo.
        return reference.EndsWith(".dll") ? Path.GetFileNameWithoutExtension(reference) : Path.GetFileName(reference);
    }

    /// <summary>
    /// reorganizes the design node as a child of a corresponding Xaml node.
    /// or replace design node with a Xaml/CodeBehind based node.
    /// </summary>
    private void ProcessWpfDesignNode(ItemCollection nodes, TreeViewItem xamlNode)
    {
        // With langExt "cs", a node headed MainWindow.xaml looks for a sibling MainWindow.xaml.cs.
        string fileName = $"{xamlNode.Header}.{langExt}";

        var codeNode = FindNode(nodes, fileName);

        if (codeNode is not null)
        {
            codeNode.DataContext = new BitmapImage(new Uri(string.Format("Images/{0}", "GenerateFile_16x.png"), UriKind.Relative));

            // The code-behind node is detached from its current items control before it is
            // re-parented, because a TreeViewItem can have only one parent.
            var parent = ItemsControl.ItemsControlFromItemContainer(codeNode);
            if (parent is not null)
            {
                parent.Items.Remove(codeNode);
            }
            xamlNode.Items.Add(codeNode);

            // This expects the code-behind node's Tag to be its file path string. The XAML node's
            // path is rebuilt as that folder plus the XAML node's header.
            string codeFileName = (codeNode.Tag as string)!;
            codeFileName = Path.Combine(Path.GetDirectoryName(codeFileName)!, xamlNode.Header.ToString()!);

            xamlNode.Tag = new FormNodeData(
                codeFileName, codeFileName, Project!.IsMaui ? FormOpenMode.Design : FormOpenMode.Code);
        }
    }

    /// <summary>
    /// Finds a Xaml node in the designer. If it's found, update its image.
    /// </summary>
    private TreeViewItem? FindXamlNode(ItemCollection nodes, TreeViewItem node, string nodeName)
    {
        // Only names that end with the language extension and contain ".xaml" qualify. Dropping
        // the last extension gives the XAML node's name.
        if (nodeName.EndsWith(langExt) && nodeName.Contains(".xaml"))
        {
            var parent = Path.GetFileNameWithoutExtension(nodeName);
            var xamlNode = FindNode(nodes, parent);
            if (xamlNode is not null)
            {
                xamlNode.DataContext = new BitmapImage(new Uri(string.Format("Images/{0}", "WPFApplication_16x.png"), UriKind.Relative));
                return xamlNode;
            }
        }

        return null;
    }

    /// <summary>
    /// If a current node is "Resource.resx", it process a node "Resources".
    /// </summary>
    /// <param name="nodes"></param>
    /// <param name="nodeName"></param>
    /// <param name="node"></param>
    /// <returns></returns>
    private bool ProcessResourcesNode(ItemCollection nodes, string nodeName, [NotNullWhen(true)] ref TreeViewItem? node)
    {
        bool result = false;
        // Only an exact, case-sensitive "Resources.resx" qualifies, and only when a
        // Resources.Designer file with the current extension is already among the nodes. Otherwise
        // false is returned and BuildNode creates the node normally.
        if (nodeName.Equals("Resources.resx"))
        {
            var designer = FindNode(nodes, $"Resources.Designer.{langExt}");
            if (designer is not null)
            {
                var parent = ItemsControl.ItemsControlFromItemContainer(designer);
                if (parent is not null)
                {
                    parent.Items.Remove(designer);
                }
                // The designer node moves into a new group node for the .resx file, which is
                // returned through node.
                node = CreateNewNode(nodeName, "FileGroup_16x.png");
                nodes.Add(node);
                node.Items.Add(designer);
                designer.DataContext = new BitmapImage(new Uri(string.Format("Images/image{0}.png", "GenerateFile_16x.png"), UriKind.Relative));
                return true;
            }
        }

        return result;
    }
}
