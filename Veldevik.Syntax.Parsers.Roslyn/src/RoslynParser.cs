namespace Veldevik.Syntax.Parsers.Roslyn
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.Classification;
    using Microsoft.CodeAnalysis.Text;
    using Microsoft.CodeAnalysis.FindSymbols;
    using Veldevik.Syntax.CodeCompletion;
    using Veldevik.Common;
    using Range = Veldevik.Common.Range;
    using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;

    /// <summary>
    /// Represents syntax parser based on Roslyn compiler services.
    /// </summary>
    public class RoslynParser : SyntaxParser
    {
        public static bool AsyncSyntaxHighlighting = true;

        private readonly object cachedErrorsSync = new object();

        private readonly object cachedOutlineRangesSync = new object();

        private readonly object cachedDividersSync = new object();

        private readonly object cachedGuideLinesSync = new object();

        private readonly object updateDocumentSync = new object();

        private Tokenizer tokenizer;

        private CancellationTokenSource syntaxTokenSource;

        private CancellationTokenSource semanticTokenSource;

        private CancellationTokenSource completionTokenSource;

        private CancellationTokenSource referenceTokenSource;

        private CancellationTokenSource codeActionTokenSource;

        private ISyntaxErrors cachedErrors;

        private IList<IRange> cachedOutlineRanges;

        private IList<int> cachedDividers;

        private RangeList cachedGuideLines;

        private bool updateInProgress;

        private string projectName;

        private HashSet<string> suppressedDiagnosticsHashSet;

        private string[] suppressedDiagnostics;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynParser"/> class.
        /// </summary>
        /// <param name="roslynSolution">Roslyn solution.</param>
        public RoslynParser(IRoslynSolution roslynSolution)
        {
            this.RoslynSolution = roslynSolution;
            this.tokenizer = this.CreateTokenizer();
            this.SourceTextContainer = new RoslynTextContainer();
            this.Delimiters = ParserConsts.DefaultDelimiters.ToCharArray();
        }

        /// <summary>
        /// Gets Roslyn repository of this instance associated with the completion provider of
        /// this instance.
        /// </summary>
        [Browsable(false)]
        public IRoslynRepository Repository
        {
            get
            {
                return this.CompletionRepository as IRoslynRepository;
            }
        }

        /// <summary>
        /// Gets or sets the name of the project to which the file parsed by this instance belongs.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public string ProjectName
        {
            get
            {
                return projectName;
            }

            set
            {
                if (projectName != value)
                {
                    projectName = value;
                    if (HasCompletionRepository)
                        Repository.ProjectName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the file associated with this instance.
        /// </summary>
        public override string FileName
        {
            get
            {
                return base.FileName;
            }

            set
            {
                if (this.FileName != value)
                {
                    // The old document is removed from the workspace before the name changes.
                    // Marking the text as changed makes the next UpdateDocument add it again under
                    // the new name.
                    if (this.HasCompletionRepository && this.Repository.DocumentId != null)
                        this.Repository.RemoveDocument();
                    this.tokenizer.Clear();
                    this.SourceTextContainer.Changed = true;
                    base.FileName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of text lines parsed by this instance.
        /// </summary>
        public override IStringList Strings
        {
            get
            {
                return base.Strings;
            }

            set
            {
                if (this.Strings != value)
                {
                    base.Strings = value;
                    this.SetSourceText(value);
                }
            }
        }

        /// <summary>
        /// Gets internal compilation source text container of this instance.
        /// </summary>
        /// <value>
        /// The compilation source text container.
        /// </value>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public RoslynTextContainer SourceTextContainer { get; set; }

        /// <summary>
        /// Gets or sets diagnostic IDs which should not be reported.
        /// </summary>
        /// <value>
        /// The suppressed diagnostics.
        /// </value>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public string[] SuppressedDiagnostics
        {
            get
            {
                return suppressedDiagnostics;
            }

            set
            {
                // A lookup set is prebuilt so GetSyntaxErrorsInternal checks each diagnostic in
                // constant time. Assigning null turns suppression off.
                suppressedDiagnostics = value;
                if (suppressedDiagnostics != null)
                    suppressedDiagnosticsHashSet = new HashSet<string>(suppressedDiagnostics);
                else
                    suppressedDiagnosticsHashSet = null;
            }
        }

        /// <summary>
        /// Gets or sets the Roslyn solution.
        /// </summary>
        /// <value>The roslyn solution.</value>
        protected IRoslynSolution RoslynSolution { get; set; }

        /// <summary>
        /// Gets or sets the source text.
        /// </summary>
        /// <value>The source text.</value>
        [Obsolete]
        protected SourceText SourceText
        {
            get
            {
                return SourceTextContainer.CurrentText;
            }

            set
            {
                SourceTextContainer.UpdateText(value != null ? value.ToString() : string.Empty);
            }
        }

        /// <summary>
        /// Prepares for parsing specified source.
        /// </summary>
        /// <param name="fileName">The name of the file containing source.</param>
        /// <param name="lines">The string list containing a source to be parsed.</param>
        /// <param name="syntaxTree">The syntax tree to be filled.</param>
        /// <param name="useThread">Indicates if use a thread for parsing.</param>
        /// <param name="reason"><see cref="PrepareReason" />. Default is <see cref="PrepareReason.Prepare" />.</param>
        public override void Prepare(
            string fileName,
            IStringList lines,
            ISyntaxTree syntaxTree,
            bool useThread,
            PrepareReason reason = PrepareReason.Prepare)
        {
            base.Prepare(
                fileName,
                lines,
                syntaxTree,
                useThread,
                reason);
            // These reasons can change which lines are visible or need the whole tree, so cached
            // tokens are dropped and every line is reparsed.
            if (reason == PrepareReason.VisibleRangeChanged || reason == PrepareReason.TreeNeeded)
            {
                tokenizer.Clear();
            }

            SetSourceText(lines);
        }

        /// <summary>
        /// Instructs this instance to start its processing for given file and line interval.
        /// </summary>
        /// <param name="fileName">The name of the file containing source to be parsed.</param>
        /// <param name="lines">The line list containing source.</param>
        /// <param name="first">The index of the first line in the line list.</param>
        /// <param name="last">The index of the last line in the line list.</param>
        /// <param name="immediate">If <c>true</c> parsing will be performed immediatelly even
        /// if <see cref="SyntaxParser.ParserThread" /> property is not <c>null</c>.</param>
        public override async void StartParsing(
            string fileName,
            IStringList lines,
            int first,
            int last,
            bool immediate = false)
        {
            // A repaint request for lines that already hold tokens does nothing. Only missing or
            // cleared lines trigger a parse.
            if (!tokenizer.Initialized || !tokenizer.AlreadyParsed(first, last))
            {
                base.StartParsing(
                    fileName,
                    lines,
                    first,
                    last,
                    false);
                // The workspace must have the current text before classification, otherwise
                // colours are computed from stale text.
                this.SetSourceText(lines);
                var document = this.UpdateDocument();
                if (document != null)
                {
                    if (AsyncSyntaxHighlighting && !immediate)
                    {
                        // Cancels an async highlight pass that is still running, so a newer window
                        // replaces it instead of racing it. ReparseSyntaxAsync then installs a
                        // fresh token source.
                        if (syntaxTokenSource != null)
                        {
                            syntaxTokenSource.Cancel();
                            syntaxTokenSource = null;
                        }

                        await ReparseSyntaxAsync(document, first, last);
                    }
                    else
                    {
                        ReparseSyntax(document, first, last);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the given character is code completion character.
        /// </summary>
        /// <param name="ch">Character being checked.</param>
        /// <param name="style">Interested code completion style.</param>
        /// <param name="interval">Actual interval (from keypress to code competion) in milliseconds.</param>
        /// <returns><c>true</c> if the specified character is code completion character; otherwise,
        /// <c>false</c>.</returns>
        public override bool IsCodeCompletionChar(char ch, byte style, ref int interval)
        {
            bool result = base.IsCodeCompletionChar(ch, style, ref interval);
            if (result)
            {
                var codeCompletionType = GetCompletionType(ch);
                switch (codeCompletionType)
                {
                    case CodeCompletionType.NameInCode:
                    case CodeCompletionType.ParamInfo:
                    case CodeCompletionType.Keyword:
                    case CodeCompletionType.TypeParamInfo:
                        interval = ParserConsts.DefaultCodeCompletionDelay;
                        break;

                    case CodeCompletionType.TypeMembers:
                        // Member lists after '.' can open without delay when
                        // ImmediateCodeCompletionWhileTyping is set. The other types always use
                        // the default delay, and unlisted types keep whatever the base set.
                        interval = ParserConsts.ImmediateCodeCompletionWhileTyping ? 0 : ParserConsts.DefaultCodeCompletionDelay;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Do code completion for specified name, type and coordinates.
        /// </summary>
        /// <param name="position">Character position from document start.</param>
        /// <param name="e">A <see cref="CodeCompletionArgs" /> object that contains an event data.
        /// </param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="async">If <c>true</c>, the operation should be performed asynchronously.
        /// </param>
        public virtual async void DoCodeCompletion(
            Point position,
            CodeCompletionArgs e,
            CancellationToken cancellationToken,
            bool async)
        {
            try
            {
                // GetCompletionType(e) can override the type set by the caller, for example from
                // the StartOfParamInfo branch. None ends the request before the document is
                // refreshed.
                e.CompletionType = GetCompletionType(e);
                if (e.CompletionType == CodeCompletionType.None)
                {
                    return;
                }

                if (e.NeedReparse)
                {
                    UpdateDocument();
                }

                // The start position is recorded before the repository call, which may move it. A
                // selection is only forced below when the list already had one, or when the start
                // moved.
                var startMemberName = e.StartPosition;
                if (async)
                    await Repository.CodeCompletionAsync(position, e, cancellationToken);
                else
                    Repository.CodeCompletionAsync(position, e, cancellationToken).Wait(cancellationToken);

                switch (e.CompletionType)
                {
                    case CodeCompletionType.CodeSnippets:
                        e.Provider = CodeSnippets;
                        e.Interval = 0;
                        break;

                    case CodeCompletionType.UsingDeclaration:
                    case CodeCompletionType.InstanceName:
                        e.Interval = 0;
                        break;

                    case CodeCompletionType.NameInCode:
                    case CodeCompletionType.TypeMembers:
                    case CodeCompletionType.Keyword:
                        var listMembers = e.Provider as IListMembers;
                        if (listMembers != null)
                        {
                            listMembers.ShowDescriptions = true;
                            listMembers.ShowResults = false;
                            listMembers.ShowQualifiers = false;
                            if (e.CompletionType == CodeCompletionType.NameInCode &&
                                !string.IsNullOrEmpty(e.CompletionName))
                            {
                                int index = 0;
                                if (listMembers.Count > 0 && FindMember(e.CompletionName, listMembers, out index))
                                {
                                    if (listMembers.SelIndex >= 0 || !e.StartPosition.Equals(startMemberName))
                                    {
                                        e.SelIndex = index;
                                    }
                                }
                            }
                        }

                        // After a delimiter such as '.', the list opens after the standard delay.
                        // While letters are typed it refreshes at once.
                        e.Interval = IsDelimiterCodeCompletionChar(e.KeyChar) ?
                            SyntaxConsts.DefaultCompletionDelay : 0;
                        break;

                    case CodeCompletionType.ParamInfo:
                        listMembers = e.Provider as IListMembers;
                        if (listMembers != null)
                        {
                            listMembers.ShowParams = true;
                            listMembers.ShowQualifiers = false;
                        }

                        // Initial call will be with KeyChar == 0
                        e.Interval = e.KeyChar != 0 ?
                            SyntaxConsts.DefaultCompletionDelay : 0;
                        break;

                    default:
                        e.Interval = SyntaxConsts.DefaultCompletionDelay;
                        break;
                }

                // Providers with no items are not shown, and listeners are only notified when
                // something will appear and Notify is set.
                e.NeedShow = e.Provider != null && e.Provider.Count > 0;
                if (e.NeedShow && e.Notify)
                {
                    this.Notify(e);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Colorizes the specified string.
        /// </summary>
        /// <param name="state">Current state for the string.</param>
        /// <param name="line">Current line for the string.</param>
        /// <param name="str">The string being colorized.</param>
        /// <param name="colorData">Color data for the string.</param>
        /// <returns>
        /// Next state after the specified string.
        /// </returns>
        public override int ParseText(int state, int line, string str, ref StringItemInfo[] colorData)
        {
            // Empty lines get no tokens and are not passed to the tokenizer, and the lexer state
            // passes through unchanged, because Roslyn colouring is kept per line rather than as
            // lexer state.
            if (string.IsNullOrEmpty(str))
            {
                // The string can't be empty for Roslyn parsing engine
                return state;
            }

            if (this.tokenizer.Initialized)
            {
                this.tokenizer.ParseText(line, ref colorData);
            }

            return state;
        }

        /// <summary>
        /// Creates Roslyn completion repository.
        /// </summary>
        /// <returns>Newly created completion repository.</returns>
        public override ICodeCompletionRepository CreateRepository()
        {
            return new RoslynRepository(this, this.RoslynSolution, true)
            {
                ProjectName = ProjectName,
            };
        }

        /// <summary>
        /// Parses the syntax of the given file in an async manner.
        /// </summary>
        /// <param name="document">The document being parsed.</param>
        /// <param name="first">The first line to parse.</param>
        /// <param name="last">The last line to parse.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Range that contains all syntax tokens.</returns>
        public virtual async Task<IRange> ParseSyntaxAsync(
            Document document,
            int first,
            int last,
            CancellationToken cancellationToken)
        {
            return await this.tokenizer.ParseAsync(document, first, last, cancellationToken);
        }

        /// <summary>
        /// Parses the semantic of the given file  in async manner.
        /// </summary>
        /// <param name="document">The document being parsed.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public virtual async Task ParseSemanticAsync(Document document, CancellationToken cancellationToken)
        {
            // When no semantic-driven feature is enabled, the semantic model is never built, so
            // fetching text and the tree is skipped.
            if ((Options & SyntaxOptions.OutliningNodes) == 0 &&
                (Options & SyntaxOptions.StructureGuideLines) == 0 &&
                (Options & SyntaxOptions.Errors) == 0 && !this.SupportsContentDividers())
            {
                return;
            }

            var text = await document.GetTextAsync(cancellationToken).ConfigureAwait(false);
            if (text == null)
            {
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();
            var tree = await document.GetSyntaxTreeAsync(cancellationToken).ConfigureAwait(false);
            if (tree == null)
            {
                return;
            }

            // The four results are independent and each one writes its own cache under its own
            // lock, so they run in parallel. Readers such as Outline and GetSyntaxErrors copy a
            // cache under the same lock and never see a list that is half filled.
            await Task.WhenAll(
                Task.Run(() => { this.DoOutline(text, tree); }, cancellationToken),
                Task.Run(() => { this.DoProcessDividers(text, tree); }, cancellationToken),
                Task.Run(() => { this.DoProcessGuideLines(text, tree); }, cancellationToken),
                Task.Run(() => { return this.DoGetSyntaxErrors(document, text, cancellationToken); }, cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Reparses the whole text synchronously and performs post processing.
        /// </summary>
        /// <param name="useThread">Indicates if use thread for parsing.</param>
        /// <param name="first">The first line to parse.</param>
        /// <param name="last">The last line to parse.</param>
        public override async void ReparseText(bool useThread, int first, int last)
        {
            var document = this.UpdateDocument();
            if (document == null)
            {
                return;
            }

            await ReparseSyntaxAsync(document, first, last);

            // ReparseSemantic
            await this.ReparseSemanticAsync(document);
        }

        /// <summary>
        /// Reparses the whole text synchronously and performs post processing.
        /// </summary>
        public override void ReparseText()
        {
            this.ReparseText(false, 0, int.MaxValue);
        }

        /// <summary>
        /// Parses the entire document, not the look-ahead window, and blocks the calling thread
        /// until both the syntax and semantic passes finish.
        /// </summary>
        public virtual void ForceReparseText(bool withSemantic = true)
        {
            var document = this.UpdateDocument();
            if (document == null)
            {
                return;
            }

            this.ParseSyntaxAsync(document, 0, int.MaxValue, CancellationToken.None).Wait();
            if (withSemantic)
                this.ParseSemanticAsync(document, CancellationToken.None).Wait();
            if ((this.Options & SyntaxOptions.PostProcessing) != 0)
            {
                this.Notify(new SyntaxParserEventArgs(true, withSemantic, 0, int.MaxValue));
            }
        }

        public virtual async Task ForceReparseTextAsync(bool withSemantic, CancellationToken cancellationToken)
        {
            try
            {
                var document = this.UpdateDocument();
                if (document != null)
                {
                    await this.ParseSyntaxAsync(document, 0, int.MaxValue, cancellationToken);
                    if (withSemantic)
                        await this.ParseSemanticAsync(document, cancellationToken);
                    if ((this.Options & SyntaxOptions.PostProcessing) != 0)
                    {
                        this.Notify(new SyntaxParserEventArgs(true, withSemantic, 0, int.MaxValue));
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Stops parsing.
        /// </summary>
        /// <param name="discard">Discards all the previous results if parsing is not done.</param>
        public override void StopParsing(bool discard = false)
        {
            base.StopParsing(discard);

            if (syntaxTokenSource != null)
            {
                syntaxTokenSource.Cancel();
                syntaxTokenSource = null;
            }

            if (semanticTokenSource != null)
            {
                semanticTokenSource.Cancel();
                semanticTokenSource = null;
            }

            if (referenceTokenSource != null)
            {
                referenceTokenSource.Cancel();
                referenceTokenSource = null;
            }

            if (completionTokenSource != null)
            {
                completionTokenSource.Cancel();
                completionTokenSource = null;
            }

            if (codeActionTokenSource != null)
            {
                codeActionTokenSource.Cancel();
                codeActionTokenSource = null;
            }
        }

        /// <summary>
        /// Parses the whole document taking into account text changed.
        /// </summary>
        /// <param name="useThread">If <c>true</c> the current thread will be used, otherwise start in
        /// other thread.</param>
        public override void ReparseText(bool useThread)
        {
            if (useThread)
            {
                try
                {
                    ReparseText();
                }
                catch (StopParseException)
                {
                }
            }
            else
            {
                ReparseText();
            }
        }

        /// <summary>
        /// Instructs this instance that text has been changed in the associated syntax
        /// provider.
        /// </summary>
        /// <param name="operation">The undo object describing the operation.</param>
        public override void OnTextChanged(ITextUndo operation)
        {
            this.SourceTextContainer.OnTextChanged(this, operation);
        }

        /// <summary>
        /// Finds the declaration of the item at the specified point.
        /// </summary>
        /// <param name="text">Text being checked on a syntax.</param>
        /// <param name="position">The position.</param>
        /// <returns>The declaration node.</returns>
        public override object FindDeclaration(string text, Point position)
        {
            return this.Repository.FindDeclaration(Repository.Model, position, true);
        }

        /// <summary>
        /// Gets the position of the declaration symbol.
        /// </summary>
        /// <param name="position">Zero-based position of the declaration symbol.</param>
        /// <param name="includeNonSource">if set to <c>true</c> includes non source symbols.</param>
        /// <returns>
        /// The SymbolLocation structure.
        /// </returns>
        public override SymbolLocation FindDeclaration(Point position, bool includeNonSource = false)
        {
            var loc = new SymbolLocation();
            var model = this.Repository.Model;
            var symbol = this.Repository.FindDeclaration(model, position, true);
            if (symbol != null)
            {
                var tree = model.SyntaxTree;
                loc.Symbol = symbol;
                foreach (var sourceLocation in symbol.Locations)
                {
                    if (sourceLocation.Kind == LocationKind.SourceFile)
                    {
                        // Returns the first in-source location only. Symbols with partial
                        // declarations therefore navigate to whichever part Roslyn lists first.
                        var otherDocument = sourceLocation.SourceTree != tree;
                        var text = sourceLocation.SourceTree.GetText();
                        var pos = GetPositionFromPos(text, sourceLocation.SourceSpan.Start, otherDocument);
                        loc.FileName = sourceLocation.SourceTree.FilePath;
                        loc.Column = pos.X;
                        loc.Line = pos.Y;
                        return loc;
                    }
                }

                // For metadata-only symbols, includeNonSource returns a location that carries the
                // symbol but no file, line or column. Otherwise the result is null.
                if (includeNonSource)
                {
                    return loc;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds all references to the item at specified position.
        /// </summary>
        /// <param name="position">Zero-based position of the declaration symbol.</param>
        /// <param name="references">All found references.</param>
        /// <param name="allDocuments">Indicates existence of all found references among multiple documents (cross files) related to <see cref="RoslynParser.ProjectName" />.</param>
        public override async Task<int> FindReferencesAsync(
            Point position,
            IRangeList references,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            try
            {
                var symbols = await FindReferencesAsync(position, allDocuments, cancellationToken);
                if (symbols != null)
                {
                    foreach (var reference in symbols)
                    {
                        references.Add(reference);
                    }
                }

                return references.Count;
            }
            catch (OperationCanceledException)
            {
                // Task was canceled
                return 0;
            }
        }

        public override int FindReferences(Point position, IRangeList references, bool allDocuments = false)
        {
            try
            {
                var symbols = this.FindReferencesAsync(position, allDocuments, CancellationToken.None).Result;
                if (symbols != null)
                {
                    foreach (var reference in symbols)
                    {
                        references.Add(reference);
                    }
                }

                return references.Count;
            }
            catch (OperationCanceledException)
            {
                // Task was canceled
                return 0;
            }
        }

        public override int FindImplementations(
            Point position,
            IRangeList references,
            bool allDocuments = true)
        {
            var symbols = this.AsyncFindImplementations(position, CancellationToken.None, allDocuments).Result;
            if (symbols != null)
            {
                foreach (var reference in symbols)
                    references.Add(reference);
            }

            return references.Count;
        }

        /// <summary>
        /// Finds all references to the item at specified position.
        /// </summary>
        /// <param name="position">Zero-based position of the declaration symbol.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public override async Task FindReferencesAsync(Point position, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only a caller that passes no token gets a managed source, which cancels the previous
            // default-token search. A caller-supplied token is used as is and leaves
            // referenceTokenSource alone.
            if (cancellationToken == default(CancellationToken))
            {
                if (referenceTokenSource != null)
                {
                    referenceTokenSource.Cancel();
                }

                referenceTokenSource = new CancellationTokenSource();
                cancellationToken = referenceTokenSource.Token;
            }

            try
            {
                await base.FindReferencesAsync(position, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Task was canceled
            }
            finally
            {
                referenceTokenSource = null;
            }
        }

        /// <summary>
        /// Finds all references to the item at specified position and async notifies the handlers about
        /// references found, using the <see cref="IHighlightReferencesEventHandler"/> interface.
        /// </summary>
        /// <param name="position">Zero-based position of the declaration symbol.</param>
        public override async void FindReferences(Point position)
        {
            // Each new highlight request cancels the previous one. The IsCancellationRequested
            // check after the await keeps a superseded search from notifying with stale
            // references.
            if (referenceTokenSource != null)
            {
                referenceTokenSource.Cancel();
            }

            referenceTokenSource = new CancellationTokenSource();
            var cancellationToken = referenceTokenSource.Token;

            try
            {
                var symbols = await FindReferencesAsync(position, false, cancellationToken);

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (symbols != null)
                {
                    this.Notify(new HighlightReferencesEventArgs(symbols, position));
                }
            }
            catch (OperationCanceledException)
            {
                // Task was canceled
            }
        }

        /// <summary>
        /// Gets divider positions for text.
        /// </summary>
        /// <param name="dividers">Position collection to be filled with divider positions in text.</param>
        /// <returns>The number of divider positions found.</returns>
        public override int GetContentDividers(IList<int> dividers)
        {
            lock (cachedDividersSync)
            {
                dividers.Clear();
                if (cachedDividers != null)
                {
                    foreach (int divider in cachedDividers)
                    {
                        dividers.Add(divider);
                    }
                }
            }

            return dividers.Count;
        }

        /// <summary>
        /// Gets the smallest <see cref="IRange" /> object located under the specified position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>Smallest range under the specified position.</returns>
        public override IRange GetRangeAt(Point position)
        {
            return Repository.GetRangeAt(position);
        }

        /// <summary>
        /// Gets the declaration node for the specific position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>Range that contains a declaration node.</returns>
        public override IRange GetDeclarationAt(Point position)
        {
            return Repository.GetDeclarationAt(position);
        }

        /// <summary>
        /// Gets the active statement node for the specific position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>Range that contains the active statement node.</returns>
        public override IRange GetActiveStatementAt(Point position)
        {
            return Repository.GetBreakpointStatementAtPosition(position);
        }

        /// <summary>
        /// Gets the smallest range object located under the specified position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="ranges">List of <see cref="IRange" /> objects containing the syntax
        /// structure of the source code.</param>
        /// <returns>Smallest range under the specified position.</returns>
        public override IRange GetRangeAt(Point position, IList<IRange> ranges)
        {
            return Repository.GetRangeAt(position, ranges);
        }

        /// <summary>
        /// Gets the source code structure.
        /// </summary>
        /// <param name="ranges">The list of <see cref="IRange" /> object describing the
        /// source code structure.</param>
        /// <returns>The number of ranges.</returns>
        public override int Outline(IList<IRange> ranges)
        {
            lock (cachedOutlineRangesSync)
            {
                if (cachedOutlineRanges != null)
                {
                    ranges.Clear();
                    foreach (var range in cachedOutlineRanges)
                    {
                        ranges.Add(range);
                    }

                    return ranges.Count;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets default <see cref="SyntaxParser.Options" /> property value.
        /// </summary>
        public override void ResetOptions()
        {
            this.Options = ParserConsts.DefaultSyntaxOptions;
        }

        /// <summary>
        /// Provides default implementation to find a <see cref="CodeCompletionType"/>
        /// according to a character.
        /// </summary>
        /// <param name="ch">The character for processing.</param>
        /// <returns>The code completion type.</returns>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            switch (ch)
            {
                case '.':
                    return CodeCompletionType.TypeMembers;

                case '(':
                case ',':
                    return CodeCompletionType.ParamInfo;

                case '<':
                    return CodeCompletionType.TypeParamInfo;

                default:
                    // Any other configured completion character is treated like '.', to list type
                    // members. The rest defer to the base parser.
                    if (Array.IndexOf(this.CodeCompletionChars, ch) >= 0)
                    {
                        return CodeCompletionType.TypeMembers;
                    }
                    else
                    {
                        return base.GetCompletionType(ch);
                    }
            }
        }

        /// <summary>
        /// Implementation of <see cref="ICodeCompletionRepository.CodeCompletion"/>.
        /// </summary>
        /// <param name="text">Text being checked for code completion.</param>
        /// <param name="textData">Text data.</param>
        /// <param name="position">Character position from document start.</param>
        /// <param name="e">The <see cref="CodeCompletionArgs"/> instance containing the event data.</param>
        public override void CodeCompletion(string text,  StringItemInfo[] textData, Point position, CodeCompletionArgs e)
        {
            // The source is replaced each time, so a new completion request cancels the previous
            // one. The finally nulls it as soon as DoCodeCompletion returns from its first await,
            // which can be before the async completion finishes.
            if (this.completionTokenSource != null)
            {
                this.completionTokenSource.Cancel();
            }

            this.completionTokenSource = new CancellationTokenSource();

            try
            {
                e.CompletionType = GetCompletionType(e);
                // Opening a parameter list triggers two requests with the same args. The first
                // lists instance names, and the second, on a fresh token, shows parameter info.
                // Provider, NeedShow and Handled are reset between them so the second request does
                // not reuse the first one's result.
                if (e.CompletionType == CodeCompletionType.StartOfParamInfo)
                {
                    // Get all instances
                    e.CompletionType = CodeCompletionType.InstanceName;
                    this.DoCodeCompletion(position, e, completionTokenSource.Token, e.AllowAsync);
                    this.completionTokenSource = new CancellationTokenSource();

                    // Start param info
                    e.Provider = null;
                    e.NeedShow = false;
                    e.Handled = false;
                    e.CompletionType = CodeCompletionType.ParamInfo;
                    this.DoCodeCompletion(position, e, completionTokenSource.Token, e.AllowAsync);
                }
                else
                {
                    this.DoCodeCompletion(position, e, completionTokenSource.Token, e.AllowAsync);
                }
            }
            finally
            {
                this.completionTokenSource = null;
            }
        }

        /// <summary>
        /// Returns all errors found so far. If the text being parsed only preliminary, the return
        /// value will be 0.
        /// </summary>
        /// <param name="errors">List to be filled with syntax errors.</param>
        /// <returns>
        /// The number of errors.
        /// </returns>
        public override int GetSyntaxErrors(IList<ISyntaxError> errors)
        {
            lock (cachedErrorsSync)
            {
                if (cachedErrors != null)
                {
                    errors.Clear();
                    foreach (var error in cachedErrors)
                    {
                        errors.Add(error);
                    }

                    return errors.Count;
                }
            }

            return 0;
        }

        /// <summary>
        /// Smart formats document at specified position and text.
        /// </summary>
        /// <param name="pos">The caret position.</param>
        /// <param name="useSpaces">If <c>true</c> uses spaces for indenting.</param>
        /// <param name="spacesInTab">The number of spaces in tab.</param>
        /// <param name="operations">The undo operations.</param>
        /// <param name="key">The pressed key.</param>
        /// <returns>If any changes made, returns <c>true</c>; otherwise returns <c>false</c>.</returns>
        public override bool SmartFormat(ref Point pos, bool useSpaces, int spacesInTab, ITextUndoList operations, string key)
        {
            this.UpdateDocument();
            return this.Repository.SmartFormat(ref pos, useSpaces, spacesInTab, operations);
        }

        /// <summary>
        /// Smart formats document.
        /// </summary>
        /// <param name="start">The start position.</param>
        /// <param name="end">The end position.</param>
        /// <param name="useSpaces">If <c>true</c> uses spaces for indenting.</param>
        /// <param name="spacesInTab">The number of spaces in tab.</param>
        /// <param name="extended">If <c>true</c> perform extended formatting.</param>
        /// <param name="operations">The undo operations.</param>
        /// <returns>If any changes made, returns <c>true</c>; otherwise returns <c>false</c>.</returns>
        public override bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList operations)
        {
            this.UpdateDocument();
            return this.Repository.SmartFormat(
                ref start,
                ref end,
                useSpaces,
                spacesInTab,
                extended,
                operations);
        }

        /// <summary>
        /// Gets smart indent string.
        /// </summary>
        /// <param name="index">The document line index.</param>
        /// <param name="autoIndent">Value of the <see cref="SyntaxParser.AutoIndent" />
        /// property.</param>
        /// <param name="useSpaces">If <c>true</c> uses spaces for indenting.</param>
        /// <param name="spacesInTab">The number of spaces in tab.</param>
        /// <returns>Indentation for the line with the specified index.</returns>
        public override string GetSmartIndentString(int index, bool autoIndent, bool useSpaces, int spacesInTab)
        {
            this.UpdateDocument();
            return this.Repository.GetSmartIndent(index, autoIndent, useSpaces, spacesInTab);
        }

        /// <summary>
        /// Determines whether auto complete should be initiated.
        /// </summary>
        /// <param name="text">The text of the current line.</param>
        /// <param name="position">The caret coordinates.</param>
        /// <param name="code">The string that should be inserted into the edit control.</param>
        /// <returns><c>true</c> if auto complete should be initiated; otherwise,
        /// <c>false</c>.</returns>
        public override bool ProcessAutoComplete(string text, Point position, out string code)
        {
            var xmlComment = this.Repository.GetXmlComment();
            // An empty xmlComment means the repository defines no doc-comment prefix for this
            // language, and the doc-comment continuation is skipped.
            if (xmlComment != string.Empty && this.IsCommentStartAt(text, xmlComment))
            {
                // After Enter on a doc-comment line, the next line gets "\r\n" plus the prefix
                // plus a space. This happens when the caret is not right after a bare prefix, when
                // code follows on the next line, or when another doc comment starts two lines
                // down. Otherwise the repository decides.
                if (!this.IsCommentEndAt(text, xmlComment, position.X) || // End of comment
                    (Strings != null && position.Y + 1 < Strings.Count && !string.IsNullOrWhiteSpace(Strings[position.Y + 1])) || // Lines after
                    (Strings != null && position.Y + 2 < Strings.Count && IsCommentStartAt(Strings[position.Y + 2], xmlComment))) // Next comment
                {
                    code = "\r\n" + xmlComment + " ";
                    return true;
                }
            }

            return Repository.ProcessAutoComplete(text, position, out code);
        }

        /// <summary>
        /// Determines whether auto complete should be initiated.
        /// </summary>
        /// <param name="text">The text of the current line.</param>
        /// <param name="position">The caret coordinates.</param>
        /// <param name="code">The string that should be inserted into the edit control.</param>
        /// <returns><c>true</c> if auto complete snippet body should be initiated; otherwise,
        /// <c>false</c>.</returns>
        public override bool ProcessSnippetBody(string text, Point position, out string code)
        {
            return Repository.ProcessSnippetBody(text, position, out code);
        }

        /// <summary>
        /// Instructs this syntax parser that current position was changed inside the
        /// associated edit control.
        /// </summary>
        /// <param name="x">The new X coordinate in string.</param>
        /// <param name="y">The new Y coordinate(line) in string.</param>
        /// <param name="deltaX">If <c>true</c> indicates that the current
        /// position increase or decrease.</param>
        /// <param name="deltaY">If <c>true</c> indicates that the current line
        /// increase or decrease.</param>
        public override void PositionChanged(int x, int y, int deltaX, int deltaY)
        {
            base.PositionChanged(x, y, deltaX, deltaY);
            this.tokenizer.PositionChanged(x, y, deltaX, deltaY, this.GetCurrentChar(x, y));
        }

        /// <summary>
        /// Instructs this syntax parser that given fragment is being deleted.
        /// </summary>
        /// <param name="rect">The deleting fragment.</param>
        public override void BlockDeleting(Rectangle rect)
        {
            base.BlockDeleting(rect);
            this.tokenizer.BlockDeleting(rect);
        }

        /// <summary>
        /// Gets the code fixes for the item on the specified position.
        /// </summary>
        /// <param name="error">The error being checked.</param>
        /// <param name="allDocuments">Indicates existence of all found code fixes among multiple documents (cross files) related to <see cref="RoslynParser.ProjectName" />.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// The list of <see cref="ICodeFix"/> which are can be used for fixing the error on the specified position.
        /// </returns>
        public override async Task<IList<ICodeFix>> GetCodeFixesAsync(ISyntaxError error, bool allDocuments, CancellationToken cancellationToken)
        {
            return await Repository.GetCodeFixesAsync(error, allDocuments, cancellationToken);
        }

        /// <summary>
        /// Gets the code refactoring for the current position. T item on the specified position.
        /// </summary>
        /// <param name="startPos">The start position.</param>
        /// <param name="endPos">The end position.</param>
        /// <param name="allDocuments">Indicates existence of all found code refactoring among multiple documents (cross files) related to <see cref="RoslynParser.ProjectName" />.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// The code refactoring.
        /// </returns>
        public override async Task<IList<ICodeRefactor>> GetCodeRefactorsAsync(Point startPos, Point endPos, bool allDocuments, CancellationToken cancellationToken)
        {
            return await Repository.GetCodeRefactorsAsync(startPos, endPos, allDocuments, cancellationToken);
        }

        /// <summary>
        /// Finds code actions for specified point and syntax error.
        /// </summary>
        /// <param name="position">Zero-based (x, y) position.</param>
        /// <param name="startPos">The start position.</param>
        /// <param name="endPos">The end position.</param>
        /// <param name="error">The syntax error on the position specified by <paramref name="position"/>. Null - no sytax errors.</param>
        /// <param name="allDocuments">Indicates existence of all found code actions among multiple documents (cross files) related to <see cref="RoslynParser.ProjectName" />.</param>

        public override async void FindCodeActions(Point position, Point startPos, Point endPos, ISyntaxError error, bool allDocuments = false)
        {
            if (codeActionTokenSource != null)
            {
                codeActionTokenSource.Cancel();
            }

            codeActionTokenSource = new CancellationTokenSource();
            var cancellationToken = codeActionTokenSource.Token;
            try
            {
                bool hasFixes = false;
                if (error != null)
                {
                    hasFixes = await Repository.HasCodeFixesAsync(error, allDocuments, cancellationToken);
                    if (cancellationToken.IsCancellationRequested)
                        return;
                }

                if (startPos.X < 0 || startPos.Y < 0)
                    startPos = position;

                var hasRefactors = await Repository.HasCodeRefactorsAsync(startPos, endPos, allDocuments, cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (hasFixes || hasRefactors)
                {
                    this.Notify(new CodeActionEventArgs(position, startPos, endPos, error, hasFixes, hasRefactors));
                }
            }
            catch (OperationCanceledException)
            {
                // Task was canceled
            }
            finally
            {
                codeActionTokenSource = null;
            }
        }

        public override async Task<bool> HasCodeFixesAsync(ISyntaxError error, bool allDocuments = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await Repository.HasCodeFixesAsync(error, allDocuments, cancellationToken);
        }

        public override async Task<bool> HasCodeRefactorsAsync(Point startPos, Point endPos, bool allDocuments = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await Repository.HasCodeRefactorsAsync(startPos, endPos, allDocuments, cancellationToken);
        }

        /// <summary>
        /// Determines whether the current instance supports asynchronous parsing.
        /// </summary>
        /// <returns>Always <c>true</c> for this class.
        /// </returns>
        public override bool SupportsAsyncParsing()
        {
            return true;
        }

        /// <summary>
        /// Determines whether the current instance supports text changed parsing.
        /// </summary>
        /// <returns>Always <c>true</c> for this class.
        /// </returns>
        public override bool SupportsTextChanges()
        {
            return true;
        }

        /// <summary>
        /// Resets the <see cref="SyntaxParser.ParseInterval" /> property value to its default.
        /// </summary>
        public override void ResetParseInterval()
        {
            ParseInterval = ParserConsts.DefaultSyntaxInterval;
        }

        /// <summary>
        /// Determines whether the <see cref="SyntaxParser.ParseInterval" /> property value
        /// should be serialized.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the <see cref="SyntaxParser.ParseInterval" /> property value was
        /// changed; <c>false</c> otherwise.
        /// </returns>
        public override bool ShouldSerializeParseInterval()
        {
            return ParseInterval != ParserConsts.DefaultSyntaxInterval;
        }

        /// <summary>
        /// Loads the file and returns <c>true</c> if succeeds.
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="encoding">The encoding to use.</param>
        /// <returns><c>true</c> if load was successfull; otherwise, false.</returns>
        public override bool LoadFile(string fileName, Encoding encoding)
        {
            // FileName is set before loading so that AfterLoad, which pushes the text, sees the
            // new name.
            FileName = fileName;
            return base.LoadFile(fileName, encoding);
        }

        /// <summary>
        /// Determines whether the <see cref="SyntaxParser.Options" /> property value should be serialized, and performs appropriate filtering.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the <see cref="SyntaxParser.Options" /> property value was changed; <c>false</c> otherwise.
        /// </returns>
        public override bool ShouldSerializeOptions()
        {
            // The serialization default includes StructureGuideLines, so the designer does not
            // save that flag as a change.
            return Options != (ParserConsts.DefaultSyntaxOptions | SyntaxOptions.StructureGuideLines);
        }

        /// <summary>
        /// Gets the structure guide lines.
        /// </summary>
        /// <param name="guideLines">The guide lines.</param>
        /// <returns>
        /// The count of guide lines found.
        /// </returns>
        public override int GetStructureGuideLines(IList<IRange> guideLines)
        {
            guideLines.Clear();
            lock (cachedGuideLinesSync)
            {
                if (cachedGuideLines != null)
                {
                    cachedGuideLines.GetRanges(guideLines);
                }
            }

            return guideLines.Count;
        }

        /// <summary>
        /// Determines if a character should be considered a completion character.
        /// </summary>
        /// <param name="ch">Character to be checked.</param>
        /// <returns>
        ///   <c>true</c> if [is delimiter code completion character] [the specified ch]; otherwise,
        /// <c>false</c>.
        /// </returns>
        protected virtual bool IsDelimiterCodeCompletionChar(char ch)
        {
            return !char.IsLetterOrDigit(ch);
        }

        /// <summary>
        /// For the derived classes, it is a time to update the corresponding syntax
        /// repository after a loading.
        /// </summary>
        protected override void AfterLoad()
        {
            this.SetSourceText(Strings);
            base.AfterLoad();
        }

        /// <summary>
        /// Determines whether the specified text has a comment starting from the first non-empty character.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="comment">The comment.</param>
        /// <returns>
        ///   <c>true</c> if the text has a comment starting from the first non-empty character; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool IsCommentStartAt(string text, string comment)
        {
            return text.TrimStart().StartsWith(comment);
        }

        /// <summary>
        /// Determines whether the specified text has a comment ending at the specified position.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="comment">The comment.</param>
        /// <param name="position">The position.</param>
        /// <returns>
        ///   <c>true</c> if the text has a comment ending at the specified position; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool IsCommentEndAt(string text, string comment, int position)
        {
            var newText = text.TrimEnd();
            // The caret may sit at the trimmed end or one column past it, which accepts a single
            // trailing space typed after the prefix.
            return (position == newText.Length || position == newText.Length + 1) &&
                   newText.EndsWith(comment);
        }

        /// <summary>
        /// Finds all references to the item at specified position.
        /// </summary>
        /// <param name="position">Zero-based position of the declaration symbol.</param>
        /// <param name="allDocuments">Indicates existence of all list members found among multiple documents (cross files) related to <see cref="RoslynParser.ProjectName" />.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// The references.
        /// </returns>
        protected virtual async Task<IRangeList> FindReferencesAsync(Point position, bool allDocuments, CancellationToken cancellationToken)
        {
            try
            {
                IRangeList references = new RangeList();
                var model = this.Repository.Model;
                if (model == null)
                {
                    return references;
                }

                cancellationToken.ThrowIfCancellationRequested();

                var tree = model.SyntaxTree;
                if (tree == null)
                {
                    return references;
                }

                var symbol = this.Repository.FindDeclaration(model, position, true);
                if (symbol != null)
                {
                    // At first add itself
                    this.AddSymbolReferences(
                        references,
                        ImmutableArray<ISymbol>.Empty.Add(symbol),
                        tree,
                        allDocuments);

                    // Returns null on cancellation, so callers must accept a null list, as the
                    // loops that check for null do.
                    var symbols = await Task.Run(
                        () => { return this.Repository.FindReferencesAsync(symbol, allDocuments, cancellationToken); },
                        cancellationToken).ConfigureAwait(false);
                    cancellationToken.ThrowIfCancellationRequested();

                    this.AddSymbolReferences(references, symbols, tree, allDocuments);
                }

                this.SortAndRemoveDuplicates(references);

                return references;
            }
            catch (OperationCanceledException)
            {
                // Task was canceled
            }

            return null;
        }

        /// <summary>
        /// Asyncs the find implementations.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="allDocuments">Indicates existence of all implemetations among multiple documents (cross files) related to <see cref="RoslynParser.ProjectName" />.</param>
        /// <returns>The found implementations.</returns>
        protected virtual async Task<IRangeList> AsyncFindImplementations(Point position, CancellationToken cancellationToken, bool allDocuments)
        {
            try
            {
                IRangeList references = new RangeList();
                var model = this.Repository.Model;
                if (model == null)
                {
                    return references;
                }

                cancellationToken.ThrowIfCancellationRequested();

                var tree = model.SyntaxTree;
                if (tree == null)
                {
                    return references;
                }

                var symbol = this.Repository.FindDeclaration(model, position, true);
                if (symbol != null)
                {
                    var symbols = await this.Repository.FindImplementations(symbol, cancellationToken).ConfigureAwait(false);
                    cancellationToken.ThrowIfCancellationRequested();
                    this.AddSymbolReferences(references, symbols, tree, allDocuments);
                }

                this.SortAndRemoveDuplicates(references);

                return references;
            }
            catch (OperationCanceledException)
            {
                // Task was canceled
            }

            return null;
        }

        /// <summary>
        /// Reparses syntax not in async manner.
        /// </summary>
        /// <param name="document">The document being parsed.</param>
        /// <param name="first">The first line to parse.</param>
        /// <param name="last">The last line to parse.</param>
        protected void ReparseSyntax(Document document, int first, int last)
        {
            if (first < 0 || last < 0)
            {
                return;
            }

            // int.MaxValue means "to end of document". It is replaced by a window of
            // LookAheadLines after first, so a whole-document request classifies only that many
            // lines ahead. The "+=" branch would overflow for int.MaxValue.
            if (last == int.MaxValue)
            {
                last = first + ParserConsts.LookAheadLines;
            }
            else
            {
                last += ParserConsts.LookAheadLines;
            }

            var range = this.ParseSyntaxSync(document, first, last);

            if (range != null && (this.Options & SyntaxOptions.PostProcessing) != 0)
            {
                this.Notify(new SyntaxParserEventArgs(
                    false,
                    true,
                    range.StartPoint.Y,
                    range.EndPoint.Y));
            }
        }

        /// <summary>
        /// Parses the syntax of the given file in an async manner.
        /// </summary>
        /// <param name="document">The document being parsed.</param>
        /// <param name="first">The first line to parse.</param>
        /// <param name="last">The last line to parse.</param>
        protected virtual IRange ParseSyntaxSync(Document document, int first, int last)
        {
            return this.tokenizer.ParseSyntax(document, first, last);
        }

        /// <summary>
        /// Reparses syntax in async manner.
        /// </summary>
        /// <param name="document">The document being parsed.</param>
        /// <param name="first">The first line to parse.</param>
        /// <param name="last">The last line to parse.</param>
        /// <returns>Range that contains all syntax tokens.</returns>
        protected async Task ReparseSyntaxAsync(Document document, int first, int last)
        {
            if (first < 0 || last < 0)
            {
                return;
            }

            try
            {
                syntaxTokenSource = new CancellationTokenSource();
                var cancellationToken = syntaxTokenSource.Token;

                try
                {
                    if (last == int.MaxValue)
                    {
                        last = first + ParserConsts.LookAheadLines;
                    }
                    else
                    {
                        last += ParserConsts.LookAheadLines;
                    }

                    // Classification runs on a pool thread so the editor thread stays responsive.
                    // After it finishes, a cancelled token means a newer pass has started, and
                    // this pass's notification is dropped.
                    var range = await Task.Run(
                        () => { return this.ParseSyntaxAsync(document, first, last, cancellationToken); });
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    if (range != null && (this.Options & SyntaxOptions.PostProcessing) != 0)
                    {
                        this.Notify(new SyntaxParserEventArgs(
                            false,
                            true,
                            range.StartPoint.Y,
                            range.EndPoint.Y));
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }
            finally
            {
                // Nulling the field in finally can also drop the source of a newer pass that
                // started meanwhile. StopParsing then finds nothing to cancel.
                syntaxTokenSource = null;
            }
        }

        /// <summary>
        /// Reparses semanrtic in async manner.
        /// </summary>
        /// <param name="document">The document being parsed.</param>
        protected async Task ReparseSemanticAsync(Document document)
        {
            try
            {
                semanticTokenSource = new CancellationTokenSource();
                var cancellationToken = semanticTokenSource.Token;

                // Outline, guide lines, dividers and errors are all rebuilt here. Post-processing
                // is notified for the whole document with the semantic flag set, and OnTextParsed
                // only runs when the pass was not superseded.
                await Task.Run(() => { return this.ParseSemanticAsync(document, cancellationToken); });
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if ((this.Options & SyntaxOptions.PostProcessing) != 0)
                {
                    this.Notify(new SyntaxParserEventArgs(
                        true,
                        false,
                        0,
                        int.MaxValue));
                }

                this.OnTextParsed();
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                semanticTokenSource = null;
            }
        }

        /// <summary>
        /// Sets the source text.
        /// </summary>
        /// <param name="text">The text.</param>
        protected virtual void SetSourceText(string text)
        {
            this.SourceTextContainer.UpdateText(text);
        }

        /// <summary>
        /// Sets the source text.
        /// </summary>
        /// <param name="lines">The lines.</param>
        protected virtual void SetSourceText(IStringList lines)
        {
            this.SetSourceText(lines != null ? lines.Text : string.Empty);
        }

        /// <summary>
        /// Created the tokenizer.
        /// </summary>
        /// <returns>Newly created tokenizer.</returns>
        protected virtual Tokenizer CreateTokenizer()
        {
            return new Tokenizer(this);
        }

        /// <summary>
        /// Performs initialization of underlying syntax engine.
        /// </summary>
        protected override void InitLexer()
        {
            base.InitLexer();
            InitDefaultStyles();
            AddStyle("Types", ParserConsts.DefaultTypeForeColor);
            AddStyle("Warnings", ParserConsts.DefaultWarningsForeColor);
            AddStyle("XmlParams", ParserConsts.DefaultXmlParamsForeColor);
            AddStyle("Methods", ParserConsts.DefaultMethodForeColor);
            AddStyle("ReswordsControl", ParserConsts.DefaultReswordsControlForeColor);
            AddStyle("ExcludedCode", ParserConsts.DefaultExcludedCodeForeColor);
            AddStyle("LocalsName", ParserConsts.DefaultLocalsNameForeColor);
        }

        /// <summary>
        /// Gets the diagnostics from semantic model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>The diagnostics.</returns>
        protected virtual ImmutableArray<Diagnostic> GetDiagnostics(SemanticModel model)
        {
            return model.GetDiagnostics();
        }

        /// <summary>
        /// Gets the syntax errors internally.
        /// </summary>
        /// <param name="model">The semantic model.</param>
        /// <param name="resolver">The resolver.</param>
        /// <param name="errors">The list of syntax error to be filled.</param>
        protected virtual void GetSyntaxErrorsInternal(
            SemanticModel model,
            SpanResolver resolver,
            IList<ISyntaxError> errors)
        {
            // Get semantic errors
            var diagnostics = this.GetDiagnostics(model);
            // With MaxDiagnosticCount at 0 or below, every diagnostic is reported. Otherwise only
            // the first N are taken, and suppressed IDs still count toward that limit because
            // filtering happens after Take.
            IEnumerable<Diagnostic> diagnosticsArray = diagnostics.ToArray();
            if (ParserConsts.MaxDiagnosticCount > 0)
            {
                diagnosticsArray = diagnostics.Take(ParserConsts.MaxDiagnosticCount);
            }

            foreach (Diagnostic diagnostic in diagnosticsArray)
            {
                // Suppression is matched on the exact diagnostic ID, case-sensitive, through the
                // set built by the SuppressedDiagnostics setter. A null set suppresses nothing.
                if (suppressedDiagnosticsHashSet == null ||
                   !suppressedDiagnosticsHashSet.Contains(diagnostic.Id))
                {
                    // Positions come from SpanResolver, not from diagnostic.GetLineSpan, so errors
                    // use the same line and column mapping as colouring and outlining.
                    var lineSpan = resolver.GetLineSpan(diagnostic.Location.SourceSpan);
                    ISyntaxError error = new SyntaxError(
                    new Point(
                    lineSpan.StartLinePosition.Character,
                    lineSpan.StartLinePosition.Line),
                    diagnostic.GetMessage(),
                    diagnostic.GetMessage(),
                    diagnostic.Id)
                    {
                        Range =
                        {
                            EndPoint = new Point(
                            lineSpan.EndLinePosition.Character,
                            lineSpan.EndLinePosition.Line),
                        },
                    };
                    // Any severity not listed keeps the default ErrorType of SyntaxError.
                    switch (diagnostic.Severity)
                    {
                        case DiagnosticSeverity.Error:
                            error.ErrorType = SyntaxErrorType.Error;
                            break;

                        case DiagnosticSeverity.Warning:
                            error.ErrorType = SyntaxErrorType.Warning;
                            break;

                        case DiagnosticSeverity.Info:
                            error.ErrorType = SyntaxErrorType.Message;
                            break;

                        case DiagnosticSeverity.Hidden:
                            error.ErrorType = SyntaxErrorType.Hidden;
                            break;
                    }

                    // The original Diagnostic is kept in UserData, so code fixes can later find
                    // the Roslyn diagnostic behind the displayed error.
                    error.UserData = diagnostic;
                    errors.Add(error);
                }
            }
        }

        /// <summary>
        /// Gets the outline internally.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <param name="text">The text.</param>
        /// <param name="ranges">The ranges.</param>
        protected virtual void OutlineInternal(SyntaxTree tree, SourceText text, IList<IRange> ranges)
        {
            // Region ranges are added before node ranges. Each walk gets its own resolver, which
            // also gives each walk its own lookup cache.
            this.OutlineRegions(ranges, new SpanResolver(text), tree.GetRoot(), 0);
            this.OutlineNodes(ranges, new SpanResolver(text), tree.GetRoot(), 0);
        }

        /// <summary>
        /// Processes the dividers internally.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <param name="text">The text.</param>
        /// <param name="dividers">The dividers.</param>
        protected virtual void ProcessDividersInternal(SyntaxTree tree, SourceText text, IList<int> dividers)
        {
            this.ProcessDividers(dividers, new SpanResolver(text), tree.GetRoot());
        }

        /// <summary>
        /// Processes the guide lines internally.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <param name="text">The text.</param>
        /// <param name="guideLines">The guide lines.</param>
        protected virtual void ProcessGuideLinesInternal(SyntaxTree tree, SourceText text, IList<IRange> guideLines)
        {
            this.ProcessGuideLines(guideLines, new SpanResolver(text), tree.GetRoot());
        }

        /// <summary>
        /// Processes the dividers.
        /// </summary>
        /// <param name="dividers">The dividers.</param>
        /// <param name="resolver">The resolver.</param>
        /// <param name="node">The node.</param>
        protected virtual void ProcessDividers(IList<int> dividers, SpanResolver resolver, SyntaxNode node)
        {
        }

        /// <summary>
        /// Processes the guide lines.
        /// </summary>
        /// <param name="ranges">List of text ranges to be filled with smart guide lines.</param>
        /// <param name="resolver">The resolver.</param>
        /// <param name="node">The root node.</param>
        protected virtual void ProcessGuideLines(IList<IRange> ranges, SpanResolver resolver, SyntaxNode node)
        {
            // This walks the whole tree recursively. Every node the repository marks as a
            // structure guide adds one range, so guides for nested blocks are listed outer before
            // inner.
            if (node == null)
            {
                return;
            }

            TextSpan span;
            if (this.Repository.IsStructureGuideNode(node, out span))
            {
                var lineSpan = resolver.GetLineSpan(span);
                ranges.Add(new Veldevik.Common.Range(
                    new Point(lineSpan.StartLinePosition.Character, lineSpan.StartLinePosition.Line),
                    new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line)));
            }

            foreach (var child in node.ChildNodes())
            {
                this.ProcessGuideLines(ranges, resolver, child);
            }
        }

        /// <summary>
        /// Outlines the regions.
        /// </summary>
        /// <param name="ranges">The ranges.</param>
        /// <param name="resolver">The resolver.</param>
        /// <param name="node">The node.</param>
        /// <param name="level">The nesting level.</param>
        protected virtual void OutlineRegions(IList<IRange> ranges, SpanResolver resolver, SyntaxNode node, int level)
        {
        }

        /// <summary>
        /// Outlines the nodes.
        /// </summary>
        /// <param name="ranges">The ranges.</param>
        /// <param name="resolver">The resolver.</param>
        /// <param name="nodeOrToken">The node or token.</param>
        /// <param name="level">The nesting level.</param>
        protected virtual void OutlineNodes(IList<IRange> ranges, SpanResolver resolver, SyntaxNodeOrToken nodeOrToken, int level)
        {
            // The comparison goes through SyntaxNode so a default SyntaxNodeOrToken, which is
            // neither a node nor a token, ends the walk.
            if (nodeOrToken == (SyntaxNode)null)
            {
                return;
            }

            if (nodeOrToken.IsToken)
            {
                var token = nodeOrToken.AsToken();

                string text;
                TextSpan span;

                if (this.Repository.IsCollapsible(token.LeadingTrivia, out text, out span))
                {
                    var lineSpan = resolver.GetLineSpan(span);
                    // Single-line comments and nodes are never made collapsible. Only spans that
                    // end on a later line produce an outline range.
                    if (lineSpan.EndLinePosition.Line > lineSpan.StartLinePosition.Line)
                    {
                        // A span that ends exactly at column 0 stops after a line break. It is
                        // trimmed by one character, so the range ends on the previous line and
                        // does not swallow the next one. Example: a span 10..30 ending at line 4,
                        // column 0 becomes 10..29, which ends on line 3.
                        if (lineSpan.EndLinePosition.Character == 0)
                        {
                            lineSpan = resolver.GetLineSpan(new TextSpan(span.Start, span.Length - 1));
                        }

                        // Do not consider comments which place in the same line.
                        ranges.Add(new OutlineRange(
                            new Point(lineSpan.StartLinePosition.Character, lineSpan.StartLinePosition.Line),
                            new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line),
                            level,
                            text));
                    }
                }

                if (this.Repository.IsCollapsible(token.TrailingTrivia, out text, out span))
                {
                    var lineSpan = resolver.GetLineSpan(span);
                    if (lineSpan.EndLinePosition.Line > lineSpan.StartLinePosition.Line)
                    {
                        if (lineSpan.EndLinePosition.Character == 0)
                        {
                            lineSpan = resolver.GetLineSpan(new TextSpan(span.Start, span.Length - 1));
                        }

                        // Do not consider comments which place in the same line.
                        ranges.Add(new OutlineRange(
                            new Point(lineSpan.StartLinePosition.Character, lineSpan.StartLinePosition.Line),
                            new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line),
                            level,
                            text));
                    }
                }
            }

            if (nodeOrToken.IsNode)
            {
                string text;
                TextSpan span;
                var node = nodeOrToken.AsNode();

                // AugmentedOutlineMode is passed through, so the repository can offer more
                // collapsible node kinds.
                if (this.Repository.IsCollapsible(node, out text, out span, (Options & SyntaxOptions.AugmentedOutlineMode) != 0))
                {
                    var lineSpan = resolver.GetLineSpan(span);
                    if (lineSpan.EndLinePosition.Line > lineSpan.StartLinePosition.Line)
                    {
                        if (lineSpan.EndLinePosition.Character == 0)
                        {
                            lineSpan = resolver.GetLineSpan(new TextSpan(span.Start, span.Length - 1));
                        }

                        ranges.Add(new OutlineRange(
                            new Point(lineSpan.StartLinePosition.Character, lineSpan.StartLinePosition.Line),
                            new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line),
                            level,
                            text));
                        // Only nodes that actually produce a range raise the nesting level for
                        // their descendants. Siblings keep the level of their parent.
                        level++;
                    }
                }

                var children = nodeOrToken.ChildNodesAndTokens();
                foreach (var snt in children)
                {
                    this.OutlineNodes(ranges, resolver, snt, level);
                }
            }
        }

        /// <summary>
        /// Updates document only if <see cref="RoslynTextContainer.Changed" /> is <c>true</c>.
        /// </summary>
        protected Document UpdateDocument()
        {
            // Pushes the editor text into the Roslyn workspace only when it changed since the last
            // push. The lock plus updateInProgress keep concurrent callers from adding the same
            // document twice. A re-entrant call on the same thread skips the update and returns
            // the current document.
            lock (updateDocumentSync)
            {
                if (!this.updateInProgress && this.SourceTextContainer.Changed)
                {
                    this.updateInProgress = true;
                    try
                    {
                        // An existing document has its text replaced, which keeps its DocumentId.
                        // Otherwise the file is added under FileName and the new id is stored for
                        // the next replace.
                        if (this.Repository.DocumentId != null && this.Repository.Document != null)
                        {
                            this.Repository.ReplaceDocument(
                                this.Repository.DocumentId,
                                SourceTextContainer.CurrentText);
                        }
                        else
                        {
                            this.Repository.DocumentId = this.Repository.AddDocument(
                                this.FileName,
                                SourceTextContainer.CurrentText);
                        }

                        // Changed is cleared only after the workspace accepts the text. If Replace
                        // or Add throws, the next call retries.
                        this.SourceTextContainer.Changed = false;
                    }
                    finally
                    {
                        this.updateInProgress = false;
                    }
                }

                // Returned even when no update ran. It can be null when the repository has no
                // document yet, and callers check for that.
                return this.Repository.Document;
            }
        }

        /// <summary>
        /// Gets the current character.
        /// </summary>
        /// <param name="x">The current x.</param>
        /// <param name="y">The current y.</param>
        /// <returns>Current <see langword="char" />.</returns>
        protected char GetCurrentChar(int x, int y)
        {
            // Returns NUL for positions off the text. TokenList.IsStopChar treats NUL as not a
            // stop character.
            if (Strings != null && y >= 0 && y < Strings.Count)
            {
                string line = Strings[y];
                if (x >= 0 && x < line.Length)
                {
                    return line[x];
                }
            }

            return '\0';
        }

        /// <summary>
        /// Sorts and removes duplicates.
        /// </summary>
        /// <param name="references">The references.</param>
        protected void SortAndRemoveDuplicates(IList<IRange> references)
        {
            var list = new List<IRange>();
            list.AddRange(references);
            var comparer = new ReferencesComparer();
            list.Sort(comparer);
            references.Clear();
            IRange prevRange = null;
            foreach (var range in list)
            {
                // Only neighbours are compared, which is enough after the sort, because equal
                // ranges are adjacent. The first range of each equal run is kept.
                if (prevRange == null || comparer.Compare(range, prevRange) != 0)
                {
                    references.Add(range);
                }

                prevRange = range;
            }
        }

        /// <summary>
        /// Gets point from the source position.
        /// </summary>
        /// <param name="text">Source text.</param>
        /// <param name="pos">Source position.</param>
        /// <param name="otherDocument">if set to <c>true</c> [other document].</param>
        /// <returns>Text point.</returns>
        protected virtual Point GetPositionFromPos(SourceText text, int pos, bool otherDocument)
        {
            if (otherDocument)
            {
                var linePosition = text.Lines.GetLinePosition(pos);
                return new Point(linePosition.Character, linePosition.Line);
            }
            else
            {
                return this.Repository.GetPositionFromPos(text, pos);
            }
        }

        /// <summary>
        /// Adds the symbol references.
        /// </summary>
        /// <param name="references">The references.</param>
        /// <param name="symbols">The symbols.</param>
        /// <param name="tree">The tree.</param>
        /// <param name="allDocuments">Indicates existence of all found references among multiple documents (cross files) related to <see cref="RoslynParser.ProjectName" />.</param>
        protected virtual void AddSymbolReferences(
            IList<IRange> references,
            IEnumerable<ISymbol> symbols,
            SyntaxTree tree,
            bool allDocuments)
        {
            // Each tree's SourceText is fetched once per call and reused for every location in
            // that tree.
            Dictionary<SyntaxTree, SourceText> texts = new Dictionary<SyntaxTree, SourceText>();
            foreach (var symbol in symbols)
            {
                foreach (var location in symbol.Locations)
                {
                    if (location.IsInSource)
                    {
                        var syntaxTree = location.SourceTree;
                        // References in other files are converted with the plain Roslyn line
                        // mapping, because only the current document goes through
                        // Repository.GetPositionFromPos. Outside files are skipped unless
                        // allDocuments is set.
                        var otherDocument = syntaxTree != tree;
                        if (allDocuments || !otherDocument)
                        {
                            SourceText sourceText;
                            if (!texts.TryGetValue(syntaxTree, out sourceText))
                            {
                                sourceText = syntaxTree.GetText();
                                texts.Add(location.SourceTree, sourceText);
                            }

                            var span = location.SourceSpan;
                            var startPoint = this.GetPositionFromPos(sourceText, span.Start, otherDocument);
                            var endPoint = this.GetPositionFromPos(sourceText, span.End, otherDocument);
                            IFileRange reference = new FileRange(
                                startPoint,
                                endPoint,
                                syntaxTree.FilePath,
                                GetLineText(sourceText, startPoint.Y));
                            references.Add(reference);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the symbol references.
        /// </summary>
        /// <param name="references">The references.</param>
        /// <param name="symbols">The symbols.</param>
        /// <param name="tree">The tree.</param>
        /// <param name="allDocuments">Indicates existence of all found references among multiple documents (cross files) related to <see cref="RoslynParser.ProjectName" />.</param>
        protected virtual void AddSymbolReferences(
            IList<IRange> references,
            IEnumerable<ReferencedSymbol> symbols,
            SyntaxTree tree,
            bool allDocuments)
        {
            Dictionary<SyntaxTree, SourceText> texts = new Dictionary<SyntaxTree, SourceText>();
            foreach (var symbol in symbols)
            {
                foreach (var location in symbol.Locations)
                {
                    if (location.Location.IsInSource)
                    {
                        var syntaxTree = location.Location.SourceTree;
                        var otherDocument = syntaxTree != tree;
                        if (allDocuments || syntaxTree == tree)
                        {
                            SourceText sourceText;
                            if (!texts.TryGetValue(syntaxTree, out sourceText))
                            {
                                sourceText = syntaxTree.GetText();
                                texts.Add(syntaxTree, sourceText);
                            }

                            var span = location.Location.SourceSpan;
                            var startPoint = this.GetPositionFromPos(sourceText, span.Start, otherDocument);
                            var endPoint = this.GetPositionFromPos(sourceText, span.End, otherDocument);
                            IFileRange reference = new FileRange(
                                startPoint,
                                endPoint,
                                syntaxTree.FilePath,
                                GetLineText(sourceText, startPoint.Y));
                            references.Add(reference);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the syntax errors.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="text">The text.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        private async Task DoGetSyntaxErrors(Document document, SourceText text, CancellationToken cancellationToken)
        {
            if ((Options & SyntaxOptions.Errors) != 0)
            {
                var semanticModel = await document.GetSemanticModelAsync(cancellationToken).ConfigureAwait(false);
                if (semanticModel != null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    lock (cachedErrorsSync)
                    {
                        // The new list is built while the lock is held. Readers therefore wait,
                        // instead of copying an empty or partial error list.
                        this.cachedErrors = new SyntaxErrors();
                        this.GetSyntaxErrorsInternal(semanticModel, new SpanResolver(text), this.cachedErrors);
                    }
                }
            }
            else
            {
                lock (cachedErrorsSync)
                {
                    // When error reporting is off, the cache is cleared, and GetSyntaxErrors then
                    // returns 0 without touching the caller's list.
                    this.cachedErrors = null;
                }
            }
        }

        /// <summary>
        /// Does the process guide lines.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="tree">The tree.</param>
        private void DoProcessGuideLines(SourceText text, SyntaxTree tree)
        {
            lock (cachedGuideLinesSync)
            {
                // Options is read when the task runs. Toggling the flag between passes drops or
                // restores guide lines on the next semantic pass.
                if ((Options & SyntaxOptions.StructureGuideLines) != 0)
                {
                    cachedGuideLines = new RangeList();
                    this.ProcessGuideLinesInternal(tree, text, cachedGuideLines);
                }
                else
                {
                    cachedGuideLines = null;
                }
            }
        }

        /// <summary>
        /// Does the process dividers.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="tree">The tree.</param>
        private void DoProcessDividers(SourceText text, SyntaxTree tree)
        {
            lock (cachedDividersSync)
            {
                if (this.SupportsContentDividers())
                {
                    cachedDividers = new List<int>();
                    this.ProcessDividersInternal(tree, text, cachedDividers);
                }
                else
                {
                    cachedDividers = null;
                }
            }
        }

        /// <summary>
        /// Does the outline.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="tree">The tree.</param>
        private void DoOutline(SourceText text, SyntaxTree tree)
        {
            lock (cachedOutlineRangesSync)
            {
                if ((Options & SyntaxOptions.OutliningNodes) != 0)
                {
                    cachedOutlineRanges = new List<IRange>();
                    this.OutlineInternal(tree, text, cachedOutlineRanges);
                }
                else
                {
                    cachedOutlineRanges = null;
                }
            }
        }

        /// <summary>
        /// Gets text of a line with the specified index..
        /// </summary>
        /// <param name="text">The text of the whole document.</param>
        /// <param name="index">The zero-based index of line.</param>
        /// <returns>Text of a line with the specified index.</returns>
        private string GetLineText(SourceText text, int index)
        {
            if (index >= 0 && index < text.Lines.Count)
            {
                return text.Lines[index].ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Represents a token parsed by the Roslyn.
        /// </summary>
        public class LineToken
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="LineToken"/> class.
            /// </summary>
            /// <param name="line">The line.</param>
            /// <param name="start">The start.</param>
            /// <param name="len">The length.</param>
            /// <param name="style">The style.</param>
            public LineToken(int line, int start, int len, int style)
            {
                this.Line = line;
                this.Start = start;
                this.Length = len;
                this.Style = style;
            }

            /// <summary>
            /// Gets or sets the line.
            /// </summary>
            /// <value>The line.</value>
            public int Line { get; set; }

            /// <summary>
            /// Gets or sets the start.
            /// </summary>
            /// <value>The start.</value>
            public int Start { get; set; }

            /// <summary>
            /// Gets or sets the style.
            /// </summary>
            /// <value>The style.</value>
            public int Style { get; set; }

            /// <summary>
            /// Gets or sets the length.
            /// </summary>
            /// <value>The length.</value>
            public int Length { get; set; }

            /// <summary>
            /// Clones this instance.
            /// </summary>
            /// <returns>The clone.</returns>
            public LineToken Clone()
            {
                return new LineToken(this.Line, this.Start, this.Length, this.Style);
            }

            /// <summary>
            /// Determines whether the specified <see cref="LineToken"/> is equalse to this instance.
            /// </summary>
            /// <param name="token">The <see cref="LineToken"/> to compare with this instance.</param>
            /// <returns>
            ///   <c>true</c> if the specified <see cref="LineToken"/> is equal to this instance; otherwise, <c>false</c>.
            /// </returns>
            public bool EqualsToken(LineToken token)
            {
                return
                    token.Line == this.Line &&
                    token.Start == this.Start &&
                    token.Length == this.Length &&
                    token.Style == this.Style;
            }
        }

        /// <summary>
        /// Represents a list of <see cref="LineToken"/>.
        /// </summary>
        public class TokenList : List<IList<LineToken>>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TokenList"/> class.
            /// </summary>
            /// <param name="capacity">The capacity.</param>
            public TokenList(int capacity)
            {
                this.Capacity = capacity;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="TokenList"/> class.
            /// </summary>
            /// <param name="start">The start.</param>
            /// <param name="capacity">The capacity.</param>
            public TokenList(int start, int capacity)
                : this(capacity)
            {
                // Fills indices start..capacity-1 with empty lists and leaves the lines before
                // start null. That way ReplaceTokens knows which lines this parse owns, even when
                // a line has no tokens.
                for (int i = start; i < capacity; i++)
                {
                    this.GetTokens(i, true);
                }
            }

            /// <summary>
            /// Positions the changed by y.
            /// </summary>
            /// <param name="x">The x.</param>
            /// <param name="y">The y.</param>
            /// <param name="deltaY">The delta y.</param>
            public void PositionChangedY(int x, int y, int deltaY)
            {
                // Keeps cached tokens aligned with lines while the user types, so colours stay in
                // place until the next reparse. Line y is where the edit happened. A positive
                // deltaY inserts lines after y, and a negative one joins lines back into y.
                if (deltaY != 0 && y >= 0 && y < this.Count)
                {
                    if (deltaY > 0)
                    {
                        // Grows the list by deltaY null slots so the tail can shift down without
                        // losing lines.
                        for (int i = 0; i < deltaY; i++)
                        {
                            this.Add(null);
                        }

                        // Copying tokens from lines [end..y]
                        for (int j = this.Count - 1; j >= y + deltaY; j--)
                        {
                            this[j] = this[j - deltaY];
                        }

                        // Deleting tokens from [y + 1, y + deltaY]
                        for (int j = y + 1; j < y + deltaY; j++)
                        {
                            this[j] = null;
                        }

                        // Copying from [y] - only from [0, x] - we have 3 strings "efg", "q" and "123",
                        // cursor is placed after 'g' - we'll press Enter and text will look like:
                        // "efg", "q" and "|23", where '|' - cursor - we have to copy from new line unparsed
                        // chars
                        this[y] = this.CopyNextTokens(y, x);
                    }
                    else
                    {
                        // We END with "efg", "|123" and pressing BS, text will look like: "efg|23"
                        // Copying from y to Count + deltaY from y + deltaY to y
                        for (int i = y; i < this.Count + deltaY - 1; i++)
                        {
                            if (i == y)
                            {
                                // CopyPrevTokens appends to the existing list for line y when
                                // there is one, so it mutates that list in place rather than
                                // building a new one.
                                this[i] = CopyPrevTokens(this[i], i - deltaY, x);
                            }
                            else
                            {
                                this[i] = this[i - deltaY];
                            }
                        }

                        // Reducing size
                        for (int i = 0; i <= -deltaY; i++)
                        {
                            if (this.Count == 0)
                            {
                                break;
                            }

                            this.RemoveAt(this.Count - 1);
                        }
                    }
                }
            }

            /// <summary>
            /// Positions the changed by x.
            /// </summary>
            /// <param name="x">The x.</param>
            /// <param name="y">The y.</param>
            /// <param name="deltaX">The delta x.</param>
            /// <param name="ch">The character.</param>
            public void PositionChangedX(int x, int y, int deltaX, char ch)
            {
                // Adjusts columns on line y after x characters were inserted (deltaX > 0) or
                // deleted (deltaX < 0) at column x. Tokens at or after x move, a token cut by a
                // deletion shrinks, and a token spanning the caret grows. Negative starts and
                // lengths are clamped to 0.
                if (deltaX != 0 && y >= 0 && y < this.Count)
                {
                    var tokens = this[y];
                    if (tokens != null)
                    {
                        foreach (var token in tokens)
                        {
                            if (token.Start >= x)
                            {
                                token.Start += deltaX;
                                token.Start = Math.Max(token.Start, 0);
                            }
                            else if (deltaX < 0 && token.Start >= x + deltaX)
                            {
                                token.Length += deltaX;
                                token.Length = Math.Max(token.Length, 0);
                            }
                            else if ((token.Start + token.Length >= x && deltaX > 0) ||
                                (token.Start + token.Length > x && deltaX < 0))
                            {
                                // Typing a punctuation or separator right at a token's end does
                                // not extend the token, so that character stays uncoloured until
                                // the reparse. Letters typed at the end do extend it, which keeps
                                // identifiers coloured while being typed.
                                if (token.Start + token.Length != x || deltaX <= 0 || !this.IsStopChar(ch))
                                {
                                    // A length of int.MaxValue means "to end of line" and is left
                                    // as is, because adding to it would overflow.
                                    token.Length += token.Length == int.MaxValue ? 0 : deltaX;
                                    token.Length = Math.Max(token.Length, 0);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Clears the specified first.
            /// </summary>
            /// <param name="first">The first.</param>
            /// <param name="last">The last.</param>
            public void Clear(int first, int last)
            {
                for (int i = Math.Max(first, 0); i <= Math.Min(this.Count - 1, last); i++)
                {
                    this[i] = null;
                }
            }

            /// <summary>
            /// Blocks the deleting.
            /// </summary>
            /// <param name="rect">The rect.</param>
            public void BlockDeleting(Rectangle rect)
            {
                // Only whole lines strictly inside the deleted block lose their tokens. The
                // partially deleted top and bottom lines are handled by the position change that
                // follows.
                if (rect.Height <= 1)
                {
                    return;
                }

                this.Clear(rect.Top + 1, rect.Bottom - 1);
            }

            /// <summary>
            /// Positions the currently changed.
            /// </summary>
            /// <param name="x">The x.</param>
            /// <param name="y">The y.</param>
            /// <param name="deltaX">The delta x.</param>
            /// <param name="deltaY">The delta y.</param>
            /// <param name="ch">The character.</param>
            public void PositionChanged(int x, int y, int deltaX, int deltaY, char ch)
            {
                // Negative coordinates arrive before the editor has a caret position and are
                // ignored.
                if (y < 0 || x < 0)
                {
                    // Ranges were not yet initialized
                    return;
                }

                // When lines are inserted, the split happens first, and then the columns on the
                // new line y + deltaY are shifted. When lines are removed, the line being joined
                // is shifted from column 0 before it is merged into y. Swapping either order would
                // apply deltaX to the wrong line.
                if (deltaY > 0)
                {
                    this.PositionChangedY(x, y, deltaY);
                    this.PositionChangedX(x, y + deltaY, deltaX, ch);
                }
                else if (deltaY < 0)
                {
                    this.PositionChangedX(0, y - deltaY, deltaX, ch);
                    this.PositionChangedY(x, y, deltaY);
                }
                else
                {
                    this.PositionChangedX(x, y, deltaX, ch);
                }
            }

            /// <summary>
            /// Gets the tokens.
            /// </summary>
            /// <param name="index">The index.</param>
            /// <param name="add">If <c>true</c> add.</param>
            /// <returns>The tokens.</returns>
            public IList<LineToken> GetTokens(int index, bool add)
            {
                if (index < 0)
                {
                    return null;
                }

                // Growing on demand means tokens for a line beyond the current count can be stored
                // without pre-sizing. Missing lines are filled with null, not with empty lists.
                while (index >= this.Count)
                {
                    // Filling with empty entries
                    this.Add(null);
                }

                IList<LineToken> tokens = this[index];
                if (tokens == null && add)
                {
                    tokens = new List<LineToken>();
                    this[index] = tokens;
                }

                return tokens;
            }

            /// <summary>
            /// Replaces the tokens.
            /// </summary>
            /// <param name="newTokens">The new tokens.</param>
            /// <param name="index">The index.</param>
            public void ReplaceTokens(IList<LineToken> newTokens, int index)
            {
                // The call is made only to grow the list to at least index + 1 before the indexer
                // assignment.
                this.GetTokens(index, false);
                this[index] = newTokens;
            }

            /// <summary>
            /// Adds the tokens for the line.
            /// </summary>
            /// <param name="tokens">The tokens.</param>
            public void AddTokens(IList<LineToken> tokens)
            {
                if (tokens != null && tokens.Count > 0)
                {
                    // Each per-line list is placed at the line of its first token. An empty or
                    // null list is ignored.
                    int index = tokens[0].Line;
                    this.GetTokens(index, false);
                    this[index] = tokens;
                }
            }

            /// <summary>
            /// Copies the next tokens.
            /// </summary>
            /// <param name="index">The index.</param>
            /// <param name="start">The start.</param>
            /// <returns>Copy of the tokens.</returns>
            private IList<LineToken> CopyNextTokens(int index, int start)
            {
                if (this[index] == null)
                {
                    return null;
                }

                var result = new List<LineToken>();
                foreach (LineToken token in this[index])
                {
                    if (token.Start <= start)
                    {
                        result.Add(token.Clone());
                    }
                }

                return result;
            }

            /// <summary>
            /// Copies the previous tokens.
            /// </summary>
            /// <param name="tokens">The tokens.</param>
            /// <param name="index">The index.</param>
            /// <param name="start">The start.</param>
            /// <returns>Copy of the tokens.</returns>
            private IList<LineToken> CopyPrevTokens(IList<LineToken> tokens, int index, int start)
            {
                // When line y already has a list, tokens are appended to it and that same list is
                // returned. A new list is created only if y has none but the source line has
                // tokens.
                var result = tokens ??
                    ((this[index] != null) ? new List<LineToken>() : null);
                if (result != null && this[index] != null)
                {
                    foreach (LineToken token in this[index])
                    {
                        if (token.Start >= start)
                        {
                            result.Add(token.Clone());
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Determines whether the specified character is stop character.
            /// </summary>
            /// <param name="ch">The character.</param>
            /// <returns>
            ///   <c>true</c> if the specified character is stop character; otherwise, <c>false</c>.
            /// </returns>
            private bool IsStopChar(char ch)
            {
                // The NUL character from GetCurrentChar, returned when the position is off the
                // text, never counts as a stop character.
                return ch > '\0' && (char.IsPunctuation(ch) || char.IsSeparator(ch));
            }
        }

        /// <summary>
        /// Maps absolute text offsets to zero-based line and column. Each line is stored as [Start,
        /// End + 2) so an offset at the end of a line, or inside a two-character line break, still
        /// resolves to that line. Lookups are binary searches over the sorted line list. The last
        /// hit is cached because consecutive spans usually fall on the same line.
        /// </summary>
        public class SpanResolver
        {
            private LineSpan lastSpan;

            private SortList<LineSpan> lines = new SortList<LineSpan>();

            private IComparer<LineSpan> spanComparer = new SpanComparer();

            public SpanResolver(SourceText text)
            {
                foreach (var line in text.Lines)
                {
                    // The "+ 2" widens each line over a CRLF break. Example: a line with Start 10
                    // and End 15 covers offsets 10 to 16. A position at 15 or 16 therefore maps to
                    // this line at column 5 or 6. A zero-length line still gets a non-empty range
                    // of 2, so the comparer can match it.
                    this.lines.Add(new LineSpan(line.LineNumber, line.Start, line.End + 2));
                }
            }

            /// <summary>
            /// Gets the line span start.
            /// </summary>
            /// <param name="line">The line.</param>
            /// <returns>The start position of the line, or -1 if the line is out of range.</returns>
            public int GetLineSpanStart(int line)
            {
                if (line < 0 || line >= lines.Count)
                {
                    return -1;
                }
                else
                {
                    return lines[line].Start;
                }
            }

            /// <summary>
            /// Gets the line span end.
            /// </summary>
            /// <param name="line">The line.</param>
            /// <returns>The end position of the line, or -1 if the line is out of range.</returns>
            public int GetLineSpanEnd(int line)
            {
                if (line < 0 || line >= lines.Count)
                {
                    return -1;
                }
                else
                {
                    return lines[line].End;
                }
            }

            /// <summary>
            /// Both ends resolve independently, so a span can cross lines. The column is the offset
            /// minus the start of the resolved line. Example: span 12..20 on lines starting at 10
            /// and 18 gives (line a, col 2) to (line b, col 2).
            /// </summary>
            public FileLinePositionSpan GetLineSpan(TextSpan span)
            {
                var start = this.FindLineSpan(span.Start);
                var end = this.FindLineSpan(span.End);
                return new FileLinePositionSpan(
                    string.Empty,
                    new LinePosition(start.Line, span.Start - start.Start),
                    new LinePosition(end.Line, span.End - end.Start));
            }

            /// <summary>
            /// Once past the last line, the position resolves to the last line. The returned column
            /// can then exceed that line's length. With no lines at all, line 0 is returned,
            /// starting at 0.
            /// </summary>
            private LineSpan FindLineSpan(int position)
            {
                var spanValue = new LineSpan(0, position, 0);
                // On the first call lastSpan is default (0, 0, 0). Its End of 0 makes the comparer
                // never report a match, so the cache can only hit after a real lookup.
                if (this.spanComparer.Compare(this.lastSpan, spanValue) == 0)
                {
                    return this.lastSpan;
                }

                int insertIndex;
                if (this.lines.FindFirst(spanValue, out insertIndex, this.spanComparer))
                {
                    this.lastSpan = this.lines[insertIndex];
                    return this.lastSpan;
                }

                if (this.lines.Count > 0)
                {
                    this.lastSpan = this.lines[this.lines.Count - 1];
                    return this.lastSpan;
                }

                return new LineSpan(0, 0, int.MaxValue);
            }

            internal struct LineSpan
            {
                public int Line;

                public int Start;

                public int End;

                public LineSpan(int line, int start, int end)
                {
                    this.Line = line;
                    this.Start = start;
                    this.End = end;
                }
            }

            private class SpanComparer : IComparer<LineSpan>
            {
                /// <summary>
                /// Treats x as an interval and y as a probe point. The result is 0 when y.Start
                /// lies in [x.Start, x.End); otherwise the order is by start. The comparison is
                /// asymmetric, so the cache check and FindFirst pass the stored line span first and
                /// the probe second.
                /// </summary>
                public int Compare(LineSpan x, LineSpan y)
                {
                    if (x.Start <= y.Start && x.End > y.Start)
                    {
                        return 0;
                    }

                    return x.Start - y.Start;
                }
            }
        }

        /// <summary>
        /// These values continue past the base parser's built-in style indices. GetSyntaxToken
        /// returns them directly, and ParseText stores them as Style + 1. The order must match the
        /// AddStyle calls in InitLexer, which register Types, Warnings, XmlParams, Methods,
        /// ReswordsControl, ExcludedCode and LocalsName in that sequence.
        /// </summary>
        private enum RoslynLexToken
        {
            TypeName = 12,

            Warning = 13,

            XmlParams = 14,

            MethodName = 15,

            ControlKeyword = 16,

            ExcludedCode = 17,

            LocalName = 18,
        }

        /// <summary>
        /// Parser for the Roslyn.
        /// </summary>
        public class Tokenizer
        {
            /// <summary>
            /// Indexed by zero-based line, with each entry holding that line's tokens or null. All
            /// access goes through tokenSync, because parsing runs on pool threads while the editor
            /// thread edits and paints.
            /// </summary>
            private TokenList tokens = new TokenList(0);

            private object tokenSync = new object();

            public Tokenizer(RoslynParser parser)
            {
            }

            /// <summary>
            /// Gets a value indicating whether this <see cref="Tokenizer" /> is initialized.
            /// </summary>
            /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
            public bool Initialized
            {
                get
                {
                    lock (tokenSync)
                    {
                        return this.tokens != null &&
                          this.tokens.Count > 0;
                    }
                }
            }

            /// <summary>
            /// Gets the number of tokens which are already parsed.
            /// </summary>
            public int ParsedCount
            {
                get
                {
                    lock (tokenSync)
                    {
                        return this.tokens != null ? this.tokens.Count : 0;
                    }
                }
            }

            /// <summary>
            /// Clears this instance.
            /// </summary>
            public void Clear()
            {
                // After Clear, tokens is null. Initialized then reports false, and the next
                // ReplaceTokens adopts a fresh list wholesale.
                lock (this.tokenSync)
                {
                    if (this.tokens != null)
                    {
                        this.tokens.Clear();
                        this.tokens = null;
                    }
                }
            }

            /// <summary>
            /// Clears the specified first.
            /// </summary>
            /// <param name="first">The first.</param>
            /// <param name="last">The last.</param>
            public void Clear(int first, int last)
            {
                lock (this.tokenSync)
                {
                    if (this.tokens != null)
                    {
                        this.tokens.Clear(first, last);
                        // Setting tokens to null right after a partial clear discards all lines,
                        // not only first..last. Initialized becomes false, and the next parse
                        // replaces the whole list.
                        this.tokens = null;
                    }
                }
            }

            /// <summary>
            /// Determines whether the specified text is already parsed.
            /// </summary>
            /// <param name="first">The first.</param>
            /// <param name="last">The last.</param>
            /// <returns><c>true</c> if parsed; otherwise, <c>false</c>.
            /// </returns>
            public virtual bool AlreadyParsed(
                int first,
                int last)
            {
                lock (this.tokenSync)
                {
                    if (this.tokens != null)
                    {
                        // A window that ends at or beyond the stored line count counts as
                        // unparsed, so StartParsing reparses it. The loop below is exclusive of
                        // last, so line last itself is only covered by this count check.
                        if (last >= this.tokens.Count)
                        {
                            return false;
                        }

                        for (int i = Math.Max(first, 0); i < last; i++)
                        {
                            // A null entry marks a line that was cleared or shifted in by an edit
                            // and has no tokens yet, so the window needs reparsing.
                            if (i >= this.tokens.Count || this.tokens[i] == null)
                            {
                                return false;
                            }
                        }

                        return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// Replaces the tokens.
            /// </summary>
            /// <param name="tokens">The tokens.</param>
            /// <returns>Range between changed tokens.</returns>
            public virtual IRange ReplaceTokens(TokenList tokens)
            {
                // The first parse adopts the whole list and reports the full range as changed.
                // After that, only lines present in the new list replace the stored ones, so lines
                // outside the parsed window keep their earlier colours. The result spans the
                // lowest to highest replaced line, or null when nothing was replaced.
                lock (this.tokenSync)
                {
                    if (this.tokens == null)
                    {
                        this.tokens = tokens;
                        // Range(0, 0, 0, int.MaxValue) is read by callers as lines 0 to the end,
                        // so post-processing repaints everything after the first parse.
                        return new Range(0, 0, 0, int.MaxValue);
                    }
                    else
                    {
                        int startIndex = -1, endIndex = -1;
                        for (int i = 0; i < tokens.Count; i++)
                        {
                            if (tokens[i] != null)
                            {
                                this.tokens.ReplaceTokens(tokens[i], i);
                                if (startIndex < 0)
                                {
                                    startIndex = i;
                                }
                                else
                                {
                                    startIndex = Math.Min(startIndex, i);
                                }

                                if (endIndex < 0)
                                {
                                    endIndex = i;
                                }
                                else
                                {
                                    endIndex = Math.Max(endIndex, i);
                                }
                            }
                        }

                        if (startIndex >= 0 && endIndex >= 0)
                        {
                            // Line indices go in the Y slots, and ReparseSyntax reads StartPoint.Y
                            // and EndPoint.Y as the first and last lines to repaint.
                            return new Range(0, startIndex, 0, endIndex);
                        }
                    }

                    return null;
                }
            }

            /// <summary>
            /// Adds the tokens.
            /// </summary>
            /// <param name="tokens">The tokens.</param>
            public virtual void AddTokens(TokenList tokens)
            {
                lock (this.tokenSync)
                {
                    foreach (IList<LineToken> tokensPerLine in tokens)
                    {
                        // This dereferences tokens without a null check, so it must only be called
                        // after a parse has stored a list.
                        this.tokens.AddTokens(tokensPerLine);
                    }
                }
            }

            /// <summary>
            /// Parses the syntax.
            /// </summary>
            /// <param name="document">The document to be parsed.</param>
            /// <param name="first">The first.</param>
            /// <param name="last">The last.</param>
            /// <returns>Range that contains all syntax tokens.</returns>
            public IRange ParseSyntax(Document document, int first, int last)
            {
                // This blocks on the async calls. It is used by the non-async highlighting path,
                // and ParseAsync holds the same logic with cancellation.
                var text = document.GetTextAsync().Result;
                if (text == null)
                {
                    return null;
                }

                SpanResolver resolver = new SpanResolver(text);
                // A first line beyond the document gives -1 from GetLineSpanStart, which is
                // clamped to 0, so the span then starts at the beginning.
                int firstLinePos = first >= 0 ? Math.Max(resolver.GetLineSpanStart(first), 0) : 0;
                // GetLineSpanEnd includes the +2 break allowance, so it is capped at text.Length
                // to keep the TextSpan inside the document. When last reaches or passes the line
                // count, the span runs to the end of the text.
                int lastLinePos = last < text.Lines.Count ? Math.Min(resolver.GetLineSpanEnd(last), text.Length) : text.Length;
                TextSpan textSpan = new TextSpan(firstLinePos, lastLinePos - firstLinePos);
                var spans = Classifier.GetClassifiedSpansAsync(document, textSpan, CancellationToken.None).Result;
                if (spans == null)
                {
                    return null;
                }

                // The capacity is last + 1, so the TokenList constructor pre-creates empty lists
                // for lines first..last inclusive. Non-null entries are exactly the lines this
                // pass covered. ReplaceTokens relies on that to overwrite only those lines.
                TokenList tokenList = this.GetTokens(spans, resolver, Math.Max(first, 0), Math.Min(last, text.Lines.Count) + 1);
                return this.ReplaceTokens(tokenList);
            }

            /// <summary>
            /// Parses the syntax in async manner.
            /// </summary>
            /// <param name="document">The document to be parsed.</param>
            /// <param name="first">The first.</param>
            /// <param name="last">The last.</param>
            /// <param name="cancellationToken">The cancellation token.</param>
            /// <returns>Range that contains all syntax tokens.</returns>
            public async Task<IRange> ParseAsync(
                Document document,
                int first,
                int last,
                CancellationToken cancellationToken)
            {
                var text = await document.GetTextAsync(cancellationToken);
                if (text == null)
                {
                    return null;
                }

                // Checks cancellation after the text is fetched and before the comparatively
                // costly classification, so a superseded edit stops early.
                cancellationToken.ThrowIfCancellationRequested();
                SpanResolver resolver = new SpanResolver(text);
                int firstLinePos = first >= 0 ? Math.Max(resolver.GetLineSpanStart(first), 0) : 0;
                int lastLinePos = last < text.Lines.Count ? Math.Min(resolver.GetLineSpanEnd(last), text.Length) : text.Length;
                TextSpan textSpan = new TextSpan(firstLinePos, lastLinePos - firstLinePos);
                var spans = await Classifier.GetClassifiedSpansAsync(document, textSpan, cancellationToken).ConfigureAwait(false);

                if (spans == null)
                {
                    return null;
                }

                TokenList tokenList = this.GetTokens(spans, resolver, Math.Max(first, 0), Math.Min(last, text.Lines.Count) + 1);

                return this.ReplaceTokens(tokenList);
            }

            /// <summary>
            /// Parses the text.
            /// </summary>
            /// <param name="line">The line.</param>
            /// <param name="colorData">Color data for the string.</param>
            public void ParseText(int line, ref StringItemInfo[] colorData)
            {
                // Every cell is reset first, so characters without a token never keep a stale
                // colour from an earlier pass.
                for (int i = 0; i < colorData.Length; i++)
                {
                    colorData[i].Data = 0;
                    colorData[i].TextStyle = 0;
                }

                lock (this.tokenSync)
                {
                    if (this.tokens != null)
                    {
                        var tokensPerLine = this.tokens.GetTokens(line, false);
                        if (tokensPerLine != null)
                        {
                            int maxlen = colorData.Length;

                            foreach (LineToken token in tokensPerLine)
                            {
                                for (int i = token.Start; i < Math.Min(maxlen, token.Start + token.Length); i++)
                                {
                                    // Data holds style + 1, so 0 keeps meaning "no style" after
                                    // the reset loop above. Later tokens on a line overwrite
                                    // earlier ones where they overlap. Columns past the colorData
                                    // length are clipped.
                                    colorData[i].Data = (byte)(token.Style + 1);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Gets the tokens.
            /// </summary>
            /// <param name="spans">The spans.</param>
            /// <param name="resolver">The resolver.</param>
            /// <param name="start">The start.</param>
            /// <param name="capacity">The capacity.</param>
            /// <returns>The token list.</returns>
            public virtual TokenList GetTokens(IEnumerable<ClassifiedSpan> spans, SpanResolver resolver, int start, int capacity)
            {
                TokenList result = new TokenList(start, capacity);
                AddSyntaxTokens(result, resolver, spans);
                return result;
            }

            /// <summary>
            /// Instructs this token collection that current position was changed inside the
            /// associated edit control.
            /// </summary>
            /// <param name="x">The new X coordinate in string.</param>
            /// <param name="y">The new Y coordinate(line) in string.</param>
            /// <param name="deltaX">If <c>true</c> indicates that the current
            /// position increase or decrease.</param>
            /// <param name="deltaY">If <c>true</c> indicates that the current line
            /// increase or decrease.</param>
            /// <param name="ch">Currently changed character.</param>
            public void PositionChanged(int x, int y, int deltaX, int deltaY, char ch)
            {
                lock (this.tokenSync)
                {
                    if (this.tokens != null)
                    {
                        this.tokens.PositionChanged(x, y, deltaX, deltaY, ch);
                    }
                }
            }

            /// <summary>
            /// Instructs this collection that token will be deleted.
            /// </summary>
            /// <param name="rect">The deleting fragment.</param>
            public void BlockDeleting(Rectangle rect)
            {
                lock (this.tokenSync)
                {
                    if (this.tokens != null)
                    {
                        this.tokens.BlockDeleting(rect);
                    }
                }
            }

            /// <summary>
            /// Gets the type of the syntax token.
            /// </summary>
            /// <param name="span">The span.</param>
            /// <returns>The type of the syntax token.</returns>
            protected virtual int GetSyntaxToken(ClassifiedSpan span)
            {
                // Maps Roslyn classification names to style indices. 0..8 are base lexer styles
                // and 12..18 come from RoslynLexToken. A value of -1 means the span is dropped.
                // "static symbol" is an additive classification reported over spans that are
                // already classified, so dropping it keeps it from overwriting the real colour.
                // Unknown names fall back to 6.
                switch (span.ClassificationType)
                {
                    case "comment":
                        return 3;

                    case "identifier":
                    case "field name":
                    case "namespace name":
                    case "parameter name":
                    case "property name":
                    case "enum member name":
                        return 0;

                    case "keyword":
                        return 2;

                    case "number":
                        return 1;

                    case "preprocessor keyword":
                        return 8;

                    case "preprocessor text":
                        return 7;

                    case "punctuation":
                    case "operator":
                        return 5;

                    case "string":
                    case "string - verbatim":
                    case "text":
                        return 7;

                    case "xml doc comment - attribute name":
                    case "xml doc comment - attribute quotes":
                    case "xml doc comment - entity reference":
                    case "xml doc comment - attribute value":
                    case "xml literal - embedded expression":
                    case "xml doc comment - cdata section":
                    case "xml doc comment - comment":
                    case "xml doc comment - delimiter":
                    case "xml literal - cdata section":
                    case "xml doc comment - name":
                    case "xml doc comment - processing instruction":
                    case "xml literal - attribute name":
                    case "xml literal - attribute quotes":
                    case "xml literal - entity reference":
                    case "xml literal - attribute value":
                    case "xml literal - comment":
                    case "xml literal - delimiter":
                    case "xml literal - name":
                    case "xml literal - text":
                    case "xml literal - processing instruction": // Start/end of embedded string
                        return 4;

                    case "xml doc comment - text":
                        return 3;

                    case "class name":
                    case "interface name":
                    case "delegate name":
                    case "module name":
                    case "struct name":
                    case "enum name":
                    case "type parameter name":
                        return (int)RoslynLexToken.TypeName;

                    case "excluded code":
                        return (int)RoslynLexToken.ExcludedCode;

                    case "method name":
                    case "extension method name":
                        return (int)RoslynLexToken.MethodName;

                    case "keyword - control":
                        return (int)RoslynLexToken.ControlKeyword;

                    case "local name":
                        return (int)RoslynLexToken.LocalName;

                    case "static symbol":
                        return -1;

                    default: 
                        return 6;
                }
            }

            /// <summary>
            /// Adds a syntax token.
            /// </summary>
            /// <param name="tokens">Token list to be filled.</param>
            /// <param name="linePosition">Start and end line+column positions.</param>
            /// <param name="style">Syntax style.</param>
            protected void AddSyntaxToken(TokenList tokens, FileLinePositionSpan linePosition, int style)
            {
                // A span that crosses lines is split into one token per line. Middle and first
                // lines run to int.MaxValue, meaning "to end of line", and ParseText clips that to
                // the line length. A span whose end column is 0 on its last line adds nothing for
                // that line, because end equals start.
                for (int line = linePosition.StartLinePosition.Line; line <= linePosition.EndLinePosition.Line; line++)
                {
                    IList<LineToken> tokensPerLine = tokens.GetTokens(line, true);
                    int start = line == linePosition.StartLinePosition.Line ? linePosition.StartLinePosition.Character : 0;
                    int end = line == linePosition.EndLinePosition.Line ?
                        linePosition.EndLinePosition.Character :
                        int.MaxValue;
                    // Zero-length pieces are skipped. This also covers an empty span, or a
                    // multi-line span ending at column 0.
                    if (end > start)
                    {
                        tokensPerLine.Add(new LineToken(line, start, end - start, style));
                    }
                }
            }

            /// <summary>
            /// Adds the syntax token.
            /// </summary>
            /// <param name="tokens">The tokens.</param>
            /// <param name="resolver">The resolver.</param>
            /// <param name="span">The classifier span.</param>
            protected virtual void AddSyntaxToken(
                TokenList tokens,
                SpanResolver resolver,
                ClassifiedSpan span)
            {
                int style = GetSyntaxToken(span);
                if (style >= 0)
                {
                    var linePosition = resolver.GetLineSpan(span.TextSpan);

                    this.AddSyntaxToken(tokens, linePosition, style);
                }
            }

            /// <summary>
            /// Adds the syntax tokens.
            /// </summary>
            /// <param name="tokens">The tokens.</param>
            /// <param name="resolver">The resolver.</param>
            /// <param name="spans">The classifier spans.</param>
            protected virtual void AddSyntaxTokens(
                TokenList tokens,
                SpanResolver resolver,
                IEnumerable<ClassifiedSpan> spans)
            {
                foreach (var classifiedSpan in spans)
                {
                    this.AddSyntaxToken(tokens, resolver, classifiedSpan);
                }
            }
        }

        internal class ReferencesComparer : IComparer<IRange>
        {
            public int Compare(IRange x, IRange y)
            {
                int r = 0;
                IFileRange xr = x as IFileRange;
                IFileRange yr = y as IFileRange;
                if (xr != null && yr != null)
                {
                    // A plain range compared with a file range falls through to position only.
                    // Mixed lists can therefore treat ranges at the same spot in different files
                    // as equal.
                    r = string.Compare(xr.FileName, yr.FileName);
                    if (r != 0)
                    {
                        return r;
                    }
                }

                // Orders by file name when both ranges carry one, then by start line, start
                // column, end line and end column. SortAndRemoveDuplicates relies on a result of 0
                // meaning identical, to drop repeats such as the declaration added both on its own
                // and through the reference search.
                r = x.StartPoint.Y - y.StartPoint.Y;
                if (r == 0)
                {
                    r = x.StartPoint.X - y.StartPoint.X;
                }

                if (r == 0)
                {
                    r = x.EndPoint.Y - y.EndPoint.Y;
                }

                if (r == 0)
                {
                    r = x.EndPoint.X - y.EndPoint.X;
                }

                return r;
            }
        }
    }
}
