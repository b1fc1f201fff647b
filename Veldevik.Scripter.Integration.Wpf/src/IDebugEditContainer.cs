using System;
using System.Diagnostics.CodeAnalysis;
using Veldevik.Editor.Wpf;
using Veldevik.Syntax;
using Veldevik.Common.Wpf;
using Veldevik.Scripter.Debugger;
using System.Collections.Generic;
using Veldevik.Scripter.Debugger.UI.Wpf;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Defines a debug editing container.
    /// </summary>
    public interface IDebugEditContainer
    {
        /// <summary>
        /// Occurs when an editor is requested (shown).
        /// </summary>
        event EventHandler<DebugEditRequestedEventArgs> EditorRequested;

        /// <summary>
        /// Occurs when some command is executed in an editor.
        /// </summary>
        event EventHandler<DebugEditCommandExecutedEventArgs>? CommandExecuted;

        /// <summary>
        /// Gets edit controls.
        /// </summary>
        IReadOnlyCollection<IDebugEdit> Editors { get; }

        /// <summary>
        /// Gets active edit control.
        /// </summary>
        IDebugEdit? ActiveEditor { get; }

        /// <summary>
        /// Gets or Sets debugger.
        /// </summary>
        IScriptDebuggerBase? Debugger { get; set; }

        /// <summary>
        /// Gets an edit control containing a file with specified path, if found.
        /// </summary>
        /// <param name="fileName">A file name.</param>
        /// <returns>
        /// An edit control containing a file with specified path, or <see langword="null"/>.</returns>
        IDebugEdit? TryGetEditorByFileName(string fileName);

        /// <summary>
        /// Tries to activate an editor and bring it to the front.
        /// </summary>
        /// <param name="fileName">A file name.</param>
        /// <returns>
        /// An edit control containing a file with specified path, or <see langword="null"/>.</returns>
        IDebugEdit? TryActivateEditor(string fileName);

        /// <summary>
        /// Closes file (code) view.
        /// </summary>
        /// <param name="fileName">A file name.</param>
        void CloseFile(string fileName);
    }
}
