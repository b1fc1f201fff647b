global using Veldevik.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Range = Veldevik.Common.Range;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Options;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents Roslyn code repository and implements <see cref="ICodeCompletionRepository"/> to provide all
    /// commong repository functionality needed for the editor: code completion, quick info, quick suggestions,
    /// refactorings, code fixes, go to declaration, find references, rename symbol, etc.
    /// </summary>
    /// <remarks>
    /// To provide your code repository to the editor, you can assign it to the <see cref="ISyntaxParser.CodeRepository"/>.
    /// To provide solution information to the repository, you need to assign <see cref="Solution"/> to it
    /// (the solution must be shareable among multiple repositories).
    /// </remarks>
    public class RoslynRepository : CodeCompletionRepository, IRoslynRepository, IUpdate
    {
        /// <summary>
        /// The parser this repository serves. LexerColors reads its color scheme, and Owner exposes
        /// it to subclasses. A null owner leaves every lexer color empty.
        /// </summary>
        private ISyntaxParser owner;
        /// <summary>
        /// Id of the one document this repository works on inside the shared solution. Document,
        /// Tree, Text and Model all resolve through it, and Dispose removes or closes it.
        /// </summary>
        private DocumentId documentId;
        /// <summary>
        /// Image strips returned by LoadImagesFunc, one for normal displays and one for high-DPI
        /// displays. Both stay null when no loader function is set.
        /// </summary>
        private IDisposable internalImages;
        private IDisposable internalImagesHighDpi;
        /// <summary>
        /// Snippet providers keyed by language string. GetCodeSnippets fills this lazily, so each
        /// language's resources are read at most once per repository.
        /// </summary>
        private Hashtable codeSnippets;

        /// <summary>
        /// Non-public or public instance property named Flags on Roslyn's CompletionItem, looked up
        /// once per process through reflection. When the loaded assembly has no such property this
        /// is null, and ShouldShowCompletionItem then shows every item.
        /// </summary>
        private static PropertyInfo completionItemFlags = typeof(Microsoft.CodeAnalysis.Completion.CompletionItem)
            .GetProperty("Flags", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

        /// <summary>
        /// Backing field for Solution. Nearly every member checks it first and returns null, false
        /// or 0, or does nothing, while it is unset.
        /// </summary>
        private IRoslynSolution roslynSolution;
        /// <summary>
        /// Stored apart from ProjectId, so the name is kept even when no project with that name
        /// could be resolved.
        /// </summary>
        private string projectName;

        /// <include file='syntax.xml' path='syntax/IRoslynRepository/RoslynRepository/*'/>
        public RoslynRepository(ISyntaxParser owner, IRoslynSolution roslynSolution, bool caseSensitive)
            : base(caseSensitive, owner?.SyntaxTree)
        {
            this.owner = owner;
            // Setting Solution does not resolve ProjectId. Assign ProjectName after Solution so
            // the project lookup has a solution to search.
            Solution = roslynSolution;
            // The cache starts empty. Providers are created on the first GetCodeSnippets call for
            // each language.
            codeSnippets = new Hashtable();
            // LoadImages is virtual, so a derived override runs here, before the derived class's
            // own constructor body has run.
            LoadImages();
        }

        /// <inheritdoc/>
        protected override void LoadImages()
        {
            // Without a loader function both image fields stay null, and Images and ImagesHighDpi
            // report null.
            if (LoadImagesFunc == null)
                return;
            var assembly = typeof(RoslynRepository).Assembly;
            // The resource name is the fixed prefix followed by ImagesResourceNameSuffix and
            // ".png", so one suffix picks matching variants for both resolutions.
            internalImages = LoadImagesFunc(
                assembly,
                "Veldevik.Syntax.Parsers.Roslyn.Images.RoslynImagesAlpha" + ImagesResourceNameSuffix + ".png");
            internalImagesHighDpi = LoadImagesFunc(
                assembly,
                "Veldevik.Syntax.Parsers.Roslyn.Images.RoslynImagesAlphaHighDpi" + ImagesResourceNameSuffix + ".png");
        }

        /// <inheritdoc/>
        public event EventHandler<FormattingOptionsEventArgs>? CustomFormattingOptions;

        /// <inheritdoc/>
        public override IDisposable? Images => internalImages;

        /// <inheritdoc/>
        public override IDisposable? ImagesHighDpi => internalImagesHighDpi;

        /// <inheritdoc/>
        public IRoslynSolution? Solution
        {
            get => roslynSolution;

            // A plain assignment: the setter neither recomputes ProjectId nor carries the current
            // DocumentId into the new solution.
            set => roslynSolution = value;
        }

        /// <inheritdoc/>
        protected Color[] LexerColors
        {
            get
            {
                // Slot order is fixed: 0 for reserved words, 1 for types, 2 for methods. A new
                // array is built on every read, so callers may change it without affecting later
                // reads.
                Color[] result = new[] { Color.Empty, Color.Empty, Color.Empty };
                if (owner != null)
                {
                    // The reserved-words style name comes from a shared constant, while the other
                    // two styles are looked up by the literal names "Types" and "Methods".
                    ILexStyle? lexStyle = owner.Scheme.Styles.FindLexStyle(StringConsts.ReswordsInternalName);
                    // Each missing style falls back on its own: reserved words to Color.Empty,
                    // types to Color.Blue, methods to the parser's default method color.
                    result[0] = lexStyle?.ForeColor ?? Color.Empty;
                    lexStyle = owner.Scheme.Styles.FindLexStyle("Types");
                    result[1] = lexStyle?.ForeColor ?? Color.Blue;
                    lexStyle = owner.Scheme.Styles.FindLexStyle("Methods");
                    result[2] = lexStyle?.ForeColor ?? ParserConsts.DefaultMethodForeColor;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the associated parser.
        /// </summary>
        protected ISyntaxParser Owner => owner;

        /// <summary>
        /// True to use Roslyn format service, instead of format method.
        /// </summary>
        protected virtual bool UseFormattService { get; set; }

        /// <summary>
        /// Gets whether to use <see cref="IndentationProvider.GetIndent"/> method to retrieve the indent.
        /// </summary>
        protected virtual bool UseIndentService => true;

        /// <summary>
        /// Gets whether to show all items from unimported namespaces in the code completion list.
        /// </summary>
        protected virtual bool ShowItemsFromUnimportedNamespaces => true;

        /// <inheritdoc/>
        public override ICodeSnippetsProvider GetCodeSnippets(string language)
        {
            // A Hashtable returns null for an unknown key, so the first request for a language
            // falls through and builds a new provider.
            var snippets = (ICodeSnippetsProvider?)codeSnippets[language];
            if (snippets != null)
                return snippets;
            // HasSnippetMembers chooses the provider type. The base returns false, so plain
            // CodeSnippets is used unless a subclass overrides it.
            if (HasSnippetMembers(language))
                snippets = new CodeSnippetMembers();
            else
                snippets = new CodeSnippets();
            // Snippet icons share the repository's scaled image strip, so snippets and completion
            // items draw from the same images.
            snippets.Images = ScaledImages;
            var rm = new ResourceManager(typeof(RoslynParser));
            // Visual Basic snippets come from an embedded manifest resource. Every other language
            // reads a string resource named "CodeSnippets." plus the language; for example,
            // language "cs" reads "CodeSnippets.cs".
            if (language == "vb")
            {
                GetResourceTextFile(snippets, "VB.xml");
            }
            else
            {
                // GetObject returns null when the resource manager has no entry for the key, and
                // the provider is then left empty.
                var S = (string?)rm.GetObject("CodeSnippets." + language);
                if (S != null)
                {
                    // if no resource with this language snippets then the file will not be loaded
                    snippets.LoadStream(new StringReader(S));
                }
            }

            // The provider is cached even when nothing was loaded. A language without snippets
            // keeps getting the same empty provider, and its resources are never read again.
            codeSnippets[language] = snippets;
            return snippets;
        }

        /// <summary>
        /// Gets whether the code snippets needs to load member signatures on demand.
        /// </summary>
        protected virtual bool HasSnippetMembers(string language)
        {
            // Base hook: no language loads member signatures on demand.
            return false;
        }

        /// <summary>
        /// Gets the name which will be used as a symbol for quick info.
        /// </summary>
        protected virtual string GetQuickInfoName(SyntaxNode node)
        {
            // The node's source text, for example "items.Count" for a member access, becomes
            // QuickInfo.Symbol, the name shown alongside CanEvaluateSymbol.
            return node.ToString();
        }

        /// <summary>
        /// Gets whether the specified symbol can be evaluated with debugger evaluation feature.
        /// </summary>
        protected virtual bool CanEvaluateSymbol(ISymbol symbol)
        {
            // Only symbols that hold a value are evaluable. Methods, types, events, namespaces and
            // every other kind fall through to false.
            switch (symbol.Kind)
            {
                case SymbolKind.Field:
                case SymbolKind.Local:
                case SymbolKind.Parameter:
                case SymbolKind.Property:
                case SymbolKind.RangeVariable:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets whether the code completion can be provided at the specified position.
        /// </summary>
        protected virtual bool CanProvideCodeCompletion(SyntaxNode root, int position)
        {
            // Base hook: completion and quick info are allowed anywhere. Subclasses can block
            // positions such as comments or strings by returning false.
            return true;
        }

        /// <summary>
        /// Gets the QuickInfo at the specified position in code.
        /// </summary>
        protected virtual IQuickInfo? QuickInfo(int position)
        {
            // GetModel can block while the semantic model is built. When there is no document or
            // model, no tooltip is produced.
            if (!GetModel(out var model, out var tree))
                return null;
            var root = tree.GetRoot();
            // Quick info uses the same position gate as code completion, so an override of
            // CanProvideCodeCompletion also hides tooltips.
            if (!this.CanProvideCodeCompletion(root, position))
                return null;
            // FindToken returns the token whose full span contains the position, so a caret just
            // inside an identifier still finds that identifier.
            var node = root.FindToken(position);
            // IsValidReferenceToken lets subclasses reject tokens such as keywords or punctuation;
            // the base accepts every token. The token's parent node is what gets resolved to a
            // symbol.
            var parent = IsValidReferenceToken(node) ? node.Parent : null;
            if (parent != null)
            {
                // Candidates are included, so an ambiguous or inaccessible reference still shows
                // its first candidate symbol instead of nothing.
                var declaration = FindDeclaration(model, parent, true);
                if (declaration != null)
                {
                    // The icon comes from the symbol kind; for example, a property symbol gets
                    // MemberImageIndex.Property.
                    var result = new QuickInfo((int)GetMemberImageIndex(declaration))
                    {
                        Images = ScaledImages,
                    };
                    // The signature is rendered as HTML or plain text, depending on the tooltip's
                    // UseHtmlFormatting flag, and is colored with LexerColors.
                    var text = declaration.ToExtendedDisplayString(result.UseHtmlFormatting, LexerColors);
                    var doc = declaration.GetDocumentationComment();
                    if (doc != null)
                    {
                        // The summary goes after the default break tag whatever the formatting
                        // mode. Whitespace-only summaries are skipped.
                        if (!string.IsNullOrWhiteSpace(doc.SummaryText))
                            text += SyntaxConsts.DefaultBrTag + doc.SummaryText.Trim();

                        if (!string.IsNullOrWhiteSpace(doc.ReturnsText))
                        {
                            // The returns section is separated by two line breaks: break tags in
                            // HTML mode, CRLF pairs otherwise.
                            var eoln = result.UseHtmlFormatting ? SyntaxConsts.DefaultBrTag : "\r\n";
                            text += eoln + eoln + SyntaxConsts.ReturnsDescription + ":";
                            // The returns text is passed through ToHtml, while the summary above
                            // is appended without that step.
                            text += eoln + "  " + doc.ReturnsText.Trim().ToHtml();
                        }
                    }

                    result.Text = text;
                    result.Symbol = GetQuickInfoName(parent);
                    // Evaluation is allowed only for fields, locals, parameters, properties and
                    // range variables, as decided by CanEvaluateSymbol.
                    result.CanEvaluateSymbol = CanEvaluateSymbol(declaration);

                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a symbol to its icon index in the image strip. Any kind without an icon returns
        /// MemberImageIndex.None.
        /// </summary>
        private MemberImageIndex GetMemberImageIndex(ISymbol symbol)
        {
            switch (symbol.Kind)
            {
                case SymbolKind.Assembly:
                    return MemberImageIndex.Assembly;
                case SymbolKind.Field:
                    return MemberImageIndex.Field;
                case SymbolKind.Event:
                    return MemberImageIndex.Event;
                case SymbolKind.Local:
                    return MemberImageIndex.Local;
                case SymbolKind.Method:
                    return MemberImageIndex.Method;
                case SymbolKind.NetModule:
                    // NetModule has no icon. The break falls through to the final None, as does
                    // every kind not listed here.
                    break;
                case SymbolKind.Namespace:
                    return MemberImageIndex.Namespace;
                case SymbolKind.Parameter:
                case SymbolKind.TypeParameter:
                    // Type parameters reuse the parameter icon.
                    return MemberImageIndex.Parameter;
                case SymbolKind.Property:
                    return MemberImageIndex.Property;
                case SymbolKind.NamedType:
                    // Only named types reach the inner switch. Any type kind not listed, for
                    // example an error type, ends at the None after it.
                    if (symbol is INamedTypeSymbol n)
                    {
                        switch (n.TypeKind)
                        {
                            case TypeKind.Class:
                                return MemberImageIndex.Class;

                            case TypeKind.Delegate:
                                return MemberImageIndex.Delegate;

                            case TypeKind.Enum:
                                return MemberImageIndex.Enum;

                            case TypeKind.Interface:
                                return MemberImageIndex.Interface;

                            case TypeKind.Module:
                                return MemberImageIndex.Module;

                            case TypeKind.Struct:
                                return MemberImageIndex.Struct;

                            case TypeKind.Unknown:
                                return MemberImageIndex.None;
                        }
                    }

                    return MemberImageIndex.None;
            }

            return MemberImageIndex.None;
        }

        /// <summary>
        /// Reads the embedded resource "Veldevik.Syntax.Parsers.Roslyn.Classes." plus the file name
        /// from the assembly of the runtime type, so a subclass declared in another assembly looks
        /// in its own assembly.
        /// </summary>
        private void GetResourceTextFile(ICodeSnippetsProvider provider, string filename)
        {
            using (var s = GetType().Assembly.GetManifestResourceStream(
                "Veldevik.Syntax.Parsers.Roslyn.Classes." + filename))
            {
                // A missing resource leaves the provider empty without an error. The using block
                // disposes the stream afterwards, so LoadStream must finish reading before it
                // returns.
                if (s != null)
                    provider.LoadStream(new StreamReader(s));
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cleanup runs only when both a document id and a solution are present.
                if (documentId != null && roslynSolution != null)
                {
                    // A document in the default project is removed from the solution entirely. A
                    // document in any other project is only closed, so it stays part of the
                    // solution.
                    if (roslynSolution.DocumentBelongsToDefaultProject(documentId))
                        RemoveDocument();
                    else
                        CloseDocument();
                }

                // Clearing the reference turns later calls on this repository into no-ops. The
                // shared solution itself is not disposed here.
                roslynSolution = null;
            }

            // The base class performs its own cleanup after the document has been detached.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the Roslyn document.
        /// </summary>
        public virtual Document? Document
        {
            get
            {
                if (documentId != null && roslynSolution != null)
                {
                    // The document is looked up on every access instead of being cached, so each
                    // read uses whatever Solution snapshot the shared solution currently exposes.
                    // It is null when the id is not found.
                    return roslynSolution.Solution?.GetDocument(documentId);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets document id.
        /// </summary>
        public virtual DocumentId? DocumentId
        {
            get => documentId;

            // Changing the id does not move or open anything. Later reads of Document, Tree and
            // Model simply resolve the new id.
            set => documentId = value;
        }

        /// <summary>
        /// Gets or sets the id of the project containing the document assigned to this
        /// repository.
        /// </summary>
        public ProjectId? ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the name of the project containing the document assigned to this
        /// repository.
        /// </summary>
        public string? ProjectName
        {
            get => projectName;
            set
            {
                projectName = value;
                // With no solution, or an empty name, ProjectId keeps its previous value, though
                // the name itself is still stored.
                if (roslynSolution == null || string.IsNullOrEmpty(projectName))
                    return;
                // A name that matches no project sets ProjectId to null.
                ProjectId = roslynSolution.GetProject(projectName)?.Id;
            }
        }

        /// <summary>
        /// Gets syntax tree for code documents in the repository.
        /// If repository has several documents, the first is returned.
        /// </summary>
        public virtual SyntaxTree? Tree
        {
            get
            {
                var document = Document;
                if (document == null)
                    return null;
                // TryGetSyntaxTree succeeds only when the tree has already been parsed. Otherwise,
                // Result blocks the calling thread until parsing finishes.
                if (document.TryGetSyntaxTree(out var tree))
                    return tree;
                return document.GetSyntaxTreeAsync().Result;
            }
        }

        /// <summary>
        /// Gets text from code documents in the repository.
        /// If repository has several documents, the first is returned.
        /// </summary>
        public virtual SourceText? Text
        {
            get
            {
                var document = Document;
                if (document == null)
                    return null;
                // TryGetText succeeds only for text already loaded. Otherwise, the asynchronous
                // load is awaited synchronously through Result.
                if (document.TryGetText(out var text))
                    return text;
                return document.GetTextAsync().Result;
            }
        }

        /// <summary>
        /// Gets semantic model for code documents in the repository.
        /// If repository has several documents, the first is returned.
        /// </summary>
        public virtual SemanticModel? Model
        {
            get
            {
                var document = Document;
                if (document == null)
                    return null;
                // TryGetSemanticModel succeeds only for an already computed model. Otherwise,
                // Result blocks while compilation and binding run, which can be slow on large
                // projects.
                if (document.TryGetSemanticModel(out var model))
                    return model;
                return document.GetSemanticModelAsync().Result;
            }
        }

        /// <summary>
        /// Gets whether the specified node contains a string which can be colapsed to a single line.
        /// </summary>
        /// <param name="node">The assigned node.</param>
        /// <param name="span">The text span.</param>
        /// <returns>The name which will be displayed in the outline view. </returns>
        /// <remarks>
        /// You can override this function to implement custom logic.
        /// </remarks>
        public virtual bool IsContentDivider(SyntaxNode node, out TextSpan span)
        {
            // Base hook: no node is a content divider, and the span is left at its default.
            span = default;
            return false;
        }

        /// <summary>
        /// Registers the assembly in the default project.
        /// </summary>
        public virtual bool RegisterAssembly(string name)
        {
            if (roslynSolution == null)
                return false;
            // The assembly goes into the project picked by ProjectId. The result is whatever the
            // solution reports for this one registration.
            return roslynSolution.RegisterAssembly(name, ProjectId);
        }

        /// <summary>
        /// Unregisters the assembly from the default project.
        /// </summary>
        public bool UnregisterAssembly(string name)
        {
            if (roslynSolution == null)
                return false;
            return roslynSolution.UnregisterAssembly(name, ProjectId);
        }

        /// <summary>
        /// Registers multiple assemblies with the specified names in the default project.
        /// </summary>
        public virtual void RegisterAssemblies(string[] assemblies)
        {
            if (roslynSolution == null)
                return;
            // The registrations are bracketed by BeginUpdate and EndUpdate so the solution can
            // treat them as one update. EndUpdate sits in finally, so the update count is restored
            // even when a registration throws.
            roslynSolution.BeginUpdate();
            try
            {
                // The per-name results are ignored, so one name that fails to register does not
                // stop the rest.
                foreach (var name in assemblies)
                    roslynSolution.RegisterAssembly(name, ProjectId);
            }
            finally
            {
                roslynSolution.EndUpdate();
            }
        }

        /// <summary>
        /// Unregisters multiple assemblies with the specified names from the default project.
        /// </summary>
        public void UnregisterAssemblies(string[] assemblies)
        {
            if (roslynSolution == null)
                return;
            // Same bracketing as RegisterAssemblies: EndUpdate always runs, even if an
            // unregistration throws.
            roslynSolution.BeginUpdate();
            try
            {
                foreach (var name in assemblies)
                    roslynSolution.UnregisterAssembly(name, ProjectId);
            }
            finally
            {
                roslynSolution.EndUpdate();
            }
        }

        /// <summary>
        /// Registers multiple namespaces in the default project or if the repository has more than one project,
        /// in the project with <see cref="ProjectId"/>.
        /// </summary>
        /// <param name="nameSpaces">The namespaces to register.</param>
        /// <param name="rootNamespace">The only root namespace to register.</param>
        public virtual void RegisterNamespaces(string[] nameSpaces, string? rootNamespace = null)
        {
            // rootNamespace is passed through unchanged. Nothing happens while no solution is set.
            if (roslynSolution is not null)
                roslynSolution.RegisterNamespaces(nameSpaces, ProjectId, rootNamespace);
        }

        /// <summary>
        /// Registers default namespaces in the default project
        /// </summary>
        public virtual void RegisterDefaultNamespaces(TechnologyEnvironment technology = TechnologyEnvironment.DotNet)
        {
            // Namespace registration here only registers the default assemblies, with keepExisting
            // and minimal left false.
            RegisterDefaultAssemblies(technology);
        }

        /// <summary>
        /// Registers default assemblies in the default project
        /// </summary>
        public virtual void RegisterDefaultAssemblies(
            TechnologyEnvironment technology = TechnologyEnvironment.DotNet,
            bool keepExisting = false,
            bool minimal = false)
        {
            // keepExisting and minimal are passed straight through, and ProjectId selects the
            // target project. With no solution the null-conditional call does nothing.
            roslynSolution?.WithDefaultAssemblies(
                technology, keepExisting, ProjectId, minimal: minimal);
        }

        /// <summary>
        /// Adds new metadata reference to the project
        /// </summary>
        public virtual void AddReference(MetadataReference reference)
        {
            roslynSolution?.AddReference(reference, ProjectId);
        }

        /// <summary>
        /// Adds new metadata file reference to the project
        /// </summary>
        public virtual void AddFileReference(string assemblyLocation)
        {
            // Metadata is read from the given file path and added to the project picked by
            // ProjectId.
            roslynSolution?.AddReference(MetadataReference.CreateFromFile(
                assemblyLocation), ProjectId);
        }

        /// <summary>
        /// Adds new metadata image reference to the project
        /// </summary>
        public virtual void AddImageReference(byte[] assemblyImage)
        {
            // The reference is built from raw assembly image bytes, so no file on disk is needed.
            roslynSolution?.AddReference(MetadataReference.CreateFromImage(
                assemblyImage), ProjectId);
        }

        /// <summary>
        /// Registers the code files in the default project, which can be used in code completion.
        /// </summary>
        public void RegisterCodeFiles(string[] files)
        {
            // Registered files become part of the project for symbol lookup; they do not become
            // the repository's own document.
            roslynSolution?.RegisterCodeFiles(files, ProjectId);
        }

        /// <summary>
        /// Registers the code in the default project, which can be used in code completion.
        /// </summary>
        public void RegisterCode(string fileName, string text)
        {
            // fileName names the in-memory code, which UnregisterCode later uses to remove it.
            roslynSolution?.RegisterCode(fileName, text, ProjectId);
        }

        /// <summary>
        /// Unregisters the code file in the default project, which can be used in code completion.
        /// </summary>
        public void UnregisterCode(string fileName)
        {
            roslynSolution?.UnregisterCode(fileName, ProjectId);
        }

        /// <summary>
        /// Unregisters the code files in the default project, which can be used in code completion.
        /// </summary>
        public void UnregisterCodeFiles(string[] files)
        {
            roslynSolution?.UnregisterCodeFiles(files, ProjectId);
        }

        /// <summary>
        /// Gets the position in the <see cref="Text"/> from line and column.
        /// </summary>
        public virtual int GetPosFromPosition(SourceText? text, Point position)
        {
            if (text != null && position.Y >= 0 && position.Y < text.Lines.Count)
            {
                var pos = text.Lines.GetPosition(new LinePosition(position.Y, position.X));
                // An offset equal to text.Length is allowed; it stands for a caret after the last
                // character. Anything outside 0 to Length gives -1.
                if (pos >= 0 && pos <= text.Length)
                    return pos;
            }

            return -1;
        }

        /// <summary>
        /// Gets a list of all diagnostics for the code documents in the repository.
        /// </summary>
        /// <returns>The compilation warnings or errors.</returns>
        public virtual IEnumerable<Diagnostic> GetDiagnostics()
        {
            // Reading Model can block while the semantic model is built. Without a document, an
            // empty array is returned, never null.
            return Model?.GetDiagnostics() ?? ImmutableArray<Diagnostic>.Empty;
        }

        /// <summary>
        /// Gets the position (colimn+line) from the source text character position.
        /// </summary>
        public virtual Point GetPositionFromPos(SourceText text, int pos)
        {
            // The inverse of GetPosFromPosition: the line goes into Y and the character into X, so
            // offset 34 from the earlier example maps back to (4, 2).
            var lp = text.Lines.GetLinePosition(pos);
            return new Point(lp.Character, lp.Line);
        }

        /// <summary>
        /// Gets the node range at the specified position.
        /// </summary>
        public virtual IRange? GetRangeAt(Point position)
        {
            // Same lookup without collecting related ranges.
            return GetRangeAt(position, null);
        }

        /// <summary>
        /// Gets the node range at the specified position and the related ranges.
        /// Related ranges is a list of statements to highlight if the matching syntax
        /// block is highlighted.
        /// </summary>
        public virtual IRange? GetRangeAt(Point position, IList<IRange>? ranges)
        {
            // GetDocumentTextAndTree can block to parse the document, and it fails when no
            // document is resolved.
            if (!GetDocumentTextAndTree(out _, out var text, out var tree))
                return null;
            var root = tree.GetRoot();
            var pos = GetPosFromPosition(text, position);
            // The root's end offset is excluded, so a caret after the last character gets no
            // range.
            if (pos < 0 || root.Span.End <= pos)
                return null;
            // A zero-length span at the caret makes FindNode return the innermost node covering
            // that point.
            var span = new TextSpan(pos, 0);
            var node = root.FindNode(span);
            // GetBlockNode climbs to the nearest node accepted by IsSyntaxBlockNode. The base hook
            // accepts none, so the base class always ends up returning null here.
            if (node != null)
                node = GetBlockNode(node);
            // The block must start at or before the caret, so a block that merely begins at a
            // later offset is not reported.
            if (node != null && node.SpanStart <= span.Start)
            {
                var start = GetPositionFromPos(text, node.Span.Start);
                var end = GetPositionFromPos(text, node.Span.End);
                // Related ranges are collected only when the caller supplies a list. The base
                // GetMatchingBlocksAt adds nothing.
                if (ranges != null)
                    GetMatchingBlocksAt(text, node, pos, ranges);
                return new Range(start, end);
            }

            return null;
        }

        /// <summary>
        /// Gets the node range for a breakpoint at the specified position.
        /// </summary>
        public virtual IRange GetBreakpointStatementAtPosition(Point position)
        {
            // Every failure returns an empty Range rather than null, so callers can use the result
            // without a null check.
            var result = new Range();

            if (!GetDocumentTextAndTree(out _, out var text, out var tree))
                return result;
            var root = tree.GetRoot();
            var pos = GetPosFromPosition(text, position);
            if (pos < 0 || root.Span.End <= pos)
                return result;

            // The base TryGetBreakpointSpan always returns false, so a subclass must override it
            // for this method to return anything but an empty range.
            if (!TryGetBreakpointSpan(tree, pos, default, out var span))
                return new Range();

            // GetLineSpan gives zero-based line and character positions, which go into each point
            // as X for the character and Y for the line.
            var lp = tree.GetLineSpan(span);
            return new Range(
                new(lp.StartLinePosition.Character, lp.StartLinePosition.Line),
                new(lp.EndLinePosition.Character, lp.EndLinePosition.Line));
        }

        /// <summary>
        /// Gets the behind node on the same line as the specified line.
        /// </summary>
        public virtual SyntaxNode? GetNodeAt(int line)
        {
            // Column 0 of the line is used; GetNodeAt clamps the shifted column at 0.
            return GetNodeAt(new Point(0, line));
        }

        /// <summary>
        /// Gets the behind node on the same line as the specified position.
        /// </summary>
        public virtual SyntaxNode? GetNodeAt(Point position)
        {
            if (!GetDocumentTextAndTree(out _, out var text, out var tree))
                return null;
            var root = tree.GetRoot();
            // One column to the left of the caret is used, so the node just before the caret is
            // found. For example, caret (5, 3) looks at column 4, and column 0 stays 0.
            var pos = GetPosFromPosition(text, new Point(Math.Max(position.X - 1, 0), position.Y));
            if (pos < 0 || root.Span.End <= pos)
                return null;
            var span = new TextSpan(pos, 0);
            var node = root.FindNode(span);
            var spanPoint = GetPositionFromPos(text, node.SpanStart);
            // A node that starts on a later line than the one asked for is rejected, so the result
            // never comes from below the requested line.
            if (spanPoint.Y > position.Y)
                return null;
            return node;
        }

        /// <summary>
        /// Gets the document node range at the specified position.
        /// </summary>
        public virtual IRange? GetDeclarationAt(Point position)
        {
            if (!GetDocumentTextAndTree(out _, out var text, out var tree))
                return null;
            var root = tree.GetRoot();
            var pos = GetPosFromPosition(text, position);
            if (pos < 0 || root.Span.End <= pos)
                return null;
            var span = new TextSpan(pos, 0);
            // FindNode with the zero-length caret span returns the innermost node covering the
            // caret.
            var node = root.FindNode(span);
            // IsDeclarationNode takes the node by ref and can swap in an enclosing declaration.
            // The base returns false, so the base class never reports a declaration.
            if (node != null && IsDeclarationNode(ref node) && node.SpanStart <= span.Start)
            {
                var start = GetPositionFromPos(text, node.Span.Start);
                var end = GetPositionFromPos(text, node.Span.End);
                return new Range(start, end);
            }

            return null;
        }

        /// <summary>
        /// Gets XML comment template.
        /// </summary>
        public virtual string GetXmlComment()
        {
            // Base hook: no XML comment template.
            return string.Empty;
        }

        /// <summary>
        /// Processes auto-complete on "Enter" key pressed.
        /// </summary>
        /// <returns>True if handled.</returns>
        public virtual bool ProcessAutoComplete(string text, Point position, out string code)
        {
            // Base hook: Enter is never handled, and code stays empty.
            code = string.Empty;
            return false;
        }

        /// <summary>
        /// Processes body template on Tab key pressed
        /// </summary>
        /// <returns>True if handled.</returns>
        public virtual bool ProcessSnippetBody(string text, Point position, out string code)
        {
            // Base hook: Tab never expands a snippet body.
            code = string.Empty;
            return false;
        }

        /// <summary>
        /// Gets whether the specified node contains a string which can be colapsed to a single line.
        /// </summary>
        /// <param name="node">The assigned node.</param>
        /// <param name="outlineText">The name which will be displayed in the outline view. </param>
        /// <param name="span">The text span.</param>
        /// <param name="checkStatements">True to check statements in addition to declarations.</param>
        public virtual bool IsCollapsible(
            SyntaxNode node,
            out string outlineText,
            out TextSpan span,
            bool checkStatements)
        {
            // The span is set even though false is returned, so callers that read it still get the
            // node's own span.
            span = node.Span;
            outlineText = "...";
            // Base hook: declarations are never collapsible; the placeholder text "..." is still
            // supplied.
            return false;
        }

        /// <summary>
        /// Gets whether the specified trivia can be colapsed to a single line.
        /// </summary>
        /// <returns>True if handled.</returns>
        public virtual bool IsCollapsible(
            IEnumerable<SyntaxTrivia> triviaList,
            out string outlineText,
            out TextSpan span)
        {
            span = new TextSpan(0, 0);
            outlineText = "...";
            // Base hook: trivia such as comment blocks is never collapsible.
            return false;
        }

        /// <summary>
        /// Gets whether the specified node is a structure guide node.
        /// </summary>
        public virtual bool IsStructureGuideNode(SyntaxNode node, out TextSpan span)
        {
            span = new TextSpan(0, 0);
            // Base hook: no node draws a structure guide.
            return false;
        }

        /// <summary>
        /// Adds document and its text to the repository.
        /// </summary>
        /// <param name="fileName">The name of the document to add.</param>
        /// <param name="text">The document text to add.</param>
        public virtual DocumentId? AddDocument(string? fileName, SourceText text)
        {
            // Adding requires a solution. With none, no document is created and null is returned.
            if (roslynSolution == null)
                return null;
            // Only non-empty file names are looked up in the project; an empty name always leads
            // to a new document.
            var doc = !string.IsNullOrEmpty(fileName) ? roslynSolution.FindDocument(fileName, ProjectId) : null;
            // An existing document that is not open is reused: its text is replaced, it is opened,
            // and its existing id is returned. An open or unknown document goes to AddDocument
            // instead.
            if (doc != null && !roslynSolution.IsDocumentOpen(doc.Id))
            {
                var id = doc.Id;
                ReplaceDocument(id, text);
                roslynSolution.OpenDocument(id);
                return id;
            }
            else
            {
                // The file name may be null or empty here; the solution decides how to name such a
                // document.
                return roslynSolution.AddDocument(fileName, text, ProjectId);
            }
        }

        /// <summary>
        /// Adds document and its text to the repository.
        /// </summary>
        /// <param name="fileName">The name of the document to add.</param>
        /// <param name="text">The document text to add.</param>
        public virtual DocumentId? AddDocument(string? fileName, string text)
        {
            if (roslynSolution == null)
                return null;
            // Unlike the SourceText overload, this one looks up the file name even when it is null
            // or empty.
            var doc = roslynSolution.FindDocument(fileName, ProjectId);
            if (doc != null && !roslynSolution.IsDocumentOpen(doc.Id))
            {
                var id = doc.Id;
                // The string overload of ReplaceDocument is used here, so the solution receives
                // the raw string text.
                ReplaceDocument(id, text);
                roslynSolution.OpenDocument(id);
                return id;
            }
            else
            {
                return roslynSolution.AddDocument(fileName, text, ProjectId);
            }
        }

        /// <summary>
        /// Replace a document with the specified identifier in the repository with another one.
        /// </summary>
        public bool ReplaceDocument(DocumentId? documentId, string? text)
        {
            // False when there is no solution. Otherwise, the solution's own result is returned.
            return roslynSolution is not null
                && roslynSolution.ReplaceDocument(documentId, text);
        }

        /// <summary>
        /// Replace a document with the specified identifier in the repository with another one.
        /// </summary>
        public bool ReplaceDocument(DocumentId? documentId, SourceText? text)
        {
            return roslynSolution is not null
                && roslynSolution.ReplaceDocument(documentId, text);
        }

        /// <summary>
        /// Removes a document from the repository.
        /// </summary>
        /// <param name="file">The name of the document to remove.</param>
        public virtual bool RemoveDocument(string file)
        {
            if (roslynSolution == null)
                return false;
            // Removes the document by file name, not by id, so documentId is left unchanged even
            // when the removed document is this repository's own.
            return roslynSolution.RemoveDocument(file);
        }

        /// <summary>
        /// Removes document from the repository.
        /// </summary>
        /// <param name="documentId">The document to remove.</param>
        public bool RemoveDocument(DocumentId documentId)
        {
            if (roslynSolution is null)
                return false;
            return roslynSolution.RemoveDocument(documentId);
        }

        /// <summary>
        /// Removes <see cref="Solution"/>'s <see cref="DocumentId"/> from the repository.
        /// </summary>
        public bool RemoveDocument()
        {
            // documentId is cleared only when the removal succeeds; a failed removal keeps the id.
            if (documentId is not null && roslynSolution is not null &&
                roslynSolution.RemoveDocument(documentId))
            {
                documentId = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Closes <see cref="Solution"/>'s <see cref="DocumentId"/> from the repository.
        /// </summary>
        public bool CloseDocument()
        {
            // Closing keeps documentId, so the closed document can still be resolved through
            // Document.
            return documentId is not null && roslynSolution is not null && roslynSolution.CloseDocument(documentId);
        }

        /// <summary>
        /// Gets code completion list of item.
        /// </summary>
        /// <param name="documentId">The id of the document.</param>
        /// <param name="items">The items.</param>
        /// <param name="members">The code completion members list.</param>
        /// <param name="selectedIndex">The code completion selected index.</param>
        public virtual void FillMembers(
            DocumentId? documentId,
            IReadOnlyList<CompletionItem> items,
            IListMembers members,
            out int selectedIndex)
        {
            // One categories dictionary is handed to every member built in this call and is
            // discarded afterwards.
            Dictionary<MemberImageIndex, CodeCompletionCategory> categories
                    = new Dictionary<MemberImageIndex, CodeCompletionCategory>();

            // -1 stays the result when no added member reports Selected.
            selectedIndex = -1;
            // j counts only the members actually added, so selectedIndex indexes the members list,
            // not items. For example, if items[0] has empty text and items[1] is Selected,
            // selectedIndex is 0.
            var j = 0;
            for (var I = 0; I < items.Count; I++)
            {
                var item = items[I];
                // Items with empty display text are skipped, as are items that
                // ShouldShowCompletionItem rejects.
                if (!string.IsNullOrEmpty(item.DisplayText) && ShouldShowCompletionItem(item))
                {
                    var member = new RoslynListMember(members, roslynSolution, documentId, item, categories);
                    // Prefix, text and suffix are joined; for example, "List" with suffix "<>"
                    // gives "List<>", which becomes "List&lt;&gt;" when HTML formatting is on.
                    var displayText = item.DisplayTextPrefix + item.DisplayText + item.DisplayTextSuffix;
                    if (members.UseHtmlFormatting)
                        displayText = FormatHTMLText(displayText);
                    // Name and DisplayText get the same string, so filtering and drawing both use
                    // the escaped form.
                    member.Name = displayText;
                    member.DisplayText = displayText;
                    member.LexerColors = LexerColors;
                    members.Add(member);
                    // The first selected member wins, and later selected members do not move the
                    // index.
                    if (selectedIndex < 0 && member.Selected)
                        selectedIndex = j;
                    j++;
                }
            }
        }

        /// <summary>
        /// Gets quick parameter info list of items (see <see cref="IListMembers"/> description).
        /// </summary>
        public virtual void FillParameterInfo(ISignatureHelpItems helpItems, IListMembers members)
        {
            // Roslyn's own selected overload is preferred. Without one, the index starts at -1 so
            // the argument-count fallback below can pick one.
            int? selIndex = helpItems.SelectedItemIndex;
            if (!selIndex.HasValue)
                selIndex = -1;
            var useHtmlFormatting = members.UseHtmlFormatting;
            var lexerColors = LexerColors;
            for (var i = 0; i < helpItems.Items.Count; i++)
            {
                var item = helpItems.Items[i];
                // Each overload becomes one list member, with its parameters attached as child
                // members.
                var member = new RoslynListMember(members, item);
                member.Name = item.ToDisplayString(useHtmlFormatting, lexerColors);
                member.Parameters = new ParameterMembers();
                foreach (var parameter in item.Parameters)
                {
                    var parameterMember = member.Parameters.AddParameterMember();
                    parameterMember.Name = parameter.Name;
                    // Parameter text is rendered with the same HTML flag and lexer colors as the
                    // signature itself.
                    parameterMember.Text = parameter.ToDisplayString(
                        useHtmlFormatting, lexerColors);
                    parameterMember.Description = parameter.GetDescription();
                }

                // Fallback choice: the first overload whose parameter count equals the argument
                // count typed so far. For example, with no selected item, two arguments and
                // overloads of 1, 2 and 3 parameters, index 1 is chosen.
                if (selIndex < 0 && item.Parameters.Count == helpItems.ArgumentCount)
                    selIndex = i;
                member.Description = item.GetDescription();
                // Every overload gets the same current-argument index, the one Roslyn reports for
                // the caret position.
                member.CurrentParamIndex = helpItems.ArgumentIndex;
                members.Add(member);
            }

            // When no overload was chosen, members.SelIndex is left untouched.
            if (selIndex >= 0)
                members.SelIndex = selIndex.Value;
        }

        /// <summary>
        /// Gets quick actions code fix.
        /// </summary>
        public virtual void FillCodeFixes(
            IEnumerable<ICodeFix> codeFixes, ICodeActionItems items)
        {
            foreach (var codeFix in codeFixes)
            {
                // Each fix becomes one action item owned by the items collection, in the order the
                // fixes arrive.
                var item = new CodeActionItem(items)
                {
                    CodeFix = codeFix,
                };
                items.Add(item);
            }
        }

        /// <summary>
        /// Gets quick actions code refactoring.
        /// </summary>
        public virtual void FillCodeRefactors(
            IEnumerable<ICodeRefactor> codeRefactors, ICodeActionItems items)
        {
            foreach (var codeRefactor in codeRefactors)
            {
                // Refactorings are wrapped the same way as fixes, but as CodeRefactor rather than
                // CodeFix.
                var item = new CodeActionItem(items)
                {
                    CodeRefactor = codeRefactor,
                };
                items.Add(item);
            }
        }

        /// <summary>
        /// Fills quick info at the specified position.
        /// </summary>
        /// <param name="position">The position at document.</param>.
        /// <param name="e">The code completion args.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns></returns>
        public virtual async Task CodeCompletionAsync(
            Point position,
            CodeCompletionArgs e,
            CancellationToken ct)
        {
            // A None request returns before the document is resolved or any text is read.
            if (e.CompletionType == CodeCompletionType.None)
                return;
            var document = Document;
            if (document == null)
                return;
            var text = Text;
            if (text == null)
                return;
            // pos can be -1 when the point lies outside the text. It is passed on to signature
            // help and completion as it is, while the quick info branch checks it.
            var pos = GetPosFromPosition(text, position);

            switch (e.CompletionType)
            {
                case CodeCompletionType.ShowArgumentHint:
                case CodeCompletionType.ShowCompletionItemFilters:
                    // Both argument hints and completion filter requests use signature help,
                    // triggered as an explicit invoke carrying the typed character.
                    var signatureHelpProvider = new SignatureHelpProvider();
                    var triggerInfo = new SignatureHelpTriggerInfo()
                    {
                        TriggerReason = SignatureHelpTriggerReason.InvokeSignatureHelpCommand,
                        TriggerCharacter = e.KeyChar,
                    };
                    // The default cancellation token is passed, so this lookup ignores ct.
                    var helpItems = signatureHelpProvider.GetItems(
                        document,
                        pos,
                        triggerInfo,
                        default);
                    // A tooltip is set up only when at least one signature came back. Otherwise, e
                    // is left unchanged.
                    if (helpItems != null && helpItems.Items.Count > 0)
                    {
                        var param = new Veldevik.Syntax.CodeCompletion.ParameterInfo();
                        FillParameterInfo(helpItems, param);
                        // The applicable span marks the argument list the hint covers, converted
                        // back to editor points.
                        e.StartPosition = this.GetPositionFromPos(text, helpItems.ApplicableSpan.Start);
                        e.EndPosition = this.GetPositionFromPos(text, helpItems.ApplicableSpan.End);
                        e.Provider = param;
                        e.ToolTip = true;
                    }

                    break;

                case CodeCompletionType.ShowIntelliSense:
                case CodeCompletionType.ShowCompletionList:
                case CodeCompletionType.ShowCompletionListAfterCharInsert:
                case CodeCompletionType.ShowMemberList:
                case CodeCompletionType.ShowMemberListAfterCharInsert:
                    // With no completion service for the document's language, the method returns
                    // without setting a provider.
                    var completionService = CompletionService.GetService(document);
                    if (completionService == null)
                        return;
                    // A typed character becomes an insertion trigger. No character means an
                    // explicit invoke.
                    var completionTrigger = this.GetCompletionTrigger(e.KeyChar);
                    CompletionList? completionList = null;
                    try
                    {
                        // With Interval 0, the service is awaited directly on the caller's
                        // context. Otherwise, Task.Run moves the call to the thread pool and
                        // unwraps its task; both paths honor ct.
                        if (e.Interval == 0)
                        {
                            completionList = await completionService.GetCompletionsAsync(
                                document,
                                pos,
                                completionTrigger,
                                null,
                                null,
                                ct);
                        }
                        else
                        {
                            completionList = await Task.Run(
                                () => completionService.GetCompletionsAsync(
                                    document,
                                    pos,
                                    completionTrigger,
                                    null,
                                    null,
                                    ct),
                                ct);
                        }
                    }
                    catch
                    {
                    }

                    // Any exception, cancellation included, is swallowed above and leaves
                    // completionList null, so nothing is shown. An empty list also shows nothing.
                    if (completionList != null &&
                        completionList.ItemsList.Any<CompletionItem>())
                    {
                        var members = new RoslynListMembers();
                        // selIndex is the position among the members actually added, as computed
                        // by FillMembers.
                        FillMembers(
                            document.Id, completionList.ItemsList, members, out var selIndex);
                        members.Images = ScaledImages;
                        e.Provider = members;
                        e.ToolTip = false;

                        // compatibility with old Roslyn API (Span was replaced with DefaultSpan
                        // in new API version):
                        PropertyInfo spanProperty = typeof(Microsoft.CodeAnalysis.Completion.CompletionList)
                            .GetProperty("Span");
                        if (spanProperty is null)
                        {
                            spanProperty = typeof(Microsoft.CodeAnalysis.Completion.CompletionList)
                                .GetProperty("DefaultSpan");
                        }

                        // The span covers the partly typed word; for example, after typing "Con"
                        // it spans those three characters and CompletionName becomes "Con".
                        var span = (TextSpan)spanProperty.GetValue(completionList);

                        e.StartPosition = GetPositionFromPos(text, span.Start);
                        e.EndPosition = GetPositionFromPos(text, span.End);
                        e.CompletionName = text.GetSubText(span).ToString();
                        members.SelIndex = selIndex;
                        // Each request builds a new members object, so the handler is attached
                        // once per list.
                        members.ClosePopup += OnClosePopup;

                        // hack to avoid complete member processing in Roslyn code
                        members.InvokeChar = e.KeyChar;
                        // A suggestion-mode item makes the list require an explicit choice; see
                        // CodeCompletionFocusMode.
                        members.FocusMode = CodeCompletionFocusMode(
                            completionList,
                            selIndex);
                    }

                    break;

                case CodeCompletionType.QuickInfo:
                    // The offset is computed again, and a position outside the text shows no
                    // tooltip.
                    pos = GetPosFromPosition(text, position);
                    if (pos < 0)
                        return;
                    // QuickInfo may return null, and the provider is then null while ToolTip is
                    // still set to true.
                    e.Provider = QuickInfo(pos);
                    e.ToolTip = true;
                    break;

                case CodeCompletionType.CodeFix:
                    // A code fix request needs an ISyntaxError in CustomData. Anything else
                    // returns without a provider.
                    if (e.CustomData is not ISyntaxError error)
                        return;
                    var codeFixes = await GetCodeFixesAsync(
                        document,
                        error,
                        e.AllowMultipleDocuments,
                        ct);
                    if (codeFixes != null && codeFixes.Any())
                    {
                        var items = new CodeActionItems();
                        FillCodeFixes(codeFixes, items);
                        e.Provider = items;
                        e.ToolTip = false;
                        e.Button = true;
                        items.ShowDescriptions = true;
                        // NeedShow depends on the final item count, because nested actions can add
                        // several items per fix.
                        e.NeedShow = items.Count > 0;
                    }

                    break;

                case CodeCompletionType.CodeRefactor:
                    // The refactoring range comes from the start and end positions already set on
                    // e.
                    var codeRefactors = await GetCodeRefactorsAsync(
                        e.StartPosition,
                        e.EndPosition,
                        e.AllowMultipleDocuments,
                        ct);
                    if (codeRefactors != null && codeRefactors.Any())
                    {
                        var items = new CodeActionItems();
                        FillCodeRefactors(codeRefactors, items);
                        e.Provider = items;
                        e.ToolTip = false;
                        e.Button = true;
                        items.ShowDescriptions = true;
                        e.NeedShow = items.Count > 0;
                    }

                    break;

                case CodeCompletionType.GetActions:
                    // Here a missing error is allowed; fixes are skipped and refactorings are
                    // still gathered.
                    error = e.CustomData as ISyntaxError;
                    CodeActionItems? actions = null;
                    if (error != null)
                    {
                        codeFixes = await GetCodeFixesAsync(
                            document,
                            error,
                            e.AllowMultipleDocuments,
                            ct);
                        if (codeFixes != null && codeFixes.Any())
                        {
                            actions = new CodeActionItems();
                            FillCodeFixes(codeFixes, actions);
                        }
                    }

                    // Refactorings are queried even when fixes were found, and both end up in one
                    // list.
                    codeRefactors = await GetCodeRefactorsAsync(
                        e.StartPosition,
                        e.EndPosition,
                        e.AllowMultipleDocuments,
                        ct);
                    if (codeRefactors != null && codeRefactors.Any())
                    {
                        if (actions == null)
                            actions = new CodeActionItems();
                        // A blank CodeActionItem is inserted as a separator, but only when fixes
                        // already precede the refactorings.
                        if (actions.Count > 0)
                            actions.Add(new CodeActionItem());
                        FillCodeRefactors(codeRefactors, actions);
                    }

                    // When neither fixes nor refactorings were found, e keeps whatever provider it
                    // had.
                    if (actions != null)
                    {
                        e.Provider = actions;
                        e.ToolTip = false;
                        e.Button = true;
                        actions.ShowDescriptions = true;
                        e.NeedShow = actions.Count > 0;
                    }

                    break;
            }
        }

        /// <summary>
        /// Gets <see cref="SyntaxTree"/> from document.
        /// </summary>
        protected virtual bool GetSyntaxTree(Document document, out SyntaxTree? tree)
        {
            tree = null;

            // A tree that has not been parsed yet is computed with a blocking wait on Result.
            if (!document.TryGetSyntaxTree(out tree))
            {
                tree = document.GetSyntaxTreeAsync().Result;
            }

            return tree != null;
        }

        /// <summary>
        /// Gets the document with the specified identifier from the solution.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <returns>The document.</returns>
        protected virtual Document? GetDocument(DocumentId documentId)
        {
            if (documentId is not null && roslynSolution is not null)
            {
                // Unlike the Document property, any id may be resolved here, including documents
                // that belong to other repositories.
                return roslynSolution.Solution?.GetDocument(documentId);
            }

            return null;
        }

        /// <summary>
        /// Gets <see cref="Document"/> with valid <see cref="SourceText"/> and
        /// <see cref="SyntaxTree"/>.
        /// </summary>
        protected virtual bool GetDocumentTextAndTree(
            out Document? document,
            out SourceText? text,
            out SyntaxTree? tree)
        {
            text = null;
            tree = null;
            document = Document;
            if (document == null)
                return false;
            // If either the tree or the text is not cached, the tree is fetched with a blocking
            // wait and the text is taken from that tree, so the two always describe the same
            // snapshot.
            if (!document.TryGetSyntaxTree(out tree) || !document.TryGetText(out text))
            {
                tree = document.GetSyntaxTreeAsync().Result;
                text = tree.GetText();
            }

            return text != null && tree != null;
        }

        /// <summary>
        /// Appends matching blocks for the specified node.
        /// </summary>
        protected virtual void GetMatchingBlocksAt(
            SourceText text,
            SyntaxNode node,
            int position,
            IList<IRange> ranges)
        {
        }

        /// <summary>
        /// Gets whether item selection of code completion can be changed to a custom one sent by user.
        /// </summary>
        protected virtual ItemFocusMode CodeCompletionFocusMode(
            CompletionList data,
            int selectedIndex)
        {
            // A suggestion-mode item forces the list to need an explicit choice; without one the
            // default focus applies. The selected index is not consulted by the base
            // implementation.
            return data.SuggestionModeItem == null
                    ? ItemFocusMode.Default : ItemFocusMode.ForceCodeClick;
        }

        /// <summary>
        /// Gets semantic model and syntax tree from the first document.
        /// </summary>
        public virtual bool GetModel(out SemanticModel? model, out SyntaxTree? tree)
        {
            tree = null;
            model = null;
            var doc = Document;
            if (doc == null)
                return false;

            // A model that has not been computed is built with a blocking wait.
            if (!doc.TryGetSemanticModel(out model))
            {
                model = doc.GetSemanticModelAsync().Result;
            }

            // The tree is taken from the model, not from the document, so the pair always matches.
            tree = model?.SyntaxTree;

            return model != null && tree != null;
        }

        private TextSpan GetBlockNodeSpan(SyntaxNode root, TextSpan span)
        {
            var result = span;
            // Starts from the innermost node covering the span and climbs toward the root.
            SyntaxNode node = root.FindNode(result);
            while (node != null && node.Parent != null)
            {
                // The first ancestor, or the node itself, that is a block node at span.End is
                // widened one level to its parent, so the statement that owns the block is
                // formatted too.
                if (IsBlockNode(node, span.End))
                {
                    node = node.Parent;
                    break;
                }

                // When no block node is found, the loop stops at the root node, which has no
                // parent, and the whole document span is returned.
                node = node.Parent;
            }

            result = node.Span;
            return result;
        }

        /// <summary>
        /// Updates a start and the end of the selected text for use in the debugger to execute.
        /// </summary>
        protected virtual bool TryGetBreakpointSpan(
            SyntaxTree? tree,
            int position,
            CancellationToken cancellationToken,
            out TextSpan breakpointSpan)
        {
            // Base hook: no breakpoint span, so GetBreakpointStatementAtPosition returns an empty
            // range.
            breakpointSpan = default;
            return false;
        }

        /// <summary>
        /// Performs smart format.
        /// </summary>
        public virtual bool SmartFormat(
            ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList operations)
        {
            // Formatting needs the document, text and tree. Without them nothing changes and false
            // is returned.
            if (!GetDocumentTextAndTree(out var document, out var text, out var tree))
                return false;
            var root = tree.GetRoot();
            // The start moves one character back, clamped at 0, so a token ending right at the
            // selection start is included.
            var startPos = Math.Max(GetPosFromPosition(text, start) - 1, 0);
            var endPos = GetPosFromPosition(text, end);
            // A failed end lookup, or a start past the end, cancels the format.
            if (startPos < 0 || endPos < 0 || startPos > endPos)
                return false;

            TextSpan span;
            // Extended mode widens the span to the enclosing block's parent via GetBlockNodeSpan;
            // otherwise the exact selection is formatted.
            if (extended)
                span = GetBlockNodeSpan(root, new TextSpan(startPos, endPos - startPos));
            else
                span = new TextSpan(startPos, endPos - startPos);

            // text is passed by ref and comes back as the formatted text, which the end-point
            // conversion at the bottom relies on.
            var changes = SmartFormat(document, tree, ref text, span, useSpaces, spacesInTab);
            // oldPos keeps the original end offset, so each change is compared against the
            // selection before any shifting.
            var oldPos = endPos;
            foreach (var change in changes)
            {
                var linePos = tree.GetLineSpan(change.Span);
                // IsValidChange filters changes by line. For a single-line selection, only changes
                // whose lines cover that line are kept.
                if (IsValidChange(linePos, start, end))
                {
                    // Each kept change becomes an undo entry, with its points taken from the
                    // original tree's line spans.
                    operations.Add(new TextUndo(
                        GetPointFromLinePos(linePos.StartLinePosition),
                        GetPointFromLinePos(linePos.EndLinePosition),
                        change.NewText,
                        null));

                    // A change starting at or before the original end shifts the end by the length
                    // difference; for example, replacing 4 characters with 1 at offset 10 moves an
                    // end of 50 to 47.
                    if (oldPos >= change.Span.Start)
                        endPos = endPos - change.Span.Length + change.NewText.Length;
                }
            }

            if (text != null)
            {
                // The shifted end is clamped to the formatted text before it becomes the new end
                // point returned to the caller.
                endPos = Math.Max(0, Math.Min(endPos, text.Length));
                var endLine = text.Lines.GetLinePosition(endPos);
                end = GetPointFromLinePos(endLine);
            }

            return true;
        }

        /// <summary>
        /// Performs smart capitalization for the specified range.
        /// </summary>
        public virtual void SmartCapitalize(Point start, Point end, ITextUndoList operations)
        {
        }

        /// <summary>
        /// Performs smart format.
        /// </summary>
        public virtual bool SmartFormat(
            ref Point position, bool useSpaces, int spacesInTab, ITextUndoList operations)
        {
            if (!GetDocumentTextAndTree(out var document, out var text, out var tree))
                return false;
            // The root is read through GetRootAsync with a blocking wait on Result.
            var root = tree.GetRootAsync().Result;
            // The character before the caret, clamped at column 0, picks the token whose statement
            // gets reformatted.
            var startPos = GetPosFromPosition(
                text,
                new Point(Math.Max(position.X - 1, 0), position.Y));
            var endPos = GetPosFromPosition(text, position);
            // Either lookup failing cancels the format.
            if (startPos < 0 || endPos < 0)
                return false;

            var token = root.FindToken(startPos);
            if (token.Parent == null)
                return false;
            var startNode = token.Parent;
            // When the token belongs to a block, formatting starts from the block's parent, so the
            // owning statement is indented together with it.
            if (IsBlockSyntax(startNode) && startNode.Parent != null)
            {
                // smart indent formatting needs to format not only the block node
                // but its parent:
                startNode = startNode.Parent;
            }

            // Subclasses can veto formatting for some nodes; the base allows every node.
            if (!IsValidSmartFormatNode(startNode))
                return false;

            // The span runs from the node's full start, leading trivia included, to the caret; for
            // example, a full start of 100 and a caret at 140 give the span (100, 40).
            var span = new TextSpan(
                startNode.FullSpan.Start, endPos - startNode.FullSpan.Start);

            var changes = SmartFormat(document, tree, ref text, span, useSpaces, spacesInTab);

            // startPos is reused to hold the original caret offset, for comparing against each
            // change.
            startPos = endPos;
            foreach (var change in changes)
            {
                var linePos = tree.GetLineSpan(change.Span);
                // The base IsValidChange overload for a span accepts every change.
                if (IsValidChange(linePos, span))
                {
                    operations.Add(new TextUndo(
                        GetPointFromLinePos(linePos.StartLinePosition),
                        GetPointFromLinePos(linePos.EndLinePosition),
                        change.NewText,
                        null));

                    // Same shift rule as the range overload: changes at or before the caret move
                    // it by the difference between the new and old lengths.
                    if (startPos >= change.Span.Start)
                        endPos = endPos - change.Span.Length + change.NewText.Length;
                }
            }

            if (text != null)
            {
                endPos = Math.Max(0, Math.Min(endPos, text.Length));
                var endLine = text.Lines.GetLinePosition(endPos);
                // The caret is moved to where the original caret offset lands in the formatted
                // text.
                position = GetPointFromLinePos(endLine);
            }

            return true;
        }

        /// <summary>
        /// Gets whether it is valid to perform indenting for the specified node.
        /// </summary>
        protected virtual bool IsValidSmartFormatNode(SyntaxNode node) => true;

        /// <summary>
        /// Gets indent at the specified (zero-based) text line.
        /// </summary>
        /// <param name="index">The line index, zero-based.</param>
        /// <param name="autoIndent">The AutoIndent option.</param>
        /// <param name="useSpaces">The UseSpaces option.</param>
        /// <param name="spacesInTab">The SpacesInTab option.</param>
        public virtual string? GetSmartIndent(int index, bool autoIndent, bool useSpaces, int spacesInTab)
        {
            // When the indent service is allowed, its answer comes first, and the syntax-tree walk
            // below runs only when the service gives a negative value.
            if (CanUseIndentService(index))
            {
                var provider = new IndentationProvider();
                // The result is a width in columns, not in characters.
                var result = GetSmartIndent(provider, index, useSpaces, spacesInTab);
                if (result > 0)
                {
                    // In space mode the width is all spaces. In tab mode, for example, a width of
                    // 10 with 4 spaces per tab gives two tabs and two spaces. Tab mode divides by
                    // spacesInTab, so it needs a positive value.
                    if (useSpaces)
                        return new string(' ', result);
                    return new string('\t', result / spacesInTab)
                        + new string(' ', result % spacesInTab);
                }
                else if (result == 0)
                {
                    // Zero means no indent and returns an empty string. Note that GetSmartIndent
                    // returns 0 whenever there is no document.
                    return string.Empty;
                }
            }

            if (!GetDocumentTextAndTree(out _, out var text, out var tree))
                return null;
            var root = tree.GetRoot();
            // The offset of the start of the requested line, column 0.
            var pos = this.GetPosFromPosition(text, new Point(0, index));
            if (pos >= 0)
            {
                // The token just before the line start, usually the last token of the previous
                // line, decides the context.
                var token = root.FindToken(pos > 0 ? pos - 1 : pos);
                if (token.Parent != null)
                {
                    var node = token.Parent;
                    // Unless IsIndentToken accepts the token, the walk climbs to the nearest block
                    // node containing the line start.
                    if (!this.IsIndentToken(token, pos))
                    {
                        // The base IsBlockNode returns false, so in the base class this walk
                        // reaches null and the indent comes back empty.
                        while (node != null && !IsIndentNode(node, pos))
                            node = node.Parent;
                    }

                    var leading = string.Empty;
                    if (node != null)
                    {
                        // Trivia on lines above the node's first line is skipped, so blank lines
                        // and comments above a block do not count.
                        var nodePos = GetPositionFromPos(text, node.SpanStart);
                        foreach (var t in node.GetLeadingTrivia())
                        {
                            if (GetPositionFromPos(text, t.SpanStart).Y < nodePos.Y)
                                continue;
                            var value = t.ToFullString();
                            // Collection stops at the first trivia that is not whitespace, or at a
                            // CRLF once some whitespace has been gathered.
                            if (!string.IsNullOrWhiteSpace(value) ||
                                (value == "\r\n" && leading != string.Empty))
                            {
                                break;
                            }
                            else
                            if (value != "\r\n" && value.Trim() == string.Empty)
                                leading += value;
                        }

                        if (autoIndent)
                        {
                            // The token at the line start itself, not the one before it, decides
                            // whether the line closes the block.
                            token = root.FindToken(pos);
                            // A closing token keeps the block's own indent. Any other line gets
                            // one extra level: spacesInTab spaces in space mode or one tab.
                            if (IsCloseToken(token, pos))
                                return leading;
                            else
                            if (useSpaces)
                                return new string(' ', spacesInTab) + leading;
                            else
                                return "\t" + leading;
                        }
                    }

                    // Without autoIndent, the node's own leading whitespace is returned unchanged.
                    return leading;
                }
            }

            return null;
        }

        /// <inheritdoc/>
        public virtual async Task<IEnumerable<ReferencedSymbol>> FindReferencesAsync(
            ISymbol symbol,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            // allDocuments searches the whole solution. Otherwise the search is limited to a set
            // holding only this repository's document.
            return await (allDocuments ? SymbolFinder.FindReferencesAsync(symbol, roslynSolution.Solution, cancellationToken)
                : SymbolFinder.FindReferencesAsync(symbol, roslynSolution.Solution, ImmutableHashSet<Document>.Empty.Add(Document), cancellationToken))
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public virtual async Task<IEnumerable<ISymbol>> FindImplementations(
            ISymbol symbol,
            CancellationToken cancellationToken)
        {
            // The project set argument is null, so the search covers all projects in the solution.
            return await SymbolFinder.FindImplementationsAsync(symbol, roslynSolution.Solution, null, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public virtual async Task<IList<ICodeFix>?> GetCodeFixesAsync(
            ISyntaxError error, bool allDocuments, CancellationToken cancellationToken)
        {
            var document = Document;
            if (document == null)
                return null;
            // Delegates to the protected overload with the document resolved from DocumentId.
            return await GetCodeFixesAsync(document, error, allDocuments, cancellationToken);
        }

        /// <inheritdoc/>
        public virtual async Task<bool> HasCodeFixesAsync(
            ISyntaxError error, bool allDocuments, CancellationToken cancellationToken)
        {
            var document = Document;
            if (document == null)
                return false;
            // Returns false without a document, without querying any code fix provider.
            return await HasCodeFixesAsync(document, error, allDocuments, cancellationToken);
        }

        /// <inheritdoc/>
        public virtual async Task<bool> HasCodeRefactorsAsync(
            Point startPos,
            Point endPos,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            var document = Document;
            if (document == null)
                return false;
            // The text is awaited here rather than blocked on, unlike the synchronous properties.
            var text = await document.GetTextAsync(cancellationToken);
            var start = GetPosFromPosition(text, startPos);
            var end = GetPosFromPosition(text, endPos);
            // An invalid start point yields false. An invalid end is handled by the length rule
            // below.
            if (start < 0)
                return false;
            // The length is the distance from start to end, or 0 when end does not lie past start;
            // for example, positions 40 and 52 give the span (40, 12).
            var textSpan = new TextSpan(start, end > start ? end - start : 0);
            return await HasCodeRefactorsAsync(
                document, textSpan, allDocuments, cancellationToken);
        }

        /// <inheritdoc/>
        public virtual async Task<IList<ICodeRefactor>?> GetCodeRefactorsAsync(
            Point startPos, Point endPos, bool allDocuments, CancellationToken cancellationToken)
        {
            var document = Document;
            if (document == null)
                return null;
            var text = await document.GetTextAsync(cancellationToken);
            var start = GetPosFromPosition(text, startPos);
            var end = GetPosFromPosition(text, endPos);
            // Unlike HasCodeRefactorsAsync, there is no start check here, so an invalid start
            // reaches the span constructor as -1.
            var textSpan = new TextSpan(start, end > start ? end - start : 0);
            // CancellationToken.None is passed, so the caller's token only covers reading the text
            // above.
            return await GetCodeRefactorsAsync(
                document, textSpan, allDocuments, CancellationToken.None);
        }

        /// <summary>
        /// Gets whether roslyn indenting service can be used to provide indenting.
        /// </summary>
        protected virtual bool CanUseIndentService(int index)
        {
            // The base ignores the line index and only reads UseIndentService.
            return UseIndentService;
        }

        /// <summary>
        /// Gets whether code completion item should be shown in code completion list.
        /// </summary>
        protected virtual bool ShouldShowCompletionItem(CompletionItem item)
        {
            // The base setting shows everything, so the flag check below runs only when a subclass
            // turns this off.
            if (ShowItemsFromUnimportedNamespaces)
                return true;
            if (completionItemFlags is null)
                return true;
            try
            {
                // The flags property is read by reflection and its raw value is compared with 2:
                // items below 2 are shown and the rest are hidden.
                var val = (int)completionItemFlags.GetValue(item);
                return val < 2;
            }
            catch
            {
                // Any reflection failure shows the item rather than hiding it.
                return true;
            }
        }

        /// <summary>
        /// Gets indent at the specified (zero-based) text line with the specified formatting options.
        /// </summary>
        protected virtual int GetSmartIndent(
            IIndentationProvider provider, int index, bool useSpaces, int spacesInTab)
        {
            var document = Document;
            if (document == null)
                return 0;
            // The provider is given the document, the zero-based line index and the tab settings.
            return provider.GetIndent(document, index, useSpaces, spacesInTab);
        }

        /// <summary>
        /// Gets nested actions for the <see cref="CodeAction"/>.
        /// </summary>
        protected IEnumerable<CodeAction>? GetChildActions(CodeAction codeAction)
        {
            // NestedCodeActions is a non-public instance property found by reflection, so its
            // absence on an action type simply yields null.
            var propInfo = codeAction.GetType().GetProperty(
                "NestedCodeActions",
                BindingFlags.NonPublic | BindingFlags.Instance);
            // Anything that is not a sequence of CodeAction becomes null through the as cast.
            return propInfo?.GetValue(codeAction) as IEnumerable<CodeAction>;
        }

        /// <summary>
        /// Adds code fix to internal collection.
        /// </summary>
        protected virtual void AddCodeFix(
            CodeAction? codeAction, Document document, bool allDocuments, IList<ICodeFix> codeFixes)
        {
            if (codeAction == null)
                return;
            var childActions = GetChildActions(codeAction);
            // An action with children is flattened: only children that CanBeApplied accepts are
            // added, recursively, and the parent itself is not added.
            if (childActions != null && childActions.Any())
            {
                foreach (var r in childActions)
                {
                    if (r.CanBeApplied(document, allDocuments))
                    {
                        AddCodeFix(r, document, allDocuments, codeFixes);
                    }
                }
            }
            else
            {
                // Leaf actions become a CodeFix whose description is the action's title.
                var codeFix = new Veldevik.Syntax.CodeFix();
                codeFix.Description = codeAction.Title;
                // The text changes are computed lazily, when the editor asks for them. Any
                // exception while applying the action yields null instead of propagating.
                codeFix.GetTextChangesAsync = async cancellationToken =>
                {
                    try
                    {
                        return await GetTextChanges(
                            codeAction, document.Id, allDocuments, cancellationToken);
                    }
                    catch
                    {
                        return null;
                    }
                };
                codeFixes.Add(codeFix);
            }
        }

        /// <summary>
        /// Adds code forefactor to internal collection.
        /// </summary>
        protected virtual void AddCodeRefactor(
            CodeAction? codeAction,
            Document document,
            bool allDocuments,
            IList<ICodeRefactor> codeRefactors)
        {
            if (codeAction == null)
                return;
            // The action title is copied into the description, name, action name and action
            // description.
            var codeRefactor = new CodeRefactor();
            codeRefactor.Description = codeAction.Title;
            codeRefactor.Name = codeAction.Title;
            codeRefactor.ActionName = codeAction.Title;
            codeRefactor.ActionDescription = codeAction.Title;
            // As with fixes, the changes are computed on demand and exceptions turn into a null
            // result.
            codeRefactor.GetTextChangesAsync = async (cancellationToken) =>
            {
                try
                {
                    return await GetTextChanges(
                        codeAction, document.Id, allDocuments, cancellationToken);
                }
                catch
                {
                    return null;
                }
            };
            // Unlike fixes, the parent refactoring is always added, and its applicable children
            // are nested under its Children list.
            codeRefactors.Add(codeRefactor);
            var childActions = GetChildActions(codeAction);
            if (childActions != null && childActions.Any())
            {
                foreach (var r in childActions)
                {
                    if (r.CanBeApplied(document, allDocuments))
                    {
                        AddCodeRefactor(r, document, allDocuments, codeRefactor.Children);
                    }
                }
            }
        }

        /// <inheritdoc/>
        protected virtual async Task<IList<ICodeFix>?> GetCodeFixesAsync(
            Document document,
            ISyntaxError error,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            // Fixes need the Roslyn Diagnostic stored in the error's UserData. Errors from other
            // sources return null.
            if (error.UserData is not Diagnostic diagnostic)
                return null;
            // The diagnostic's source span is the range the fix providers are asked about.
            var textSpan = diagnostic.Location.SourceSpan;
            ICodeFixServiceProvider codeFixService = new CodeFixServiceProvider();
            IEnumerable<CodeFixCollection> fixes =
                await codeFixService.GetCodeFixes(
                    document, textSpan, diagnostic, allDocuments, cancellationToken);
            // No fixes returns null rather than an empty list, and callers check for both.
            if (fixes == null || !fixes.Any())
                return null;
            var result = new List<ICodeFix>();
            foreach (var fix in fixes)
            {
                // Every collection's fixes are flattened into one list in provider order, with
                // nested actions expanded by AddCodeFix.
                foreach (var f in fix.Fixes)
                {
                    AddCodeFix(f.Action, document, allDocuments, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets whether quick actions list contains any actions which can be applied to the specified error.
        /// </summary>
        protected virtual async Task<bool> HasCodeFixesAsync(
            Document document,
            ISyntaxError? error,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            // A null error, or one without a Diagnostic, has no fixes.
            if (error?.UserData is not Diagnostic diagnostic)
                return false;
            var textSpan = diagnostic.Location.SourceSpan;
            ICodeFixServiceProvider codeFixService = new CodeFixServiceProvider();
            return await codeFixService.HasCodeFixes(
                document, textSpan, diagnostic, allDocuments, cancellationToken);
        }

        /// <inheritdoc/>
        protected virtual async Task<IList<ICodeRefactor>?> GetCodeRefactorsAsync(
            Document document,
            TextSpan textSpan,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            ICodeRefactoringServiceProvider refactoringService = new CodeRefactoringServiceProvider();
            var refactorings = await refactoringService.GetRefactoringsAsync(
                document, textSpan, allDocuments, cancellationToken);
            // No refactorings returns null rather than an empty list.
            if (refactorings == null || !refactorings.Any())
                return null;
            var result = new List<ICodeRefactor>();
            foreach (var refactoring in refactorings)
            {
                foreach (var action in refactoring.Actions)
                {
                    // Each refactoring's actions are added in order, each carrying its nested
                    // actions as children.
                    AddCodeRefactor(action, document, allDocuments, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets whether quick action list contains any actions which can be applied.
        /// </summary>
        protected virtual async Task<bool> HasCodeRefactorsAsync(
            Document document,
            TextSpan textSpan,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            ICodeRefactoringServiceProvider refactoringService = new CodeRefactoringServiceProvider();
            // A yes-or-no query that does not build CodeRefactor items.
            return await refactoringService.HasCodeRefactors(
                document, textSpan, allDocuments, cancellationToken);
        }

        /// <summary>
        /// Applies the code action and returns the list of the text changes.
        /// </summary>
        /// <param name="codeAction">The code action.</param>
        /// <param name="documenId">The document ID.</param>
        /// <param name="allDocuments">True to check all documents.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        protected virtual async Task<ITextUndoList?> GetTextChanges(
            CodeAction codeAction,
            DocumentId documenId,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            // The current solution snapshot is the baseline against which the action's changed
            // solution is compared.
            var solutuon = roslynSolution?.Solution;
            if (solutuon == null)
                return null;
            var changes = new TextUndoList();
            // Getting the operations runs the code action, which can be expensive.
            var operations = await codeAction.GetOperationsAsync(cancellationToken);
            foreach (var operation in operations)
            {
                // Only operations that apply a changed solution contribute; every other operation
                // type is ignored.
                if (operation is ApplyChangesOperation op)
                {
                    // The changed solution is compared against the current one, project by
                    // project.
                    var projChanges = op.ChangedSolution.GetChanges(solutuon);
                    foreach (var proj in projChanges.GetProjectChanges())
                    {
                        var changedDocuments = proj.GetChangedDocuments();
                        foreach (var docId in changedDocuments)
                        {
                            // Only this document's changes are kept unless allDocuments is set, in
                            // which case every changed document contributes.
                            if (docId == documenId || allDocuments == true)
                            {
                                // The text changes come from comparing the new document with the
                                // original one.
                                var origDocument = proj.OldProject.Solution.GetDocument(docId);
                                var textChanges = await proj.NewProject.Solution.GetDocument(docId)
                                    .GetTextChangesAsync(origDocument, cancellationToken);
                                // The line spans come from the original tree, because each
                                // change's span refers to offsets in the unchanged text.
                                var tree = await origDocument.GetSyntaxTreeAsync(cancellationToken);
                                foreach (var textChange in textChanges)
                                {
                                    // The base IsValidChange accepts every change.
                                    if (IsValidChange(tree, textChange))
                                    {
                                        var linePos = tree.GetLineSpan(
                                            textChange.Span);
                                        // Each undo entry carries the original file path, so the
                                        // editor can route it to the right file.
                                        changes.Add(new TextUndo(
                                            GetPointFromLinePos(linePos.StartLinePosition),
                                            GetPointFromLinePos(linePos.EndLinePosition),
                                            textChange.NewText,
                                            origDocument.FilePath));
                                    }
                                }
                            }
                        }

                        // Added documents are included only in multi-document mode.
                        if(allDocuments)
                        {
                            var addedDocuments = proj.GetAddedDocuments();
                            foreach (var docId in addedDocuments)
                            {
                                var origDocument = proj.NewProject.Solution.GetDocument(docId);
                                var text = await origDocument.GetTextAsync(cancellationToken);
                                // A new document becomes one insertion of its whole text at point
                                // (0, 0), tagged with the document's Name rather than its
                                // FilePath.
                                changes.Add(new TextUndo(0, 0, text.ToString(), origDocument.Name));
                            }
                        }
                    }
                }
            }

            // The returned list is never null here, though it can be empty.
            return changes;
        }

        /// @exclude
        protected virtual SyntaxNode GetDeclarationNode(SyntaxNode node, int pos)
        {
            // Base hook: the node itself is resolved. Subclasses can map it to a more suitable
            // node, for example a name inside an invocation.
            return node;
        }

        /// @exclude
        protected virtual ISymbol? FindDeclaration(
            SemanticModel model, SyntaxNode node, bool includeCandidates = true, int pos = -1)
        {
            node = this.GetDeclarationNode(node, pos);
            // A node that declares something resolves to the declared symbol first.
            var result = model?.GetDeclaredSymbol(node);
            if (result != null)
                return result;
            var symbolInfo = model.GetSymbolInfo(node);
            // Next comes the bound symbol, then the first candidate symbol when candidates are
            // allowed.
            result = symbolInfo.Symbol ?? (includeCandidates ? symbolInfo.CandidateSymbols.FirstOrDefault()
                    : null);
            if (result != null)
                return result;
            // As a last attempt, the first descendant node in document order is tried.
            var firstInvocation = node.DescendantNodes().FirstOrDefault();
            if (firstInvocation != null)
            {
                // With pos at -1 the descendant is always tried; otherwise it must contain pos,
                // with both ends inclusive.
                if (pos < 0 || (firstInvocation.Span.Start <= pos && firstInvocation.Span.End >= pos))
                {
                    symbolInfo = model.GetSymbolInfo(firstInvocation);
                    if (symbolInfo.Symbol == null)
                        return includeCandidates ? symbolInfo.CandidateSymbols.FirstOrDefault() : null;
                    return symbolInfo.Symbol;
                }
            }

            return null;
        }

        /// @exclude
        protected virtual bool IsValidReferenceToken(SyntaxToken token)
        {
            return true;
        }

        /// @exclude
        public virtual ISymbol? FindDeclaration(
            SemanticModel? model, Point position, bool includeCandidates = true)
        {
            // The tree comes from the model, so the position is resolved against the same snapshot
            // the model was built from.
            var tree = model?.SyntaxTree;
            if (tree == null)
                return null;
            var pos = 0;
            // FindTokenAt fills in pos, and IsValidReferenceToken can reject the token it finds.
            if (this.FindTokenAt(tree, position, out var node, out pos) && IsValidReferenceToken(node))
            {
                var parent = node.Parent;
                if (parent != null)
                {
                    // The parent's span must contain pos, with both ends inclusive; for example, a
                    // parent spanning offsets 20 to 25 accepts 20 and 25.
                    if (parent.Span.Start <= pos)
                    {
                        if (parent.Span.End >= pos)
                        {
                            // pos is passed on, so the descendant fallback in FindDeclaration only
                            // considers nodes around the caret.
                            return FindDeclaration(model, parent, includeCandidates, pos);
                        }
                    }
                }
            }

            return null;
        }

        /// @exclude
        protected virtual bool FindNodeAt(
            SyntaxTree tree, Point position, out SyntaxNode? node, out int pos)
        {
            // The node is the parent of the token at the point, or null when the point cannot be
            // mapped.
            if (FindTokenAt(tree, position, out var token, out pos))
            {
                node = token.Parent;
            }
            else
            {
                node = null;
            }

            if (node != null)
            {
                if (node.Span.Start <= pos)
                {
                    // True only when the node's span contains pos, with both ends inclusive.
                    return node.Span.End >= pos;
                }
            }

            return false;
        }

        /// @exclude
        protected virtual bool FindTokenAt(
            SyntaxTree tree, Point position, out SyntaxToken token, out int pos)
        {
            token = default;
            pos = -1;
            var root = tree.GetRoot();
            var text = tree.GetText();
            pos = this.GetPosFromPosition(text, position);
            // Unlike GetRangeAt, an offset equal to the root's end is accepted here.
            if (pos < 0 || pos > root.Span.End)
                return false;
            // FindToken returns the token whose full span contains pos, so an offset that falls in
            // whitespace or comments returns the next token.
            token = root.FindToken(pos);
            return true;
        }

        /// @exclude
        protected virtual Point GetPointFromLinePos(LinePosition linePos)
        {
            // X is the character and Y the line, the same convention as GetPositionFromPos.
            return new Point(linePos.Character, linePos.Line);
        }

        /// @exclude
        protected virtual OptionSet GetCustomFormattingOptions(OptionSet options)
        {
            // Without subscribers, the options are returned unchanged.
            if (CustomFormattingOptions != null)
            {
                var e = new FormattingOptionsEventArgs(options);
                // Every handler receives the same event args object, so with several handlers the
                // last one to assign Options decides the result.
                CustomFormattingOptions(this, e);
                return e.Options;
            }

            return options;
        }

        /// @exclude
        protected virtual OptionSet GetFormatOptions(
            OptionSet options, SyntaxNode root, bool useSpaces, int spacesInTab)
        {
            // UseTabs is the inverse of useSpaces, set for the root's language.
            options = options.WithChangedOption(
                FormattingOptions.UseTabs, root.Language, !useSpaces);
            // Tab size and indentation size both take spacesInTab, so one indent level equals one
            // tab width.
            options = options.WithChangedOption(
                FormattingOptions.TabSize, root.Language, spacesInTab);
            options = options.WithChangedOption(
                FormattingOptions.IndentationSize, root.Language, spacesInTab);
            // The custom handlers run last and can override any of the three settings above.
            return GetCustomFormattingOptions(options);
        }

        /// @exclude
        protected virtual IEnumerable<TextChange> SmartFormat(
            Document document,
            SyntaxTree tree,
            ref SourceText? text,
            TextSpan span,
            bool useSpaces,
            int spacesInTab)
        {
            try
            {
                // UseFormattService defaults to false, so the Formatter.Format path below is the
                // default. Setting it to true routes through FormatChanges instead.
                if (!UseFormattService)
                {
                    var root = tree.GetRoot();
                    var options = GetFormatOptions(
                        roslynSolution.Workspace.Options, root, useSpaces, spacesInTab);
                    var document2 = document;
                    // The whole root is passed, but only the given span is formatted.
                    var newRoot = Formatter.Format(root, span, roslynSolution.Workspace, options);
                    // CreateFormattedDocument lets subclasses adjust the result; the base simply
                    // swaps in the new root.
                    document2 = CreateFormattedDocument(document, newRoot, span, useSpaces, spacesInTab);
                    // The changes are found by comparing the formatted document with the original,
                    // using blocking waits on Result.
                    var result = document2?.GetTextChangesAsync(document).Result;
                    // text receives the formatted text, which callers use to place the caret or
                    // selection end afterwards.
                    text = document2?.GetTextAsync().Result;
                    return result;
                }
            }
            catch
            {
                // Any exception during formatting yields an empty change list, so nothing is
                // applied.
                return new List<TextChange>();
            }

            return FormatChanges(document, tree, ref text, span, useSpaces, spacesInTab);
        }

        /// @exclude
        protected virtual IEnumerable<TextChange>? FormatChanges(
            Document document,
            SyntaxTree tree,
            ref SourceText? text,
            TextSpan span,
            bool useSpaces,
            int spacesInTab)
        {
            // Subclasses can supply edits to apply before formatting; the base supplies none.
            var oldChanges = PreProcessFormatChanges(document, tree, text, span);
            if (oldChanges != null && oldChanges.Any())
            {
                // The pre-edits are applied first and the tree is reparsed from the edited text,
                // so the formatter sees them.
                var text2 = text.WithChanges(oldChanges);
                tree = tree.WithChangedText(text2);
                var root = tree.GetRoot();
                var options = GetFormatOptions(
                    roslynSolution.Workspace.Options, root, useSpaces, spacesInTab);

                // The span is not adjusted for the pre-edits, so it is applied to the reparsed
                // root as is.
                var newChanges = Formatter.GetFormattedTextChanges(
                    root, span, roslynSolution.Workspace, options);
                if (newChanges.Count != 0)
                {
                    var text3 = text2.WithChanges(newChanges);
                    // The pre-edits and formatting edits are merged into one change list, and text
                    // becomes the fully edited text.
                    oldChanges = MergeChanges(text3, oldChanges, newChanges);
                    text = text3;
                }
            }
            else
            {
                try
                {
                    // Without pre-edits, the formatter's changes are returned directly and text
                    // receives the formatted text. Only this path has a catch that turns
                    // exceptions into an empty list.
                    var root = tree.GetRoot();
                    var options = GetFormatOptions(
                        roslynSolution.Workspace.Options, root, useSpaces, spacesInTab);
                    oldChanges = Formatter.GetFormattedTextChanges(
                        root, span, roslynSolution.Workspace, options);
                    text = text.WithChanges(oldChanges);
                }
                catch
                {
                    return new List<TextChange>();
                }
            }

            return oldChanges;
        }

        /// @exclude
        protected virtual IEnumerable<TextChange>? PreProcessFormatChanges(
            Document document, SyntaxTree tree, SourceText text, TextSpan span)
        {
            // Base hook: no pre-format edits.
            return null;
        }

        /// @exclude
        protected virtual IList<TextChange> MergeChanges(
            SourceText text, IEnumerable<TextChange> oldChanges, IEnumerable<TextChange> newChanges)
        {
            // When either list is empty, the other list is returned as it is, without merging.
            if (!oldChanges.Any())
                return newChanges.ToList();
            if (!newChanges.Any())
                return oldChanges.ToList();
            // Both lists are non-empty, so the merge is left to the MergeChanges extension on the
            // source text.
            return text.MergeChanges(oldChanges, newChanges);
        }

        /// @exclude
        protected virtual bool IsValidChange(SyntaxTree tree, TextChange textChange)
        {
            return true;
        }

        /// @exclude
        protected virtual bool IsValidChange(
            FileLinePositionSpan linePos, Point start, Point end)
        {
            if (start.Y == end.Y)
            {
                return linePos.StartLinePosition.Line <= start.Y
                    && linePos.EndLinePosition.Line >= end.Y;
            }

            // Selections spanning several lines accept every change.
            return true;
        }

        /// @exclude
        protected virtual bool IsValidChange(
            FileLinePositionSpan linePos, TextSpan span)
        {
            // Base hook: every change inside the caret-format span is accepted.
            return true;
        }

        /// @exclude
        protected virtual Document CreateFormattedDocument(
            Document document, SyntaxNode newRoot, TextSpan span, bool useSpaces, int spacesInTab)
        {
            // Base formatting result: the original document with the formatted root swapped in.
            return document.WithSyntaxRoot(newRoot);
        }

        /// @exclude
        protected virtual bool IsIndentNode(SyntaxNode node, int pos)
        {
            if (IsBlockNode(node, pos))
            {
                // A block node counts only if its span contains pos, with the start inclusive and
                // the end exclusive.
                return node.Span.Start <= pos && node.Span.End > pos;
            }

            return false;
        }

        /// @exclude
        protected virtual bool IsIndentToken(SyntaxToken token, int pos)
        {
            // Base hook: no token by itself decides the indent, so GetSmartIndent always climbs to
            // a block node.
            return false;
        }

        /// @exclude
        protected virtual bool IsBlockSyntax(SyntaxNode node)
        {
            return false;
        }

        /// @exclude
        protected virtual bool IsBlockNode(SyntaxNode node, int pos)
        {
            return false;
        }

        /// @exclude
        protected virtual bool IsCloseToken(SyntaxToken token, int pos)
        {
            return false;
        }

        /// @exclude
        protected virtual bool IsSyntaxBlockNode(SyntaxNode node)
        {
            return false;
        }

        /// @exclude
        protected virtual SyntaxNode? GetBlockNode(SyntaxNode node)
        {
            // Walks up from the node itself until IsSyntaxBlockNode accepts one. The base accepts
            // none, so the result is null.
            while (node != null)
            {
                if (IsSyntaxBlockNode(node))
                    return node;
                node = node.Parent;
            }

            return null;
        }

        /// @exclude
        protected virtual bool IsDeclarationNode(ref SyntaxNode node)
        {
            return false;
        }

        /// @exclude
        protected virtual string GetNodeName(SyntaxNode node)
        {
            // The node's text with surrounding whitespace trimmed, leading and trailing trivia
            // included.
            return node.GetText().ToString().Trim();
        }

        /// @exclude
        protected virtual bool IsContentDivider(SyntaxNode node)
        {
            return false;
        }

        /// <summary>
        /// Called when a completion list closes: an accepted item with insertion text of its own
        /// inserts that text.
        /// </summary>
        protected virtual void OnClosePopup(object sender, ClosingEventArgs e)
        {
            // When an accepted item has insertion text of its own, the flag makes the editor use
            // it rather than the display text, which may hold HTML escapes.
            if (e.Accepted && e.Provider?.SelectedItem is RoslynListMember member && !string.IsNullOrEmpty(member.InsertText))
                e.UseTextAndInsertText = true;
        }

        /// @exclude
        private CompletionTrigger GetCompletionTrigger(char triggerChar)
        {
            // A typed character becomes an insertion trigger for that character.
            if (triggerChar != default)
                return CompletionTrigger.CreateInsertionTrigger(triggerChar);
            // The invoke trigger is read by reflection from the static field "Invoke", or, when
            // that field is missing, from "Default", whichever one the loaded Roslyn assembly
            // exposes.
            var field = typeof(CompletionTrigger).GetField("Invoke");
            if (field != null)
                return (CompletionTrigger)field.GetValue(null);
            field = typeof(CompletionTrigger).GetField("Default");
            return (CompletionTrigger)field.GetValue(null);
        }

        /// @exclude
        private string FormatHTMLText(string text)
        {
            // Only angle brackets are escaped; an ampersand passes through unchanged.
            text = text.Replace("<", "&lt;");
            return text.Replace(">", "&gt;");
        }

        #region IUpdate

        /// <inheritdoc/>
        public int UpdateCount => roslynSolution == null ? 0 : roslynSolution.UpdateCount;

        /// <inheritdoc/>
        public virtual int BeginUpdate()
        {
            // Without a solution, 0 is returned and nothing is tracked. Otherwise, the solution's
            // own count is returned.
            if (roslynSolution == null)
                return 0;
            return roslynSolution.BeginUpdate();
        }

        /// <inheritdoc/>
        public virtual int EndUpdate()
        {
            if (roslynSolution == null)
                return 0;
            // Each EndUpdate should pair with an earlier BeginUpdate on the same solution.
            return roslynSolution.EndUpdate();
        }

        /// <inheritdoc/>
        public int DisableUpdate()
        {
            if (roslynSolution == null)
                return 0;
            // Disabling and enabling also act on the shared solution, so they affect every
            // repository that uses it.
            return roslynSolution.DisableUpdate();
        }

        /// <inheritdoc/>
        public int EnableUpdate()
        {
            if (roslynSolution == null)
                return 0;
            return roslynSolution.EnableUpdate();
        }

        /// <inheritdoc/>
        public void Update()
        {
            // Does nothing while no solution is assigned.
            roslynSolution?.Update();
        }
        #endregion
    }
}
