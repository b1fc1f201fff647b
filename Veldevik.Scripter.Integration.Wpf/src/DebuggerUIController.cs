/*
 * Connects a script debugger, a set of debugger panels and the code editors of an edit container
 * so that each reflects the others. Setting Debugger or DebuggerPanels removes the event handlers
 * from the previous object and attaches them to the new one, and rebuilds the default command set.
 * Most debugger events are passed through the WPF dispatcher and then update the editors
 * (breakpoint markers, read-only state, execution position, highlighted stack frame) and the
 * panels (call stack, locals, watches, threads, output, errors). The executionPosition and
 * stackFrame fields remember what is currently highlighted, so it can be cleared when execution
 * resumes, the frame changes or debugging stops. Editor commands for going to a definition or
 * finding references or implementations either jump straight to the one result or list several
 * results in the Find Results panel.
 */
#nullable enable

using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Editor.Common.Wpf;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI.Wpf;


using Window = System.Windows.Window;

namespace Veldevik.Scripter.Integration.Wpf;

/// <summary>
/// Subclasses can override the protected On... hooks. All of them except OnDebuggerChanged run
/// inside a dispatcher call, after the controller has already updated the editors.
/// </summary>
public class DebuggerUIController
{
    /// <summary>
    /// Most debugger event handlers send their editor and panel work through this dispatcher, using
    /// Invoke or BeginInvoke.
    /// </summary>
    private readonly Dispatcher dispatcher;

    private readonly IDebugEditContainer editorContainer;

    /// <summary>
    /// Position reported by the last ExecutionStopped. ClearExecutionPosition uses it to remove the
    /// editor highlight, and StackFrameSwitched passes it to the editor. It is reset when debugging
    /// starts, resumes or stops.
    /// </summary>
    private ExecutionPosition? executionPosition;
    private IScriptDebuggerBase? debugger;
    /// <summary>
    /// Rebuilt when the debugger changes or a non-null panel set is assigned. Used when
    /// CommandsListener is absent or does not handle an action.
    /// </summary>
    private IDebuggerUICommands? defaultCommands;

    private IDebuggerPanels? debuggerPanels;

    /// <summary>
    /// Frame currently highlighted after a StackFrameSwitched event. It is cleared before another
    /// frame is shown and when debugging stops.
    /// </summary>
    private StackFrame? stackFrame;

    /// <summary>
    /// Initializes a debugger UI object.
    /// </summary>
    /// <param name="dispatcher">Dispatcher for updating debugger UI.</param>
    /// <param name="editorContainer">Container for code editors.</param>
    public DebuggerUIController(
        Dispatcher dispatcher,
        IDebugEditContainer editorContainer)
    {
        this.dispatcher = dispatcher ??
            throw new ArgumentNullException(nameof(dispatcher));

        this.editorContainer = editorContainer ??
            throw new ArgumentNullException(nameof(editorContainer));

        // From construction on, editor commands are routed to EditorContainer_CommandExecuted.
        this.editorContainer.CommandExecuted += EditorContainer_CommandExecuted;

        // Both debuggerPanels and debugger are still null here, so this first command set has
        // neither. Assigning either property rebuilds it.
        defaultCommands = new DefaultDebuggerUIControllerCommands(debuggerPanels, null);
    }

    /// <summary>
    /// Gets the script debugger associated with the controller.
    /// </summary>
    public IScriptDebuggerBase? Debugger
    {
        get
        {
            return debugger;
        }

        set
        {
            // Interfaces compare by reference, so assigning the same debugger again does nothing
            // and its events are not subscribed twice.
            if (debugger == value)
                return;

            var prev = debugger;

            debugger = value;

            // The commands are rebuilt before OnDebuggerChanged runs, so the hook already sees
            // commands bound to the new debugger.
            defaultCommands = new DefaultDebuggerUIControllerCommands(debuggerPanels, debugger);

            OnDebuggerChanged(prev);
        }
    }

    /// <summary>Gets commands associated with the debugger.</summary>
    public IDebuggerUICommands? DefaultCommands
    {
        get
        {
            return defaultCommands;
        }
    }

    /// <summary>
    /// Gets or sets debugger panels associated with the controller.
    /// </summary>
    public IDebuggerPanels? DebuggerPanels
    {
        get
        {
            return debuggerPanels;
        }

        set
        {
            // Assigning the same panel set again is a no-op, which keeps the click handlers from
            // being attached twice.
            if (debuggerPanels == value)
                return;

            var prev = debuggerPanels;

            debuggerPanels = value;

            // Detaching from the old panels stops their clicks from driving navigation in the
            // editors.
            if (prev != null)
            {
                prev.CallStack.CallStackClick -= CallStack_CallStackClick;
                prev.ActivePanelsChanged -= DebuggerPanels_ActivePanelsChanged;
                prev.Locals.AddToWatchClick -= Locals_AddToWatchClick;
                prev.Errors.ErrorClick -= Errors_ErrorClick;
                prev.FindResults.FindResultClick -=
                    FindResults_FindResultClick;
            }

            if (debuggerPanels != null)
            {
                debuggerPanels.CallStack.CallStackClick += CallStack_CallStackClick;
                debuggerPanels.ActivePanelsChanged += DebuggerPanels_ActivePanelsChanged;
                debuggerPanels.Locals.AddToWatchClick += Locals_AddToWatchClick;
                debuggerPanels.Errors.ErrorClick += Errors_ErrorClick;
                debuggerPanels.FindResults.FindResultClick +=
                    FindResults_FindResultClick;

                // Commands are rebuilt only when the new panel set is non-null. Assigning null
                // keeps the previous command object.
                defaultCommands = new DefaultDebuggerUIControllerCommands(
                    debuggerPanels,
                    debugger);
            }
        }
    }

    /// <summary>
    /// Gets or sets commands listener.<br/>
    /// The object from this property will be called for every action inside
    /// methods of this class.
    /// If the method return <c>true</c> then
    /// the corresponding action will not be performed.
    /// </summary>
    public IDebuggerUICommands? CommandsListener { get; set; }

    /// <summary>Updated code editor breakpoints.</summary>
    public void UpdateBreakpoints()
    {
        // Each editor redraws its own breakpoint markers. OnDebuggerChanged calls this after
        // moving the subscriptions to the new debugger.
        foreach (var e in editorContainer.Editors)
        {
            e.UpdateBreakpoints();
        }
    }

    /// <summary>Called when debugger is changed.</summary>
    /// <param name="oldValue">Old value.</param>
    protected virtual void OnDebuggerChanged(
        IScriptDebuggerBase? oldValue)
    {
        // Unsubscribes every handler that was added to the old debugger. ScriptRun is checked for
        // null because the debugger may not have one.
        if (oldValue != null)
        {
            oldValue.Breakpoints.BreakpointStateChanged -=
                Breakpoints_BreakpointStateChanged;
            oldValue.Breakpoints.BreakpointRemoved -=
                Breakpoints_BreakpointRemoved;
            oldValue.StackFrameSwitched -= Debugger_StackFrameSwitched;
            oldValue.DebuggingStarted -= Debugger_DebuggingStarted;
            oldValue.DebuggingStopped -= Debugger_DebuggingStopped;
            oldValue.StateChanged -= Debugger_StateChanged;
            oldValue.ExecutionStopped -= Debugger_ExecutionStopped;
            oldValue.ExecutionResumed -= Debugger_ExecutionResumed;
            oldValue.DebuggerErrorOccurred -= Debugger_DebuggerErrorOccurred;
            oldValue.BeforeContinue -= Debugger_BeforeContinue;
            oldValue.BeforeStep -= Debugger_BeforeStep;
            oldValue.BeforeStop -= Debugger_BeforeStop;
            if (oldValue.ScriptRun is not null)
                oldValue.ScriptRun.ScriptError -= ScriptRun_ScriptError;
        }

        // Reads through the property, which the setter has already changed to the new value.
        var v = Debugger;
        if (v != null)
        {
            v.Breakpoints.BreakpointStateChanged +=
                Breakpoints_BreakpointStateChanged;
            v.Breakpoints.BreakpointRemoved += Breakpoints_BreakpointRemoved;
            v.StackFrameSwitched += Debugger_StackFrameSwitched;
            v.DebuggingStarted += Debugger_DebuggingStarted;
            v.DebuggingStopped += Debugger_DebuggingStopped;
            v.StateChanged += Debugger_StateChanged;
            v.ExecutionStopped += Debugger_ExecutionStopped;
            v.ExecutionResumed += Debugger_ExecutionResumed;
            v.DebuggerErrorOccurred += Debugger_DebuggerErrorOccurred;
            v.BeforeContinue += Debugger_BeforeContinue;
            v.BeforeStep += Debugger_BeforeStep;
            v.BeforeStop += Debugger_BeforeStop;
            if (v.ScriptRun is not null)
                v.ScriptRun.ScriptError += ScriptRun_ScriptError;
        }

        UpdateBreakpoints();
    }

    /// <summary>Called when debugger execution is resumed.</summary>
    /// <param name="e">Event parameters.</param>
    protected virtual void OnDebuggerExecutionResumed(
        ExecutionResumedEventArgs e)
    {
    }

    /// <summary>Called when debugger execution is stopped.</summary>
    /// <param name="e">Event parameters.</param>
    protected virtual void OnDebuggerExecutionStopped(
        ExecutionStoppedEventArgs e)
    {
    }

    /// <summary>Called when debugger state is changed.</summary>
    /// <param name="e">Event parameters</param>
    protected virtual void OnDebuggerStateChanged(
        DebuggerStateChangedEventArgs e)
    {
    }

    /// <summary>Called when debugger is stopped.</summary>
    /// <param name="e">Event parameters.</param>
    protected virtual void OnDebuggingStopped(
        DebuggingStoppedEventArgs e)
    {
    }

    /// <summary>
    /// Called when debugger occurs unhandled exception.
    /// </summary>
    /// <param name="e">Event parameters.</param>
    protected virtual void OnException(
        ExecutionStoppedEventArgs e)
    {
        // Dialog text is the exception type and its message on separate lines.
        var s = e.Exception.ExceptionType + "\n" + e.Exception.Message;
        // The using declaration disposes the dialog when this method exits.
        using var dlg = new DebuggerException(this.Debugger, s);
        // An uncaught exception gets the unhandled-exception title. A user exception, the only
        // other stop reason that leads here, gets the general debugger-exception title.
        dlg.Title = e.StopReason == ExecutionStopReason.UncaughtException
            ? StringConsts.UnhandledException
            : StringConsts.DebuggerException;
        dlg.ExceptionEvaluationExpression =
            e.Exception.ExceptionEvaluationExpression;
        // The dialog's Evaluate action goes to Dlg_OnEvaluate, which first offers it to
        // CommandsListener.
        dlg.OnEvaluate += Dlg_OnEvaluate;
        dlg.ShowDialog();
    }

    private void Dlg_OnEvaluate(
        object? sender,
        EventArgs e)
    {
        if (CommandsListener is not null)
        {
            // A listener returning true means it handled the evaluation, so the default command is
            // skipped.
            if (CommandsListener.EvaluateCurrentException())
                return;
        }

        defaultCommands!.EvaluateCurrentException();
    }

    /// <summary>
    /// Handles editor commands asynchronously. Commands other than the three listed are ignored.
    /// </summary>
    private async void EditorContainer_CommandExecuted(
        object? sender,
        DebugEditCommandExecutedEventArgs e)
    {
        switch (e.Command)
        {
            case DebugEditCommand.GotoDefinition:
                GoToDefinition(e.DebugEdit);
                break;
            case DebugEditCommand.FindReferences:
                {
                    // Collects references at the caret. With panels present, the results are added
                    // to Find Results: several results focus that panel, while exactly one jumps
                    // straight to it. For example, 3 hits show the panel and 1 hit opens its
                    // location. Without panels the first result is opened. Zero results do
                    // nothing.
                    IRangeList references = new RangeList();
                    await FindReferencesAsync(e.DebugEdit, references);
                    if (references.Count > 0)
                    {
                        if (this.DebuggerPanels is not null)
                        {
                            this.DebuggerPanels.FindResults.AddFindResults(references, false);
                            if (references.Count > 1)
                            {
                                this.DebuggerPanels.FocusPanel(
                                    DebuggerPanelKinds.FindResults);
                                break;
                            }

                            // The as cast gives null for an entry that is not an IFileRange, and
                            // NavigateToRange then does nothing.
                            NavigateToRange(references[0] as IFileRange);
                            break;
                        }

                        NavigateToRange(references[0] as IFileRange);
                    }
                }

                break;
            case DebugEditCommand.FindImplementations:
                {
                    // Same flow as FindReferences, with two differences. When nothing is found it
                    // falls back to GoToDefinition. When results exist but there are no panels,
                    // nothing happens.
                    IRangeList references = new RangeList();
                    await FindImplementationsAsync(e.DebugEdit, references);
                    if (references.Count > 0)
                    {
                        if (this.DebuggerPanels is not null)
                        {
                            this.DebuggerPanels.FindResults.AddFindResults(references, false);
                            if (references.Count > 1)
                            {
                                this.DebuggerPanels.FocusPanel(
                                    DebuggerPanelKinds.FindResults);
                                break;
                            }

                            NavigateToRange(references[0] as IFileRange);
                            break;
                        }
                    }
                    else
                    {
                        GoToDefinition(e.DebugEdit);
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Only diagnostics of kind Error focus the Errors panel. Warnings and other kinds alone do
    /// not. Panels that are missing or a null Errors list also end the handler early.
    /// </summary>
    private void ScriptRun_ScriptError(
        object sender,
        ScriptErrorEventArgs e)
    {
        if (this.debuggerPanels is null)
            return;

        if (e.Errors is not null)
        {
            if (e.Errors.Any(x => x.Kind == ScriptCompilationDiagnosticKind.Error))
            {
                this.Invoke(() =>
                {
                    this.debuggerPanels!.FocusPanel(DebuggerPanelKinds.Errors);
                });
            }
        }
    }

    private void Errors_ErrorClick(
        object? sender,
        ErrorClickEventArgs e)
    {
        NavigateToCompilationError(e.Error);
    }

    private void NavigateToCompilationError(
        ScriptCompilationDiagnostic error)
    {
        // Diagnostics without a file name cannot be located, so they are ignored. The point is
        // built as X = column, Y = line.
        if (!string.IsNullOrEmpty(error.FileName))
        {
            var editor = editorContainer.TryActivateEditor(error.FileName);
            if (editor is null)
                return;
            editor.MakeVisible(new Point(error.Column, error.Line), true);
            editor.Focus();
        }
    }

    private void FindResults_FindResultClick(object? sender, FindResultClickEventArgs e)
    {
        NavigateToRange(e.FileRange);
    }

    /// <summary>
    /// Null ranges and ranges without a file name are ignored. Otherwise the file's editor is
    /// activated, the range start is scrolled into view, and the editor gets focus.
    /// </summary>
    private void NavigateToRange(IFileRange? range)
    {
        if (range is not null && !string.IsNullOrEmpty(range.FileName))
        {
            var editor = editorContainer.TryActivateEditor(range.FileName);
            if (editor is null)
                return;
            editor.MakeVisible(new Point(range.StartPoint.X, range.StartPoint.Y), true);
            editor.Focus();
        }
    }

    private void Locals_AddToWatchClick(
        object? sender,
        AddToWatchClickEventArgs e)
    {
        if (DebuggerPanels is null)
            return;

        // Empty expressions are ignored. Otherwise the watch is added and the Watches panel is
        // brought forward.
        if (!string.IsNullOrEmpty(e.Expression))
        {
            DebuggerPanels.Watches.AddWatch(e.Expression, true, true);
            DebuggerPanels.FocusPanel(DebuggerPanelKinds.Watches);
        }
    }

    private void DebuggerPanels_ActivePanelsChanged(
        object? sender,
        EventArgs e)
    {
        // Refreshes the panels so that ones that just became active are filled with current data.
        this.UpdateDebugPanels();
    }

    private void Debugger_DebuggerErrorOccurred(
        object? sender,
        DebuggerErrorOccurredEventArgs e)
    {
        if (debuggerPanels is null)
            return;

        // Queued without waiting. The error message is appended to the Output panel with CRLF, and
        // that panel is focused.
        this.BeginInvoke(() =>
        {
            this.debuggerPanels.Output.CustomLog(e.Exception.Message + "\r\n");
            this.debuggerPanels.FocusPanel(DebuggerPanelKinds.Output);
        });
    }

    private void Debugger_BeforeStop(
        object? sender,
        EventArgs e)
    {
        // Stop, step and continue all cancel pending locals and watch evaluations, so results
        // computed for the current break stop running.
        CancelLocalsAndWatchesEvaluation();
    }

    private void Debugger_BeforeStep(
        object? sender,
        EventArgs e)
    {
        CancelLocalsAndWatchesEvaluation();
    }

    private void Debugger_BeforeContinue(
        object? sender,
        EventArgs e)
    {
        CancelLocalsAndWatchesEvaluation();
    }

    /// <summary>
    /// Fire-and-forget. Locals are cancelled only while the debugger is started, and watches are
    /// cancelled in every case.
    /// </summary>
    private async void CancelLocalsAndWatchesEvaluation()
    {
        if (DebuggerPanels is null)
            return;

        if (Debugger!.IsStarted)
        {
            await this.DebuggerPanels.Locals.CancelEvaluationAsync();
        }

        await this.DebuggerPanels.Watches.CancelEvaluationAsync();
    }

    /// <summary>
    /// Searches from the editor's current caret position and fills references. It returns the count
    /// the editor reports.
    /// </summary>
    private async Task<int> FindReferencesAsync(
        IDebugEdit editor,
        IRangeList references)
    {
        return await editor.FindReferencesAsync(
            editor.Position,
            references);
    }

    private async Task<int> FindImplementationsAsync(
        IDebugEdit editor,
        IRangeList references)
    {
        return await editor.FindImplementationsAsync(
            editor.Position,
            references);
    }

    /// <summary>
    /// Looks up the declaration of the symbol under the caret. It stops if nothing is found, if
    /// there is no file name, or if InSource is false. Otherwise it activates that file's editor,
    /// scrolls to the column and line, and selects the word there.
    /// </summary>
    private async void GoToDefinition(
        IDebugEdit editor)
    {
        var location = await editor.FindDeclarationAsync();
        if (location is null || string.IsNullOrEmpty(location.FileName) || !location.InSource)
            return;

        var editor2 = editorContainer.TryActivateEditor(location.FileName);

        if (editor2 is not null)
        {
            editor2.MakeVisible(new Point(location.Column, location.Line), true);
            editor2.SelectWord();
        }
    }

    /// <summary>
    /// Refreshes only the active panels. Call stack and locals need a started debugger. Watches are
    /// always evaluated. Threads also need the Threads capability flag. Any exception during the
    /// refresh, including one from an awaited call, is shown in a message box instead of escaping
    /// this async void method.
    /// </summary>
    private async void UpdateDebugPanels()
    {
        var panels = DebuggerPanels;
        if (panels is null)
            return;

        try
        {
            if (panels.IsPanelActive(DebuggerPanelKinds.CallStack))
            {
                if (Debugger!.IsStarted)
                {
                    var frames = panels.CallStack;
                    // Passes default as the only argument, as do the variable and thread queries
                    // below.
                    var result = await Debugger!.GetStackFramesAsync(default);
                    frames.SetFrames(result.Frames);
                }
            }

            if (panels.IsPanelActive(DebuggerPanelKinds.Locals))
            {
                if (Debugger!.IsStarted)
                {
                    var locals = panels.Locals;
                    var variablesResult = await Debugger!.GetVariablesInScopeAsync(
                        default);
                    locals.EvaluateVariables(variablesResult.VariableNames);
                }
            }

            if (panels.IsPanelActive(DebuggerPanelKinds.Watches))
            {
                panels.Watches.EvaluateWatchExpressions();
            }

            if (panels.IsPanelActive(DebuggerPanelKinds.Threads))
            if (Debugger!.IsStarted
                && Debugger.Capabilities.HasFlag(DebuggerCapabilities.Threads))
            {
                var threads = DebuggerPanels.Threads;
                var result = await Debugger!.GetThreadsAsync(default);
                threads.SetThreads(result.Threads);
            }
        }
        catch (Exception e)
        {
            MessageBoxWpfHandler.Show("Error while updating debugger panels: " + e);
        }
    }

    private void CallStack_CallStackClick(
        object? sender,
        CallStackClickEventArgs e)
    {
        if (e.StackFrame is null)
            return;

        var editor = editorContainer.TryActivateEditor(e.StackFrame.File);
        if (editor is null)
            return;
        editor.MakeVisible(new Point(0, e.StackFrame.Line!.Value - 1), true);
        editor.Focus();
    }

    private void Breakpoints_BreakpointRemoved(
        object? sender,
        BreakpointEventArgs e)
    {
        // Invoke waits until the owning editor, found from the breakpoint's file path, has removed
        // its marker.
        this.Invoke(() =>
        {
            var editor = TryGetEditorByFileName(e.Breakpoint.FilePath);
            editor?.BreakpointDeleted(e.Breakpoint);
        });
    }

    private void Breakpoints_BreakpointStateChanged(
        object? sender,
        BreakpointEventArgs e)
    {
        // Updates the marker of the editor that owns the breakpoint's file. Files with no open
        // editor are skipped.
        this.Invoke(() =>
        {
            var editor = TryGetEditorByFileName(e.Breakpoint.FilePath);
            editor?.BreakpointStateChanged(e.Breakpoint);
        });
    }

    private void Debugger_DebuggingStarted(
        object? sender,
        DebuggingStartedEventArgs e)
    {
        // Only forgets the stored position. No editor styles are cleared here.
        executionPosition = null;
    }

    private void Invoke(Action action)
    {
        // Runs the action on the dispatcher thread and waits for it to finish.
        dispatcher.Invoke(action);
    }

    private void BeginInvoke(Action action)
    {
        // Queues the action on the dispatcher and returns at once.
        dispatcher.BeginInvoke(action);
    }

    private void Debugger_StateChanged(
        object? sender,
        DebuggerStateChangedEventArgs e)
    {
        this.Invoke(() =>
        {
            foreach (var editor in editorContainer.Editors)
            {
                // Editors are editable only while the debugger state is Off. For example, any
                // running or paused state makes every editor read-only.
                editor.ReadOnly = this.Debugger!.State != DebuggerState.Off;
            }

            OnDebuggerStateChanged(e);
        });
    }

    private void Debugger_ExecutionResumed(
        object? sender,
        ExecutionResumedEventArgs e)
    {
        this.Invoke(() =>
        {
            ClearExecutionPosition();
            OnDebuggerExecutionResumed(e);
        });
    }

    private void Debugger_ExecutionStopped(
        object? sender,
        ExecutionStoppedEventArgs e)
    {
        // Queued. In order, it starts the async panel refresh, stores the new position, marks the
        // stop in the file's editor, and activates that editor. Next it opens the exception dialog
        // for uncaught or user exceptions. Last it runs the hook.
        this.BeginInvoke(() =>
        {
            UpdateDebugPanels();
            this.executionPosition = e.Position;
            if (e.Position is not null && !string.IsNullOrEmpty(e.Position.File))
            {
                var editor = TryGetEditorByFileName(e.Position.File);
                editor?.ExecutionStopped(e.Position);

                editorContainer.TryActivateEditor(e.Position.File);
            }

            if (e.StopReason == ExecutionStopReason.UncaughtException
                || e.StopReason == ExecutionStopReason.UserException)
            {
                OnException(e);
            }

            OnDebuggerExecutionStopped(e);
        });
    }

    private void Debugger_DebuggingStopped(
        object? sender,
        DebuggingStoppedEventArgs e)
    {
        // Removes both the execution-position and stack-frame highlights before calling the hook.
        this.Invoke(() =>
        {
            ClearExecutionPosition();
            ClearStackFrame();
            OnDebuggingStopped(e);
        });
    }

    /// <summary>
    /// Asks the frame's editor to remove its frame highlight. The field is cleared even when no
    /// editor is open for that file.
    /// </summary>
    private void ClearStackFrame()
    {
        if (this.stackFrame is not null)
        {
            var editor = TryGetEditorByFileName(stackFrame.File);
            if (editor is not null)
                editor.ClearStackFrame(stackFrame!);
            stackFrame = null;
        }
    }

    /// <summary>
    /// Clears the debug styles of the stored position in its file's editor, if one is open. The
    /// field is reset in either case.
    /// </summary>
    private void ClearExecutionPosition()
    {
        if (executionPosition != null)
        {
            var editor = TryGetEditorByFileName(executionPosition.File!);
            if (editor is not null)
            {
                editor.ClearDebugStyles(executionPosition);
                editor.ClearDebugStyles(executionPosition);
            }

            executionPosition = null;
        }
    }

    /// <summary>
    /// Frames without a line are ignored. If an error message is present it is shown and the
    /// current highlight stays. Otherwise the old frame highlight is cleared, the new frame is
    /// stored, and its editor switches to it along with the current execution position.
    /// </summary>
    private void Debugger_StackFrameSwitched(
        object? sender,
        StackFrameSwitchedEventArgs e)
    {
        this.Invoke(() =>
        {
            if (e.Frame.Line is null)
                return;

            if (string.IsNullOrEmpty(e.ErrorMessage))
            {
                ClearStackFrame();
                this.stackFrame = e.Frame;
                var editor = TryGetEditorByFileName(e.Frame.File);
                if (editor is not null)
                    editor.SwitchStackFrame(e.Frame, executionPosition);
            }
            else
            {
                MessageBoxWpfHandler.Show(e.ErrorMessage);
            }
        });
    }

    /// <summary>
    /// A null or empty file name returns null without querying the container.
    /// </summary>
    private IDebugEdit? TryGetEditorByFileName(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
            return null;
        return editorContainer.TryGetEditorByFileName(fileName);
    }
}
