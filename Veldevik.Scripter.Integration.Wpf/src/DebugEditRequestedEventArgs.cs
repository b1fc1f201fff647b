using System;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Contains arguments for <see cref="IDebugEditContainer.EditorRequested"/> event.
    /// </summary>
    public class DebugEditRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DebugEditRequestedEventArgs"/> class.
        /// </summary>
        /// <param name="fileName">The file name for associated edit control.</param>
        public DebugEditRequestedEventArgs(string fileName)
        {
            // FileName is fixed at construction. Handlers answer by setting DebugEdit, which stays
            // null if no handler supplies an editor.
            FileName = fileName;
        }

        /// <summary>
        /// Gets the file name of the file this event occured.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Gets or sets an edit control.
        /// </summary>
        public IDebugEdit? DebugEdit { get; set; }
    }
}
