// Stand-in for the Veldevik editor core (Veldevik.Syntax.CodeCompletion): completion repository, requests and lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using Veldevik.Common;

namespace Veldevik.Syntax
{
    /// <summary>A completion popup closes; listeners may tell how the chosen item is inserted.</summary>
    public class ClosingEventArgs : EventArgs
    {
        public ClosingEventArgs(CodeCompletion.ICodeCompletionProvider provider, bool accepted)
        {
            Provider = provider;
            Accepted = accepted;
        }

        public CodeCompletion.ICodeCompletionProvider Provider { get; }

        public bool Accepted { get; set; }

        public bool UseTextAndInsertText { get; set; }

        public Point InsertPosition { get; set; }

        public bool NeedSmartFormat { get; set; }

        // Added for the WPF editor (014 TextEditor), which reads how the accepted item is inserted.
        public string Text { get; set; }

        public string InsertText { get; set; }

        public Point StartPosition { get; set; }

        public Point EndPosition { get; set; }

        public Point InsertEndPosition { get; set; }

        public int CaretOffset { get; set; }

        public bool UseIndent { get; set; }

        public bool NeedSmartIndent { get; set; }

        public bool UseCaretSymbols { get; set; }

        public IList<object> Operations { get; set; }
    }
}

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Kinds of completion requests. The kinds a typed character asks for share their value with
    /// the request they open: '.' (TypeMembers) the member list, letters (NameInCode) the
    /// completion list, '(' and ',' (ParamInfo) the argument hint, quotes and braces the special keys.
    /// </summary>
    public enum CodeCompletionType
    {
        None = 0,
        ShowMemberList = 1,
        TypeMembers = ShowMemberList,
        AfterType = ShowMemberList,
        List = ShowMemberList,
        ShowMemberListAfterCharInsert = 2,
        ShowCompletionList = 3,
        NameInCode = ShowCompletionList,
        ShowCompletionListAfterCharInsert = 4,
        Keyword = ShowCompletionListAfterCharInsert,
        Ident = ShowCompletionListAfterCharInsert,
        MemberAndSuggestionMode = ShowCompletionListAfterCharInsert,
        XmlDoc = ShowCompletionListAfterCharInsert,
        String = ShowCompletionListAfterCharInsert,
        ShowIntelliSense = 5,
        ShowArgumentHint = 6,
        ParamInfo = ShowArgumentHint,
        ParamList = ShowArgumentHint,
        ExtendedParamList = ShowArgumentHint,
        MethodHint = ShowArgumentHint,
        Params = ShowArgumentHint,
        ShowCompletionItemFilters = 7,
        TypeParamInfo = ShowCompletionItemFilters,
        QuickInfo = 8,
        CodeFix = 9,
        CodeRefactor = 10,
        GetActions = 11,
        Comment = 12,
        XmlComment = 13,
        Brace = 14,
        SpecialKey = 15,
        Auto = SpecialKey,
        Any = SpecialKey,
        LoadListMembers = 16,
        CodeSnippets = 17,
        UsingDeclaration = 18,
        InstanceName = 19,
        StartOfParamInfo = 20,
    }

    /// <summary>Image indices of completion items by kind.</summary>
    public enum MemberImageIndex
    {
        None = -1,
        Assembly = 0,
        Namespace,
        Class,
        Struct,
        Interface,
        Enum,
        Delegate,
        Module,
        Constant,
        Field,
        Property,
        Event,
        Method,
        MethodExtension,
        Operator,
        Local,
        Parameter,
        Keyword,
        Snippet,
        Reference,
        Label,
    }

    /// <summary>How the completion list selects an item.</summary>
    public enum ItemFocusMode
    {
        Default,
        Selection,
        Suggestion,
        DontFocus,
        ForceCodeClick,
        Focused,
    }

    public class CodeCompletionCategory
    {
        public CodeCompletionCategory(string name, string displayName)
            : this(name, name, displayName, -1)
        {
        }

        public CodeCompletionCategory(string name, string internalName, string displayName, int imageIndex)
        {
            Name = name;
            DisplayName = displayName;
            ImageIndex = imageIndex;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public int? ImageIndex { get; }

        // Added for the WPF category filter (014).
        public object Image { get; set; }
    }

    public interface ICodeCompletionProvider : System.Collections.IEnumerable
    {
        int Count { get; }

        object SelectedItem { get; }

        int SelIndex { get; set; }

        IDisposable Images { get; set; }

        bool ShowDescriptions { get; set; }

        // Added for the WPF completion list (014); defaults keep the existing implementers unchanged.
        object this[int index] => null;

        string GetName(int index) => null;

        int GetImageIndex(int index) => -1;

        int GetPriority(int index) => 0;

        bool UseHtmlFormatting => false;

        // Added for the WPF completion controller (005): the items by index.
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }
    }

    /// <summary>One completion request of the editor and its result (<see cref="Provider"/>).</summary>
    public class CodeCompletionArgs : EventArgs
    {
        public void Init(CodeCompletionType completionType, Point position)
        {
            CompletionType = completionType;
            StartPosition = position;
            EndPosition = position;
            KeyChar = '\0';
            Provider = null;
            CompletionName = null;
            NeedShow = false;
            Handled = false;
            ToolTip = false;
            Button = false;
            SelIndex = -1;
            Interval = 0;
        }

        public CodeCompletionType CompletionType { get; set; }

        public char KeyChar { get; set; }

        public int Interval { get; set; }

        public bool NeedReparse { get; set; }

        public Point StartPosition { get; set; }

        public Point EndPosition { get; set; }

        public ICodeCompletionProvider Provider { get; set; }

        public string CompletionName { get; set; }

        public int SelIndex { get; set; } = -1;

        public bool NeedShow { get; set; }

        public bool NeedSmartIndent { get; set; }

        public bool Notify { get; set; }

        public bool Handled { get; set; }

        public bool ToolTip { get; set; }

        public bool Button { get; set; }

        public bool AllowAsync { get; set; }

        public bool AllowMultipleDocuments { get; set; }

        public object CustomData { get; set; }
    }

    public interface ICodeCompletionRepository
    {
        ICodeSnippetsProvider GetCodeSnippets(string language);
    }

    /// <summary>Base of the completion repositories: images and snippets of the completion lists.</summary>
    public class CodeCompletionRepository : ICodeCompletionRepository, IDisposable
    {
        public CodeCompletionRepository(bool caseSensitive, ISyntaxTree syntaxTree)
        {
            CaseSensitive = caseSensitive;
            SyntaxTree = syntaxTree;
        }

        /// <summary>Loads an image strip from a resource of an assembly; the editor sets it, without it there are no images.</summary>
        public static Func<Assembly, string, IDisposable> LoadImagesFunc { get; set; }

        public static string ImagesResourceNameSuffix { get; set; } = string.Empty;

        public bool CaseSensitive { get; }

        public ISyntaxTree SyntaxTree { get; }

        public virtual IDisposable Images => null;

        public virtual IDisposable ImagesHighDpi => null;

        public IDisposable ScaledImages => ImagesHighDpi ?? Images;

        public virtual ICodeSnippetsProvider GetCodeSnippets(string language) => null;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void LoadImages()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface IListMember
    {
        string Name { get; set; }

        string DisplayText { get; set; }

        string Description { get; set; }
    }

    /// <summary>One item of a completion list.</summary>
    public class ListMember : IListMember
    {
        private string description;

        public ListMember()
        {
        }

        public ListMember(IListMembers owner)
        {
            Owner = owner;
        }

        public IListMembers Owner { get; set; }

        public string Name { get; set; }

        public string DisplayText { get; set; }

        public virtual string Description
        {
            get => description;
            set => description = value;
        }

        public Color[] LexerColors { get; set; }

        public bool Selected { get; set; }

        public int ImageIndex { get; set; } = -1;

        public string InsertText { get; set; }

        public CodeCompletionCategory Category { get; set; }

        public ParameterMembers Parameters { get; set; }

        public int CurrentParamIndex { get; set; } = -1;

        public virtual string GetParamText(bool useFormatting) => string.Empty;

        public override string ToString() => Name;
    }

    public interface IListMembers : ICodeCompletionProvider
    {
        IListMember this[int index] { get; }

        bool UseHtmlFormatting { get; set; }

        bool ShowResults { get; set; }

        bool ShowQualifiers { get; set; }

        bool ShowParams { get; set; }

        void Add(IListMember member);

        // Added for the WPF debug editor (005): adds a new empty item and returns it.
        IListMember AddListMember();
    }

    /// <summary>A completion list.</summary>
    public class ListMembers : IListMembers
    {
        private readonly List<IListMember> items = new List<IListMember>();

        public event EventHandler<ClosingEventArgs> ClosePopup;

        public IListMember this[int index] => items[index];

        public int Count => items.Count;

        public object SelectedItem => SelIndex >= 0 && SelIndex < items.Count ? items[SelIndex] : null;

        public int SelIndex { get; set; } = -1;

        public IDisposable Images { get; set; }

        public bool ShowDescriptions { get; set; }

        public bool UseHtmlFormatting { get; set; }

        public bool ShowResults { get; set; }

        public bool ShowQualifiers { get; set; }

        public bool ShowParams { get; set; }

        public char InvokeChar { get; set; }

        public ItemFocusMode FocusMode { get; set; }

        public IEnumerable<IListMember> Items => items;

        public void Add(IListMember member) => items.Add(member);

        /// <summary>Adds a new empty item and returns it.</summary>
        public virtual IListMember AddListMember()
        {
            var member = new ListMember(this);
            items.Add(member);
            return member;
        }

        /// <summary>Adds the given item.</summary>
        public void AddListMember(IListMember member) => items.Add(member);

        object ICodeCompletionProvider.this[int index] => items[index];

        string ICodeCompletionProvider.GetName(int index) => items[index].Name;

        int ICodeCompletionProvider.GetImageIndex(int index) => items[index] is ListMember member ? member.ImageIndex : -1;

        /// <summary>Tells the listeners that the popup closes, accepted or not.</summary>
        public void OnClosePopup(bool accepted)
        {
            ClosePopup?.Invoke(this, new ClosingEventArgs(this, accepted));
        }
    }

    /// <summary>A closing brace (or block end) to insert after an opening one.</summary>
    public class BraceInfo : ICodeCompletionProvider
    {
        public string Brace { get; set; }

        public int Count => string.IsNullOrEmpty(Brace) ? 0 : 1;

        public object SelectedItem => Brace;

        public int SelIndex { get; set; }

        public IDisposable Images { get; set; }

        public bool ShowDescriptions { get; set; }
    }

    /// <summary>A comment template (for example a documentation comment) to insert.</summary>
    public class CommentInfo : ICodeCompletionProvider
    {
        public string Text { get; set; }

        public int Count => string.IsNullOrEmpty(Text) ? 0 : 1;

        public object SelectedItem => Text;

        public int SelIndex { get; set; }

        public IDisposable Images { get; set; }

        public bool ShowDescriptions { get; set; }
    }

    /// <summary>The signatures shown as argument hint.</summary>
    public class ParameterInfo : ListMembers
    {
    }

    public class ParameterMember
    {
        public string Name { get; set; }

        public string Text { get; set; }

        public string Description { get; set; }
    }

    public class ParameterMembers : List<ParameterMember>
    {
        public ParameterMember AddParameterMember()
        {
            var member = new ParameterMember();
            Add(member);
            return member;
        }
    }

    public interface IQuickInfo : ICodeCompletionProvider
    {
        string Text { get; set; }

        string Symbol { get; set; }

        // Added for the WPF debug editor (005): whether the debugger may evaluate the symbol for a value tip.
        bool CanEvaluateSymbol { get; set; }
    }

    /// <summary>The tooltip of the symbol at a position.</summary>
    public class QuickInfo : IQuickInfo
    {
        public QuickInfo(int imageIndex)
        {
            ImageIndex = imageIndex;
        }

        public int ImageIndex { get; }

        public int Count => string.IsNullOrEmpty(Text) ? 0 : 1;

        public object SelectedItem => Text;

        public int SelIndex { get; set; }

        public IDisposable Images { get; set; }

        public bool ShowDescriptions { get; set; }

        public bool UseHtmlFormatting { get; set; }

        public string Text { get; set; }

        public string Symbol { get; set; }

        public bool CanEvaluateSymbol { get; set; }
    }

    public interface ICodeActionItem
    {
        ICodeFix CodeFix { get; set; }

        ICodeRefactor CodeRefactor { get; set; }
    }

    /// <summary>A code fix or refactoring in the code actions list; one with neither is a separator.</summary>
    public class CodeActionItem : ICodeActionItem
    {
        public CodeActionItem()
        {
        }

        public CodeActionItem(ICodeActionItems owner)
        {
            Owner = owner;
        }

        public ICodeActionItems Owner { get; }

        public ICodeFix CodeFix { get; set; }

        public ICodeRefactor CodeRefactor { get; set; }

        public override string ToString() => CodeFix?.Description ?? CodeRefactor?.Description ?? string.Empty;
    }

    public interface ICodeActionItems : ICodeCompletionProvider
    {
        void Add(ICodeActionItem item);
    }

    public class CodeActionItems : List<ICodeActionItem>, ICodeActionItems
    {
        public object SelectedItem => SelIndex >= 0 && SelIndex < Count ? this[SelIndex] : null;

        public int SelIndex { get; set; } = -1;

        public IDisposable Images { get; set; }

        public bool ShowDescriptions { get; set; }
    }

    public interface ICodeSnippetsProvider : ICodeCompletionProvider
    {
        void LoadStream(TextReader reader);
    }

    /// <summary>Code snippets as pairs of title and code, read from an XML snippets file.</summary>
    public class CodeSnippets : ICodeSnippetsProvider
    {
        private readonly List<KeyValuePair<string, string>> snippets = new List<KeyValuePair<string, string>>();

        public int Count => snippets.Count;

        public object SelectedItem => SelIndex >= 0 && SelIndex < snippets.Count ? snippets[SelIndex] : null;

        public int SelIndex { get; set; } = -1;

        public IDisposable Images { get; set; }

        public bool ShowDescriptions { get; set; }

        public void LoadStream(TextReader reader)
        {
            var doc = System.Xml.Linq.XDocument.Load(reader);
            foreach (var e in doc.Descendants())
            {
                var title = (string)e.Element("Title") ?? (string)e.Attribute("Title");
                var code = (string)e.Element("Code") ?? (string)e.Element("Text");
                if (title != null && code != null)
                    snippets.Add(new KeyValuePair<string, string>(title, code));
            }
        }
    }

    /// <summary>Code snippets shown as completion list members.</summary>
    public class CodeSnippetMembers : CodeSnippets
    {
    }
}
