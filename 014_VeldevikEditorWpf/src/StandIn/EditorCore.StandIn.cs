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
        public string Text { get; set; }

        public bool LineModificatorsVisible { get; set; }

        public ITextSource InnerTextSource => innerTextSource;

        public virtual void ExecuteCodeCompletion(Veldevik.Syntax.CodeCompletion.CodeCompletionArgs args) => throw StandIn.NotAvailable();

        public virtual void MakeVisible(System.Drawing.Point position, bool centerLine = false) => throw StandIn.NotAvailable();

        public virtual bool Find(string text) => throw StandIn.NotAvailable();

        public virtual void MoveToLine(int y) => throw StandIn.NotAvailable();

        public virtual void MoveLineEnd() => throw StandIn.NotAvailable();

        public virtual Veldevik.Syntax.SymbolLocation FindDeclaration() => throw StandIn.NotAvailable();

        public virtual Veldevik.Syntax.SymbolLocation FindDeclaration(System.Drawing.Point position, bool includeNonSource = false) => throw StandIn.NotAvailable();

        public virtual System.Threading.Tasks.Task<Veldevik.Syntax.SymbolLocation> FindDeclarationAsync() => throw StandIn.NotAvailable();

        public virtual System.Threading.Tasks.Task<Veldevik.Syntax.SymbolLocation> FindDeclarationAsync(System.Drawing.Point position, bool includeNonSource = false) => throw StandIn.NotAvailable();

        public virtual int FindReferences(System.Drawing.Point position, Veldevik.Common.IRangeList references) => throw StandIn.NotAvailable();

        public virtual System.Threading.Tasks.Task<int> FindReferencesAsync(System.Drawing.Point position, Veldevik.Common.IRangeList references) => throw StandIn.NotAvailable();

        public virtual int FindImplementations(System.Drawing.Point position, Veldevik.Common.IRangeList references) => throw StandIn.NotAvailable();

        public virtual System.Threading.Tasks.Task<int> FindImplementationsAsync(System.Drawing.Point position, Veldevik.Common.IRangeList references) => throw StandIn.NotAvailable();

        public virtual void JumpToDeclaration() => throw StandIn.NotAvailable();

        public virtual System.Threading.Tasks.Task JumpToDeclarationAsync() => throw StandIn.NotAvailable();

        public NavigateOptions NavigateOptions { get; set; }

        public System.Drawing.Point ScreenToText(double x, double y, ref bool isLineEnd) => throw StandIn.NotAvailable();

        public System.Drawing.Point ScreenToText(Point point)
        {
            bool isLineEnd = false;
            return ScreenToText(point.X, point.Y, ref isLineEnd);
        }

        public void MakeVisible(System.Drawing.Point position) => MakeVisible(position, false);

        protected Point TextToScreen(System.Drawing.Point position) => TextToScreen(position.X, position.Y, false);

        public bool LineNumbersVisible { get; set; }

        public IVisualTheme EffectiveVisualTheme { get; protected set; }

        public bool CodeCompletionWindowFocused(out ICodeCompletionWindow window) => throw StandIn.NotAvailable();

        public static readonly DependencyProperty AllowHorizontalEditorSplitProperty = DependencyProperty.Register("AllowHorizontalEditorSplit", typeof(object), typeof(TextEditor));

        public static readonly DependencyProperty AllowVerticalEditorSplitProperty = DependencyProperty.Register("AllowVerticalEditorSplit", typeof(object), typeof(TextEditor));

        public virtual void ApplyTheme(IVisualTheme theme = null) => throw StandIn.NotAvailable();

        public virtual dynamic ApplyThemeStyles(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic ClearSymbolReference(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic CloseMinimapHint(params object[] args) => throw StandIn.NotAvailable();

        public dynamic CodeActionsOnGutter { get; set; }


        public virtual dynamic CompleteCodeActions(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic CompleteCodeFixes(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic Copy(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic CreateBraces(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic CreateGotoLineDialog(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic CreateKeyList(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic CreateLineSeparator(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic CreateLineStyles(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic CreateMacroKeyList(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic CreateOutlining(params object[] args) => throw StandIn.NotAvailable();

        public static readonly DependencyProperty CustomGutterItemsVisibleProperty = DependencyProperty.Register("CustomGutterItemsVisible", typeof(object), typeof(TextEditor));

        public virtual dynamic Cut(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic Delete(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic DisableCodeCompletionTimer(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic DisplayToScreen(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic DoCodeCompletion(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic GetHitTest(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic GetImage(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic GetLinesInHeight(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic InitializeCodeCompletionTimer(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic InsertCodeFix(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic InsertCodeRefactor(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic InsertCodeSnippet(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic InsertTextFromProvider(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic Invalidate(params object[] args) => throw StandIn.NotAvailable();


        public static readonly DependencyProperty LineSpacingProperty = DependencyProperty.Register("LineSpacing", typeof(object), typeof(TextEditor));


        public dynamic MinimapScale { get; set; }

        public virtual dynamic OnBracesChanged(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic OnCodeActionImageChanged(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic OnGotoLineDialogChanged(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic OnGutterClick(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic OnGutterDlbClick(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic OnGutterItemMouseDown(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic OnLineSeparatorChanged(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic OnLineSpaceChanged(params object[] args) => throw StandIn.NotAvailable();

        protected virtual bool OnNeedCompletion(CodeCompletionArgs e) => throw StandIn.NotAvailable();

        public virtual dynamic OnOutlineChanged(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic OnSearchDialogChanged(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic OnSearchGlobalChanged(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic OnSearchOptionsChanged(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic OnSearchPosChanged(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic OnStateChanged(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic Paste(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic Replace(params object[] args) => throw StandIn.NotAvailable();


        public virtual dynamic Search(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic SetImage(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic UpdateAllowDrop(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic UpdateCaret(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic UpdateChildSplitEditorProperties(params object[] args) => throw StandIn.NotAvailable();

        public virtual dynamic UpdateView(params object[] args) => throw StandIn.NotAvailable();

        private AutoCorrectEventArgs autoCorrectEventArgs;

        private IEditBraceMatching braces;

        private Action codeCompletionAction;

        private CodeCompletionBox codeCompletionBox;

        private dynamic codeCompletionButton;

        private Action codeCompletionEnd;

        private CodeCompletionHint codeCompletionHint;

        private Action codeCompletionStart;

        private System.Threading.CancellationTokenSource codeCompletionTokenSource;

        private TextEditorContentArea contentArea;

        private ContextMenu defaultMenu;

        private IDisplayStrings displayLines;

        private bool dragMinimap;

        private IMargin editMargin;

        private IGotoLineDialog gotoLineDialog;

        private dynamic gutterImages;

        private string gutterImagesResourceNameSuffix;

        private TextEditor horizontalSplitterEditor;

        private IEditHyperText hyperText;

        private bool inIncrementalSearch;

        private ITextSource innerTextSource;

        private IKeyList keyList;

        private int lbuttonClicks;

        private ILineSeparator lineSeparator;

        private dynamic lineSpace;

        private IEditLineStyles lineStyles;

        private IKeyList macroRecords;

        private MenuItem miCopy;

        private MenuItem miCut;

        private MenuItem miDelete;

        private MenuItem miPaste;

        private MenuItem miReplace;

        private MenuItem miSearch;

        private IMinimap minimap;

        private dynamic mouseBookMark;

        private dynamic mouseError;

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

        private System.Windows.Threading.DispatcherTimer tripleClickTimer;

        private bool urlAtCursor;

        private TextEditor verticalSplitterEditor;

        private IWhiteSpace whitespace;

        public System.Drawing.Point Position { get; set; }

        public TextEditorView TextView { get; }

        public dynamic Lexer { get; set; }

        private void TextEditor_PreviewDragEnter(object sender, DragEventArgs e) => throw StandIn.NotAvailable();

        private void TextEditor_PreviewDragLeave(object sender, DragEventArgs e) => throw StandIn.NotAvailable();

        private void TextEditor_PreviewDragOver(object sender, DragEventArgs e) => throw StandIn.NotAvailable();

        private void TextEditor_PreviewDrop(object sender, DragEventArgs e) => throw StandIn.NotAvailable();

        private void TextEditor_QueryCursor(object sender, System.Windows.Input.QueryCursorEventArgs e) => throw StandIn.NotAvailable();

        private void TextEditor_Unloaded(object sender, RoutedEventArgs e) => throw StandIn.NotAvailable();

        private void OnTextFormattingModeChanged(object sender, EventArgs e) => throw StandIn.NotAvailable();

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public dynamic ClientHeight { get; set; }

        public dynamic GutterWidth { get; set; }

        public dynamic LineNumbersBackBrush { get; set; }

        public dynamic LineNumbersBrush { get; set; }

        public dynamic LineNumbersHorizontalAlignment { get; set; }

        public dynamic LineNumbersLeftMargin { get; set; }

        public dynamic LinesInHeight { get; set; }

        public dynamic LinesOnGutter { get; set; }

        public dynamic MinimapWidth { get; set; }

        public dynamic ReadonlyBackColor { get; set; }

        public dynamic ScreenToDisplay(params object[] args) => throw StandIn.NotAvailable();
    }

    public class TextEditorView : FrameworkElement
    {
        public void ArrangeLineNumbersLayer(IEnumerable<Visual> visuals) => throw StandIn.NotAvailable();

        public void ArrangeMinimapLayer(IEnumerable<Visual> visuals) => throw StandIn.NotAvailable();

        public dynamic CodeActionLayer { get; set; }

        public double DefaultLineHeight { get; set; }

        public dynamic Editor { get; set; }

        public dynamic GutterLayer { get; set; }

        public MinimapDragLayer MinimapDragLayer { get; set; }

        public MinimapLayer MinimapLayer { get; set; }

        public dynamic OnGutterPropertiesChanged(params object[] args) => throw StandIn.NotAvailable();

        public dynamic OnMinimapPropertiesChanged(params object[] args) => throw StandIn.NotAvailable();

        public double VerticalOffset { get; set; }

        public double WideSpaceWidth { get; set; }
    }

    public class TextEditorContentArea : FrameworkElement
    {
        public TextEditor Editor { get; set; }
    }

    public abstract class Layer : UIElement
    {
        protected Layer(TextEditorView view)
        {
            TextEditorView = view;
        }

        public TextEditorView TextEditorView { get; }

        public virtual void GetHitTest(double x, double y, IHitTestInfo hitTestInfo)
        {
        }
    }

    public class LineNumbersBackgroundVisual : DrawingVisual
    {
        public LineNumbersBackgroundVisual(TextEditorView view)
        {
        }

        public dynamic Height { get; set; }
    }

    public class MinimapVisualItem : DrawingVisual
    {
        public dynamic Index { get; set; }
    }

    public class CodeCompletionBox : ContentControl
    {
        public CodeCompletionBox(Control owner)
        {
        }

        public TextEditor Editor { get; set; }

        public ICodeCompletionProvider Provider { get; set; }

        public CodeCompletionList List { get; }

        protected virtual CodeCompletionList CreateCodeCompletionList() => new CodeCompletionList(Editor);

        protected virtual void DoShow(Point position)
        {
        }

        protected virtual void SetProvider(ICodeCompletionProvider provider)
        {
        }

        public dynamic Close(params object[] args) => throw StandIn.NotAvailable();

        public dynamic PositionChanged(params object[] args) => throw StandIn.NotAvailable();

        public dynamic Visible { get; set; }

        public dynamic PopupAt(params object[] args) => throw StandIn.NotAvailable();
    }

    public class CodeCompletionListBox : ListBox
    {
        public TextEditor Editor { get; set; }

        public dynamic FocusMode { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public dynamic Provider { get; set; }

        public ScrollViewer ScrollViewer { get; set; }

        public void SelectIndex(int index) => throw StandIn.NotAvailable();

        public int VisibleItemCount { get; set; }
    }

    public class CodeCompletionHintControl : Control
    {
        public TextEditor Editor { get; set; }

        public Border Border { get; set; }

        public Size MeasureTextSize(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize) =>
            throw StandIn.NotAvailable();
    }

    public class CodeCompletionHint : ContentControl
    {
        public CodeCompletionHint(Control owner)
        {
        }

        public TextEditor Editor { get; set; }

        public virtual CodeCompletionHintControl InnerControl { get; }

        public dynamic PositionChanged(params object[] args) => throw StandIn.NotAvailable();

        public dynamic Close(params object[] args) => throw StandIn.NotAvailable();

        public dynamic PopupAt(params object[] args) => throw StandIn.NotAvailable();

        public dynamic Provider { get; set; }

        public dynamic SelectedIndex { get; set; }
    }
}
