/*
 * Implements the main WPF text editor control: it builds its helper objects, holds its options,
 * and forwards most state to its text source and to helpers that it owns. Construction runs in a
 * fixed order. The protected constructor, whose body runs after the field initializers, attaches
 * the content area. The public constructor then checks the license, attaches a private inner text
 * source and creates every helper before wiring events and raising InstanceCreated. Many
 * properties store nothing on the control: ReadOnly, SingleLineMode, the highlight flags and Lines
 * live on the current ITextSource, so editors that share a source share them. FirstSearch and
 * InCycledSearch switch to SearchManager.SharedSearch when search is shared. Most setters follow
 * one pattern: return early on an equal value, store it, run an On...Changed hook, then raise
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Scripter.Debugger.UI.Wpf;
using Point = System.Drawing.Point;

namespace Veldevik.Editor.Wpf
{
    /// <include file='doc.xml' path='//TextEditor/Class/*'/>
    public partial class TextEditor : Control, INotifier, ISearch, ITextSearch,
        IAutoCorrect, INotifyPropertyChanged
    {
        /// <include file='doc.xml' path='//TextEditor/Constructor1/*'/>
        public TextEditor()
            : this(new TextEditorContentArea()) // This must be placed first.
        {
            // The this(...) chain above has already run the protected constructor, so contentArea
            // is set and points back to this editor before the license check and the rest of the
            // body.
            Veldevik.Common.License.ComponentLicenseManager.ValidateLicense(typeof(TextEditor), this);

            // The editor always owns a private source, so it has text storage even when no
            // external source is assigned.
            innerTextSource = new TextSource();
            // Going through the Source setter registers this editor on the inner source as
            // notifier, as ActiveEdit when that slot is empty, and in its Edits list, and it
            // raises SourceChanged with a null old value.
            Source = innerTextSource;
            // Clearing the field leaves the registration in place, but the getter now reaches the
            // inner source through its fallback, and the field records that no external source is
            // assigned.
            source = null;
            // The three code completion delegates are created once here from this instance's
            // methods.
            codeCompletionAction = new(CodeCompletionAction);
            codeCompletionStart = new(CodeCompletionStart);
            codeCompletionEnd = new(CodeCompletionEnd);
            // Each helper comes from its Create method and is stored in a field. The event
            // accessors below (SelectionChanged, VerticalScroll, JumpToUrl and others) and the
            // non-null-asserted property getters depend on these fields having been filled here.
            this.displayLines = CreateDisplayLines();
            selection = CreateSelection();
            minimap = CreateMinimap();
            this.syntaxPaint = CreateSyntaxPaint();
            this.editMargin = CreateEditMargin();
            scrolling = CreateScrolling();
            printing = CreatePrinting();
            lineStyles = CreateLineStyles();
            outlining = CreateOutlining();
            whitespace = CreateWhiteSpace();
            keyList = CreateKeyList();
            macroRecords = CreateMacroKeyList();
            hyperText = CreateHyperText();
            spelling = CreateSpelling();
            braces = CreateBraces();
            lineSeparator = CreateLineSeparator();
            // One event-argument object of each kind is created per editor.
            notifyEventArgs = new NotifyEventArgs();
            autoCorrectEventArgs = new AutoCorrectEventArgs();

            // TextFormattingMode is a WPF attached property on TextOptions, so a notifier object
            // is used to receive its changes on this control.
            var notifier = new PropertyChangeNotifier(
                this,
                TextOptions.TextFormattingModeProperty);
            // The handler runs whenever TextOptions.TextFormattingMode changes on this control,
            // including values set by inheritance or styles.
            notifier.ValueChanged += OnTextFormattingModeChanged;

            // Cursor selection and all drag-and-drop phases are handled through the Preview
            // (tunnelling) events, so the editor sees them before child elements do.
            QueryCursor += TextEditor_QueryCursor;
            PreviewDragEnter += TextEditor_PreviewDragEnter;
            PreviewDragLeave += TextEditor_PreviewDragLeave;
            PreviewDrop += TextEditor_PreviewDrop;
            PreviewDragOver += TextEditor_PreviewDragOver;

            // The code completion timer is set up after the completion delegates above have been
            // created.
            InitializeCodeCompletionTimer();

            // The menu is built eagerly here. The DefaultMenu getter rebuilds it only if the field
            // is later null.
            InitDefaultMenu();

            // AllowDrop is recomputed once the drag handlers above are attached.
            UpdateAllowDrop();

            Unloaded += TextEditor_Unloaded;

            // The border color comes from EditConsts and is converted to a WPF color, with a
            // uniform 1-unit border. Styles or local values applied later can replace both.
            BorderBrush = new SolidColorBrush(EditConsts.DefaultBorderColor.ToWpfColor());
            BorderThickness = new Thickness(1, 1, 1, 1);

            // The static event is raised last, so global subscribers receive an editor that is
            // fully constructed and wired.
            InstanceCreated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Every instance starts with its own XamlTheme dictionary.
        /// </summary>
        private ResourceDictionary currentTheme = new XamlTheme();

        private bool useDefaultMenu = true; // If we should prepare and use ContextMenu.

        /// <summary>
        /// The three code action points start at (-1, -1), which no position with non-negative
        /// coordinates can equal.
        /// </summary>
        private Point codeActionPos = new(-1, -1);

        private Point codeActionEndPos = new(-1, -1);

        private Point codeActionStartPos = new(-1, -1);

        /// <summary>
        /// Gets or sets the code completion mode.
        /// </summary>
        public CodeCompletionMode CodeCompletionMode { get; set; } = Veldevik.Editor.Wpf.CodeCompletionMode.Categorized;

        /// <summary>
        /// Gets current code completion information.
        /// </summary>
        public CodeCompletionArgs CodeCompletionArgs { get => codeCompletionArgs; }

        /// <summary>
        /// Exposed read-only through CodeCompletionArgs. The instance is created once and is never
        /// replaced in this code.
        /// </summary>
        private CodeCompletionArgs codeCompletionArgs = new CodeCompletionArgs();

        /// <summary>
        /// Gets or sets a value indicating position where code action should be applied.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Point CodeActionPosition
        {
            // Starts at (-1, -1) like the private code action points, and callers may assign any
            // Point.
            get;
            set;
        } = new(-1, -1);

        /// <summary>
        /// Starts at -1, which no zero-based line index can equal.
        /// </summary>
        private int oldLine = -1;

        private Point infoTipPos = new(-1, -1);

        /// <summary>
        /// Starts at 1. See the LineNumbersStart setter, which redraws the view when this changes.
        /// </summary>
        private int lineNumbersStart = 1;

        /// <summary>
        /// Starts from the EditConsts default. The CodeActionImageIndex setter never stores values
        /// below 1.
        /// </summary>
        private int codeActionImageIndex = EditConsts.DefaultCodeActionImageIndex;

        /// <summary>
        /// ToCharArray gives each editor its own array copied from the shared default string, so
        /// changing one editor's array does not affect others.
        /// </summary>
        private char[] codeCompletionChars = EditConsts.DefaultCodeCompletionChars.ToCharArray();

        /// <summary>
        /// Both points start at (-100, -100), a location above and to the left of the control's
        /// origin.
        /// </summary>
        private System.Windows.Point hideCaretPoint = new System.Windows.Point(-100, -100);

        private System.Windows.Point oldDragPoint = new System.Windows.Point(-100, -100);

        /// <summary>
        /// Defaults to true. Its setter only stores the value and raises PropertyChanged, with no
        /// other hook.
        /// </summary>
        private bool highlightSearchResults = true;

        /// <summary>
        /// Used only while searches are not shared. FirstSearch and InCycledSearch switch to
        /// SearchManager.SharedSearch in that case.
        /// </summary>
        private SearchOptions searchOptions = EditConsts.DefaultSearchOptions;

        /// <summary>
        /// The local value of FirstSearch, read and written only when
        /// SearchManager.SharedSearch.Shared is false.
        /// </summary>
        private bool firstSearch = true;

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string mouseUrl = string.Empty;

        private SearchDialogAppearance searchDialogAppearance =
            SearchDialogAppearance.PopupPanel;

        /// <summary>
        /// A per-instance copy of the default auto-correct delimiters, like codeCompletionChars.
        /// </summary>
        private char[] autoCorrectDelimiters = EditConsts.DefaultAutoCorrectDelimiters.ToCharArray();

        /// <summary>
        /// The static DefaultCodeCompletionOptions is read once when the instance is created. Later
        /// assignments to the static property do not change this field.
        /// </summary>
        private CodeCompletionOptions codeCompletionOptions = DefaultCodeCompletionOptions;

        /// <include file='doc.xml' path='//TextEditor/Constructor2/*'/>
        protected TextEditor(TextEditorContentArea contentArea)
        {
            // This runs after the field initializers, which belong to this constructor because it
            // is the one that chains to the base class. The argument is checked before anything
            // stores it.
            if (contentArea is null)
            {
                throw new ArgumentNullException(nameof(contentArea));
            }

            // The content area and the editor reference each other: the editor keeps the area, and
            // the area's Editor is set to this instance.
            this.contentArea = contentArea;
            this.contentArea.Editor = this;
        }

        /// <include file='doc.xml' path='//TextEditor/InstanceCreated/*'/>
        public static event EventHandler? InstanceCreated;

        /// <include file='doc.xml' path='//TextEditor/RenderCustomGutterItem/*'/>
        public event EventHandler<RenderCustomGutterItemEventArgs>? RenderCustomGutterItem;

        /// <include file='doc.xml' path='//TextEditor/QueryCustomGutterItem/*'/>
        public event EventHandler<QueryCustomGutterItemEventArgs>? QueryCustomGutterItem;

        /// <include file='doc.xml' path='//TextEditor/BeforeNavigateToDeclaration/*'/>
        [Category("SyntaxEdit")]
        [Description("Occurs when user attempts to navigate edit content.")]
        public event EventHandler? BeforeNavigateToDeclaration;

        /// <include file='doc.xml' path='//TextEditor/AfterNavigateToDeclaration/*'/>
        [Category("SyntaxEdit")]
        [Description("Occurs when user attempts to navigate edit content.")]
        public event EventHandler? AfterNavigateToDeclaration;

        /// <include file='doc.xml' path='//TextEditor/ScrollBarStyle/*'/>
        public static ScrollBarStyleKind ScrollBarStyle { get; set; }

        /// <include file='doc.xml' path='//TextEditor/ScrollBarCustomStyle/*'/>
        public static Style? ScrollBarCustomStyle { get; set; }

        /// <include file='doc.xml' path='//TextEditor/OnRenderCustomGutterItem/*'/>
        protected virtual void OnRenderCustomGutterItem(RenderCustomGutterItemEventArgs e)
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            RenderCustomGutterItem?.Invoke(this, e);
        }

        /// <include file='doc.xml' path='//TextEditor/OnQueryCustomGutterItem/*'/>
        protected virtual void OnQueryCustomGutterItem(QueryCustomGutterItemEventArgs e)
        {
            QueryCustomGutterItem?.Invoke(this, e);
        }

        /// <summary>
        /// Lets handlers decide whether a display line gets a custom gutter item. The result stays
        /// false when no handler sets ItemRequired.
        /// </summary>
        internal bool InvokeQueryCustomGutterItem(int lineDisplayIndex)
        {
            // With custom gutter items hidden, no event is raised, so handlers are never asked.
            if (!CustomGutterItemsVisible)
            {
                return false;
            }

            // Converts column 0 of the display line into a text position, so handlers receive the
            // text line (p.Y) rather than the display row.
            var p = DisplayLines.DisplayPointToPoint(0, lineDisplayIndex);
            QueryCustomGutterItemEventArgs e = new(p.Y);
            OnQueryCustomGutterItem(e);
            // Whatever the last handler left in ItemRequired is returned, and with no subscribers
            // it keeps its initial value.
            return e.ItemRequired;
        }

        /// <summary>
        /// Unlike the query method, this raises the render event without checking
        /// CustomGutterItemsVisible, so callers are expected to call it only for lines the query
        /// accepted.
        /// </summary>
        internal void InvokeRenderCustomGutterItem(
            int displayLineIndex, DrawingContext drawingContext, Rect itemBounds)
        {
            // Uses the same display-to-text conversion as the query method, so query and render
            // refer to the same text line.
            var p = DisplayLines.DisplayPointToPoint(0, displayLineIndex);
            OnRenderCustomGutterItem(
                new RenderCustomGutterItemEventArgs(p.Y, drawingContext, itemBounds));
        }

        /// <include file='doc.xml' path='//TextEditor/SourceChanged/*'/>
        public event EventHandler<PropertyChangedEventArgs<ITextSource>>? SourceChanged;

        /// <include file='doc.xml' path='//TextEditor/GetUserMarginText/*'/>
        public event EventHandler<UserMarginTextEventArgs>? GetUserMarginText;

        /// <include file='doc.xml' path='//TextEditor/PromptOnReplace/*'/>
        [Category("TextEditor")]
        [Description("Occurs when replace dialog prompts on replace action.")]
        public event PromptOnReplaceEvent? PromptOnReplace;

        /// <include file='doc.xml' path='//TextEditor/GutterClick/*'/>
        [Category("TextEditor")]
        [Description("Occurs when the gutter part of Edit control is clicked.")]
        public event EventHandler? GutterClick;

        /// <include file='doc.xml' path='//TextEditor/GutterItemMouseDown/*'/>
        public event EventHandler<GutterMouseButtonEventArgs>? GutterItemMouseDown;

        /// <include file='doc.xml' path='//TextEditor/GutterDblClick/*'/>
        [Category("TextEditor")]
        [Description("Occurs when the gutter part of Edit control is double-clicked.")]
        public event EventHandler? GutterDblClick;

        /// <include file='doc.xml' path='//TextEditor/ModifiedChanged/*'/>
        [Category("TextEditor")]
        [Description("Occurs when modified state is changed.")]
        public event EventHandler? ModifiedChanged;

        /// <include file='doc.xml' path='//TextEditor/SourceStateChanged/*'/>
        [Category("TextEditor")]
        [Description(
            "Occurs when text Source's state is changed, " +
            "for example when caret position moved, text edited, " +
            "amount of lines changed, lexer changed, etc.")]
        public event NotifyEvent? SourceStateChanged;

        /// <include file='doc.xml' path='//TextEditor/TextChanged/*'/>
        public event EventHandler? TextChanged;

        /// <include file='doc.xml' path='//TextEditor/CodeCompletionBoxCreated/*'/>
        [Category("TextEditor")]
        public event EventHandler? CodeCompletionBoxCreated;

        /// <include file='doc.xml' path='//TextEditor/CodeCompletionHintCreated/*'/>
        [Category("TextEditor")]
        public event EventHandler? CodeCompletionHintCreated;

        /// <include file='doc.xml' path='//TextEditor/CodeCompletionButtonCreated/*'/>
        [Category("TextEditor")]
        public event EventHandler? CodeCompletionButtonCreated;

        /// <include file='doc.xml' path='//TextEditor/SearchDialogCreated/*'/>
        [Category("TextEditor")]
        public event EventHandler? SearchDialogCreated;

        /// <include file='doc.xml' path='//TextEditor/ModifyTextDisplay/*'/>
        public event EventHandler<ModifyTextDisplayEventArgs>? ModifyTextDisplay;

        /// <include file='doc.xml' path='//TextEditor/NeedCodeCompletion/*'/>
        [Category("TextEditor")]
        [Description("Occurs when code completion window is to be displayed.")]
        public event CodeCompletionEvent? NeedCodeCompletion;

        /// <include file='doc.xml' path='//TextEditor/CodeSnippetInserted/*'/>
        [Category("TextEditor")]
        [Description("Occurs when code snippet is inserted.")]
        public event CodeSnippetEvent? CodeSnippetInserted;

        /// <include file='doc.xml' path='//TextEditor/JumpToUrl/*'/>
        [Category("TextEditor")]
        [Description("Occurs when user attempts to jump to url.")]
        public event UrlJumpEvent? JumpToUrl
        {
            // Handlers are stored on the hyperText helper, not on the editor, so they stay with
            // that helper object.
            add => hyperText.JumpToUrl += value;
            remove => hyperText.JumpToUrl -= value;
        }

        /// <include file='doc.xml' path='//TextEditor/CheckHyperText/*'/>
        [Category("TextEditor")]
        [Description(
            "Occurs when a control needs checking" +
            " whether some string represents hypertext.")]
        public event HyperTextEvent? CheckHyperText
        {
            // Forwards to the helper's HyperText event. The public name differs from the name on
            // the helper.
            add => hyperText.HyperText += value;
            remove => hyperText.HyperText -= value;
        }

        /// <include file='doc.xml' path='//TextEditor/SelectionChanged/*'/>
        [Category("TextEditor")]
        [Description("Occurs when selection bounds are changed.")]
        public event EventHandler? SelectionChanged
        {
            // Forwards to the selection helper created in the constructor. The ! only silences the
            // compiler's null check.
            add => selection!.SelectionChanged += value;
            remove => selection!.SelectionChanged -= value;
        }

        /// <include file='doc.xml' path='//TextEditor/VerticalScroll/*'/>
        [Category("TextEditor")]
        [Description(
            "Occurs when control scrolls its content in vertical direction. " +
            "This can be caused by dragging vertical scroll thumb, " +
            "or caret moving.")]
        public event EventHandler? VerticalScroll
        {
            // Both scroll events forward to the scrolling helper, so scrolling raises them itself.
            add => scrolling!.VerticalScroll += value;
            remove => scrolling!.VerticalScroll -= value;
        }

        /// <include file='doc.xml' path='//TextEditor/HorizontalScroll/*'/>
        [Category("TextEditor")]
        [Description(
            "Occurs when control scrolls its content in horizontal direction. " +
            "This can be caused by dragging horizontal scroll thumb, " +
            "or caret moving.")]
        public event EventHandler? HorizontalScroll
        {
            add => scrolling!.HorizontalScroll += value;
            remove => scrolling!.HorizontalScroll -= value;
        }

        /// <include file='doc.xml' path='//TextEditor/CreateSearchDialog/*'/>
        protected virtual ISearchDialog CreateSearchDialog()
        {
            // Picks the dialog type from SearchDialogAppearance. Any enum value other than the two
            // listed throws the exception built by Check.
            return SearchDialogAppearance switch
            {
                SearchDialogAppearance.SeparateWindow => new SearchDialog(),
                SearchDialogAppearance.PopupPanel => new PopupPanelSearchDialog(),
                _ => throw Check.GetEnumValueNotSupportedException(SearchDialogAppearance)
            };
        }

        /// <include file='doc.xml' path='//TextEditor/DefaultCodeCompletionOptions/*'/>
        public static CodeCompletionOptions DefaultCodeCompletionOptions { get; set; }

        /// <include file='doc.xml' path='//TextEditor/IsCodeCompletionWindowFocused/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsCodeCompletionWindowFocused
        {
            get
            {
                // Only the boolean result is needed, so the out value is discarded.
                return CodeCompletionWindowFocused(out _);
            }
        }

        /// <include file='doc.xml' path='//TextEditor/SearchDialogAppearance/*'/>
        [DefaultValue(SearchDialogAppearance.PopupPanel)]
        public SearchDialogAppearance SearchDialogAppearance
        {
            get => searchDialogAppearance;
            set
            {
                // Assigning the current value does nothing, so the dialog is not closed and the
                // theme is not reapplied.
                if (searchDialogAppearance != value)
                {
                    searchDialogAppearance = value;
                    // This goes through the SearchDialog property, so if no dialog existed yet,
                    // one is created (raising SearchDialogCreated) just before it is closed.
                    SearchDialog?.Close();
                    // Clearing the field makes the next SearchDialog access build a dialog of the
                    // new appearance.
                    searchDialog = null;
                    // The theme is applied again after the appearance change.
                    ApplyTheme();
                }
            }
        }

        /// <include file='doc.xml' path='//TextEditor/IsSearchFocused/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsSearchFocused
        {
            get
            {
                // Reads the field directly, so asking for focus never creates a dialog. Before one
                // exists the result is false.
                return searchDialog != null && searchDialog.IsFocused;
            }
        }

        /// <include file='doc.xml' path='//TextEditor/IsSearchActive/*'/>
        [DefaultValue(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsSearchActive
        {
            get
            {
                // Same as IsSearchFocused: no lazy creation, and false until a dialog exists and
                // is visible.
                return searchDialog != null && searchDialog.Visible;
            }
        }

        /// <include file='doc.xml' path='//TextEditor/GotoLineDialog/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IGotoLineDialog GotoLineDialog
        {
            get
            {
                // Created on first read. Assigning null through the setter makes the next read
                // create a new one.
                gotoLineDialog ??= CreateGotoLineDialog();
                return gotoLineDialog;
            }

            set
            {
                // The equality guard keeps the change hook and PropertyChanged from firing for a
                // value that is already set.
                if (gotoLineDialog == value)
                {
                    return;
                }

                // The field is replaced, with no call to close or dispose the previous dialog.
                gotoLineDialog = value;
                OnGotoLineDialogChanged();
                RaisePropertyChanged("GotoLineDialog");
            }
        }

        /// <include file='doc.xml' path='//TextEditor/SearchGlobal/*'/>
        [DefaultValue(false)]
        public bool SearchGlobal
        {
            get
            {
                return searchGlobal;
            }

            set
            {
                // searchGlobal is a plain field, and the SearchDialog getter uses it to decide
                // whether a new dialog gets the local search options.
                if (searchGlobal == value)
                {
                    return;
                }

                searchGlobal = value;
                OnSearchGlobalChanged();
                RaisePropertyChanged("SearchGlobal");
            }
        }

        /// <include file='doc.xml' path='//TextEditor/AllowVerticalEditorSplit/*'/>
        public bool AllowVerticalEditorSplit
        {
            get
            {
                // The value is stored in a dependency property, so bindings, styles and WPF
                // defaults apply to it.
                return
                    (bool)GetValue(AllowVerticalEditorSplitProperty);
            }

            set
            {
                SetValue(AllowVerticalEditorSplitProperty, value);
            }
        }

        /// <include file='doc.xml' path='//TextEditor/CodeCompletionOptions/*'/>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual CodeCompletionOptions CodeCompletionOptions
        {
            get => codeCompletionOptions;
            set => codeCompletionOptions = value;
        }

        /// <include file='doc.xml' path='//TextEditor/CustomGutterItemsVisible/*'/>
        public bool CustomGutterItemsVisible
        {
            get
            {
                // A dependency property. InvokeQueryCustomGutterItem reads it to decide whether
                // the gutter event is raised at all.
                return (bool)GetValue(CustomGutterItemsVisibleProperty);
            }

            set
            {
                SetValue(CustomGutterItemsVisibleProperty, value);
            }
        }

        /// <include file='doc.xml' path='//TextEditor/AllowHorizontalEditorSplit/*'/>
        public bool AllowHorizontalEditorSplit
        {
            get
            {
                return
                    (bool)GetValue(AllowHorizontalEditorSplitProperty);
            }

            set
            {
                SetValue(AllowHorizontalEditorSplitProperty, value);
            }
        }

        /// <include file='doc.xml' path='//TextEditor/VerticalSplitterEditor/*'/>
        public TextEditor VerticalSplitterEditor
        {
            // Read-only access. The backing field is assigned elsewhere in the class.
            get => verticalSplitterEditor;
        }

        /// <include file='doc.xml' path='//TextEditor/HorizontalSplitterEditor/*'/>
        public TextEditor HorizontalSplitterEditor
        {
            get => horizontalSplitterEditor;
        }

        /// <include file='doc.xml' path='//TextEditor/SearchPos/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual Point SearchPos
        {
            get
            {
                // The setter runs OnSearchPosChanged and raises PropertyChanged only when the
                // Point actually differs.
                return searchPos;
            }

            set
            {
                // Point compares by value, so setting the same coordinates again does nothing.
                if (searchPos == value)
                {
                    return;
                }

                searchPos = value;
                OnSearchPosChanged();
                RaisePropertyChanged(nameof(SearchPos));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/SearchOptions/*'/>
        [Category("Behavior")]
        [Description("Gets or sets a value that defines search and replace options.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual SearchOptions SearchOptions
        {
            get
            {
                return searchOptions;
            }

            set
            {
                if (searchOptions == value)
                {
                    return;
                }

                searchOptions = value;
                OnSearchOptionsChanged();
                RaisePropertyChanged(nameof(SearchOptions));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/SearchLen/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int SearchLen
        {
            get
            {
                return searchLen;
            }
        }

        /// <include file='doc.xml' path='//TextEditor/FirstSearch/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool FirstSearch
        {
            get
            {
                // When search is not shared, the editor's own flag is used.
                if (!SearchManager.SharedSearch.Shared)
                {
                    return firstSearch;
                }

                // With shared search, every editor reading this gets the single value held by
                // SearchManager.SharedSearch.
                return SearchManager.SharedSearch.FirstSearch;
            }

            set
            {
                // The comparison goes through the getter, so it checks whichever store is active,
                // local or shared.
                if (FirstSearch == value)
                {
                    return;
                }

                // The change is made inside a source update, so the FirstSearchChanged state flag
                // is reported as part of the batch closed by EndUpdate.
                Source.BeginUpdate(UpdateReason.Other);
                try
                {
                    // The value is written to the same store the getter reads, so shared and local
                    // state never mix.
                    if (SearchManager.SharedSearch.Shared)
                    {
                        SearchManager.SharedSearch.FirstSearch = value;
                    }
                    else
                    {
                        firstSearch = value;
                    }

                    // The flag is OR-ed into the existing state, so other pending flags in the
                    // same update are kept.
                    Source.State |= NotifyState.FirstSearchChanged;
                }
                finally
                {
                    // The finally block closes the update even if writing the value throws, so the
                    // source is not left in update mode.
                    Source.EndUpdate();
                }

                // PropertyChanged is raised only after EndUpdate, once the source has processed
                // the batch.
                RaisePropertyChanged(nameof(FirstSearch));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/SearchDialog/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual ISearchDialog SearchDialog
        {
            get
            {
                // The dialog is created on first access and raises SearchDialogCreated once per
                // created instance.
                if (searchDialog == null)
                {
                    // The dialog type depends on SearchDialogAppearance at the moment of this
                    // first access.
                    searchDialog = CreateSearchDialog();

                    // The local options are copied unless both searchGlobal and shared search are
                    // on. Only in that case does the new dialog keep its own settings.
                    if (!searchGlobal || !SearchManager.SharedSearch.Shared)
                    {
                        searchDialog.SearchSettings.SearchOptions = searchOptions;
                    }

                    // Subscribers get the event after the options are set, so they see the dialog
                    // already configured.
                    SearchDialogCreated?.Invoke(this, EventArgs.Empty);
                }

                return searchDialog;
            }

            set
            {
                // The equality guard avoids running OnSearchDialogChanged for the same instance.
                if (searchDialog == value)
                {
                    return;
                }

                // Null is accepted here. The next get then builds a new dialog through
                // CreateSearchDialog.
                searchDialog = value!;
                OnSearchDialogChanged();
                RaisePropertyChanged(nameof(SearchDialog));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/LineSpacing/*'/>
        [TypeConverter(typeof(LengthConverter))]
        public double LineSpacing
        {
            get
            {
                return (double)GetValue(LineSpacingProperty);
            }

            set
            {
                SetValue(LineSpacingProperty, value);
            }
        }

        /// <include file='doc.xml' path='//TextEditor/KeyList/*'/>
        public IKeyList KeyList
        {
            get => keyList;
        }

        /// <include file='doc.xml' path='//TextEditor/ReadOnly/*'/>
        [Category("Behavior")]
        [DefaultValue(false)]
        [Description("Gets or sets a value indicating whether the control's content is read-only.")]
        public virtual bool ReadOnly
        {
            get
            {
                // ReadOnly lives on the text source, so every editor attached to the same source
                // sees the same value.
                return Source.ReadOnly;
            }

            set
            {
                // The comparison is against the source's current value, so a change made through
                // another editor sharing the source also counts as already set.
                if (Source.ReadOnly == value)
                {
                    return;
                }

                // After updating the source, the value is pushed to the split child editors.
                Source.ReadOnly = value;
                UpdateChildSplitEditorProperties();
                RaisePropertyChanged(nameof(ReadOnly));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/SingleLineMode/*'/>
        [Category("Behavior")]
        [DefaultValue(false)]
        [Description(
            "Gets or sets a value indicating whether the control accepts only " +
            "one line of the text.")]
        public virtual bool SingleLineMode
        {
            get
            {
                // Like ReadOnly, single-line mode is stored on the source and shared by all its
                // editors.
                return Source.SingleLineMode;
            }

            set
            {
                if (Source.SingleLineMode == value)
                {
                    return;
                }

                Source.SingleLineMode = value;
                RaisePropertyChanged(nameof(SingleLineMode));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/Selection/*'/>
        public ISelection Selection
        {
            get => selection!;
        }

        /// <include file='doc.xml' path='//TextEditor/Minimap/*'/>
        public IMinimap Minimap
        {
            get => minimap;
        }

        /// <include file='doc.xml' path='//TextEditor/LineTerminator/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string LineTerminator
        {
            get
            {
                // The line terminator belongs to the current Lines collection, so replacing Source
                // or Lines changes what this returns.
                return Lines.LineTerminator;
            }

            set
            {
                if (Lines.LineTerminator == value)
                {
                    return;
                }

                Lines.LineTerminator = value;
                RaisePropertyChanged(nameof(LineTerminator));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/HighlightReferences/*'/>
        [Category("Behavior")]
        [DefaultValue(false)]
        [Description("Specifies that edit control should highlight found references.")]
        public virtual bool HighlightReferences
        {
            get
            {
                // Both highlight flags are stored on the source, not the editor.
                return Source.HighlightReferences;
            }

            set
            {
                if (Source.HighlightReferences == value)
                {
                    return;
                }

                Source.HighlightReferences = value;
                RaisePropertyChanged(nameof(HighlightReferences));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/HighlightMatchingBlocks/*'/>
        [Category("Behavior")]
        [DefaultValue(false)]
        [Description("Specifies that edit control should highlight begin/end blocks.")]
        public virtual bool HighlightMatchingBlocks
        {
            get
            {
                return Source.HighlightMatchingBlocks;
            }

            set
            {
                if (Source.HighlightMatchingBlocks == value)
                {
                    return;
                }

                Source.HighlightMatchingBlocks = value;
                RaisePropertyChanged(nameof(HighlightMatchingBlocks));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/HighlightSymbolReferences/*'/>
        [Category("Behavior")]
        [DefaultValue(false)]
        [Description(
            "Specifies that edit control should highlight symbol references" +
            " when hovering mouse over them.")]
        public virtual bool HighlightSymbolReferences
        {
            // A plain auto-property, with no change hook or PropertyChanged call.
            get;
            set;
        }

        /// <include file='doc.xml' path='//TextEditor/ContentArea/*'/>
        public TextEditorContentArea ContentArea
        {
            get => contentArea;
        }

        /// <include file='doc.xml' path='//TextEditor/LineStyles/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEditLineStyles LineStyles
        {
            // The ! asserts that the constructor's CreateLineStyles result is present.
            get => lineStyles!;
        }

        /// <include file='doc.xml' path='//TextEditor/Braces/*'/>
        public virtual IEditBraceMatching Braces
        {
            // Braces, LineSeparator and the read-only helper properties return fields filled in
            // the constructor. Braces and LineSeparator can be replaced later through their
            // setters.
            get => braces!;
            set
            {
                // Reference comparison, so assigning the same helper again does not call
                // OnBracesChanged.
                if (braces == value)
                {
                    return;
                }

                braces = value;
                OnBracesChanged();
                RaisePropertyChanged(nameof(Braces));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/LineSpace/*'/>
        public virtual int LineSpace
        {
            get => lineSpace;
            set
            {
                if (lineSpace == value)
                {
                    return;
                }

                lineSpace = value;
                OnLineSpaceChanged();
                RaisePropertyChanged(nameof(LineSpace));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/CodeActionImageIndex/*'/>
        public int CodeActionImageIndex
        {
            get => codeActionImageIndex;
            set
            {
                if (codeActionImageIndex == value)
                {
                    return;
                }

                // Values below 1 are raised to 1. For example, 0 or -5 is stored as 1, while 3
                // stays 3. The guard above compares the unclamped value, so assigning 0 while 1 is
                // stored still runs the hook and PropertyChanged.
                codeActionImageIndex = Math.Max(1, value);
                OnCodeActionImageChanged();
                RaisePropertyChanged(nameof(CodeActionImageIndex));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/LineNumbersStart/*'/>
        public int LineNumbersStart
        {
            get => lineNumbersStart;
            set
            {
                if (lineNumbersStart == value)
                {
                    return;
                }

                // Only the first displayed line number changes, with no change to the text, so the
                // whole view is redrawn.
                lineNumbersStart = value;
                UpdateView();
                RaisePropertyChanged(nameof(LineNumbersStart));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/LineSeparator/*'/>
        public virtual ILineSeparator LineSeparator
        {
            // The setter replaces the helper, runs OnLineSeparatorChanged, and raises
            // PropertyChanged only for a different instance.
            get => lineSeparator!;
            set
            {
                if (lineSeparator == value)
                {
                    return;
                }

                lineSeparator = value;
                OnLineSeparatorChanged();
                RaisePropertyChanged(nameof(LineSeparator));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/Outlining/*'/>
        public IOutlining Outlining
        {
            // Read-only. The outlining helper is fixed at construction.
            get => outlining!;
        }

        /// <include file='doc.xml' path='//TextEditor/HighlightSearchResults/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HighlightSearchResults
        {
            get
            {
                return highlightSearchResults;
            }

            set
            {
                if (highlightSearchResults == value)
                {
                    return;
                }

                // Unlike most setters here, this one has no On...Changed hook and only raises
                // PropertyChanged.
                highlightSearchResults = value;
                RaisePropertyChanged(nameof(HighlightSearchResults));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/InIncrementalSearch/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool InIncrementalSearch { get => inIncrementalSearch; }

        /// <include file='doc.xml' path='//TextEditor/InCycledSearch/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool InCycledSearch
        {
            get
            {
                // Follows the same local-or-shared rule as FirstSearch.
                if (!SearchManager.SharedSearch.Shared)
                {
                    return searchCycled;
                }

                return SearchManager.SharedSearch.InCycledSearch;
            }

            set
            {
                // As in FirstSearch, the guard reads the active store through the getter.
                if (InCycledSearch == value)
                {
                    return;
                }

                // Unlike FirstSearch, this write happens outside any source update and sets no
                // NotifyState flag.
                if (SearchManager.SharedSearch.Shared)
                {
                    SearchManager.SharedSearch.InCycledSearch = value;
                }
                else
                {
                    searchCycled = value;
                }

                // PropertyChanged is raised whichever store was written.
                RaisePropertyChanged(nameof(InCycledSearch));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/IncrementalSearchString/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string IncrementalSearchString
        {
            get
            {
                // Outside incremental search this is always an empty string, even if searchText
                // still holds an older value.
                return inIncrementalSearch ? searchText! : string.Empty;
            }
        }

        /// <include file='doc.xml' path='//TextEditor/WideSpaceWidth/*'/>
        public double WideSpaceWidth
        {
            get
            {
                // Taken from the text view, so it follows the current font and formatting there.
                return TextView.WideSpaceWidth;
            }
        }

        /// <include file='doc.xml' path='//TextEditor/LineHeight/*'/>
        public double LineHeight
        {
            get
            {
                // Adds the extra spacing to the view's base height. For example, a default height
                // of 16 with LineSpacing 2 gives 18.
                return TextView.DefaultLineHeight + LineSpacing;
            }
        }

        /// <include file='doc.xml' path='//TextEditor/MinimapLineHeight/*'/>
        public double MinimapLineHeight
        {
            // The same line height, scaled. For example, (16 + 2) * 0.5 = 9 when MinimapScale is
            // 0.5.
            get => (TextView.DefaultLineHeight + LineSpacing) * MinimapScale;
        }

        /// <include file='doc.xml' path='//TextEditor/Source/*'/>
        [Category("TextEditor")]
        [Description(
            "Gets or sets an object that implements \"ITextSource\" interface " +
            "containing an actual string data displayed by the control.")]
        public virtual ITextSource Source
        {
            get
            {
                // When no external source is assigned, the inner source created in the constructor
                // is returned, so this getter does not return null.
                return source ?? innerTextSource;
            }

            set
            {
                // Assigning the current source does nothing. Assigning null when none is set also
                // does nothing.
                if (source == value)
                {
                    return;
                }

                // The old value is kept for the SourceChanged event arguments.
                ITextSource? oldSource = source;
                // The editor is detached from the previous source. With no external source
                // assigned, this branch is skipped.
                if (source != null)
                {
                    source.RemoveNotifier(this);
                    // The old source's ActiveEdit is cleared whichever editor held it.
                    source.ActiveEdit = null;
                    source.Edits.Remove(this);
                }

                // After this, null means the getter falls back to the inner source.
                source = value;
                if (source != null)
                {
                    source.AddNotifier(this);
                    // Only an empty ActiveEdit slot is filled, so a source already shown in
                    // another editor keeps that editor active.
                    if (source.ActiveEdit == null)
                    {
                        source.ActiveEdit = this;
                    }

                    // Each attached editor is listed in the source's Edits collection.
                    source.Edits.Add(this);
                }

                // The hook runs before the public event, so the editor's own state is updated
                // before outside handlers run.
                OnSourceChanged();
                // The ! only silences nullability warnings. Either argument can be null, for
                // example a null old value on the first assignment, or a null new value when the
                // source is cleared.
                SourceChanged?.Invoke(this, new PropertyChangedEventArgs<ITextSource>(
                  oldSource!,
                  source!));
                // The property name is raised last, after both the hook and SourceChanged.
                RaisePropertyChanged(nameof(Source));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/Lines/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual ITextStrings Lines
        {
            get
            {
                // Lines belongs to whichever source the Source getter returns, including the inner
                // source.
                return Source.Lines;
            }

            set
            {
                if (Source.Lines == value)
                {
                    return;
                }

                // The new collection is assigned to the source, so every editor sharing that
                // source sees it.
                Source.Lines = value;
                RaisePropertyChanged(nameof(Lines));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the editor can cut the selected text.
        /// </summary>
        /// <value>
        /// <c>true</c> if cutting is possible; otherwise, <c>false</c>.
        /// </value>
        public bool CanCut
        {
            // Each Can... property returns false when its object is null. Otherwise it asks the
            // selection, or the source for undo and redo.
            get => Selection != null && Selection.CanCut();
        }

        /// <summary>
        /// Gets a value indicating whether the editor can delete the selected text.
        /// </summary>
        /// <value>
        /// <c>true</c> if deleting is possible; otherwise, <c>false</c>.
        /// </value>
        public bool CanDelete
        {
            get => Selection != null && Selection.CanDelete();
        }

        /// <summary>
        /// Gets a value indicating whether the editor can copy the selected text.
        /// </summary>
        /// <value>
        /// <c>true</c> if copying is possible; otherwise, <c>false</c>.
        /// </value>
        public bool CanCopy
        {
            get => Selection != null && Selection.CanCopy();
        }

        /// <summary>
        /// Gets a value indicating whether the editor can paste from clipboard.
        /// </summary>
        /// <value>
        /// <c>true</c> if pasting is possible; otherwise, <c>false</c>.
        /// </value>
        public bool CanPaste
        {
            get => Selection != null && Selection.CanPaste();
        }

        /// <summary>
        /// Gets a value indicating whether the editor can restore the Undo action.
        /// </summary>
        /// <value>
        /// <c>true</c> if undoing is possible; otherwise, <c>false</c>.
        /// </value>
        public bool CanUndo
        {
            // Undo and redo history is queried on the source, so it is shared by editors that use
            // the same source.
            get => Source != null && Source.CanUndo();
        }

        /// <summary>
        /// Gets a value indicating whether the editor can restore the Redo action.
        /// </summary>
        /// <value>
        /// <c>true</c> if redoing is possible; otherwise, <c>false</c>.
        /// </value>
        public bool CanRedo
        {
            get => Source != null && Source.CanRedo();
        }

        /// <summary>
        /// Gets or sets a value representing ContextMenu associated with the contol.
        /// </summary>
        public ContextMenu? DefaultMenu
        {
            get
            {
                // The constructor already builds the menu. This rebuilds it only when the field is
                // null, for example after null is assigned to DefaultMenu.
                if (defaultMenu == null)
                {
                    InitDefaultMenu();
                }

                // The ! assumes InitDefaultMenu filled the field.
                return defaultMenu!;
            }

            set
            {
                // Reference comparison, so OnDefaultMenuChanged runs only for a different menu
                // object.
                if (defaultMenu != value)
                {
                    defaultMenu = value;
                    OnDefaultMenuChanged();
                    RaisePropertyChanged(nameof(DefaultMenu));
                }
            }
        }

        /// <inheritdoc/>
        public virtual bool UseDefaultMenu
        {
            // Backed by useDefaultMenu, which starts as true. The setter runs
            // OnUseDefaultMenuChanged on a change.
            get
            {
                return useDefaultMenu;
            }

            set
            {
                if (useDefaultMenu != value)
                {
                    useDefaultMenu = value;
                    OnUseDefaultMenuChanged();
                    RaisePropertyChanged(nameof(UseDefaultMenu));
                }
            }
        }

        /// <summary>
        /// Gets or sets the function for delegating unhandled OpenSharedEditor behavior.
        /// </summary>
        public virtual Func<string, TextEditor> OpenSharedEditorFunc { get; set; }

        /// <include file='doc.xml' path='//TextEditor/Strings/*'/>
        [Description(
            "Represents \"Lines\" property in the form of array of strings.")]
        public string[] Strings
        {
            get
            {
                // The getter builds a new array on each call, so changing its elements does not
                // change the text. Assign a whole array through the setter instead.
                ITextStrings lines = Source.Lines;
                var strings = new string[lines.Count];

                // Copies each line in order. For a three-line text, the result has exactly three
                // elements.
                for (int i = 0; i < lines.Count; i++)
                {
                    strings[i] = lines[i]!;
                }

                return strings;
            }

            set
            {
                // The setter replaces the whole text in one batch. Assigning ["a", "b"] to a
                // ten-line text leaves exactly two lines.
                ITextStrings strings = Source.Lines;
                // The source update is opened first and closed last, and the lines update is
                // nested inside it.
                Source.BeginUpdate(UpdateReason.Other);
                strings.BeginUpdate();
                try
                {
                    // Existing lines are removed before the new ones are added. A null array
                    // throws at the foreach after this clear, with both updates still closed by
                    // finally.
                    strings.Clear();
                    foreach (string s in value)
                    {
                        strings.Add(s);
                    }

                    // CountChanged is flagged because the number of lines can differ from before.
                    Source.State |= NotifyState.CountChanged;
                    // int.MaxValue as the end marks every line from the first one onward as
                    // changed.
                    strings.Changed(0, int.MaxValue);
                }
                finally
                {
                    // Updates are closed in reverse order, the lines first and then the source.
                    strings.EndUpdate();
                    Source.EndUpdate();
                }

                // Raised only after both updates have ended.
                RaisePropertyChanged(nameof(Strings));
            }
        }

        /// <include file='doc.xml' path='//TextEditor/DisplayLines/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IDisplayStrings DisplayLines
        {
            // The display helper maps display rows to text positions, which the custom gutter
            // methods above rely on.
            get => displayLines!;
        }

        /// <include file='doc.xml' path='//TextEditor/SyntaxPaint/*'/>
        public ISyntaxPaint SyntaxPaint
        {
            get => syntaxPaint!;
        }

        /// <include file='doc.xml' path='//TextEditor/Scrolling/*'/>
        public IScrolling Scrolling
        {
            get => scrolling!;
        }

        /// <include file='doc.xml' path='//TextEditor/Printing/*'/>
        public IPrintingWpf Printing
        {
            get => printing!;
        }

        /// <include file='doc.xml' path='//TextEditor/EditMargin/*'/>
        public IMargin EditMargin
        {
            get => editMargin!;
        }

        /// <include file='doc.xml' path='//TextEditor/HyperText/*'/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IEditHyperText HyperText
        {
            // Returns the helper that also holds the JumpToUrl and CheckHyperText handlers.
            get => hyperText;
        }
    }
}
