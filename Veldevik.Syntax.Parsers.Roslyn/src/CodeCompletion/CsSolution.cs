/*
 * Adapts a Roslyn workspace wrapper to C#, producing project info whose compilation and parse
 * options depend on whether the solution holds regular code or scripts. Namespace registration
 * follows the same split: regular projects get a generated document of global usings, while script
 * projects get the namespaces as usings in their compilation options. Static fields share one MEF
 * composition host and two lazily created default solutions across all instances. A nested syntax
 * walker collects the resolved paths of #load directives so the base class can ask whether a
 * script references a file.
 */
using System;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Formatting;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents C# solution.
    /// </summary>
    public class CsSolution : RoslynSolution
    {
        /// <summary>
        /// Shared by every instance; filled on the first GetRoslynCompositionHost call and returned
        /// as is afterwards.
        /// </summary>
        static MefHostServices compositionHost;
        /// <summary>
        /// Created on first read of DefaultSolution and reused after that.
        /// </summary>
        static CsSolution defaultSolution;
        /// <summary>
        /// Created on first read of DefaultScriptSolution and reused after that.
        /// </summary>
        static CsSolution defaultScriptSolution;

        /// <summary>
        /// Initializes a new instance of the <see cref="CsSolution"/> class.
        /// </summary>
        /// <param name="sourceKind">Kind of the source code.</param>
        /// <param name="globalType">Type of the globals.</param>
        public CsSolution(
            SourceCodeKind sourceKind = SourceCodeKind.Regular,
            Type globalType = null)
            : base(sourceKind, globalType)
        {
            var indentBlock = CSharpFormattingOptions.IndentBlock;
        }

        /// <summary>
        /// Gets default <see cref="CsSolution"/>.
        /// </summary>
        public static CsSolution DefaultSolution
        {
            get
            {
                if (defaultSolution == null)
                {
                    defaultSolution = new CsSolution(SourceCodeKind.Regular);
                }

                return defaultSolution;
            }
        }

        /// <summary>
        /// Gets default <see cref="CsSolution"/> for scripting.
        /// </summary>
        public static CsSolution DefaultScriptSolution
        {
            get
            {
                if (defaultScriptSolution == null)
                {
                    defaultScriptSolution = new CsSolution(SourceCodeKind.Script);
                }

                return defaultScriptSolution;
            }
        }

        /// <inheritdoc/>
        public override ProjectId CreateDefaultProject()
        {
            // The default project has no file path; AddProject yields null when no workspace
            // solution exists yet.
            return AddProject("CsProject", null);
        }

        /// <inheritdoc/>
        public override ProjectInfo CreateProjectInfo(string projectName, string projectPath)
        {
            var id = ProjectId.CreateNewId();

            // A non-null ScriptGlobalsType marks the project as a submission whose host object is
            // that type, so script code can reach the globals' members directly; both option sets
            // are built fresh for the new id.
            var result = ProjectInfo.Create(
                id,
                VersionStamp.Default,
                projectName,
                projectName,
                LanguageNames.CSharp,
                projectPath,
                outputFilePath: null,
                GetCompilationOptions(id),
                GetParserOptions(id),
                documents: null,
                projectReferences: null,
                metadataReferences: null,
                analyzerReferences: null,
                additionalDocuments: null,
                isSubmission: ScriptGlobalsType != null,
                hostObjectType: ScriptGlobalsType);

            return result;
        }

        /// <inheritdoc/>
        public override ProjectId AddProject(string projectName, string projectPath)
        {
            // Without an underlying solution there is nowhere to add the project, so callers get
            // null rather than an exception.
            if (Solution == null)
            {
                return null;
            }

            var projectInfo = CreateProjectInfo(projectName, projectPath);

            return AddProject(projectInfo);
        }

        /// <inheritdoc/>
        public override bool RegisterNamespaces(string[] nameSpaces, ProjectId projectId = null, string rootNamespace = null)
        {
            // The base result is ignored; this method's own return value depends only on whether a
            // project is found.
            base.RegisterNamespaces(nameSpaces, projectId, rootNamespace);

            var project = GetProjectOrDefault(projectId);

            if (project == null)
            {
                return false;
            }

            // Compilation-option usings only take effect for script compilations, so regular code
            // needs real global using directives in a source document instead.
            if (SourceKind == SourceCodeKind.Regular)
            {
                // The generated document is found by its fixed name, so repeated calls reuse one
                // document rather than adding duplicates.
                var csglobalusings = FindDocument("__globalusing.g.cs", projectId);
                if (csglobalusings == null)
                {
                    var filename = "__globalusing.g.cs";

                    var documentId = DocumentId.CreateNewId(project.Id);

                    // For example, ["System", "System.Linq"] yields "global using
                    // global::System;\nglobal using global::System.Linq;\n".
                    var source = GenerateStaticUsing(nameSpaces);

                    ApplySolutionChanges((s => s.AddDocument(
                        documentId,
                        filename,
                        SourceText.From(
                            source,
                            Encoding.UTF8,
                            SourceHashAlgorithm.Sha256))));
                }
                else
                {
                    // The whole text is replaced, so namespaces absent from the new array
                    // disappear from the project.
                    var source = GenerateStaticUsing(nameSpaces);
                    ApplySolutionChanges((s => s.WithDocumentText(
                        csglobalusings.Id,
                        SourceText.From(
                            source, Encoding.UTF8, SourceHashAlgorithm.Sha256))));
                }
            }
            else
            {
                // Options are rebuilt through GetCompilationOptions, which in this class always
                // returns CSharpCompilationOptions, so the script resolvers are recreated along
                // with the new usings.
                var options = GetCompilationOptions(project.Id) as CSharpCompilationOptions;
                ApplySolutionChanges((s => s.WithProjectCompilationOptions(
                    project.Id,
                    options.WithUsings(nameSpaces))));
            }

            // Refreshes derived state after the solution change has been applied.
            Update();
            return true;
        }

        /// <inheritdoc/>
        protected override string GetLanguage()
        {
            return LanguageNames.CSharp;
        }

        /// <summary>
        /// Generates the static using.
        /// </summary>
        /// <param name="namespaces">The namespaces.</param>
        /// <returns>System.String.</returns>
        protected virtual string GenerateStaticUsing(string[] namespaces)
        {
            var sb = new StringBuilder();

            foreach (var ns in namespaces)
            {
                // The global:: prefix keeps each name from binding to a nested namespace with the
                // same name.
                sb.Append(string.Format(
                    "global using global::{0};{1}",
                    ns, "\n"));
            }

            return sb.ToString();
        }

        /// <inheritdoc/>
        protected override bool IsScriptFileReferenced(SyntaxNode root, string fileName)
        {
            // A new walker per call, because the walker keeps a list of found files between its
            // visits.
            var visitor = new LoadDirectiveVisitor(this);
            return visitor.IsFileReferenced(root, fileName);
        }

        /// <inheritdoc/>
        protected override CompilationOptions GetCompilationOptions(ProjectId projectId)
        {
            CompilationOptions result;

            if (SourceKind == SourceCodeKind.Regular)
            {
                // Regular code compiles as a library with no source or metadata resolvers.
                result = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary);
            }
            else
            {
                 // For scripts, #load paths are resolved against ScriptSearchPaths with no base
                 // directory.
                 ScriptSourceFileResolver resolver = new ScriptSourceFileResolver(
                     this,
                     ScriptSearchPaths,
                     null);
               
                // #r references are resolved against the assembly search paths, the framework path
                // and the base directory.
                ScriptReferenceResolver metadataResolver = new ScriptReferenceResolver(
                     AssemblySearchPaths,
                     FrameworkPath,
                     BaseDirectory);

                result = new CSharpCompilationOptions(
                    OutputKind.DynamicallyLinkedLibrary,
                    sourceReferenceResolver: resolver,
                    metadataReferenceResolver: metadataResolver);
            }

            return result;
        }

        /// <inheritdoc/>
        protected override ParseOptions GetParserOptions(ProjectId projectId)
        {
            // Conditional symbols pass through GetPreprocessorSymbols, which subclasses can
            // override to rewrite them.
            var conds = GetConditionals(projectId);

            var result = CSharpParseOptions.Default
                .WithKind(SourceKind)
                .WithPreprocessorSymbols(GetPreprocessorSymbols(conds));

            var languageVersion = GetLanguageVersion(projectId);

            // A version string such as "10" or "latest" is parsed by LanguageVersionFacts; blank
            // or unparseable text leaves the parser's default version in place.
            if (!string.IsNullOrWhiteSpace(languageVersion))
            {
                LanguageVersion lv;
                if (LanguageVersionFacts.TryParse(languageVersion, out lv))
                {
                    result = result.WithLanguageVersion(lv);
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces the defined conditional symbols.
        /// </summary>
        /// <param name="conditionals">The conditionals.</param>
        /// <returns>IList&lt;System.String&gt;.</returns>
        protected virtual IList<string> GetPreprocessorSymbols(string[] conditionals) => conditionals;

        /// <inheritdoc/>
        protected override void HandleException(Exception exception)
        {
            // With no debugger attached, every exception is dropped here; only with a debugger are
            // the two known assembly problems reported and all other exceptions thrown again.
            if (!Debugger.IsAttached)
                return;

            // If no Features assemblies.
            if ((exception is FileNotFoundException fnfe)
                && fnfe.FileName.ToLower().Contains(".features"))
            {
                var m = exception.Message + "\r\nPlease consider adding reference to "
                    + "Microsoft.CodeAnalysis.Features.dll and Microsoft.CodeAnalysis.CSharp.Features.dll " +
                    "to your project" + "\r\nor installing Veldevik.Studio.RoslynDependencies NuGet package.";
                ErrorHandler.Error(m);
                return;
            }

            // Source names the assembly that raised the exception.
            if (exception.Source == "Microsoft.CodeAnalysis.Workspaces")
            {
                var m = exception.Message + "\r\n" +
                    @"Please consider adding reference to Microsoft.CodeAnalysis.CSharp.Workspaces.dll to your project.";
                ErrorHandler.Error(m);
                return;
            }

            throw exception;
        }

        /// <inheritdoc/>
        protected override MefHostServices GetRoslynCompositionHost()
        {
            if (compositionHost != null)
                return compositionHost;
            // Starts from Roslyn's default MEF assemblies; the Features assemblies are added only
            // if they load.
            IEnumerable<Assembly> refAssemblies = MefHostServices.DefaultAssemblies;

            try
            {
                // The array is built eagerly, so Assembly.Load runs inside the try; on failure
                // refAssemblies keeps the defaults and the host is built without Features.
                refAssemblies = refAssemblies.Concat(new[]
                {
                    Assembly.Load("Microsoft.CodeAnalysis.Features"),
                    Assembly.Load("Microsoft.CodeAnalysis.CSharp.Features")
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            // The host is cached even when the Features assemblies failed to load, so later calls
            // do not try loading them again.
            compositionHost = MefHostServices.Create(refAssemblies);
            return compositionHost;
        }

        /// <summary>
        /// #load directives are trivia, so the walker descends to structured trivia depth, where
        /// their directive nodes get visited.
        /// </summary>
        class LoadDirectiveVisitor : CSharpSyntaxWalker
        {
            IRoslynSolution solution;

            ScriptSourceFileResolver sourceResolver;

            /// <summary>
            /// Cleared at the start of each IsFileReferenced call, so results never carry over
            /// between calls on the same walker.
            /// </summary>
            IList<string> files = new List<string>();

            public LoadDirectiveVisitor(IRoslynSolution solution)
                : base(Microsoft.CodeAnalysis.SyntaxWalkerDepth.StructuredTrivia)
            {
                this.solution = solution;

                this.sourceResolver = new ScriptSourceFileResolver(solution, solution.ScriptSearchPaths, null);
            }

            /// <summary>
            /// Check whether the file by
            /// <paramref name="fileName"/> is referenced in
            /// <see cref="SyntaxNode"/> <paramref name="node"/>.
            /// </summary>
            /// <param name="node"><see cref="SyntaxNode"/> to check.</param>
            /// <param name="fileName">The file name to search.</param>
            /// <returns><c>true</c> if file is referenced, otherwise <c>false</c>.</returns>
            public bool IsFileReferenced(SyntaxNode node, string fileName)
            {
                files.Clear();

                Visit(node);

                // The list holds resolved paths, so fileName matches only if it is in the same
                // resolved form, ignoring case.
                return files.Contains(fileName, CaseInsensitiveComparison.Comparer);
            }

            /// <inheritdoc/>
            public override void VisitLoadDirectiveTrivia(LoadDirectiveTriviaSyntax node)
            {
                // ValueText is the literal's unquoted content.
                var filename = node.File.ValueText;

                // Directives whose file cannot be resolved are skipped and never count as
                // references.
                if (ResolveFile(ref filename))
                {
                    files.Add(filename);
                }

                // Calling the base keeps the walk going into any nested structure.
                base.VisitLoadDirectiveTrivia(node);
            }

            bool ResolveFile(ref string fileName)
            {
                // A null base file path means relative names resolve only through the search
                // paths.
                var resolvedPath = sourceResolver.ResolveReference(fileName, null);
                if (!string.IsNullOrEmpty(resolvedPath))
                {
                    fileName = resolvedPath;
                    return true;
                }

                return false;
            }
        }
    }
}
