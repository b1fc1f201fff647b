using System.ComponentModel;
using System.Windows.Controls;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// Represents a hint window.
    /// </summary>
    [DesignTimeVisible(false)]
    public class MinimapHint : CodeCompletionHint
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MinimapHint"/> class.
        /// </summary>
        public MinimapHint(Control owner)
            : base(owner)
        {
            // The inner control uses this hint's Editor. InnerControl casts Content back, so
            // Content must stay a MinimapHintControl.
            Content = new MinimapHintControl { Editor = Editor };
        }

        /// <inheritdoc/>
        public override CodeCompletionHintControl InnerControl
        {
            get
            {
                return (MinimapHintControl)Content;
            }
        }
    }
}
