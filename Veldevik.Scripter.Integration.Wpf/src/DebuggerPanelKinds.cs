using System;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Kinds of debugger's panels.
    /// </summary>
    [Flags]
    public enum DebuggerPanelKinds
    {
        /// <summary>
        /// No panels.
        /// </summary>
        None = 0,

        /// <summary>
        /// Breakpoints panel.
        /// </summary>
        Breakpoints = 1,

        /// <summary>
        /// Call stack panel.
        /// </summary>
        CallStack = 2,

        /// <summary>
        /// Locals panel.
        /// </summary>
        Locals = 4,

        /// <summary>
        /// Watches panel.
        /// </summary>
        Watches = 8,

        /// <summary>
        /// Threads panel.
        /// </summary>
        Threads = 16,

        /// <summary>
        /// Errors panel.
        /// </summary>
        Errors = 32,

        /// <summary>
        /// Output panel.
        /// </summary>
        Output = 64,

        /// <summary>
        /// Find results panel.
        /// </summary>
        FindResults = 128,

        /// <summary>
        /// All panels.
        /// </summary>
        All = 255,
    }
}
