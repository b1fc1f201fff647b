using System;
using Veldevik.Scripter.Debugger;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Event data carrying the breakpoint the user clicked on.
    /// </summary>
    public class BreakpointClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the breakpoint.
        /// </summary>
        /// <value>
        /// The breakpoint.
        /// </value>
        public Breakpoint Breakpoint { get; set; }
    }
}
