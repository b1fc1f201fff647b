/*
 * Event data that carries an optional expression string for an add-to-watch click.
 */
using System;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    public class AddToWatchClickEventArgs : EventArgs
    {
        public string? Expression { get; set; }
    }
}
