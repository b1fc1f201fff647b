/*
 * Keeps a Roslyn AdhocWorkspace for C# or Visual Basic code of one source kind, regular or script.
 * Its default project is filled by the constructor with the runtime's assemblies and, when a
 * globals type is given, that type's assembly. Every change to projects, documents and references
 * is written as a function from the current Solution to a new one and handed to
 * ApplySolutionChanges, which applies it to the workspace under a lock. A null ProjectId means the
 * default project, through GetProjectOrDefault. Assembly names become file paths through
 * ResolveAssemblyPath; open marks and the update counters are plain local state that nothing here
 * links to the workspace.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Common;
using Veldevik.Common.DotNet.DefaultAssemblies;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Base of <see cref="CsSolution"/> and <see cref="VbSolution"/>: an <see cref="AdhocWorkspace"/>
    /// with one default project that holds the default assemblies of the running runtime.
    /// </summary>
    public abstract class RoslynSolution : IRoslynSolution
    {
        // Assemblies of the runtime that a script or a regular project gets when nothing else is asked for.
        private static readonly string[] MinimalAssemblies =
        {
            "System.Private.CoreLib", "System.Runtime", "netstandard", "System.Collections", "System.Linq", "System.Console",
        };

        /// <summary>
        /// Serializes the read, change and apply steps of ApplySolutionChanges, so two callers
        /// can't both build on the same CurrentSolution.
        /// </summary>
        private readonly object changeSync = new object();
        /// <summary>
        /// Ids marked by OpenDocument and AddDocument. The workspace's own open-document state is
        /// never touched.
        /// </summary>
        private readonly HashSet<DocumentId> openDocuments = new HashSet<DocumentId>();
        /// <summary>
        /// updateCount and disableCount are nesting counters kept at zero or above; only
        /// UpdateCount exposes one of them.
        /// </summary>
        private int updateCount;
        private int disableCount;

        protected RoslynSolution(SourceCodeKind sourceKind, Type globalType)
        {
            SourceKind = sourceKind;
            ScriptGlobalsType = globalType;
            // Script paths start at the process's current directory and assembly paths at the
            // application base directory; both can be replaced later through their setters.
            ScriptSearchPaths = ImmutableArray.Create(Directory.GetCurrentDirectory());
            AssemblySearchPaths = ImmutableArray.Create(AppContext.BaseDirectory);
            // FrameworkPath is the running runtime's directory; GetDefaultAssemblies takes only
            // assemblies that sit directly in it.
            FrameworkPath = RuntimeEnvironment.GetRuntimeDirectory();
            BaseDirectory = AppContext.BaseDirectory;
            // Any setup failure goes to HandleException, which rethrows by default. An override
            // that returns instead leaves Workspace, and so Solution, null when the workspace
            // itself couldn't be built.
            try
            {
                // Overrides run here, from the base constructor, before a subclass's own
                // constructor body: GetRoslynCompositionHost, CreateDefaultProject and the virtual
                // calls under WithDefaultAssemblies.
                Workspace = new AdhocWorkspace(GetRoslynCompositionHost());
                DefaultProjectId = CreateDefaultProject();
                // keepExisting is true, so any references CreateDefaultProject already added stay,
                // and defaults with the same path are skipped.
                WithDefaultAssemblies(TechnologyEnvironment.DotNet, true, DefaultProjectId);
                // The globals object of a script is only known to the compiler through its assembly.
                if (globalType != null && !string.IsNullOrEmpty(globalType.Assembly.Location))
                    AddReference(MetadataReference.CreateFromFile(globalType.Assembly.Location), DefaultProjectId);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        public SourceCodeKind SourceKind { get; }

        public Type ScriptGlobalsType { get; }

        public ImmutableArray<string> ScriptSearchPaths { get; set; }

        public ImmutableArray<string> AssemblySearchPaths { get; set; }

        public string FrameworkPath { get; set; }

        public string BaseDirectory { get; set; }

        public ProjectId DefaultProjectId { get; private set; }

        public Workspace Workspace { get; private set; }

        /// <summary>
        /// Each read gives the workspace's current snapshot. Solution, Project and Document objects
        /// taken earlier keep showing the state from before later changes.
        /// </summary>
        public Solution Solution => Workspace?.CurrentSolution;

        public int UpdateCount => updateCount;

        /// <summary>
        /// Called once from the constructor; the id it returns becomes DefaultProjectId.
        /// </summary>
        public abstract ProjectId CreateDefaultProject();

        public abstract ProjectInfo CreateProjectInfo(string projectName, string projectPath);

        public abstract ProjectId AddProject(string projectName, string projectPath);

        public virtual ProjectId AddProject(ProjectInfo projectInfo)
        {
            if (projectInfo == null || Workspace == null)
                return null;
            ApplySolutionChanges(s => s.AddProject(projectInfo));
            return projectInfo.Id;
        }

        public Project GetProject(string projectName)
        {
            // Gives the first project whose name matches by an exact, case-sensitive comparison.
            // It gives null when none matches or there is no workspace.
            return Solution?.Projects.FirstOrDefault(p => p.Name == projectName);
        }

        public Project GetProjectOrDefault(ProjectId projectId)
        {
            // Every member that takes an optional ProjectId reaches its project through here, with
            // null meaning DefaultProjectId.
            return Solution?.GetProject(projectId ?? DefaultProjectId);
        }

        public Document FindDocument(string fileName, ProjectId projectId = null)
        {
            var project = GetProjectOrDefault(projectId);
            if (project == null || string.IsNullOrEmpty(fileName))
                return null;
            // Matches the full path or the bare name, ignoring case. "C:\src\a.cs" finds a
            // document with that FilePath and "a.cs" finds one named a.cs. "C:\src\a.cs" never
            // matches by name alone.
            return project.Documents.FirstOrDefault(d =>
                string.Equals(d.FilePath, fileName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(d.Name, fileName, StringComparison.OrdinalIgnoreCase));
        }

        public bool DocumentBelongsToDefaultProject(DocumentId documentId)
        {
            return documentId != null && documentId.ProjectId == DefaultProjectId;
        }

        public DocumentId AddDocument(string fileName, string text, ProjectId projectId = null)
        {
            return AddDocument(fileName, SourceText.From(text ?? string.Empty), projectId);
        }

        public DocumentId AddDocument(string fileName, SourceText text, ProjectId projectId = null)
        {
            var project = GetProjectOrDefault(projectId);
            if (project == null)
                return null;
            // Without a file name, the name comes from the count: a C# script project holding two
            // documents gives "Document3.csx". With one, only its file-name part becomes the name,
            // and the whole string is kept as FilePath.
            var name = string.IsNullOrEmpty(fileName)
                ? "Document" + (project.DocumentIds.Count + 1) + GetDefaultExtension()
                : Path.GetFileName(fileName);
            // Each call makes a new id. No existing document with the same path is looked for
            // here; RegisterCode does that before calling.
            var id = DocumentId.CreateNewId(project.Id, name);
            var info = DocumentInfo.Create(
                id,
                name,
                loader: TextLoader.From(TextAndVersion.Create(text, VersionStamp.Create())),
                filePath: string.IsNullOrEmpty(fileName) ? null : fileName,
                sourceCodeKind: SourceKind);
            ApplySolutionChanges(s => s.AddDocument(info));
            // The new document is marked open; RegisterCode removes that mark again.
            OpenDocument(id);
            return id;
        }

        public bool ReplaceDocument(DocumentId documentId, string text)
        {
            return ReplaceDocument(documentId, SourceText.From(text ?? string.Empty));
        }

        public bool ReplaceDocument(DocumentId documentId, SourceText text)
        {
            // Gives false for a null id, null text or an id missing from the current solution,
            // without calling the workspace.
            if (documentId == null || text == null || Solution?.GetDocument(documentId) == null)
                return false;
            return ApplySolutionChanges(s => s.WithDocumentText(documentId, text));
        }

        public bool RemoveDocument(DocumentId documentId)
        {
            if (documentId == null || Solution?.GetDocument(documentId) == null)
                return false;
            // The open mark is dropped first, so a removed id is never left marked open.
            openDocuments.Remove(documentId);
            return ApplySolutionChanges(s => s.RemoveDocument(documentId));
        }

        public bool RemoveDocument(string fileName)
        {
            // Searches the default project only, since FindDocument gets no ProjectId here.
            var document = FindDocument(fileName);
            return document != null && RemoveDocument(document.Id);
        }

        public bool IsDocumentOpen(DocumentId documentId)
        {
            return documentId != null && openDocuments.Contains(documentId);
        }

        public void OpenDocument(DocumentId documentId)
        {
            if (documentId != null)
                openDocuments.Add(documentId);
        }

        public bool CloseDocument(DocumentId documentId)
        {
            return documentId != null && openDocuments.Remove(documentId);
        }

        public bool RegisterAssembly(string name, ProjectId projectId = null)
        {
            var project = GetProjectOrDefault(projectId);
            var path = ResolveAssemblyPath(name);
            if (project == null || path == null)
                return false;
            // An assembly already referenced by the same resolved path counts as registered: the
            // result is true and nothing changes.
            if (project.MetadataReferences.OfType<PortableExecutableReference>()
                .Any(r => string.Equals(r.FilePath, path, StringComparison.OrdinalIgnoreCase)))
                return true;
            return ApplySolutionChanges(s => s.AddMetadataReference(project.Id, MetadataReference.CreateFromFile(path)));
        }

        public bool UnregisterAssembly(string name, ProjectId projectId = null)
        {
            var project = GetProjectOrDefault(projectId);
            if (project == null || string.IsNullOrEmpty(name))
                return false;
            // Matching is by simple name, so "System.Linq", "System.Linq.dll" and a full path to
            // that file all find a reference to ...\System.Linq.dll. Every matching reference goes
            // in the same change.
            var simpleName = GetSimpleName(name);
            var references = project.MetadataReferences.OfType<PortableExecutableReference>()
                .Where(r => string.Equals(GetSimpleName(r.FilePath), simpleName, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (references.Count == 0)
                return false;
            // Solutions are immutable, so each removal builds on the solution the previous one
            // returned.
            return ApplySolutionChanges(s =>
            {
                foreach (var reference in references)
                    s = s.RemoveMetadataReference(project.Id, reference);
                return s;
            });
        }

        public void AddReference(MetadataReference reference, ProjectId projectId = null)
        {
            var project = GetProjectOrDefault(projectId);
            // Makes no change when the project is missing, the reference is null or the project's
            // references already contain it.
            if (project == null || reference == null || project.MetadataReferences.Contains(reference))
                return;
            ApplySolutionChanges(s => s.AddMetadataReference(project.Id, reference));
        }

        public void WithDefaultAssemblies(TechnologyEnvironment technology, bool keepExisting, ProjectId projectId = null, bool minimal = false)
        {
            var project = GetProjectOrDefault(projectId);
            if (project == null)
                return;
            // Clearing is a change of its own, applied before the defaults are added.
            if (!keepExisting)
                ApplySolutionChanges(s => s.WithProjectMetadataReferences(project.Id, Array.Empty<MetadataReference>()));
            // The base GetDefaultAssemblies reads neither the technology nor the target framework,
            // which is passed as null here.
            var assemblies = minimal ? MinimalAssemblies : GetDefaultAssemblies(technology, null);
            // Project objects are snapshots, so the project is fetched again after clearing. The
            // old one would still list the removed references, and their paths would block
            // re-adding the same assemblies.
            project = GetProjectOrDefault(project.Id);
            // Paths already referenced and paths repeated in the list are skipped, ignoring case;
            // names that don't resolve are dropped silently.
            var known = new HashSet<string>(
                project.MetadataReferences.OfType<PortableExecutableReference>().Select(r => r.FilePath),
                StringComparer.OrdinalIgnoreCase);
            var references = new List<MetadataReference>();
            foreach (var name in assemblies ?? Array.Empty<string>())
            {
                var path = ResolveAssemblyPath(name);
                if (path != null && known.Add(path))
                    references.Add(MetadataReference.CreateFromFile(path));
            }

            ApplySolutionChanges(s => s.AddMetadataReferences(project.Id, references));
        }

        public virtual bool RegisterNamespaces(string[] nameSpaces, ProjectId projectId = null, string rootNamespace = null)
        {
            // The base class registers nothing; it only reports whether the project exists.
            return GetProjectOrDefault(projectId) != null;
        }

        public void RegisterCode(string fileName, string text, ProjectId projectId = null)
        {
            // A document found by path or name gets the new text. Otherwise a document is added
            // and then un-marked, so registered code isn't counted among open documents.
            var document = FindDocument(fileName, projectId);
            if (document != null)
                ReplaceDocument(document.Id, text);
            else
                CloseDocument(AddDocument(fileName, text, projectId));
        }

        public void RegisterCodeFiles(string[] files, ProjectId projectId = null)
        {
            foreach (var file in files ?? Array.Empty<string>())
            {
                // Missing files are skipped silently. Each existing one is read whole and
                // registered under the path as given, so a later call with the same path replaces
                // its text.
                if (File.Exists(file))
                    RegisterCode(file, File.ReadAllText(file), projectId);
            }
        }

        public void UnregisterCode(string fileName, ProjectId projectId = null)
        {
            var document = FindDocument(fileName, projectId);
            if (document != null)
                RemoveDocument(document.Id);
        }

        public void UnregisterCodeFiles(string[] files, ProjectId projectId = null)
        {
            foreach (var file in files ?? Array.Empty<string>())
                UnregisterCode(file, projectId);
        }

        public int BeginUpdate()
        {
            // Counts nested calls: Begin, Begin, End leaves 1, and EndUpdate never goes below
            // zero.
            return ++updateCount;
        }

        public int EndUpdate()
        {
            if (updateCount > 0)
                updateCount--;
            return updateCount;
        }

        public int DisableUpdate()
        {
            // The same scheme for disableCount, which only DisableUpdate and EnableUpdate read.
            return ++disableCount;
        }

        public int EnableUpdate()
        {
            if (disableCount > 0)
                disableCount--;
            return disableCount;
        }

        /// <summary>
        /// Nothing to do: every change is applied to the workspace at once (<see cref="ApplySolutionChanges"/>).
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Applies a change of the current solution to the workspace.
        /// </summary>
        public bool ApplySolutionChanges(Func<Solution, Solution> change)
        {
            if (Workspace == null)
                return false;
            // The callback runs inside the lock. Monitor locks are reentrant, so a nested call
            // from the callback on the same thread doesn't block.
            lock (changeSync)
            {
                var oldSolution = Workspace.CurrentSolution;
                var newSolution = change(oldSolution);
                // A null result gives false and an unchanged solution gives true, both without
                // calling the workspace. Only a new solution goes to TryApplyChanges, whose result
                // is returned.
                if (newSolution == null || newSolution == oldSolution)
                    return newSolution != null;
                return Workspace.TryApplyChanges(newSolution);
            }
        }

        protected abstract string GetLanguage();

        protected abstract bool IsScriptFileReferenced(SyntaxNode root, string fileName);

        protected abstract CompilationOptions GetCompilationOptions(ProjectId projectId);

        protected abstract ParseOptions GetParserOptions(ProjectId projectId);

        /// <summary>
        /// Supplies the MEF host the constructor builds the AdhocWorkspace from.
        /// </summary>
        protected abstract MefHostServices GetRoslynCompositionHost();

        protected virtual void HandleException(Exception exception)
        {
            // Rethrows the given exception. The constructor passes its setup failures here, so an
            // override decides whether construction fails.
            throw exception;
        }

        /// <summary>Conditional compilation symbols of a project; none by default.</summary>
        protected virtual string[] GetConditionals(ProjectId projectId)
        {
            return Array.Empty<string>();
        }

        /// <summary>Language version of a project; null keeps the parser default.</summary>
        protected virtual string GetLanguageVersion(ProjectId projectId)
        {
            return null;
        }

        /// <summary>
        /// The assemblies a project gets by default: the framework assemblies of the running runtime
        /// (its trusted platform assemblies from the runtime directory).
        /// </summary>
        protected virtual string[] GetDefaultAssemblies(
            TechnologyEnvironment technology,
            TargetFramework targetFramework,
            IDefaultAssembliesProvider defaultAssembliesProvider = null)
        {
            // The host gives its trusted platform assemblies as one string of full paths joined by
            // Path.PathSeparator. Without it, the six MinimalAssemblies names are returned for
            // later resolving.
            var tpa = AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string;
            if (string.IsNullOrEmpty(tpa))
                return MinimalAssemblies;
            // Each entry's directory gets a separator appended before the compare, so
            // FrameworkPath must end with a directory separator for any entry to match. Files that
            // aren't managed assemblies are dropped by IsManagedAssembly.
            var runtimeDir = Path.GetFullPath(FrameworkPath);
            return tpa.Split(Path.PathSeparator)
                .Where(p => p.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                    && Path.GetFullPath(Path.GetDirectoryName(p) + Path.DirectorySeparatorChar)
                        .Equals(runtimeDir, StringComparison.OrdinalIgnoreCase)
                    && IsManagedAssembly(p))
                .ToArray();
        }

        private string GetDefaultExtension()
        {
            var vb = GetLanguage() == LanguageNames.VisualBasic;
            // Script documents get .csx or .vbx and other documents .cs or .vb, according to
            // GetLanguage.
            if (SourceKind == SourceCodeKind.Script)
                return vb ? ".vbx" : ".csx";
            return vb ? ".vb" : ".cs";
        }

        private string ResolveAssemblyPath(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            // Lookup order: an existing file path as given, then the trusted platform list by file
            // name, then AssemblySearchPaths, FrameworkPath and BaseDirectory, and last
            // Assembly.Load; the first hit wins.
            if (File.Exists(name))
                return Path.GetFullPath(name);
            var simpleName = GetSimpleName(name);
            var tpa = AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string;
            // "System.Linq.dll" and "System.Linq" both find the entry ending in System.Linq.dll.
            // When the host sets no list, tpa is null and this step finds nothing.
            var path = tpa?.Split(Path.PathSeparator)
                .FirstOrDefault(p => string.Equals(Path.GetFileNameWithoutExtension(p), simpleName, StringComparison.OrdinalIgnoreCase));
            if (path != null)
                return path;
            foreach (var dir in AssemblySearchPaths.Concat(new[] { FrameworkPath, BaseDirectory }))
            {
                if (string.IsNullOrEmpty(dir))
                    continue;
                var candidate = Path.Combine(dir, simpleName + ".dll");
                if (File.Exists(candidate))
                    return candidate;
            }

            try
            {
                // Loading puts the assembly into the running process. A load failure, or an
                // assembly without a file location, gives null.
                var location = Assembly.Load(new AssemblyName(simpleName)).Location;
                return string.IsNullOrEmpty(location) ? null : location;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string GetSimpleName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            var fileName = Path.GetFileName(name);
            // Only a .dll extension is taken off: "lib/Foo.dll" gives "Foo", but "Foo.exe" stays
            // "Foo.exe".
            return fileName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                ? Path.GetFileNameWithoutExtension(fileName)
                : fileName;
        }

        private static bool IsManagedAssembly(string path)
        {
            try
            {
                // Reading the assembly name throws for files that aren't managed assemblies, such
                // as native libraries; any exception gives false.
                AssemblyName.GetAssemblyName(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
