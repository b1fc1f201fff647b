/*
 * Paints the minimap background as a rectangle MinimapWidth wide and Height tall, redrawing
 * whenever Height changes to a new value. With the DrawBorder option it first draws a one-pixel
 * border line at x = 1 and starts the fill at x = 1 instead of 0. Colours are read from the editor
 * on each Render, so after a colour change Render must be called again to show it.
 */
using System.Windows;
using System.Windows.Media;

namespace Veldevik.Editor.Wpf
{
    public class MinimapBackgroundVisual : DrawingVisual
    {
        private TextEditorView textEditorView;
        private double height;

        public MinimapBackgroundVisual(TextEditorView view)
        {
            textEditorView = view;
        }

        public double Height
        {
            get
            {
                return height;
            }

            set
            {
                // Equal heights skip the redraw; MinimapLayer assigns the height on every arrange.
                if (height == value)
                    return;
                height = value;
                Render();
            }
        }

        public void Render()
        {
            var dc = RenderOpen();

            try
            {
                var editor = textEditorView.Editor;
                var minimapWidth = editor.MinimapWidth;

                if ((editor.MinimapOptions & MinimapOptions.DrawBorder) != 0)
                {
                    // The border spans the full height and is drawn before the fill that begins at
                    // the same x.
                    dc.DrawLine(new Pen(new SolidColorBrush(editor.MinimapBorderColor), 1),
                        new Point(1, 0), new Point(1, Height));

                    dc.DrawRectangle(new SolidColorBrush(editor.MinimapBackColor),
                        null, new Rect(1, 0, minimapWidth, Height));
                }
                else
                {
                    dc.DrawRectangle(new SolidColorBrush(editor.MinimapBackColor),
                        null, new Rect(0, 0, minimapWidth, Height));
                }
            }
            finally
            {
                dc.Close();
            }
        }
    }
}
