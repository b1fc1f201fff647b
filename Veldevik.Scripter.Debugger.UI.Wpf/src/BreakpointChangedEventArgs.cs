/*
 * Event data carrying a single breakpoint, a list of breakpoints, or both; either may be null.
 */
using System;
using System.Collections.Generic;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    public class BreakpointChangedEventArgs : EventArgs
    {
        public Breakpoint? Breakpoint { get; set; }

        public IList<Breakpoint>? Breakpoints { get; set; }
    }
}
