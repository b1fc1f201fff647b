using System;
using Veldevik.Scripter.Debugger;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Carries the diagnostic the user chose to jump to in the source.
    /// </summary>
    public class ErrorClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public ScriptCompilationDiagnostic Error { get; set; }
    }
}
