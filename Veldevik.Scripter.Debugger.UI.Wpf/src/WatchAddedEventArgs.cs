using System;
using System.Windows;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Event data holding the expression text of the added watch.
    /// </summary>
    public class WatchAddedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        /// <value>
        /// The expression.
        /// </value>
        public string Expression { get; set; }
    }
}
