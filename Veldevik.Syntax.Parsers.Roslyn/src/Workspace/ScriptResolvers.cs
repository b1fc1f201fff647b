/*
 * Gives Roslyn script compilation two resolvers. ScriptSourceFileResolver answers #load paths from
 * the documents of the current solution first and only then from the file system.
 * ScriptReferenceResolver answers #r references through ScriptMetadataResolver, and then through a
 * .dll file in a framework directory. Each wraps a Roslyn resolver that is built once in its
 * constructor and forwards to it, so the search paths and base directory stay fixed for the life
 * of the instance. Equals and GetHashCode look at these wrapped settings, so two resolvers built
 * from the same inputs count as equal.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Scripting;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Resolves <c>#load</c> directives of scripts: documents of the solution first, then files on
    /// the script search paths.
    /// </summary>
    public class ScriptSourceFileResolver : SourceReferenceResolver
    {
        /// <summary>
        /// May be null or hold no Solution; FindDocument then finds nothing, and every call falls
        /// through to fileResolver.
        /// </summary>
        private readonly IRoslynSolution solution;
        private readonly SourceFileResolver fileResolver;

        public ScriptSourceFileResolver(IRoslynSolution solution, ImmutableArray<string> searchPaths, string baseDirectory)
        {
            this.solution = solution;
            // A default ImmutableArray throws when it is enumerated, so it is swapped for an empty
            // one before it reaches SourceFileResolver.
            fileResolver = new SourceFileResolver(searchPaths.IsDefault ? ImmutableArray<string>.Empty : searchPaths, baseDirectory);
        }

        public override string NormalizePath(string path, string baseFilePath)
        {
            return fileResolver.NormalizePath(path, baseFilePath);
        }

        /// <summary>
        /// The returned string is the matched document's FilePath, or its Name when it has no path.
        /// OpenRead later hands that string back to FindDocument, which finds the same document
        /// again.
        /// </summary>
        public override string ResolveReference(string path, string baseFilePath)
        {
            var document = FindDocument(path);
            if (document != null)
                return document.FilePath ?? document.Name;
            return fileResolver.ResolveReference(path, baseFilePath);
        }

        /// <summary>
        /// TryGetText only succeeds when the document's text is already loaded. In that case the
        /// workspace text is served as UTF-8 bytes instead of the file on disk. Otherwise the path
        /// is read through the wrapped file resolver.
        /// </summary>
        public override Stream OpenRead(string resolvedPath)
        {
            var document = FindDocument(resolvedPath);
            if (document != null && document.TryGetText(out var text))
                return new MemoryStream(Encoding.UTF8.GetBytes(text.ToString()));
            return fileResolver.OpenRead(resolvedPath);
        }

        public override bool Equals(object other)
        {
            // The solution is compared by reference, so two resolvers over different solution
            // objects are never equal.
            return other is ScriptSourceFileResolver r && r.solution == solution && r.fileResolver.Equals(fileResolver);
        }

        public override int GetHashCode()
        {
            // Only fileResolver feeds the hash. This stays consistent with Equals, because equal
            // instances also have equal fileResolvers.
            return fileResolver.GetHashCode();
        }

        /// <summary>
        /// Searches the documents of every project, in order. The path is matched against FilePath
        /// ignoring case, or against Name only for documents that have no file path. The first
        /// match wins, and a null or empty path gives null.
        /// </summary>
        private Document FindDocument(string path)
        {
            if (solution?.Solution == null || string.IsNullOrEmpty(path))
                return null;
            return solution.Solution.Projects.SelectMany(p => p.Documents).FirstOrDefault(d =>
                string.Equals(d.FilePath, path, StringComparison.OrdinalIgnoreCase) ||
                (d.FilePath == null && string.Equals(d.Name, path, StringComparison.OrdinalIgnoreCase)));
        }
    }

    /// <summary>
    /// Resolves <c>#r</c> directives of scripts on the assembly search paths, the base directory
    /// and the framework directory.
    /// </summary>
    public class ScriptReferenceResolver : MetadataReferenceResolver
    {
        private readonly ScriptMetadataResolver resolver;
        private readonly string frameworkPath;

        public ScriptReferenceResolver(ImmutableArray<string> searchPaths, string frameworkPath, string baseDirectory)
        {
            this.frameworkPath = frameworkPath;
            // A default search-path array is replaced by an empty one, for the same reason as in
            // the source resolver.
            resolver = ScriptMetadataResolver.Default
                .WithSearchPaths(searchPaths.IsDefault ? ImmutableArray<string>.Empty : searchPaths)
                .WithBaseDirectory(baseDirectory);
        }

        public override bool ResolveMissingAssemblies => resolver.ResolveMissingAssemblies;

        /// <summary>
        /// If ScriptMetadataResolver finds nothing, the reference is tried as a file in
        /// frameworkPath, and ".dll" is added when it is missing. For example, "System.Xml" is
        /// looked up as frameworkPath/System.Xml.dll, while "System.Xml.dll" is used as given. A
        /// file that exists gives a one-element array; otherwise the original result is returned,
        /// and it may be empty or default.
        /// </summary>
        public override ImmutableArray<PortableExecutableReference> ResolveReference(
            string reference, string baseFilePath, MetadataReferenceProperties properties)
        {
            var result = resolver.ResolveReference(reference, baseFilePath, properties);
            if (result.IsDefaultOrEmpty && !string.IsNullOrEmpty(frameworkPath))
            {
                var name = reference.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? reference : reference + ".dll";
                var path = Path.Combine(frameworkPath, name);
                if (File.Exists(path))
                    return ImmutableArray.Create(MetadataReference.CreateFromFile(path, properties));
            }

            return result;
        }

        public override PortableExecutableReference ResolveMissingAssembly(MetadataReference definition, AssemblyIdentity referenceIdentity)
        {
            return resolver.ResolveMissingAssembly(definition, referenceIdentity);
        }

        public override bool Equals(object other)
        {
            // frameworkPath takes part in equality but not in the hash, which is still consistent.
            return other is ScriptReferenceResolver r && r.resolver.Equals(resolver) && r.frameworkPath == frameworkPath;
        }

        public override int GetHashCode()
        {
            return resolver.GetHashCode();
        }
    }
}
