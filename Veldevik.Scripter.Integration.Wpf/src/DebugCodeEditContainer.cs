using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using Veldevik.Common;
using Veldevik.Scripter.Debugger;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Implements <see cref="IDebugEditContainer"/> using this default interpretation:
    /// A TabItem is the visual surface (UI), while DebugCodeEdit is responsible for the
    /// editor or code viewer content itself. Inserting a TabItem into a TabControl
    /// makes the editor or code viewer visible; closing a file removes its page
    /// and releases the editor from the container.
    /// </summary>
    public class DebugCodeEditContainer : IDebugEditContainer
    {
        /// <summary>
        /// editors and editorsByFileNames always hold the same loaded editors. pagesByEditors holds
        /// only the editors that have a tab, because TryGetEditorByFileName loads an editor without
        /// adding a page.
        /// </summary>
        private readonly TabControl tabControl;

        private readonly List<IDebugEdit> editors =
            new List<IDebugEdit>();

        /// <summary>
        /// File names match case-insensitively, so "A.cs" and "a.cs" share one editor. Paths are
        /// not normalised, so different spellings of the same path are separate keys.
        /// </summary>
        private readonly Dictionary<string, IDebugEdit> editorsByFileNames =
            new Dictionary<string, IDebugEdit>(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<IDebugEdit, TabItem> pagesByEditors =
            new Dictionary<IDebugEdit, TabItem>();

        private IScriptDebuggerBase debugger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebugCodeEditContainer"/> class.
        /// </summary>
        /// <param name="tabControl">The tab control used to host editor pages.</param>
        public DebugCodeEditContainer(TabControl tabControl)
        {
            this.tabControl = tabControl;
        }

        /// <inheritdoc />
        public event EventHandler<DebugEditRequestedEventArgs> EditorRequested;

        /// <inheritdoc />
        public event EventHandler<DebugEditCommandExecutedEventArgs> CommandExecuted;

        /// <inheritdoc />
        public IReadOnlyCollection<IDebugEdit> Editors => editors;

        /// <inheritdoc />
        public IScriptDebuggerBase Debugger
        {
            get => debugger;
            set
            {
                // Assigning the same instance again does nothing, so editors are not reassigned.
                if (debugger == value)
                {
                    return;
                }

                IScriptDebuggerBase old = debugger;
                debugger = value;

                OnDebuggerChanged(old);
            }
        }

        /// <inheritdoc />
        public IDebugEdit ActiveEditor => SelectedTab?.Tag as IDebugEdit;

        private TabItem SelectedTab
        {
            get => tabControl.SelectedItem as TabItem;
            set => tabControl.SelectedItem = value;
        }

        /// <inheritdoc />
        /// <remarks>
        /// Obtains the editor with <see cref="TryGetEditorByFileName(string)"/> and adds a page
        /// for it into the tab container if it has none yet, then selects that page.
        /// </remarks>
        public IDebugEdit TryActivateEditor(string fileName)
        {
            IDebugEdit editor = TryGetEditorByFileName(fileName);
            if (editor == null)
            {
                return null;
            }

            // At most one page is created per editor. Later calls only reselect it.
            if (!pagesByEditors.TryGetValue(editor, out TabItem page))
            {
                page = CreatePage(editor);
                tabControl.Items.Add(page);
                pagesByEditors.Add(editor, page);
            }

            SelectedTab = page;

            return editor;
        }

        /// <inheritdoc />
        /// <remarks>
        /// Requests a new editor through <see cref="EditorRequested"/> when none is loaded
        /// for the file; does not add a page into a tab container.
        /// </remarks>
        public IDebugEdit TryGetEditorByFileName(string fileName)
        {
            // An editor obtained here gets the current debugger and event handlers, and is stored
            // under the exact name requested. Returns null when there is no EditorRequested
            // handler, the path is invalid, or the handler leaves DebugEdit null.
            if (!IsEditorOpen(fileName, out var editor))
            {
                editor = TryRequestEdit(fileName);

                if (editor == null)
                {
                    return null;
                }

                editor.Debugger = debugger;
                editor.ModifiedChanged += Editor_ModifiedChanged;
                editor.GotoDefinition += Editor_GotoDefinition;
                editor.FindAllReferences += Editor_FindAllReferences;
                editor.FindAllImplementations += Editor_FindAllImplementations;

                editorsByFileNames.Add(fileName, editor);
                editors.Add(editor);
            }

            return editor;
        }

        /// <inheritdoc />
        public void CloseFile(string fileName)
        {
            // Unknown file names are ignored. An editor without a page is still released below.
            if (!IsEditorOpen(fileName, out IDebugEdit editor))
            {
                return;
            }

            if (pagesByEditors.TryGetValue(editor, out TabItem page))
            {
                tabControl.Items.Remove(page);
            }

            editor.Debugger = null;
            editor.ModifiedChanged -= Editor_ModifiedChanged;

            pagesByEditors.Remove(editor);
            editorsByFileNames.Remove(fileName);
            editors.Remove(editor);
        }

        /// <summary>
        /// Returns the display title for a page that corresponds to an editor.
        /// </summary>
        /// <param name="editor">The editor instance.</param>
        /// <returns>The page title.</returns>
        protected virtual string GetPageTitle(IDebugEdit editor)
        {
            // Example: a modified "C:\src\Main.cs" gives "Main.cs*".
            return Path.GetFileName(editor.FileName) + (editor.Modified ? "*" : string.Empty);
        }

        /// <summary>
        /// Handles setting of Debugger property value. Sets all editors' debugger to the new value.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase oldValue)
        {
            // Covers every loaded editor, including those without a page.
            foreach (var editor in Editors)
            {
                editor.Debugger = Debugger;
            }
        }

        private bool IsEditorOpen(string fileName, out IDebugEdit editor)
        {
            return editorsByFileNames.TryGetValue(fileName, out editor);
        }

        private void Editor_ModifiedChanged(object sender, EventArgs e)
        {
            var editor = (IDebugEdit)sender;
            if (!pagesByEditors.TryGetValue(editor, out TabItem tabPage))
            {
                return;
            }

            // Recomputed through GetPageTitle, so the asterisk follows Modified.
            tabPage.Header = GetPageTitle(editor);
        }

        private void Editor_FindAllReferences(object sender, EventArgs e)
        {
            var editor = (IDebugEdit)sender;
            OnCommandExecuted(editor, DebugEditCommand.FindReferences);
        }

        private void Editor_FindAllImplementations(object sender, EventArgs e)
        {
            var editor = (IDebugEdit)sender;
            OnCommandExecuted(editor, DebugEditCommand.FindImplementations);
        }

        private void Editor_GotoDefinition(object sender, EventArgs e)
        {
            var editor = (IDebugEdit)sender;
            OnCommandExecuted(editor, DebugEditCommand.GotoDefinition);
        }

        private void OnCommandExecuted(IDebugEdit editor, DebugEditCommand command)
        {
            // The editor is passed both as the sender and inside the arguments.
            CommandExecuted?.Invoke(editor, new DebugEditCommandExecutedEventArgs(editor, command));
        }

        private IDebugEdit TryRequestEdit(string fileName)
        {
            // With no handler no editor can be created, so any file that is not already loaded
            // yields null.
            if (EditorRequested == null)
            {
                return null;
            }

            if (!PathUtilities.IsPathValid(fileName))
            {
                return null;
            }

            var args = new DebugEditRequestedEventArgs(fileName);
            EditorRequested(this, args);

            return args.DebugEdit;
        }

        private TabItem CreatePage(IDebugEdit editor)
        {
            TabItem tabPage = new TabItem();
            tabPage.Header = GetPageTitle(editor);
            tabPage.Content = editor;
            // Tag holds the editor so ActiveEditor can map the selected tab back to it without a
            // lookup.
            tabPage.Tag = editor;

            return tabPage;
        }
    }
}
