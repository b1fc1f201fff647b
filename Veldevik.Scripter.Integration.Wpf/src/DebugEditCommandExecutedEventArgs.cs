using System;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Provides data for the <see cref="IDebugEditContainer.CommandExecuted"/> event,
    /// indicating that a debugger-aware editor triggered a command such as "Go to definition" or "Find references".
    /// </summary>
    public class DebugEditCommandExecutedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DebugEditCommandExecutedEventArgs"/> class.
        /// </summary>
        /// <param name="editor">The editor that triggered the command.</param>
        /// <param name="command">The command that was executed.</param>
        public DebugEditCommandExecutedEventArgs(IDebugEdit editor, DebugEditCommand command)
        {
            // Both values are stored as passed, without checks. DebugCodeEditContainer passes the
            // editor that raised the command, which is also the event sender.
            DebugEdit = editor;
            Command = command;
        }

        /// <summary>
        /// Gets or sets the editor or code viewer that triggered the command.
        /// </summary>
        public IDebugEdit DebugEdit { get; set; }
    
        /// <summary>
        /// Gets or sets the command that was executed in the editor.
        /// </summary>
        public DebugEditCommand Command { get; set; }
    }
}
