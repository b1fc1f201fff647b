using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using Veldevik.Common;
using Veldevik.Common.DotNet.DefaultAssemblies;
using Veldevik.Common.Projects.DotNet;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents Visual Basic solution.
    /// </summary>
    /// <seealso cref="RoslynSolution" />
    public class VbSolution : RoslynSolution
    {
        private static MefHostServices? compositionHost;

        private static VbSolution? defaultSolution;
        private static VbSolution? defaultScriptSolution;

        /// <summary>
        /// Initializes a new instance of the <see cref="VbSolution"/> class.
        /// </summary>
        /// <param name="sourceKind">Kind of the source code.</param>
        public VbSolution(SourceCodeKind sourceKind = SourceCodeKind.Regular)
            : base(sourceKind, null)
        {
        }

        /// <summary>
        /// Gets a default <see cref="VbSolution"/> object that has <see cref="SourceKind"/>
        /// set to <see cref="SourceCodeKind.Regular"/>.
        /// </summary>
        /// <value>Default solution.</value>
        public static VbSolution DefaultSolution
        {
            get
            {
                if (defaultSolution == null)
                {
                    defaultSolution = new VbSolution(SourceCodeKind.Regular);
                }

                return defaultSolution;
            }
        }

        /// <summary>
        /// Gets a default <see cref="VbSolution"/> object that has <see cref="SourceKind"/>
        /// set to <see cref="SourceCodeKind.Script"/>.
        /// </summary>
        /// <value>Default script solution.</value>
        public static VbSolution DefaultScriptSolution
        {
            get
            {
                if (defaultScriptSolution == null)
                {
                    defaultScriptSolution = new VbSolution(SourceCodeKind.Script);
                }

                return defaultScriptSolution;
            }
        }

        /// <summary>
        /// Registers the namespaces.
        /// </summary>
        /// <param name="nameSpaces">The namespaces.</param>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="rootNamespace">The root namespace.</param>
        /// <returns>
        /// True if namespaces are successfully registered, otherwise - false.
        /// </returns>
        /// <seealso cref="RoslynSolution"/>
        public override bool RegisterNamespaces(
            string[] nameSpaces,
            ProjectId? projectId = default,
            string? rootNamespace = default)
        {
            // The base registration runs first. The Visual Basic global imports and root namespace
            // are then stored in the compilation options, because that is where Visual Basic keeps
            // project-level imports.
            base.RegisterNamespaces(nameSpaces, projectId, rootNamespace);

            var project = GetProjectOrDefault(projectId);
            if (project == null)
            {
                return false;
            }

            // These are fresh default options built for this project, so any global imports set by
            // an earlier call are replaced, not merged.
            var options = GetCompilationOptions(projectId!) as VisualBasicCompilationOptions;

            // Null when nameSpaces is null or empty, in which case the existing imports are left
            // unchanged.
            var globalImports = GetGlobalImports(nameSpaces);
            if (globalImports != null)
            {
                options = options!.WithGlobalImports(globalImports);
            }

            if (rootNamespace != null)
            {
                options = options!.WithRootNamespace(rootNamespace);
            }

            // Applying the new options and then calling Update keeps the workspace and completion
            // data in step with the new imports.
            ApplySolutionChanges(s => s.WithProjectCompilationOptions(
                project.Id,
                options!));
            Update();
            return true;
        }

        /// <summary>
        /// Creates the information about a new project.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="projectPath">The project path.</param>
        /// <returns>
        /// <see cref="ProjectInfo"/> of new project.
        /// </returns>
        /// <seealso cref="RoslynSolution"/>
        public override ProjectInfo? CreateProjectInfo(string projectName, string? projectPath)
        {
            if (Solution == null)
                return null;

            var projectId = ProjectId.CreateNewId();
            // Parse and compilation options are derived from the new id, so conditionals and
            // language version are looked up for this project.
            var parseOptions = GetParserOptions(projectId);
            var compilationOptions = GetCompilationOptions(projectId);

            return ProjectInfo.Create(
                projectId,
                VersionStamp.Default,
                projectName,
                projectName,
                LanguageNames.VisualBasic,
                filePath: projectPath,
                compilationOptions: compilationOptions,
                parseOptions: parseOptions,
                isSubmission: ScriptGlobalsType != null,
                hostObjectType: ScriptGlobalsType);
        }

        /// <summary>
        /// Add a new project to the workspace.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="projectPath">The project path.</param>
        /// <returns>
        /// <see cref="ProjectId"/> of new project.
        /// </returns>
        /// <seealso cref="RoslynSolution"/>
        public override ProjectId? AddProject(string projectName, string? projectPath)
        {
            if (Solution == null)
                return null;

            var projectInfo = CreateProjectInfo(projectName, projectPath);

            var result = AddProject(projectInfo);

            // Default namespaces are registered after the project is added, because
            // RegisterNamespaces returns false for a project the solution does not yet contain.
            RegisterDefaultNamespaces(result);

            return result;
        }

        /// <summary>
        /// Adds the default project to the workspace.
        /// </summary>
        /// <returns>
        /// <see cref="ProjectId"/> of new project. </returns>
        /// <seealso cref="RoslynSolution"/>
        public override ProjectId? CreateDefaultProject()
        {
            return AddProject("VbProject", null);
        }

        /// <summary>
        /// Registers the default namespaces for the project.
        /// </summary>
        /// <param name="projectId">The project to register namespaces for.</param>
        protected virtual void RegisterDefaultNamespaces(ProjectId? projectId)
        {
            // VBMath is imported as a type, so its members such as Rnd can be called without
            // qualification.
            RegisterNamespaces(new[]
            {
                "Microsoft.VisualBasic",
                "Microsoft.VisualBasic.VBMath",
            }, projectId);
        }

        /// <summary>
        /// Gets the language name.
        /// </summary>
        /// <returns>Name of the language.</returns>
        /// <seealso cref="RoslynSolution"/>
        protected override string GetLanguage() => LanguageNames.VisualBasic;

        /// <summary>
        /// Gets default assemblies.
        /// </summary>
        /// <param name="technology">The technology.</param>
        /// <param name="targetFramework">The target framework.</param>
        /// <param name="defaultAssembliesProvider">The default assemblies provider.</param>
        /// <returns>Default assemblies.</returns>
        /// <seealso cref="RoslynSolution"/>
        protected override string[]? GetDefaultAssemblies(
            TechnologyEnvironment technology,
            TargetFramework? targetFramework,
            IDefaultAssembliesProvider? defaultAssembliesProvider = null)
        {
            var baseResult = base.GetDefaultAssemblies(technology, targetFramework,
                defaultAssembliesProvider);

            // The base list may already name Microsoft.VisualBasic.dll, matched case-insensitively
            // as a substring. In that case it is returned as is, so the reference is not added
            // twice.
            foreach (var item in baseResult)
            {
                if (item.Contains("Microsoft.VisualBasic.dll", StringComparison.OrdinalIgnoreCase))
                    return baseResult;
            }

            return baseResult.Concat(new[]
            {
                "Microsoft.VisualBasic",
            }).ToArray();
        }

        /// <summary>
        /// Gets the compilation options.
        /// </summary>
        /// <param name="projectId">The project to get options.</param>
        /// <returns><see cref="CompilationOptions"/> for specified project.</returns>
        /// <seealso cref="RoslynSolution"/>
        protected override CompilationOptions GetCompilationOptions(ProjectId projectId)
        {
            // Regular code gets no reference resolvers. Script code resolves #load-style source
            // files through ScriptSearchPaths and metadata references through the assembly search
            // paths, framework path and base directory.
            return SourceKind == SourceCodeKind.Regular
                ? new VisualBasicCompilationOptions(
                    outputKind: OutputKind.DynamicallyLinkedLibrary,
                    moduleName: null,
                    mainTypeName: null,
                    scriptClassName: "Script",
                    globalImports: default(IEnumerable<GlobalImport>),
                    rootNamespace: null,
                    optionStrict: OptionStrict.Off,
                    optionInfer: true,
                    optionExplicit: true,
                    optionCompareText: false,
                    parseOptions:
                    GetParserOptions(projectId) as VisualBasicParseOptions)
                : new VisualBasicCompilationOptions(
                    outputKind: OutputKind.DynamicallyLinkedLibrary,
                    scriptClassName: "Script",
                    optionStrict: OptionStrict.Off,
                    optionInfer: true,
                    optionExplicit: true,
                    optionCompareText: false,
                    parseOptions:
                    GetParserOptions(projectId) as VisualBasicParseOptions,
                    sourceReferenceResolver: new ScriptSourceFileResolver(
                        this,
                        ScriptSearchPaths,
                        default),
                    metadataReferenceResolver: new ScriptReferenceResolver(
                        AssemblySearchPaths,
                        FrameworkPath,
                        BaseDirectory));
        }

        /// <summary>
        /// Determines whether the specified script file is referenced.
        /// </summary>
        /// <param name="root">The code.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>True if the specified script file name is referenced in the code, otherwise
        /// false.
        /// </returns>
        protected override bool IsScriptFileReferenced(SyntaxNode root, string fileName)
        {
            var visitor = new LoadDirectiveVisitor(this);
            return visitor.IsFileReferenced(root, fileName);
        }

        /// <summary>
        /// Gets the parser options for current language.
        /// </summary>
        /// <param name="projectId">The project to get options.</param>
        /// <returns>Parse options for current language.</returns>
        /// <seealso cref="RoslynSolution"/>
        protected override ParseOptions GetParserOptions(ProjectId projectId)
        {
            var conditionals = GetConditionals(projectId);
            // Parse kind follows SourceKind, so script projects are parsed with script rules.
            var options = VisualBasicParseOptions.Default.WithKind(SourceKind)
                .WithPreprocessorSymbols(GetPreprocessorSymbols(conditionals));
            var version = GetLanguageVersion(projectId);

            // An empty or unparsable language version leaves the default version in place instead
            // of failing.
            if (!string.IsNullOrWhiteSpace(version))
            {
                LanguageVersion realVersion = default;
                if (LanguageVersionFacts.TryParse(version, ref realVersion))
                {
                    options = options.WithLanguageVersion(realVersion);
                }
            }

            return options;
        }

        /// <summary>
        /// Gets the preprocessor symbols for current language.
        /// </summary>
        /// <param name="conditionals">The conditionals.</param>
        /// <returns>Preprocessor symbols for current language.</returns>
        protected IList<KeyValuePair<string, object>> GetPreprocessorSymbols(
            string[] conditionals)
        {
            IList<KeyValuePair<string, object>> preprocessorSymbols =
                new List<KeyValuePair<string, object>>();
            if (conditionals != null)
            {
                foreach (var symbol in conditionals)
                {
                    // Each conditional is either "NAME=value" or a bare "NAME". For example,
                    // "DEBUG=True" gives ("DEBUG", true), "LEVEL=3" gives ("LEVEL", 3), and
                    // "TRACE" gives ("TRACE", -1). Only the first '=' splits, so "A=B=C" gives
                    // ("A", "B=C").
                    var index = symbol.IndexOf('=');
                    if (index >= 0)
                    {
                        preprocessorSymbols.Add(new KeyValuePair<string, object>(
                            symbol.Substring(0, index),
                            ParseValue(symbol.Substring(index + 1))));
                    }
                    else
                    {
                        // A bare symbol gets -1, which Visual Basic treats as True in #If tests.
                        preprocessorSymbols.Add(new KeyValuePair<string, object>(
                            symbol, -1));
                    }
                }
            }

            return preprocessorSymbols;
        }

        /// <summary>
        /// Parses the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Parsed string value.</returns>
        protected object ParseValue(string value)
        {
            // The order matters: bool, then int, then double, then the raw string. "1" becomes the
            // int 1, not a double, and "1.5" becomes a double. Parsing uses the current culture,
            // so the decimal separator depends on the machine.
            if (bool.TryParse(value, out var valBool))
            {
                return valBool;
            }

            if (int.TryParse(value, out var valInt))
            {
                return valInt;
            }

            if (double.TryParse(value, out var valDouble))
            {
                return valDouble;
            }

            return value;
        }

        /// <summary>
        /// Called when exception is occurs. And breaks by default if debugger is attached.
        /// </summary>
        /// <param name="exception">The exception.</param>
        protected override void HandleException(Exception exception)
        {
            // With no debugger attached every exception is swallowed here, and callers carry on as
            // if nothing failed.
            if (!Debugger.IsAttached)
                return;

            // A FileNotFoundException whose file name mentions ".features" is reported as a
            // missing dependency, with advice on what to reference, instead of being rethrown.
            if (exception is FileNotFoundException fileNotFoundException &&
                fileNotFoundException.FileName.ToLower().Contains(".features"))
            {
                ErrorHandler.Error(exception.Message + "\r\nPlease consider adding reference " +
                    "to Microsoft.CodeAnalysis.Features.dll and " +
                    "Microsoft.CodeAnalysis.VisualBasic.Features.dll to your project" +
                    "\r\nor installing Veldevik.Studio.RoslynDependencies NuGet package.");
            }
            else if (exception.Source == "Microsoft.CodeAnalysis.Workspaces")
            {
                ErrorHandler.Error(exception.Message + "\r\nPlease consider adding reference " +
                    "to Microsoft.CodeAnalysis.VisualBasic.Workspaces.dll to your project.");
            }
            else
            {
                // Anything not recognised as a missing Roslyn dependency is rethrown while
                // debugging.
                throw exception;
            }
        }

        /// <summary>
        /// Gets the roslyn composition host.
        /// </summary>
        /// <returns>Roslyn composition host.</returns>
        /// <seealso cref="RoslynSolution"/>
        protected override MefHostServices GetRoslynCompositionHost()
        {
            // The host is built once and cached in a static field, so every VbSolution instance
            // shares it. If a Features assembly failed to load, the cached host lacks it for the
            // rest of the process.
            if (compositionHost != null)
                return compositionHost;
            // Start with Roslyn's default MEF assemblies. The two Features assemblies are added
            // only when both loads succeed, because the Concat array is built before either is
            // appended.
            IEnumerable<Assembly> assemblies = MefHostServices.DefaultAssemblies;
            try
            {
                assemblies = assemblies.Concat(new[]
                {
                    Assembly.Load("Microsoft.CodeAnalysis.Features"),
                    Assembly.Load("Microsoft.CodeAnalysis.VisualBasic.Features"),
                });
            }
            catch (Exception e)
            {
                // HandleException returns without throwing when no debugger is attached, so a
                // missing Features assembly still yields a host from the default assemblies alone.
                HandleException(e);
            }

            compositionHost = MefHostServices.Create(assemblies);
            return compositionHost;
        }

        private IList<GlobalImport>? GetGlobalImports(string[] namespaces)
        {
            // Null, rather than an empty list, tells RegisterNamespaces to leave the imports
            // untouched.
            if (namespaces == null || namespaces.Length == 0)
            {
                return null;
            }

            IList<GlobalImport> globalImports = new List<GlobalImport>();
            foreach (var nameSpace in namespaces)
            {
                // GlobalImport.Parse accepts alias forms such as "X = System.Text" as well as
                // plain names.
                globalImports.Add(GlobalImport.Parse(nameSpace));
            }

            return globalImports;
        }

        /// <summary>
        /// This walker collects the resolved paths of source files named by directive trivia. It
        /// walks down to structured trivia so that directives are visited at all.
        /// </summary>
        private class LoadDirectiveVisitor : VisualBasicSyntaxWalker
        {
            private IRoslynSolution solution;
            private ScriptSourceFileResolver? sourceResolver;
            private IList<string> files = new List<string>();

            public LoadDirectiveVisitor(IRoslynSolution solution)
                : base(depth: SyntaxWalkerDepth.StructuredTrivia)
            {
                this.solution = solution;
                sourceResolver = new ScriptSourceFileResolver(
                solution,
                solution.ScriptSearchPaths,
                default);
            }

            public bool IsFileReferenced(SyntaxNode node, string fileName)
            {
                // The list is cleared on each call, so one visitor can be reused for several
                // checks.
                files.Clear();
                Visit(node);
                // File names are compared case-insensitively, so paths that differ only in letter
                // case count as the same file.
                return files.Contains(fileName, CaseInsensitiveComparison.Comparer);
            }

            public override void VisitExternalSourceDirectiveTrivia(
                ExternalSourceDirectiveTriviaSyntax node)
            {
                var fileName = node.ExternalSource.ValueText;
                // Only names the resolver can map to a path are recorded. The resolved path
                // replaces the raw text, so the caller's fileName must be in resolved form to
                // match.
                if (ResolveFile(ref fileName))
                {
                    files.Add(fileName);
                }

                base.VisitExternalSourceDirectiveTrivia(node);
            }

            private bool ResolveFile(ref string fileName)
            {
                string? resolvedFilePath = sourceResolver!.ResolveReference(fileName, default);
                if (!string.IsNullOrEmpty(resolvedFilePath))
                {
                    fileName = resolvedFilePath!;
                    return true;
                }

                return false;
            }
        }
    }
}
