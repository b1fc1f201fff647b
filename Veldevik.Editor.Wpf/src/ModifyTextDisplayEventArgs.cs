using System;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// Represents an event arguments containing full layout info and
    /// provides ability to modify its parameters.
    /// </summary>
    public class ModifyTextDisplayEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModifyTextDisplayEventArgs"/>
        /// class.
        /// </summary>
        /// <param name="renderingArgs">Refers to <see cref="TextFragmentRenderingArgs"/>
        /// class to be used. It provides ability to modify dislayed data.
        /// </param>
        public ModifyTextDisplayEventArgs(
            TextFragmentRenderingArgs renderingArgs,
            TextFragmentData textFragmentData)
        {
            // Both objects are kept as passed. Handlers change the display through them, since the
            // private setters fix the references after construction.
            RenderingArgs = renderingArgs;
            TextFragmentData = textFragmentData;
        }

        /// <summary>
        /// Refers to <see cref="TextFragmentRenderingArgs"/> class to be used.
        /// It provides ability to modify dislayed data.
        /// </summary>
        public TextFragmentRenderingArgs RenderingArgs
        {
            get;
            // Only the constructor assigns this, so every handler of one event sees the same
            // RenderingArgs instance.
            private set;
        }

        /// <summary>
        /// Gets information about rendered text and overall text fragment object.
        /// </summary>
        public TextFragmentData TextFragmentData
        {
            get;
            private set;
        }
    }
}
