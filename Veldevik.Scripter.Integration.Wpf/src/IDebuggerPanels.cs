using System;
using Veldevik.Editor.Common.Wpf;
using Veldevik.Scripter.Debugger.UI.Wpf;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Defines a some of debugger's panels.
    /// </summary>
    public interface IDebuggerPanels
    {
        /// <summary>
        /// Occurs when list of active panels changed.
        /// </summary>
        event EventHandler ActivePanelsChanged;

        /// <summary>
        /// Gets debugger output window.
        /// </summary>
        Output Output { get; }

        /// <summary>
        /// Gets errors panel.
        /// </summary>
        Errors Errors { get; }

        /// <summary>
        /// Gets find results panel.
        /// </summary>
        FindResults FindResults { get; }

        /// <summary>
        /// Gets "Threads" panel.
        /// </summary>
        Threads Threads { get; }

        /// <summary>
        /// Gets "Watches" panel.
        /// </summary>
        Watches Watches { get; }

        /// <summary>
        /// Gets "Locals" panel.
        /// </summary>
        Locals Locals { get; }

        /// <summary>
        /// Gets "Call stack" panel.
        /// </summary>
        CallStack CallStack { get; }

        /// <summary>
        /// Gets "Breakpoints" panel.
        /// </summary>
        Breakpoints Breakpoints { get; }

        /// <summary>
        /// Determines whether the panel of a kind <paramref name="panel"/> is active.
        /// </summary>
        /// <param name="panel">Kind of the panel.</param>
        /// <returns><see langword="true"/> if panel is active; otherwise, <see langword="false"/>.</returns>
        bool IsPanelActive(DebuggerPanelKinds panel);

        /// <summary>
        /// Makes an instance of panel of a kind <paramref name="panel"/> visible on the screen.
        /// </summary>
        /// <param name="panel">Kind of the panel.</param>
        void FocusPanel(DebuggerPanelKinds panel);
    }
}
