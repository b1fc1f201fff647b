// Stand-in for the Veldevik editor core (Veldevik.Syntax.SyntaxParser): the base of all syntax parsers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax
{
    public interface ISyntaxParser : Veldevik.Syntax.Lexer.ILexer
    {
        string FileName { get; set; }

        IStringList Strings { get; set; }

        SyntaxOptions Options { get; set; }

        ISyntaxTree SyntaxTree { get; }

        ICodeCompletionRepository CompletionRepository { get; }

        void Prepare(string fileName, IStringList lines, ISyntaxTree syntaxTree, bool useThread, PrepareReason reason = PrepareReason.Prepare);

        // Added for the WPF script editor (010 ScriptCodeEdit): prepare a loaded file without a previous tree.
        void Prepare(string fileName, IStringList lines, PrepareReason reason) => Prepare(fileName, lines, null, false, reason);

        void ReparseText();

        int GetSyntaxErrors(IList<ISyntaxError> errors);

        int Outline(IList<IRange> ranges);

        bool IsCodeCompletionChar(char ch, byte style, ref int interval);

        void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e);

        SymbolLocation FindDeclaration(Point position, bool includeNonSource = false);

        int FindReferences(Point position, IRangeList references, bool allDocuments = false);

        IRange GetActiveStatementAt(Point position);

        // Added for the WPF debug editor (005).
        bool SupportsCodeActions();
    }

    /// <summary>
    /// Base of the syntax parsers: holds the text lines, file name, options, trigger characters and
    /// styles and creates the completion repository. The parsing itself is done by the derived parser.
    /// </summary>
    public class SyntaxParser : ISyntaxParser, IDisposable
    {
        private IStringList strings;
        private string fileName;
        private ICodeCompletionRepository completionRepository;

        public SyntaxParser()
        {
            Scheme = new LexScheme();
            SmartFormatChars = new char[0];
            CodeCompletionChars = new char[0];
            AutoIndentChars = new char[0];
            Delimiters = new char[0];
            InitLexer();
            InitLanguage();
            ResetOptions();
            ResetSmartFormatChars();
            ResetCodeCompletionChars();
            ResetAutoIndentChars();
            ResetParseInterval();
        }

        public virtual string FileName
        {
            get => fileName;
            set => fileName = value;
        }

        public virtual IStringList Strings
        {
            get => strings;
            set => strings = value;
        }

        public SyntaxOptions Options { get; set; }

        public ISyntaxTree SyntaxTree { get; protected set; }

        public LexScheme Scheme { get; }

        public char[] SmartFormatChars { get; set; }

        public char[] CodeCompletionChars { get; set; }

        public char[] AutoIndentChars { get; set; }

        public char[] Delimiters { get; set; }

        public int ParseInterval { get; set; }

        public bool AutoIndent { get; set; } = true;

        /// <summary>The snippets offered in code completion, from the repository.</summary>
        public ICodeSnippetsProvider CodeSnippets => CompletionRepository?.GetCodeSnippets(Scheme.FileType);

        /// <summary>The completion repository, created by <see cref="CreateRepository"/> on first use.</summary>
        public ICodeCompletionRepository CompletionRepository
        {
            get
            {
                if (completionRepository == null)
                    completionRepository = CreateRepository();
                return completionRepository;
            }
        }

        public bool HasCompletionRepository => completionRepository != null;

        public virtual ICodeCompletionRepository CreateRepository()
        {
            return new CodeCompletionRepository(true, SyntaxTree);
        }

        public virtual void Prepare(string fileName, IStringList lines, ISyntaxTree syntaxTree, bool useThread, PrepareReason reason = PrepareReason.Prepare)
        {
            if (fileName != null)
                FileName = fileName;
            Strings = lines;
            if (syntaxTree != null)
                SyntaxTree = syntaxTree;
        }

        public virtual void StartParsing(string fileName, IStringList lines, int first, int last, bool immediate = false)
        {
            if (fileName != null)
                FileName = fileName;
            if (lines != null)
                Strings = lines;
        }

        public virtual void StopParsing(bool discard = false)
        {
        }

        public virtual void ReparseText()
        {
        }

        public virtual void ReparseText(bool useThread)
        {
            ReparseText();
        }

        public virtual void ReparseText(bool useThread, int first, int last)
        {
            ReparseText();
        }

        public virtual int ParseText(int state, int line, string str, ref StringItemInfo[] colorData)
        {
            return state;
        }

        public virtual bool SupportsAsyncParsing() => false;

        public virtual bool SupportsTextChanges() => false;

        public virtual bool SupportsContentDividers() => false;

        public virtual void OnTextChanged(ITextUndo operation)
        {
        }

        public virtual void PositionChanged(int x, int y, int deltaX, int deltaY)
        {
        }

        public virtual void BlockDeleting(Rectangle rect)
        {
        }

        public virtual int GetSyntaxErrors(IList<ISyntaxError> errors) => 0;

        public virtual int Outline(IList<IRange> ranges) => 0;

        public virtual int GetStructureGuideLines(IList<IRange> guideLines) => 0;

        public virtual int GetContentDividers(IList<int> dividers) => 0;

        public virtual IRange GetRangeAt(Point position) => null;

        public virtual IRange GetRangeAt(Point position, IList<IRange> ranges) => null;

        public virtual IRange GetDeclarationAt(Point position) => null;

        public virtual IRange GetActiveStatementAt(Point position) => null;

        public virtual object FindDeclaration(string text, Point position) => null;

        public virtual SymbolLocation FindDeclaration(Point position, bool includeNonSource = false) => null;

        public virtual int FindReferences(Point position, IRangeList references, bool allDocuments = false) => 0;

        public virtual Task<int> FindReferencesAsync(Point position, IRangeList references, bool allDocuments, CancellationToken cancellationToken)
        {
            return Task.FromResult(FindReferences(position, references, allDocuments));
        }

        /// <summary>Finds the references at the position and hands them to the listeners.</summary>
        public virtual async Task FindReferencesAsync(Point position, CancellationToken cancellationToken = default(CancellationToken))
        {
            var references = new RangeList();
            await FindReferencesAsync(position, references, false, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            Notify(new HighlightReferencesEventArgs(references, position));
        }

        public virtual async void FindReferences(Point position)
        {
            await FindReferencesAsync(position, default(CancellationToken));
        }

        public virtual int FindImplementations(Point position, IRangeList references, bool allDocuments = true) => 0;

        public virtual bool SmartFormat(ref Point pos, bool useSpaces, int spacesInTab, ITextUndoList operations, string key) => false;

        public virtual bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList operations) => false;

        public virtual string GetSmartIndentString(int index, bool autoIndent, bool useSpaces, int spacesInTab) => string.Empty;

        public virtual bool ProcessAutoComplete(string text, Point position, out string code)
        {
            code = string.Empty;
            return false;
        }

        public virtual bool ProcessSnippetBody(string text, Point position, out string code)
        {
            code = string.Empty;
            return false;
        }

        public virtual Task<IList<ICodeFix>> GetCodeFixesAsync(ISyntaxError error, bool allDocuments, CancellationToken cancellationToken)
        {
            return Task.FromResult<IList<ICodeFix>>(null);
        }

        public virtual Task<IList<ICodeRefactor>> GetCodeRefactorsAsync(Point startPos, Point endPos, bool allDocuments, CancellationToken cancellationToken)
        {
            return Task.FromResult<IList<ICodeRefactor>>(null);
        }

        public virtual Task<bool> HasCodeFixesAsync(ISyntaxError error, bool allDocuments = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.FromResult(false);
        }

        public virtual Task<bool> HasCodeRefactorsAsync(Point startPos, Point endPos, bool allDocuments = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.FromResult(false);
        }

        /// <summary>Whether the parser offers code fixes or refactorings: a derived parser that supplies them does.</summary>
        public virtual bool SupportsCodeActions()
        {
            var type = GetType();
            return type.GetMethod(nameof(GetCodeFixesAsync), new[] { typeof(ISyntaxError), typeof(bool), typeof(CancellationToken) }).DeclaringType != typeof(SyntaxParser) ||
                type.GetMethod(nameof(GetCodeRefactorsAsync), new[] { typeof(Point), typeof(Point), typeof(bool), typeof(CancellationToken) }).DeclaringType != typeof(SyntaxParser);
        }

        public virtual void FindCodeActions(Point position, Point startPos, Point endPos, ISyntaxError error, bool allDocuments = false)
        {
        }

        /// <summary>Whether the character starts code completion; <paramref name="interval"/> is the delay to use.</summary>
        public virtual bool IsCodeCompletionChar(char ch, byte style, ref int interval)
        {
            return (Options & SyntaxOptions.CodeCompletion) != 0 && Array.IndexOf(CodeCompletionChars, ch) >= 0;
        }

        /// <summary>The kind of completion a typed character asks for; none unless a parser knows better.</summary>
        public virtual CodeCompletionType GetCompletionType(char ch)
        {
            return CodeCompletionType.None;
        }

        /// <summary>
        /// The kind of completion of a request: the one the caller set, or, when none was set,
        /// the one the typed character asks for.
        /// </summary>
        public virtual CodeCompletionType GetCompletionType(CodeCompletionArgs e)
        {
            if (e.CompletionType == CodeCompletionType.None && e.KeyChar != 0)
                return GetCompletionType(e.KeyChar);
            return e.CompletionType;
        }

        public virtual void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
        {
        }

        public virtual string GetSingleLineComment() => string.Empty;

        /// <summary>Finds the member whose name starts with <paramref name="name"/> (exact match first).</summary>
        public virtual bool FindMember(string name, IListMembers members, out int index)
        {
            index = -1;
            if (members == null || string.IsNullOrEmpty(name))
                return false;
            for (int i = 0; i < members.Count; i++)
            {
                if (string.Equals(members[i].Name, name, StringComparison.Ordinal))
                {
                    index = i;
                    return true;
                }
            }

            for (int i = 0; i < members.Count; i++)
            {
                if (members[i].Name != null && members[i].Name.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                {
                    index = i;
                    return true;
                }
            }

            return false;
        }

        public virtual bool LoadFile(string fileName, Encoding encoding)
        {
            if (!File.Exists(fileName))
                return false;
            var lines = Strings ?? new StringList();
            lines.Text = File.ReadAllText(fileName, encoding ?? Encoding.UTF8);
            Strings = lines;
            AfterLoad();
            return true;
        }

        public virtual void ResetOptions()
        {
            Options = SyntaxOptions.None;
        }

        public virtual bool ShouldSerializeOptions() => Options != SyntaxOptions.None;

        public virtual void ResetSmartFormatChars()
        {
            SmartFormatChars = new char[0];
        }

        public virtual void ResetCodeCompletionChars()
        {
            CodeCompletionChars = new char[0];
        }

        public virtual void ResetAutoIndentChars()
        {
            AutoIndentChars = new char[0];
        }

        public virtual bool ShouldSerializeSmartFormatChars() => SmartFormatChars.Length > 0;

        public virtual bool ShouldSerializeCodeCompletionChars() => CodeCompletionChars.Length > 0;

        public virtual bool ShouldSerializeAutoIndentChars() => AutoIndentChars.Length > 0;

        public virtual void ResetParseInterval()
        {
            ParseInterval = 0;
        }

        public virtual bool ShouldSerializeParseInterval() => ParseInterval != 0;

        public void Dispose()
        {
            StopParsing(true);
            (completionRepository as IDisposable)?.Dispose();
            completionRepository = null;
        }

        protected virtual void InitLexer()
        {
            Scheme.Styles.Clear();
        }

        protected virtual void InitLanguage()
        {
        }

        protected virtual void AfterLoad()
        {
        }

        /// <summary>Adds the styles every parser colours with: identifiers, numbers, reserved words, comments, xml comments, symbols, whitespace, strings, directives.</summary>
        protected void InitDefaultStyles()
        {
            AddStyle("Idents", Color.Black);
            AddStyle("Numbers", Color.Black);
            AddStyle(StringConsts.ReswordsInternalName, Color.Blue);
            AddStyle("Comments", Color.Green);
            AddStyle("XmlComments", Color.Gray);
            AddStyle("Symbols", Color.Black);
            AddStyle("Whitespace", Color.Black);
            AddStyle("Strings", Color.Maroon);
            AddStyle("Directives", Color.Blue);
        }

        protected LexStyle AddStyle(string name, Color foreColor)
        {
            var style = new LexStyle { Name = name, ForeColor = foreColor };
            Scheme.Styles.Add(style);
            return style;
        }

        protected virtual void Notify(EventArgs e)
        {
        }

        protected virtual void OnTextParsed()
        {
        }
    }
}

namespace Veldevik.Syntax.Lexer
{
    /// <summary>Added for the WPF editor (010 ScriptCodeEdit): what an editor's Lexer property holds.</summary>
    public interface ILexer
    {
        LexScheme Scheme { get; }
    }

    public interface ILexStyle
    {
        string Name { get; set; }

        Color ForeColor { get; set; }
    }

    public class LexStyle : ILexStyle
    {
        public string Name { get; set; }

        public Color ForeColor { get; set; }
    }

    public class LexStyles : List<ILexStyle>
    {
        public ILexStyle FindLexStyle(string name)
        {
            return this.FirstOrDefault(s => s.Name == name);
        }
    }

    /// <summary>The language (file type) of a parser and its styles, in the order of their indices.</summary>
    public class LexScheme
    {
        public string FileType { get; set; }

        public LexStyles Styles { get; } = new LexStyles();
    }
}
