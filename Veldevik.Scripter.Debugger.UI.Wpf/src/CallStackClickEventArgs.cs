using System;
using Veldevik.Scripter.Debugger;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Event data carrying the stack frame the user clicked on.
    /// </summary>
    public class CallStackClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the stack frame.
        /// </summary>
        /// <value>
        /// The stack frame.
        /// </value>
        public StackFrame StackFrame { get; set; }
    }
}
