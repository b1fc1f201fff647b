// Stand-in for the part of the Veldevik WPF editor core (not in this commit) that is bound to this library's own
// types: the rest of the TextEditor partial class, its view, layers and the completion box/list box/hint controls.
// Plain compile-only declarations of the members the editor libraries call; no rendering or editing behaviour.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Editor.Wpf
{
    public partial class TextEditor
    {
        /// <summary>
        /// Plain auto-property: assigning it only stores the string, so the setter neither raises
        /// PropertyChanged nor touches the text source.
        /// </summary>
        public string Text { get; set; }

        public bool LineModificatorsVisible { get; set; }

        /// <summary>
        /// Read-only view of the innerTextSource field, read afresh on every access; it is null
        /// until code in this class assigns the field, because the field has no initializer.
        /// </summary>
        public ITextSource InnerTextSource => innerTextSource;

        /// <summary>
        /// Virtual and throws on every call, so working code completion can only come from a
        /// derived class that overrides it; the same holds for each throwing virtual member below.
        /// </summary>
        public virtual void ExecuteCodeCompletion(Veldevik.Syntax.CodeCompletion.CodeCompletionArgs args) => throw StandIn.NotAvailable();

        /// <summary>
        /// Text positions in this class use System.Drawing.Point, with integer X and Y, while
        /// screen coordinates use the WPF Point, with doubles; the two types are not
        /// interchangeable.
        /// </summary>
        public virtual void MakeVisible(System.Drawing.Point position, bool centerLine = false) => throw StandIn.NotAvailable();

        public virtual bool Find(string text) => throw StandIn.NotAvailable();

        public virtual void MoveToLine(int y) => throw StandIn.NotAvailable();

        public virtual void MoveLineEnd() => throw StandIn.NotAvailable();

        public virtual Veldevik.Syntax.SymbolLocation FindDeclaration() => throw StandIn.NotAvailable();

        /// <summary>
        /// includeNonSource defaults to false, so a call that passes only a position behaves like
        /// an explicit false.
        /// </summary>
        public virtual Veldevik.Syntax.SymbolLocation FindDeclaration(System.Drawing.Point position, bool includeNonSource = false) => throw StandIn.NotAvailable();

        public virtual System.Threading.Tasks.Task<Veldevik.Syntax.SymbolLocation> FindDeclarationAsync() => throw StandIn.NotAvailable();

        public virtual System.Threading.Tasks.Task<Veldevik.Syntax.SymbolLocation> FindDeclarationAsync(System.Drawing.Point position, bool includeNonSource = false) => throw StandIn.NotAvailable();

        /// <summary>
        /// The caller owns and supplies the IRangeList, so it must exist before the call; the int
        /// comes back separately from whatever the method puts in that list.
        /// </summary>
        public virtual int FindReferences(System.Drawing.Point position, Veldevik.Common.IRangeList references) => throw StandIn.NotAvailable();

        public virtual System.Threading.Tasks.Task<int> FindReferencesAsync(System.Drawing.Point position, Veldevik.Common.IRangeList references) => throw StandIn.NotAvailable();

        public virtual int FindImplementations(System.Drawing.Point position, Veldevik.Common.IRangeList references) => throw StandIn.NotAvailable();

        public virtual System.Threading.Tasks.Task<int> FindImplementationsAsync(System.Drawing.Point position, Veldevik.Common.IRangeList references) => throw StandIn.NotAvailable();

        public virtual void JumpToDeclaration() => throw StandIn.NotAvailable();

        public virtual System.Threading.Tasks.Task JumpToDeclarationAsync() => throw StandIn.NotAvailable();

        public NavigateOptions NavigateOptions { get; set; }

        /// <summary>
        /// isLineEnd is passed by reference so the method can report a second result beside the
        /// returned point; C# requires the caller to assign it before the call.
        /// </summary>
        public System.Drawing.Point ScreenToText(double x, double y, ref bool isLineEnd) => throw StandIn.NotAvailable();

        /// <summary>
        /// Overload for a WPF point: it seeds isLineEnd with false, forwards the point's double X
        /// and Y, and discards the line-end flag that comes back, so callers that need that flag
        /// must use the three-argument form.
        /// </summary>
        public System.Drawing.Point ScreenToText(Point point)
        {
            bool isLineEnd = false;
            return ScreenToText(point.X, point.Y, ref isLineEnd);
        }

        /// <summary>
        /// Same as calling the two-argument overload with centerLine false; because that overload
        /// is virtual, overriding it also changes what this one does.
        /// </summary>
        public void MakeVisible(System.Drawing.Point position) => MakeVisible(position, false);

        /// <summary>
        /// Splits the integer text position into X and Y and forwards them with false as the third
        /// argument, turning a text position into a WPF screen point.
        /// </summary>
        protected Point TextToScreen(System.Drawing.Point position) => TextToScreen(position.X, position.Y, false);

        public bool LineNumbersVisible { get; set; }

        /// <summary>
        /// The setter is protected, so only this class and derived classes can change which theme
        /// is reported as effective; other code can only read it.
        /// </summary>
        public IVisualTheme EffectiveVisualTheme { get; protected set; }

        public bool CodeCompletionWindowFocused(out ICodeCompletionWindow window) => throw StandIn.NotAvailable();

        /// <summary>
        /// Registered with no metadata, so the default value is the type's default (false for these
        /// bool flags), and no change or validation callback runs; registering the same name twice
        /// on TextEditor would throw when the type initialises.
        /// </summary>
        public static readonly DependencyProperty AllowHorizontalEditorSplitProperty = DependencyProperty.Register("AllowHorizontalEditorSplit", typeof(bool), typeof(TextEditor));

        public static readonly DependencyProperty AllowVerticalEditorSplitProperty = DependencyProperty.Register("AllowVerticalEditorSplit", typeof(bool), typeof(TextEditor));

        public virtual void ApplyTheme(IVisualTheme theme = null) => throw StandIn.NotAvailable();

        public virtual void ApplyThemeStyles() => throw StandIn.NotAvailable();

        public virtual void ClearSymbolReference() => throw StandIn.NotAvailable();

        public virtual void CloseMinimapHint() => throw StandIn.NotAvailable();

        public bool CodeActionsOnGutter { get; set; }


        public virtual void CompleteCodeActions(CodeCompletionArgs args, System.Drawing.Point position, System.Drawing.Point startPosition, System.Drawing.Point endPosition, System.Drawing.Point screenPosition) => throw StandIn.NotAvailable();

        public virtual void CompleteCodeFixes(CodeCompletionArgs args, System.Drawing.Point position, System.Drawing.Point screenPosition) => throw StandIn.NotAvailable();

        public virtual void Copy() => throw StandIn.NotAvailable();

        protected virtual IEditBraceMatching CreateBraces() => throw StandIn.NotAvailable();

        protected virtual IGotoLineDialog CreateGotoLineDialog() => throw StandIn.NotAvailable();

        protected virtual IKeyList CreateKeyList() => throw StandIn.NotAvailable();

        protected virtual ILineSeparator CreateLineSeparator() => throw StandIn.NotAvailable();

        protected virtual IEditLineStyles CreateLineStyles() => throw StandIn.NotAvailable();

        protected virtual IKeyList CreateMacroKeyList() => throw StandIn.NotAvailable();

        protected virtual IOutlining CreateOutlining() => throw StandIn.NotAvailable();

        /// <summary>
        /// Same pattern as the split flags: a bool dependency property with default false and no
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty CustomGutterItemsVisibleProperty = DependencyProperty.Register("CustomGutterItemsVisible", typeof(bool), typeof(TextEditor));

        public virtual void Cut() => throw StandIn.NotAvailable();

        public virtual void Delete() => throw StandIn.NotAvailable();

        protected virtual void DisableCodeCompletionTimer() => throw StandIn.NotAvailable();

        public virtual Point DisplayToScreen(int x, int y) => throw StandIn.NotAvailable();

        protected virtual void DoCodeCompletion(CodeCompletionArgs args) => throw StandIn.NotAvailable();

        protected virtual void DoCodeCompletion(Veldevik.Syntax.ISyntaxParser parser, System.Drawing.Point position, bool needReparse, CodeCompletionArgs args) => throw StandIn.NotAvailable();

        /// <summary>
        /// Forwards the WPF point's coordinates and the same hitTestInfo object to the double
        /// overload; both are virtual, so overriding only the double overload also changes what
        /// this one does.
        /// </summary>
        public virtual void GetHitTest(Point point, IHitTestInfo hitTestInfo) => GetHitTest(point.X, point.Y, hitTestInfo);

        public virtual void GetHitTest(double x, double y, IHitTestInfo hitTestInfo) => throw StandIn.NotAvailable();

        public virtual ImageSource GetImage(int index) => throw StandIn.NotAvailable();

        public virtual int GetLinesInHeight(double height) => throw StandIn.NotAvailable();

        protected virtual void InitializeCodeCompletionTimer() => throw StandIn.NotAvailable();

        protected virtual void InsertCodeFix(ICodeActionItem item, bool useIndent) => throw StandIn.NotAvailable();

        protected virtual void InsertCodeRefactor(ICodeActionItem item, bool useIndent) => throw StandIn.NotAvailable();

        protected virtual void InsertCodeSnippet(ICodeSnippet snippet, System.Drawing.Point startPosition, System.Drawing.Point endPosition, bool useIndent) => throw StandIn.NotAvailable();

        protected virtual bool InsertTextFromProvider(ICodeCompletionProvider provider, string text, System.Drawing.Point startPosition, System.Drawing.Point endPosition,
            int caretOffset, bool useIndent, bool needSmartFormat, bool needSmartIndent, bool useCaretSymbols) => throw StandIn.NotAvailable();

        public virtual void Invalidate() => throw StandIn.NotAvailable();


        /// <summary>
        /// Registered as a double with default 0.0; with no validation callback, any double,
        /// including negative values, is accepted by SetValue.
        /// </summary>
        public static readonly DependencyProperty LineSpacingProperty = DependencyProperty.Register("LineSpacing", typeof(double), typeof(TextEditor));


        public double MinimapScale { get; set; }

        protected virtual void OnBracesChanged() => throw StandIn.NotAvailable();

        protected virtual void OnCodeActionImageChanged() => throw StandIn.NotAvailable();

        protected virtual void OnGotoLineDialogChanged() => throw StandIn.NotAvailable();

        protected virtual void OnGutterClick(object sender, EventArgs e) => throw StandIn.NotAvailable();

        protected virtual void OnGutterDlbClick(object sender, EventArgs e) => throw StandIn.NotAvailable();

        protected virtual void OnGutterItemMouseDown(object sender, GutterMouseButtonEventArgs e) => throw StandIn.NotAvailable();

        protected virtual void OnLineSeparatorChanged() => throw StandIn.NotAvailable();

        protected virtual void OnLineSpaceChanged() => throw StandIn.NotAvailable();

        protected virtual bool OnNeedCompletion(CodeCompletionArgs e) => throw StandIn.NotAvailable();

        protected virtual void OnOutlineChanged(bool update) => throw StandIn.NotAvailable();

        protected virtual void OnSearchDialogChanged() => throw StandIn.NotAvailable();

        protected virtual void OnSearchGlobalChanged() => throw StandIn.NotAvailable();

        protected virtual void OnSearchOptionsChanged() => throw StandIn.NotAvailable();

        protected virtual void OnSearchPosChanged() => throw StandIn.NotAvailable();

        protected virtual void OnStateChanged(ITextSource source, NotifyState state) => throw StandIn.NotAvailable();

        public virtual void Paste() => throw StandIn.NotAvailable();

        public virtual void Replace() => throw StandIn.NotAvailable();


        public virtual void Search() => throw StandIn.NotAvailable();

        protected virtual void SetImage(System.Drawing.Image image) => throw StandIn.NotAvailable();

        protected virtual void UpdateAllowDrop() => throw StandIn.NotAvailable();

        public virtual void UpdateCaret() => throw StandIn.NotAvailable();

        protected virtual void UpdateChildSplitEditorProperties() => throw StandIn.NotAvailable();

        public virtual void UpdateView() => throw StandIn.NotAvailable();

        private AutoCorrectEventArgs autoCorrectEventArgs;

        private IEditBraceMatching braces;

        private Action codeCompletionAction;

        private CodeCompletionBox codeCompletionBox;

        private CodeCompletionButton codeCompletionButton;

        private Action codeCompletionEnd;

        private CodeCompletionHint codeCompletionHint;

        private Action codeCompletionStart;

        /// <summary>
        /// One CancellationTokenSource slot; because it is a field, a later call can reach the same
        /// source, and CancellationTokenSource implements IDisposable.
        /// </summary>
        private System.Threading.CancellationTokenSource codeCompletionTokenSource;

        private TextEditorContentArea contentArea;

        private ContextMenu defaultMenu;

        private IDisplayStrings displayLines;

        private bool dragMinimap;

        private IMargin editMargin;

        private IGotoLineDialog gotoLineDialog;

        private IList<ImageSource> gutterImages;

        private string gutterImagesResourceNameSuffix;

        /// <summary>
        /// Fields of the editor's own type, so an editor can reference other full TextEditor
        /// instances, each with its own set of these fields.
        /// </summary>
        private TextEditor horizontalSplitterEditor;

        private IEditHyperText hyperText;

        private bool inIncrementalSearch;

        private ITextSource innerTextSource;

        private IKeyList keyList;

        private int lbuttonClicks;

        private ILineSeparator lineSeparator;

        private int lineSpace;

        private IEditLineStyles lineStyles;

        private IKeyList macroRecords;

        private MenuItem miCopy;

        private MenuItem miCut;

        private MenuItem miDelete;

        private MenuItem miPaste;

        private MenuItem miReplace;

        private MenuItem miSearch;

        private IMinimap minimap;

        private IBookMark mouseBookMark;

        private Veldevik.Syntax.ISyntaxError mouseError;

        private bool needStartDrag;

        private NotifyEventArgs notifyEventArgs;

        private IOutlining outlining;

        private IPrintingWpf printing;

        private IScrolling scrolling;

        private bool searchCycled;

        private ISearchDialog searchDialog;

        private bool searchGlobal;

        private int searchLen;

        private System.Drawing.Point searchPos;

        private string searchText;

        private ISelection selection;

        private ITextSource source;

        private IEditSpelling spelling;

        private Point startDragPos;

        private ISyntaxPaint syntaxPaint;

        /// <summary>
        /// A DispatcherTimer raises Tick on the thread of the dispatcher it belongs to, so work
        /// driven by this timer runs on that thread and not on a pool thread.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer tripleClickTimer;

        private bool urlAtCursor;

        private TextEditor verticalSplitterEditor;

        private IWhiteSpace whitespace;

        public System.Drawing.Point Position { get; set; }

        /// <summary>
        /// Get-only auto-property: only a constructor or field initializer of TextEditor can assign
        /// it, and it reads null until one does.
        /// </summary>
        public TextEditorView TextView { get; }

        public Veldevik.Syntax.Lexer.ILexer Lexer { get; set; }

        private void TextEditor_PreviewDragEnter(object sender, DragEventArgs e) => throw StandIn.NotAvailable();

        private void TextEditor_PreviewDragLeave(object sender, DragEventArgs e) => throw StandIn.NotAvailable();

        private void TextEditor_PreviewDragOver(object sender, DragEventArgs e) => throw StandIn.NotAvailable();

        private void TextEditor_PreviewDrop(object sender, DragEventArgs e) => throw StandIn.NotAvailable();

        private void TextEditor_QueryCursor(object sender, System.Windows.Input.QueryCursorEventArgs e) => throw StandIn.NotAvailable();

        private void TextEditor_Unloaded(object sender, RoutedEventArgs e) => throw StandIn.NotAvailable();

        private void OnTextFormattingModeChanged(object sender, EventArgs e) => throw StandIn.NotAvailable();

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call makes this a no-op when no handler is attached; otherwise each
        /// call allocates new event args with the name exactly as given, with no check that such a
        /// property exists.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Get-only, like GutterWidth and LinesInHeight below: these values can be assigned only
        /// during construction and never through a setter.
        /// </summary>
        public double ClientHeight { get; }

        public double GutterWidth { get; }

        public double LineModificatorWidth { get; set; }

        public Thickness LineModificatorPadding { get; set; }

        public double LineNumbersRightMargin { get; set; }

        public MinimapOptions MinimapOptions { get; set; }

        public bool MinimapVisible { get; set; }

        public Color MinimapBackColor { get; set; }

        public Color MinimapBorderColor { get; set; }

        public Color MinimapCurrentFrameColor { get; set; }

        public Color MinimapCurrentFrameBorderColor { get; set; }

        public Color MinimapDragBorderColor { get; set; }

        public Brush LineNumbersBackBrush { get; set; }

        public Brush LineNumbersBrush { get; set; }

        public TextAlignment LineNumbersHorizontalAlignment { get; set; }

        public double LineNumbersLeftMargin { get; set; }

        /// <summary>
        /// Separate from GetLinesInHeight(double), which takes any height as input; this property
        /// holds only what construction assigned.
        /// </summary>
        public int LinesInHeight { get; }

        public bool LinesOnGutter { get; set; }

        public double MinimapWidth { get; set; }

        public Color ReadonlyBackColor { get; set; }

        public System.Drawing.Point ScreenToDisplay(double x, double y) => throw StandIn.NotAvailable();
    }

    /// <summary>
    /// A FrameworkElement that holds the editor's layers: Editor, GutterLayer and CodeActionLayer
    /// are get-only and fixed at construction, while both minimap layers have setters and can be
    /// replaced later.
    /// </summary>
    public class TextEditorView : FrameworkElement
    {
        /// <summary>
        /// Both arrange methods take an enumerable of visuals and throw on every call.
        /// </summary>
        public void ArrangeLineNumbersLayer(IEnumerable<Visual> visuals) => throw StandIn.NotAvailable();

        public void ArrangeMinimapLayer(IEnumerable<Visual> visuals) => throw StandIn.NotAvailable();

        public Layer CodeActionLayer { get; }

        public double DefaultLineHeight { get; set; }

        public TextEditor Editor { get; }

        public GutterLayer GutterLayer { get; }

        public MinimapDragLayer MinimapDragLayer { get; set; }

        public MinimapLayer MinimapLayer { get; set; }

        public void OnGutterPropertiesChanged() => throw StandIn.NotAvailable();

        public void OnMinimapPropertiesChanged() => throw StandIn.NotAvailable();

        public double VerticalOffset { get; set; }

        public double WideSpaceWidth { get; set; }
    }

    /// <summary>
    /// Passes its view to Layer, whose constructor stores it in TextEditorView;
    /// TryGetVisualItemAtPoint returns a GutterVisualItem, and each such item carries its bounds in
    /// ItemRect.
    /// </summary>
    public class GutterLayer : Layer
    {
        public GutterLayer(TextEditorView view)
            : base(view)
        {
        }

        public GutterVisualItem TryGetVisualItemAtPoint(Point point) => throw StandIn.NotAvailable();
    }

    public class GutterVisualItem : DrawingVisual
    {
        /// <summary>
        /// ItemRect is a plain settable Rect, defaulting to Rect's default value until assigned.
        /// </summary>
        public Rect ItemRect { get; set; }
    }

    /// <summary>
    /// Implements ICodeCompletionButton; CompletionButton is get-only and Close throws on every
    /// call.
    /// </summary>
    public class CodeCompletionButton : ICodeCompletionButton
    {
        public CompletionButton CompletionButton { get; }

        public void Close(bool accepted) => throw StandIn.NotAvailable();
    }

    /// <summary>
    /// Links a FrameworkElement back to its editor through a settable Editor.
    /// </summary>
    public class TextEditorContentArea : FrameworkElement
    {
        public TextEditor Editor { get; set; }
    }

    /// <summary>
    /// An abstract UIElement tied to one TextEditorView, fixed when it is constructed; derived
    /// layers pass the view through base(view), as GutterLayer does.
    /// </summary>
    public abstract class Layer : UIElement
    {
        protected Layer(TextEditorView view)
        {
            TextEditorView = view;
        }

        public TextEditorView TextEditorView { get; }

        /// <summary>
        /// The default hit test does nothing and leaves hitTestInfo unchanged, so a layer that
        /// should report hits must override it.
        /// </summary>
        public virtual void GetHitTest(double x, double y, IHitTestInfo hitTestInfo)
        {
        }
    }

    public class LineNumbersBackgroundVisual : DrawingVisual
    {
        /// <summary>
        /// The constructor body is empty: the view argument is not stored, and Height stays 0.0
        /// until it is set.
        /// </summary>
        public LineNumbersBackgroundVisual(TextEditorView view)
        {
        }

        public double Height { get; set; }
    }

    public class MinimapVisualItem : DrawingVisual
    {
        /// <summary>
        /// A plain int, 0 until assigned.
        /// </summary>
        public int Index { get; set; }
    }

    public class CodeCompletionBox : ContentControl
    {
        /// <summary>
        /// The body is empty, so owner is not kept; Editor and Provider must be assigned through
        /// their setters.
        /// </summary>
        public CodeCompletionBox(Control owner)
        {
        }

        public TextEditor Editor { get; set; }

        public ICodeCompletionProvider Provider { get; set; }

        public CodeCompletionList List { get; }

        /// <summary>
        /// Reads Editor at the moment of the call, so if Editor has not been set yet the list is
        /// built with null; derived boxes can override this to return their own list.
        /// </summary>
        protected virtual CodeCompletionList CreateCodeCompletionList() => new CodeCompletionList(Editor);

        /// <summary>
        /// Empty virtual hook: the base box does nothing when shown at a position.
        /// </summary>
        protected virtual void DoShow(Point position)
        {
        }

        /// <summary>
        /// The base does nothing with the argument; in particular it does not assign Provider, so
        /// code that needs the provider stored must set Provider or override this.
        /// </summary>
        protected virtual void SetProvider(ICodeCompletionProvider provider)
        {
        }

        public void Close(bool accepted) => throw StandIn.NotAvailable();

        public void PositionChanged(int x, int y, int deltaX, int deltaY) => throw StandIn.NotAvailable();

        public bool Visible { get; }

        public void PopupAt(Point position) => throw StandIn.NotAvailable();
    }

    public class CodeCompletionListBox : ListBox
    {
        /// <summary>
        /// Editor and Provider are plain settable references with no change handling.
        /// </summary>
        public TextEditor Editor { get; set; }

        public ItemFocusMode FocusMode { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public ICodeCompletionProvider Provider { get; set; }

        public ScrollViewer ScrollViewer { get; set; }

        /// <summary>
        /// A method distinct from ListBox's own SelectedIndex property; it throws on every call.
        /// </summary>
        public void SelectIndex(int index) => throw StandIn.NotAvailable();

        /// <summary>
        /// A stored int, independent of ScrollViewer; nothing here computes it from the viewport.
        /// </summary>
        public int VisibleItemCount { get; set; }
    }

    public class CodeCompletionHintControl : Control
    {
        public TextEditor Editor { get; set; }

        public Border Border { get; set; }

        /// <summary>
        /// Takes the font family, style, weight, stretch and size as separate arguments rather than
        /// one typeface object; it throws on every call.
        /// </summary>
        public Size MeasureTextSize(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize) =>
            throw StandIn.NotAvailable();
    }

    public class CodeCompletionHint : ContentControl
    {
        /// <summary>
        /// Like CodeCompletionBox, the empty constructor does not keep owner.
        /// </summary>
        public CodeCompletionHint(Control owner)
        {
        }

        public TextEditor Editor { get; set; }

        /// <summary>
        /// Virtual and get-only with no initializer, so a derived hint must override it to supply a
        /// hint control.
        /// </summary>
        public virtual CodeCompletionHintControl InnerControl { get; }

        public void PositionChanged(int x, int y, int deltaX, int deltaY) => throw StandIn.NotAvailable();

        public void Close(bool accepted) => throw StandIn.NotAvailable();

        public void PopupAt(Point position) => throw StandIn.NotAvailable();

        public ICodeCompletionProvider Provider { get; set; }

        /// <summary>
        /// A plain int that starts at 0; no bounds check ties it to the provider's items.
        /// </summary>
        public int SelectedIndex { get; set; }
    }
}
