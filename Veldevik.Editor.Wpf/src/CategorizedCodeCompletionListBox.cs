/*
 * Completion list box that paints a white background and hides itself from designers, toolboxes
 * and editor browsing.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace Veldevik.Editor.Wpf
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    [DesignTimeVisible(false)]
    [ToolboxItem(false)]
    public class CategorizedCodeCompletionListBox : CodeCompletionListBox
    {
        public CategorizedCodeCompletionListBox()
        {
            Background = Brushes.White;
        }
    }

}
