/*
 * Adapts one editor and one debugger to the editor-container contract, so every lookup by file
 * name resolves to that same editor whatever name is passed. Nothing is ever opened, closed or
 * raised: the event accessors discard handlers and CloseFile does nothing.
 */
using System;
using System.Collections.Generic;
using Veldevik.Scripter.Debugger;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Container which contains single editor.
    /// </summary>
    public class SingleEditorDebugEditContainer : IDebugEditContainer
    {
        private IDebugEdit edit;
        private IScriptDebuggerBase debugger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleEditorDebugEditContainer"/> class.
        /// </summary>
        /// <param name="edit">Item.</param>
        /// <param name="debugger">Debugger.</param>
        public SingleEditorDebugEditContainer(IDebugEdit edit, IScriptDebuggerBase debugger)
        {
            this.edit = edit;
            this.debugger = debugger;
        }

        /// <inheritdoc/>
        public event EventHandler<DebugEditRequestedEventArgs> EditorRequested
        {
            // Handlers are dropped, so subscribers to EditorRequested are never called.
            add
            {
            }

            remove
            {
            }
        }

        /// <inheritdoc/>
        public event EventHandler<DebugEditCommandExecutedEventArgs>? CommandExecuted
        {
            add
            {
            }

            remove
            {
            }
        }

        /// <inheritdoc/>
        public IReadOnlyCollection<IDebugEdit> Editors => new[] { edit };

        /// <inheritdoc/>
        public IDebugEdit ActiveEditor => edit;

        /// <inheritdoc/>
        public IScriptDebuggerBase Debugger
        {
            get => debugger;
            set => debugger = value;
        }

        /// <inheritdoc/>
        public void CloseFile(string fileName)
        {
        }

        /// <inheritdoc/>
        public IDebugEdit? TryActivateEditor(string fileName)
        {
            // The file name is ignored. The single editor is returned even for a name it does not
            // show, and the result is never null.
            return edit;
        }

        /// <inheritdoc/>
        public IDebugEdit? TryGetEditorByFileName(string fileName)
        {
            // Same as TryActivateEditor: the name is not compared.
            return edit;
        }
    }
}
