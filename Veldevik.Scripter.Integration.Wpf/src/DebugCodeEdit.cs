using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Editor.Common.Wpf;
using Veldevik.Editor.Wpf;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI.Wpf.DataTips;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Point = System.Drawing.Point;


namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Represents a debuggable code editor.
    /// </summary>
    public class DebugCodeEdit : ScriptCodeEdit, IDebugEdit
    {
        /// <summary>
        /// Used index for bookmark which inscribe latest execution point on gutter.
        /// </summary>
        public const int TraceBookmark = 11;

        /// <summary>
        /// Used index for bookmark which inscribes with stack image.
        /// </summary>
        public const int StackBookmark = 12;

        /// <summary>
        /// Used index for bookmark which inscribes disabled breakpoints on gutter.
        /// </summary>
        public const int DisabledBookmark = 13;

        /// <summary>
        /// The index of <see cref='Veldevik.Editor.Wpf.LineStyleList'/> with color of latest execution point.
        /// End user must update <see cref='Veldevik.Editor.Wpf.LineStyleList'/> when the debugger moved on
        /// some point in source code.
        /// </summary>
        public const int TraceStyle = 0;

        /// <summary>
        /// The index of <see cref='Veldevik.Editor.Wpf.LineStyleList'/> with color of breakpoint.
        /// End user can add <see cref='Veldevik.Editor.Wpf.ILineStyle'/> to <see cref='Veldevik.Editor.Wpf.LineStyleList'/> with <see cref='Veldevik.Editor.Wpf.EditStyle'/> 
        /// default color when breakpoint was added.
        /// </summary>
        public const int BreakpointStyle = 1;

        /// <summary>
        /// The index of <see cref='Veldevik.Editor.Wpf.LineStyleList'/> with color current stack frame.
        /// End user must update <see cref='Veldevik.Editor.Wpf.LineStyleList'/> when current stack is selected in editor.
        /// </summary>
        public const int StackStyle = 2;

        /// <summary>
        /// The index of <see cref='Veldevik.Editor.Wpf.LineStyleList'/> with color of disabled breakpoint.
        /// End user can add <see cref='Veldevik.Editor.Wpf.ILineStyle'/> to <see cref='Veldevik.Editor.Wpf.LineStyleList'/> with <see cref='Veldevik.Editor.Wpf.EditStyle'/> 
        /// default color when breakpoint was disabled.
        /// </summary>
        public const int BreakpointDisabledStyle = 3;

        private const AllowedActions DefaultActions = AllowedActions.BreakpointToggle |
            AllowedActions.SetNextStatement |
            AllowedActions.GotoDefinition |
            AllowedActions.FindAllReferences |
            AllowedActions.FindAllImplementations;

        private IScriptDebuggerBase? debugger;

        private MenuItem? miToggleBreakpoint;

        private MenuItem? miSetNextStatement;

        private MenuItem? miGotoDefinition;

        private MenuItem? miFindReferences;

        private MenuItem? miFindImplementations;

        private IDataTip? dataTip;

        private DebuggerUIController? singleEditorDebuggerUIController;

        private bool singleEditorDebuggingUI;

        private bool isQuickInfo;

        private string quickInfoExpression = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebugCodeEdit"/> class.
        /// </summary>
        public DebugCodeEdit()
        {
            AllowedActions = DefaultActions;
            GutterClick += Gutter_Click;
            LineNumbersVisible = true;
            LineStyles.Add(new EditLineStyle(this)
            {
                Name = "trace",
                BackColor = Color.Black,
                ForeColor = Color.FromArgb(255, 241, 129),
                ImageIndex = StackBookmark,
            });
            LineStyles.Add(new EditLineStyle(this)
            {
                Name = "breakpoint",
                BackColor = Color.Black,
                ForeColor = Color.FromArgb(171, 97, 107),
                ImageIndex = TraceBookmark,
            });
            LineStyles.Add(new EditLineStyle(this)
            {
                Name = "stack",
                BackColor = Color.Black,
                ForeColor = Color.LightGreen,
                ImageIndex = StackBookmark,
            });
            LineStyles.Add(new EditLineStyle(this)
            {
                Name = "breakpointdisabled",
                BackColor = Color.Black,
                ForeColor = Color.FromArgb(222, 192, 197),
                PenColor = Color.FromArgb(171, 97, 107),
                ImageIndex = DisabledBookmark,
            });
            Scrolling.Annotations.SetLineStyleAnnotationAppearance(
                TraceStyle,
                new ScrollBarAnnotationTypeAppearance(
                    ScrollBarAnnotationHorizontalAlignment.Right,
                    ScrollBarAnnotationVerticalAlignment.Bottom,
                    LineStyles[TraceStyle].ForeColor.ToWpfColor(),
                    2));
            Scrolling.Annotations.SetLineStyleAnnotationAppearance(
                BreakpointStyle,
                new ScrollBarAnnotationTypeAppearance(
                    ScrollBarAnnotationHorizontalAlignment.Right,
                    ScrollBarAnnotationVerticalAlignment.Bottom,
                    LineStyles[BreakpointStyle].ForeColor.ToWpfColor(),
                    2));
        }

        /// <summary>
        /// Occurs when user add or remove breakpoint from gutter or context menu.
        /// </summary>
        public event EventHandler? BreakpointToggle;

        /// <summary>
        /// Occurs when user point to SetNextStatement on context menu.
        /// </summary>
        public event EventHandler? SetNextStatement;

        /// <summary>
        /// Occurs when user point to GotoDefinition on context menu.
        /// </summary>
        public event EventHandler? GotoDefinition;

        /// <summary>
        /// Occurs when user point to FindReferences on context menu.
        /// </summary>
        public event EventHandler? FindAllReferences;

        /// <summary>
        /// Occurs when user point to FindImplementations on context menu.
        /// </summary>
        public event EventHandler? FindAllImplementations;

        /// <summary>
        /// Occurs when the user requests to add a watch expression via the data tip.
        /// </summary>
        public event EventHandler<Debugger.UI.Wpf.AddToWatchClickEventArgs>? AddToWatchClick;

        /// <summary>
        /// Gets or sets a value indicating whether data tips for debugging are enabled or not.
        /// </summary>
        public bool DataTipsEnabled { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the single editor debugging UI
        /// is enabled or not.
        /// These editors are not intended for debugging multiple files at a time.
        /// </summary>
        public bool SingleEditorDebuggingUI
        {
            get
            {
                return singleEditorDebuggingUI;
            }

            set
            {
                if (singleEditorDebuggingUI == value)
                    return;
                singleEditorDebuggingUI = value;
                UpdateSingleEditorDebuggingUI(debugger);
            }
        }

        /// <summary>
        /// Gets or sets debugger object.
        /// </summary>
        public IScriptDebuggerBase? Debugger
        {
            get
            {
                return debugger;
            }

            set
            {
                if (debugger == value)
                    return;
                IScriptDebuggerBase? oldValue = debugger;
                debugger = value;
                OnDebuggerChanged(oldValue, debugger);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating allowed actions of editor.
        /// </summary>
        public AllowedActions AllowedActions { get; set; }

        /// <summary>
        /// Allows end user point to current execution position in editor when
        /// debugging process stopped.
        /// </summary>
        /// <param name="executionPos">Information about current execution point.</param>
        public virtual void ExecutionStopped(ExecutionPosition executionPos)
        {
            // Positions from the debugger are 1-based while the editor's line styles are 0-based,
            // so every line below is shifted by one; a negative start line means there is no
            // position to mark.
            if (executionPos == null || executionPos.StartLine < 0)
                return;
            // A position whose start and end sit on the same line with both columns zero carries
            // no column data, so the whole line is styled instead of a character range.
            if (executionPos.StartLine == executionPos.EndLine && executionPos.StartColumn == 0 &&
                executionPos.EndColumn == 0)
            {
                Source.LineStyles.SetLineStyle(executionPos.StartLine - 1, 1, TraceStyle);
            }
            else
            {
                // Start column and both lines are shifted to 0-based; the end column is passed
                // unchanged, so with columns 1 to 5 on line 3 the range spans columns 0 to 5 of
                // row 2.
                Source.LineStyles.SetLineStyle(new Veldevik.Common.Range(executionPos.StartColumn - 1, executionPos.StartLine - 1,
                    executionPos.EndColumn, executionPos.EndLine - 1), 1, TraceStyle);
            }

            // The caret is moved to the execution line and the line is centred; this relies on the
            // MakeVisible override, which also sets Position.
            MakeVisible(new Point(0, executionPos.Line - 1), true);
        }

        /// <inheritdoc/>
        public override void MakeVisible(Point position, bool centerLine)
        {
            // The override makes scrolling to a point also move the caret there, so callers that
            // only want to reveal a line will move the caret as well.
            base.MakeVisible(position, centerLine);
            Position = position;
        }

        /// <summary>
        /// Allows end user point to current execution position in editor when
        /// user switched to another stack frame.
        /// </summary>
        /// <param name="stackFrame">Current selected stack frame.</param>
        /// <param name="executionPos">Information about current execution point.</param>
        public virtual void SwitchStackFrame(StackFrame stackFrame, ExecutionPosition executionPos)
        {
            if (executionPos == null)
                return;
            // A missing frame or a frame without a line becomes -1, so the check below covers
            // null, no line and non-positive lines in one test.
            int line = (stackFrame != null) ? ((stackFrame.Line != null) ? stackFrame.Line.Value : -1) : -1;
            if (line <= 0)
                return;
            // When the frame is on the trace line itself, the trace style already marks it; the
            // stack style is added only for outer frames (index above zero), and the line is not
            // selected.
            if (string.Compare(executionPos.File, stackFrame.File) == 0 && line == executionPos.StartLine)
            {
                if (stackFrame.Index > 0)
                    Source.LineStyles.SetLineStyle(line - 1, 2, StackStyle);
                Position = new Point(0, line - 1);
                MakeVisible(Position);
                return;
            }
            // A frame elsewhere in the file gets the stack style and a selected line, so it stands
            // out from the trace line.
            Source.LineStyles.SetLineStyle(line - 1, 2, StackStyle);
            Position = new Point(0, line - 1);
            Selection.SelectLine();
            MakeVisible(new Point(0, line - 1), true);
        }

        /// <summary>
        /// Removes execution point style associated with current stack frame of debugging process.
        /// </summary>
        /// <param name="stackFrame">Current selected stack frame.</param>
        /// <seealso cref="SwitchStackFrame">SwitchStackFrame method</seealso>
        public virtual void ClearStackFrame(StackFrame stackFrame)
        {
            // Mirrors SwitchStackFrame: a frame without a usable line has nothing to clear.
            int line = (stackFrame != null) ? ((stackFrame.Line != null) ? stackFrame.Line.Value : -1) : -1;
            if (line <= 0)
                return;
            Source.LineStyles.RemoveLineStyle(line - 1, StackStyle);
            // Drops the line selection made by SwitchStackFrame along with the style.
            Selection.Clear();
        }

        /// <summary>
        /// Remove debug styles in editor.
        /// </summary>
        /// <param name="executionPos">Information about current execution point.</param>
        public virtual void ClearDebugStyles(ExecutionPosition executionPos)
        {
            // Without an attached debugger no trace style is expected, so nothing is removed.
            if (debugger == null)
                return;
            if (executionPos == null || executionPos.StartLine < 0)
                return;
            Source.LineStyles.RemoveLineStyle(executionPos.StartLine - 1, TraceStyle);
        }

        /// <summary>
        /// Allows end user update editor styles when breakpoint was enabled or disabled.
        /// </summary>
        /// <param name="breakpoint">Debugger breakpoint object.</param>
        public virtual void BreakpointStateChanged(Breakpoint breakpoint)
        {
            // Both breakpoint styles are removed first so the line ends up with exactly one,
            // matching the breakpoint's current Enabled state.
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointStyle);
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointDisabledStyle);
            Source.LineStyles.SetLineStyle(breakpoint.LineNumber - 1,
                breakpoint.Enabled ? BreakpointStyle : BreakpointDisabledStyle);
        }

        /// <summary>
        /// Allows end user remove editor styles when breakpoint was deleted.
        /// </summary>
        /// <param name="breakpoint">Debugger breakpoint object.</param>
        public virtual void BreakpointDeleted(Breakpoint breakpoint)
        {
            // While the breakpoint list is inside a BeginUpdate/EndUpdate batch (as in
            // BreakpointsChanged and BreakpointsDeleted), per-breakpoint style removal is skipped.
            if (Debugger != null && Debugger.Breakpoints.UpdateCount > 0)
                return;
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointStyle);
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointDisabledStyle);
        }

        /// <summary>
        /// Updates gutter breakpoints according to debugger breakpoints list.
        /// </summary>
        public void UpdateBreakpoints()
        {
            // The list is copied with ToList before removing, because removing line styles while
            // enumerating the live collection would change it mid-loop.
            foreach (var item in Source.LineStyles.Where(x => (x.Index == BreakpointStyle) || 
            (x.Index == BreakpointDisabledStyle)).ToList())
            {
                Source.LineStyles.RemoveLineStyle(item.Line, item.Index);
            }

            if (Debugger == null)
                return;
            // File paths are compared case-sensitively here, while BreakpointsChanged and
            // BreakpointsDeleted compare them ignoring case.
            foreach (Breakpoint breakpoint in Debugger.Breakpoints.Breakpoints.Where(
                x => string.Compare(FileName, x.FilePath) == 0).ToList())
            {
                IRange? activeStatement = null;
                // With a debugger that supports UI changes, the breakpoint is drawn over the
                // statement the parser reports on that line rather than the whole line.
                if (debugger != null && (debugger.Capabilities & DebuggerCapabilities.SupportsUIChanges) != 0)
                    activeStatement = (Lexer as ISyntaxParser)?.GetActiveStatementAt(new(0, breakpoint.LineNumber - 1));
                int by = breakpoint.Enabled ? BreakpointStyle : BreakpointDisabledStyle;
                if (activeStatement != null && !activeStatement.IsEmpty)
                    Source.LineStyles.SetLineStyle(activeStatement, -1, by);
                else
                    Source.LineStyles.SetLineStyle(breakpoint.LineNumber - 1, by);
            }
        }

        /// <summary>
        /// Refresh all strings in context menu according to CurrentLang value.
        /// </summary>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <inheritdoc/>
        public override void JumpToDeclaration()
        {
            if (GotoDefinition != null)
            {
                GotoDefinition(this, EventArgs.Empty);
                return;
            }
            base.JumpToDeclaration();
        }

        /// <inheritdoc/>
        public override void ApplyTheme(IVisualTheme? theme)
        {
            base.ApplyTheme(theme);
            // Without a theme, data tips fall back to the default painter; with one, an open tip
            // is restyled at once and new tips use a themed painter.
            if (theme == null)
            {
                DataTip.DefaultPainter = new Debugger.UI.Wpf.DataTips.Painting.DataTipPainter();
            }
            else
            {
                if (dataTip != null)
                    dataTip.CurrentTheme = theme.GetDataTipTheme();
                DataTip.DefaultPainter = new ThemedDataPainter(theme);
            }
        }

        /// <inheritdoc/>
        protected override void UpdateLexer()
        {
            base.UpdateLexer();
            // Code actions are drawn on the gutter only when the lexer is not a parser that
            // handles them itself; a non-parser lexer keeps them on the gutter.
            CodeActionsOnGutter = !(Lexer as ISyntaxParser)?.SupportsCodeActions() ?? true;
        }

        /// <summary>
        /// Updates breakpoint on gutter.
        /// </summary>
        /// <param name="removeIfExists">Determines changing breakpoint style when breakpoint exists. 
        /// If it has a value <see langword="true"/> method remove breakpoint otherwise do nothing.</param>
        protected virtual void ToggleBreakpoint(bool removeIfExists)
        {
            if (Debugger == null)
                return;

            Breakpoint? breakpoint;

            Point location = Position;
            // Position is 0-based while breakpoints store 1-based line numbers.
            int line = location.Y + 1;
            string file = Source.FileName;
            // A breakpoint already on the caret's line is always removed, whatever removeIfExists
            // says.
            breakpoint = Debugger.Breakpoints.Breakpoints.FirstOrDefault(x => (x.FilePath == file) && (x.LineNumber == line));
            if (breakpoint != null)
            {
                Debugger.Breakpoints.RemoveBreakpoint(breakpoint);
                Source.LineStyles.RemoveLineStyle(line - 1, BreakpointStyle);
                Source.LineStyles.RemoveLineStyle(line - 1, BreakpointDisabledStyle);
                return;
            }
            IRange? activeStatement = null;
            if (debugger != null && (debugger.Capabilities & DebuggerCapabilities.SupportsUIChanges) != 0)
            {
                activeStatement = (Lexer as ISyntaxParser)?.GetActiveStatementAt(Position);
                if (activeStatement != null)
                {
                    // An empty active statement means the line holds nothing a breakpoint can bind
                    // to, so nothing is added.
                    if (activeStatement.IsEmpty)
                        return;
                    Point start = activeStatement.StartPoint;
                    int newLine = start.Y + 1;
                    // If the statement starts on an earlier line, the breakpoint belongs to that
                    // line; one already there is removed only when removeIfExists is set (menu or
                    // F9), while a gutter click leaves it alone.
                    if (line != newLine)
                    {
                        breakpoint = Debugger.Breakpoints.Breakpoints.FirstOrDefault(
                            x => (x.FilePath == file) && (x.LineNumber == newLine));
                        if (breakpoint != null)
                        {
                            if (removeIfExists)
                            {
                                Debugger.Breakpoints.RemoveBreakpoint(breakpoint);
                                Source.LineStyles.RemoveLineStyle(newLine - 1, BreakpointStyle);
                                Source.LineStyles.RemoveLineStyle(newLine - 1, BreakpointDisabledStyle);
                            }
                            return;
                        }
                        else
                        {
                            // No breakpoint exists on the statement's start line, so the new one
                            // is added there rather than on the caret's line.
                            line = newLine;
                        }
                    }
                }
            }

            Debugger.Breakpoints.AddBreakpoint(file, line);
            // If the parser gave a statement range, the style covers it; otherwise the whole line
            // is marked.
            if (activeStatement != null)
                Source.LineStyles.SetLineStyle(activeStatement, -1, BreakpointStyle);
            else
                Source.LineStyles.SetLineStyle(line - 1, BreakpointStyle);
        }

        /// <inheritdoc/>
        protected override void InitDefaultMenu()
        {
            base.InitDefaultMenu();
            miToggleBreakpoint = new()
            {
                Header = StringConsts.ToggleBreakpoint,
                Command = new RelayCommand(ToggleCommandClick),
                Name = "cmiToggleBreakpoint",
                InputGestureText = "F9",
            };
            // The F9 key binding shares the menu item's command, so the shortcut works even while
            // the menu is closed.
            InputBindings.Add(new KeyBinding(miToggleBreakpoint.Command, new KeyGesture(Key.F9)));
            miSetNextStatement = new()
            {
                Header = StringConsts.SetNextStatement,
                Command = new RelayCommand(DoSetNextStatement),
                Name = "cmiSetNextStatement"
            };
            miGotoDefinition = new()
            {
                Header = StringConsts.GotoDefinition,
                Command = new RelayCommand(DoGotoDefinition),
                Name = "cmiGotoDefinition",
                InputGestureText = "F12",
            };
            InputBindings.Add(new KeyBinding(miGotoDefinition.Command, new KeyGesture(Key.F12)));
            miFindReferences = new()
            {
                Header = StringConsts.FindReferences,
                Command = new RelayCommand(DoFindReferences),
                Name = "cmiFindReferences",
                InputGestureText = "Shift + F12",
            };
            InputBindings.Add(new KeyBinding(miFindReferences.Command, new KeyGesture(Key.F12, ModifierKeys.Shift, "Shift + F12")));
            miFindImplementations = new()
            {
                Header = StringConsts.FindImplementations,
                Command = new RelayCommand(DoFindImplementations),
                Name = "cmiFindImplementations",
                InputGestureText = "Ctrl + Shift + F12"
            };
            InputBindings.Add(new KeyBinding(miFindImplementations.Command, new KeyGesture(Key.F12, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl + Shift + F12")));
            DefaultMenu.Items.Add(new Separator());
            DefaultMenu.Items.Add(miToggleBreakpoint);
            DefaultMenu.Items.Add(miSetNextStatement);
            DefaultMenu.Items.Add(miGotoDefinition);
            DefaultMenu.Items.Add(miFindReferences);
            DefaultMenu.Items.Add(miFindImplementations);
            DefaultMenu.Opened += DefaultMenu_Opened;
            // Headers were already set from StringConsts above; this routine is also used by
            // Localize to refresh them after a language change.
            LoadFromResource();
        }

        /// <summary>
        /// Handles SetNextStatement menu clicked.
        /// </summary>
        protected void DoSetNextStatement()
        {
            if (SetNextStatement != null)
            {
                SetNextStatement(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles GotoDefinition menu clicked.
        /// </summary>
        protected void DoGotoDefinition()
        {
            if (GotoDefinition != null)
            {
                GotoDefinition(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles FindReferences menu clicked.
        /// </summary>
        protected void DoFindReferences()
        {
            if (FindAllReferences != null)
            {
                FindAllReferences(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles FindImplementation menu clicked.
        /// </summary>
        protected void DoFindImplementations()
        {
            if (FindAllImplementations != null)
            {
                FindAllImplementations(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Updates active breakpoint positions of debugger according to position of editor's cursor.
        /// </summary>
        /// <param name="deltaY">New cursor position diff value by Y-axis.</param>
        protected virtual void BreakpointsChanged(int deltaY)
        {
            if (Debugger == null)
                return;
            // Only breakpoints in this editor's file, matched without regard to case, can be
            // shifted by the edit.
            Breakpoint[] sourceBreakpoints = Debugger.Breakpoints.Breakpoints.Where(
                breakpoint => string.Compare(breakpoint.FilePath, FileName, true) == 0).ToArray();
            if (!sourceBreakpoints.Any())
                return;
            // A first pass checks whether any breakpoint moves, so the update batch is opened only
            // when something really changes.
            bool needChanged = false;
            foreach (Breakpoint breakpoint in sourceBreakpoints)
            {
                var pos = GetBreakpointPosition(breakpoint);
                // UpdatePos shifts pos by deltaY when the edit at the caret lies before it and
                // reports whether it moved; for example a breakpoint on row 10 with deltaY 2 moves
                // to row 12 and is stored as line 13.
                if (Veldevik.Common.Range.UpdatePos(Position.X, Position.Y, 0, deltaY, ref pos))
                {
                    needChanged = true;
                    break;
                }
            }

            if (!needChanged)
                return;
            // Moving a breakpoint is a remove and add inside one batch; while the batch is open,
            // BreakpointDeleted skips clearing styles.
            Debugger.Breakpoints.BeginUpdate();
            try
            {
                foreach (Breakpoint breakpoint in sourceBreakpoints)
                {
                    var pos = GetBreakpointPosition(breakpoint);
                    if (Veldevik.Common.Range.UpdatePos(Position.X, Position.Y, 0, deltaY, ref pos))
                    {
                        Debugger.Breakpoints.RemoveBreakpoint(breakpoint);
                        // The breakpoint is re-added at the shifted 1-based line; any other
                        // settings it carried are not passed on.
                        Debugger.Breakpoints.AddBreakpoint(breakpoint.FilePath, pos.Y + 1);
                    }
                }
            }
            finally
            {
                // EndUpdate runs in finally so that an exception cannot leave the list stuck in
                // update mode.
                Debugger.Breakpoints.EndUpdate();
            }
        }

        /// <summary>
        /// Deletes active breakpoints from the indicated region.
        /// </summary>
        /// <param name="rect">Active region.</param>
        protected virtual void BreakpointsDeleted(Rectangle rect)
        {
            if (Debugger == null)
                return;
            // rect is in 0-based rows with an exclusive Bottom, so a breakpoint on line 5 is
            // removed by a block covering rows 4 up to Bottom.
            Breakpoint[] sourceBreakpoints = Debugger.Breakpoints.Breakpoints.Where(
                breakpoint => ((breakpoint.LineNumber - 1 >= rect.Top) && (breakpoint.LineNumber - 1 < rect.Bottom) && (string.Compare(breakpoint.FilePath, FileName, true) == 0))).ToArray();

            if (!sourceBreakpoints.Any())
                return;
            Debugger.Breakpoints.BeginUpdate();
            try
            {
                foreach (Breakpoint breakpoint in sourceBreakpoints)
                {
                    Debugger.Breakpoints.RemoveBreakpoint(breakpoint);
                }
            }
            finally
            {
                Debugger.Breakpoints.EndUpdate();
            }
        }

        /// <inheritdoc/>
        protected override void PositionChanged(UpdateReason reason, int deltaX, int deltaY)
        {
            // Breakpoints are shifted before the base class handles the change, only when lines
            // were added or removed.
            if (deltaY != 0)
                BreakpointsChanged(deltaY);
            base.PositionChanged(reason, deltaX, deltaY);
        }

        /// <inheritdoc/>
        protected override void BlockDeleting(Rectangle rect)
        {
            // Breakpoints in the block are removed before the base class deletes the text, while
            // the rows still match.
            BreakpointsDeleted(rect);
            base.BlockDeleting(rect);
        }

        /// <summary>
        /// This method is called whenever <see cref="Debugger.IScriptDebuggerBase"/> is changed.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        protected virtual void OnDebuggerChanged(
            IScriptDebuggerBase? oldValue,
            IScriptDebuggerBase? newValue)
        {
            UpdateSingleEditorDebuggingUI(newValue);
        }

        /// <inheritdoc/>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // With no selection, the caret moves to the right-click point so menu commands act on
            // the clicked line; an existing selection is kept.
            if (Selection.SelectionLength == 0)
                Position = ScreenToText(Mouse.GetPosition(this));
            base.OnContextMenuOpening(e);
        }

        /// <summary>
        /// Handles ToggleBreakpoint menu clicked.
        /// </summary>
        protected void ToggleCommandClick()
        {
            ToggleBreakpoint(true);
            if (BreakpointToggle != null)
            {
                BreakpointToggle(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc/>
        protected override bool OnNeedCompletion(CodeCompletionArgs e)
        {
            // While paused, quick info is taken over for value display, and true is returned so
            // the base completion is not shown.
            if (e.CompletionType == CodeCompletionType.QuickInfo &&
                debugger != null && debugger.State == DebuggerState.Paused)
            {
                string newQuickInfoExpression = e.Provider is IQuickInfo quickInfo &&
                    quickInfo.CanEvaluateSymbol ? quickInfo.Symbol : string.Empty;

                // The same expression is not evaluated twice in a row, and nothing is evaluated
                // unless the debugger has started.
                if (!string.IsNullOrEmpty(newQuickInfoExpression) &&
                    quickInfoExpression != newQuickInfoExpression && debugger.IsStarted)
                {
                    if (DataTipsEnabled)
                    {
                        ShowDataTip(e, newQuickInfoExpression);
                    }
                    else
                    {
                        // Without data tips, the value is evaluated asynchronously and later shown
                        // as quick info; isQuickInfo records whether the request came from a
                        // notification.
                        isQuickInfo = e.Notify;
                        quickInfoExpression = newQuickInfoExpression;
                        Evaluate(newQuickInfoExpression);
                        e.Handled = true;
                    }
                }
                else
                {
                    // Nothing new to show, so the pending completion timer is stopped instead of
                    // firing again.
                    DisableCodeCompletionTimer();
                }

                return true;
            }

            return base.OnNeedCompletion(e);
        }

        /// <summary>
        /// Shows debugging data tip.
        /// </summary>
        /// <param name="e">Event argumets for Code completion.</param>
        /// <param name="text">Expression for showning value info.</param>
        protected virtual void ShowDataTip(CodeCompletionArgs e, string text)
        {
            // A new tip is made only when none is live or it shows another expression.
            if (dataTip == null || dataTip.State == DataTipState.Hidden ||
                dataTip.Parameters.Expression != text)
            {
                System.Windows.Point point = PointToScreen(Mouse.GetPosition(this));
                // While the mouse is within 5 units of the open tip, it is kept so the user can
                // move into it without it being replaced.
                if (dataTip != null && dataTip.State != DataTipState.Hidden &&
                    dataTip.ScreenBounds.Inflated(5).Contains(point))
                {
                    return;
                }

                if (dataTip != null)
                    dataTip.Close();
                dataTip = DataTip.Show(GetDataTipParameters(text));
                IVisualTheme? theme = EffectiveVisualTheme;
                if (theme != null)
                    dataTip.CurrentTheme = theme.GetDataTipTheme();
                // Watch requests from the tip are raised again as this editor's AddToWatchClick
                // event.
                dataTip.AddWatchRequested += DataTip_AddWatchRequested;
            }
        }

        /// <summary>
        /// Creates parameters for showing data tip for the expression.
        /// </summary>
        /// <param name="text">The expression to show.</param>
        /// <returns>Parameters for showing the data tip.</returns>
        protected virtual DataTipShowParameters GetDataTipParameters(string text) =>
            new(
                    this,
                    Debugger,
                    text,
                    TextToScreen(ScreenToText(Mouse.GetPosition(this))) + new Vector(WideSpaceWidth, LineHeight));

        /// <inheritdoc/>
        protected override void UpdateMenu()
        {
            base.UpdateMenu();
            // The menu items are created in InitDefaultMenu, which must run before UpdateMenu.
            miToggleBreakpoint!.IsEnabled = Debugger != null;
            miSetNextStatement!.IsEnabled = Debugger != null && Debugger.State == DebuggerState.Paused;
        }

        /// <summary>
        /// Creates the debugging data UI container to handle single editor debugging.
        /// </summary>
        /// <returns>The debugging data UI container.</returns>
        protected virtual IDebugEditContainer CreateSingleEditorDebugEditContainer() =>
            new SingleEditorDebugEditContainer(this, debugger);

        /// <summary>
        /// Creates the controller for debugging data UI.
        /// </summary>
        /// <param name="dispatcher">The dispatcher used by the controller.</param>
        /// <param name="container">The debugging data UI container.</param>
        /// <returns>The controller for debugging data UI.</returns>
        protected virtual DebuggerUIController CreateDebuggerUIController(
            Dispatcher dispatcher,
            IDebugEditContainer container) =>
            new DebuggerUIController(dispatcher, container);

        private void UpdateSingleEditorDebuggingUI(IScriptDebuggerBase? debugger)
        {
            // The old controller is detached from its debugger before being dropped, so it stops
            // reacting to debugger events.
            if (singleEditorDebuggerUIController != null)
            {
                singleEditorDebuggerUIController.Debugger = null;
                singleEditorDebuggerUIController = null;
            }

            // In single-editor mode the controller handles the debugging UI; otherwise gutter
            // breakpoints are rebuilt from the debugger's list here.
            if (SingleEditorDebuggingUI && debugger != null)
            {
                IDebugEditContainer container = CreateSingleEditorDebugEditContainer();
                singleEditorDebuggerUIController =
                    CreateDebuggerUIController(Dispatcher, container);
                singleEditorDebuggerUIController.Debugger = debugger;
                return;
            }

            UpdateBreakpoints();
        }

        /// <summary>
        /// async void: failures of the evaluation are swallowed, so a failed evaluation shows
        /// nothing.
        /// </summary>
        private async void Evaluate(string text)
        {
            ExpressionEvaluationResult result;

            try
            {
                result = await debugger!.EvaluateExpressionAsync(
                    new ExpressionEvaluationRequest(text)); ;
            }
            catch (Exception)
            {
                return;
            }

            if (isQuickInfo)
            {
                // The result is applied on the UI thread, since the evaluation may complete
                // elsewhere.
                Dispatcher.Invoke(() =>
                {
                    // A result is shown only if it still matches the last requested expression; a
                    // stale result for an earlier hover is dropped.
                    if (result.Result != null && result.Expression == quickInfoExpression)
                    {
                        string value = result.Result.Value ?? string.Empty;

                        isQuickInfo = false;
                        IListMembers members = new ListMembers();
                        members.AddListMember().Name = $"{result.Expression} = {value}";
                        quickInfoExpression = string.Empty;

                        var e = new CodeCompletionArgs()
                        {
                            Provider = members,
                            NeedShow = true,
                        };

                        // The base method is called directly so the paused-state override does not
                        // capture this request again.
                        base.OnNeedCompletion(e);
                    }
                });
            }
        }

        private Point GetBreakpointPosition(Breakpoint breakpoint)
        {
            Point result = new(0, breakpoint.LineNumber - 1);
            if (debugger != null && (debugger.Capabilities & DebuggerCapabilities.SupportsUIChanges) != 0)
            {
                // With a debugger that supports UI changes, the breakpoint's column comes from its
                // styled statement range when that range starts on the same row, so edits before
                // the statement on that row shift it too.
                IRange? st = Source.LineStyles.GetLineStyle(result.Y, BreakpointStyle)?.Range;
                if (st != null)
                {
                    if (st.StartPoint.Y == result.Y)
                        result.X = st.StartPoint.X;
                }
            }

            return result;
        }

        private void Gutter_Click(object? sender, EventArgs e)
        {
            // A gutter click passes false, so a breakpoint on a statement's earlier start line is
            // left in place instead of being removed.
            ToggleBreakpoint(false);
            if (BreakpointToggle != null)
                BreakpointToggle(this, EventArgs.Empty);
        }

        private void DefaultMenu_Opened(object? sender, EventArgs e)
        {
            // Visibility follows AllowedActions each time the menu opens, so changes to the flags
            // apply on the next opening.
            miSetNextStatement!.Visibility = (AllowedActions & AllowedActions.SetNextStatement) != 0 ? Visibility.Visible : Visibility.Collapsed;
            miFindImplementations!.Visibility = (AllowedActions & AllowedActions.FindAllImplementations) != 0 ? Visibility.Visible : Visibility.Collapsed;
            miFindReferences!.Visibility = (AllowedActions & AllowedActions.FindAllReferences) != 0 ? Visibility.Visible : Visibility.Collapsed;
            miGotoDefinition!.Visibility = (AllowedActions & AllowedActions.GotoDefinition) != 0 ? Visibility.Visible : Visibility.Collapsed;
            miToggleBreakpoint!.Visibility = (AllowedActions & AllowedActions.BreakpointToggle) != 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void DataTip_AddWatchRequested(object? sender, Debugger.UI.Wpf.AddToWatchClickEventArgs e)
        {
            if (AddToWatchClick != null)
                AddToWatchClick(this, e);
        }

        private void LoadFromResource()
        {
            // Before InitDefaultMenu runs there are no menu items, so localizing does nothing.
            if (DefaultMenu == null)
                return;
            miToggleBreakpoint!.Header = StringConsts.ToggleBreakpoint;
            miSetNextStatement!.Header = StringConsts.SetNextStatement;
            miGotoDefinition!.Header = StringConsts.GotoDefinition;
            miFindReferences!.Header = StringConsts.FindReferences;
            miFindImplementations!.Header = StringConsts.FindImplementations;
        }
    }
}
