using System;
using Veldevik.Scripter.Debugger;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Event data carrying the thread the user clicked on.
    /// </summary>
    public class ThreadClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the thread.
        /// </summary>
        /// <value>
        /// The thread.
        /// </value>
        public ThreadInfo Thread { get; set; }
    }
}
