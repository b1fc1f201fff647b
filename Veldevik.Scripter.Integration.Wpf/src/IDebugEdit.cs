using System;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI.Wpf;
using Veldevik.Editor.Common.Wpf;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Interface which should be implemented by <b>Script Edit</b> component when it is used with script debugger GUI.
    /// </summary>
    public interface IDebugEdit : IScriptEdit
    {
        /// <summary>
        /// Occurs when toggling breakpoint is requested.
        /// </summary>
        event EventHandler BreakpointToggle;

        /// <summary>
        /// Occurs when set next statement is requested.
        /// </summary>
        event EventHandler SetNextStatement;

        /// <summary>
        /// Occurs when "go to definition" is requested.
        /// </summary>
        event EventHandler GotoDefinition;

        /// <summary>
        /// Occurs when "find all references" is requested.
        /// </summary>
        event EventHandler FindAllReferences;

        /// <summary>
        /// Occurs when "find all implementations" is requested.
        /// </summary>
        event EventHandler FindAllImplementations;

        /// <summary>
        /// Occurs when add to watch is requested.
        /// </summary>
        event EventHandler<AddToWatchClickEventArgs> AddToWatchClick;

        /// <summary>
        /// Gets or sets debugger associated with this edit control.
        /// </summary>
        IScriptDebuggerBase Debugger { get; set; }

        /// <summary>
        /// Gets or sets actions that are permitted.
        /// </summary>
        AllowedActions AllowedActions { get; set; }

        /// <summary>
        /// Called when script execution is stopped.
        /// </summary>
        /// <param name="executionPos">The execution position where execution was stopped.</param>
        void ExecutionStopped(ExecutionPosition executionPos);

        /// <summary>
        /// Clears the user interface styles that are used when debugging script (for example execution pointer).
        /// </summary>
        /// <param name="executionPos">Position of the execution.</param>
        void ClearDebugStyles(ExecutionPosition executionPos);

        /// <summary>
        /// Clears the user interface styles when selected frame is changed.
        /// </summary>
        /// <param name="stackFrame">Deselected stack frame.</param>
        void ClearStackFrame(StackFrame stackFrame);

        /// <summary>
        /// Switches script view when new frame is selected in a threads callstack.
        /// </summary>
        /// <param name="stackFrame">The stack frame.</param>
        /// <param name="executionPos">The execution position.</param>
        void SwitchStackFrame(StackFrame stackFrame, ExecutionPosition executionPos);

        /// <summary>
        /// Called when breakpoint changed its enabled state.
        /// </summary>
        /// <param name="breakpoint">The breakpoint.</param>
        void BreakpointStateChanged(Breakpoint breakpoint);

        /// <summary>
        /// Called when breakpoint is removed.
        /// </summary>
        /// <param name="breakpoint">The breakpoint.</param>
        void BreakpointDeleted(Breakpoint breakpoint);

        /// <summary>
        /// Updates the UI of breakpoints.
        /// </summary>
        void UpdateBreakpoints();

        /// <summary>
        /// Localizes the UI for the current culture.
        /// </summary>
        void Localize();
    }
}
