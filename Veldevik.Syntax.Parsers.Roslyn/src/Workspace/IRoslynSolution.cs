/*
 * Lets parsers and repositories share one Roslyn workspace: its current Solution and projects,
 * documents added or registered by name or path, metadata references and default assemblies, and
 * namespaces. It also keeps open or closed marks on documents. It extends IUpdate. Most members
 * take an optional ProjectId; in RoslynSolution a null one means its default project.
 */
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// A Roslyn workspace shared by parsers and repositories: projects, documents, references and
    /// namespaces for scripts or regular code.
    /// </summary>
    public interface IRoslynSolution : IUpdate
    {
        Workspace Workspace { get; }

        Solution Solution { get; }

        ImmutableArray<string> ScriptSearchPaths { get; }

        Project GetProject(string projectName);

        /// <summary>
        /// In RoslynSolution this matches either a document's file path or its name, ignoring case.
        /// </summary>
        Document FindDocument(string fileName, ProjectId projectId = null);

        bool DocumentBelongsToDefaultProject(DocumentId documentId);

        DocumentId AddDocument(string fileName, SourceText text, ProjectId projectId = null);

        DocumentId AddDocument(string fileName, string text, ProjectId projectId = null);

        /// <summary>
        /// In RoslynSolution, ReplaceDocument and RemoveDocument give false for a null or unknown
        /// id instead of touching the workspace.
        /// </summary>
        bool ReplaceDocument(DocumentId documentId, SourceText text);

        bool ReplaceDocument(DocumentId documentId, string text);

        bool RemoveDocument(DocumentId documentId);

        bool RemoveDocument(string fileName);

        bool IsDocumentOpen(DocumentId documentId);

        void OpenDocument(DocumentId documentId);

        bool CloseDocument(DocumentId documentId);

        bool RegisterAssembly(string name, ProjectId projectId = null);

        bool UnregisterAssembly(string name, ProjectId projectId = null);

        void AddReference(MetadataReference reference, ProjectId projectId = null);

        void WithDefaultAssemblies(TechnologyEnvironment technology, bool keepExisting, ProjectId projectId = null, bool minimal = false);

        bool RegisterNamespaces(string[] nameSpaces, ProjectId projectId = null, string rootNamespace = null);

        /// <summary>
        /// In RoslynSolution, RegisterCode replaces the text of a document it finds and otherwise
        /// adds a new one, left without an open mark.
        /// </summary>
        void RegisterCode(string fileName, string text, ProjectId projectId = null);

        void RegisterCodeFiles(string[] files, ProjectId projectId = null);

        void UnregisterCode(string fileName, ProjectId projectId = null);

        void UnregisterCodeFiles(string[] files, ProjectId projectId = null);
    }
}
