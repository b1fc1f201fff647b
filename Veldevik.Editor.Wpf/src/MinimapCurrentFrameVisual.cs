/*
 * Draws the minimap frame at FrameRect, redrawing whenever that rectangle changes. Nothing is
 * drawn unless the DrawCurrentFrame option is set and the rectangle is not Rect.Empty. With
 * DrawCurrentFrameOnMouseHover it draws only while the mouse is over the minimap, found by hit
 * testing the editor at the mouse position. A non-empty border colour gives a rounded, bordered
 * frame inset one pixel on each side; otherwise a plain filled rectangle is drawn.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Veldevik.Editor.Wpf
{
    public class MinimapCurrentFrameVisual : DrawingVisual
    {
        private TextEditorView textEditorView;
        private Rect frameRect;

        public MinimapCurrentFrameVisual(TextEditorView view)
        {
            textEditorView = view;
        }

        public Rect FrameRect
        {
            get
            {
                return frameRect;
            }

            set
            {
                // An unchanged rectangle does not redraw, so a hover change alone is shown only
                // when Render is called directly.
                if (frameRect == value)
                    return;
                frameRect = value;
                Render();
            }
        }

        public void Render()
        {
            var dc = RenderOpen();

            try
            {
                var editor = textEditorView.Editor;
                // With the hover option clear the frame always draws; with it set, only while the
                // mouse is on the minimap.
                bool drawCurrentFrame =
                    ((editor.MinimapOptions & MinimapOptions.DrawCurrentFrameOnMouseHover) == 0) || IsMouseOnMinimap();

                if (FrameRect != Rect.Empty && (editor.MinimapOptions & MinimapOptions.DrawCurrentFrame) != 0)
                {
                    if (drawCurrentFrame)
                    {
                        SolidColorBrush backgroundBrush = new SolidColorBrush(editor.MinimapCurrentFrameColor);

                        if (!IsEmptyColor(editor.MinimapCurrentFrameBorderColor))
                        {
                            Pen pen = new Pen(new SolidColorBrush(
                                editor.MinimapCurrentFrameBorderColor), 1);
                            Rect rectangle = FrameRect;
                            // Shrinks by one pixel on each side horizontally, e.g. x 0 width 100
                            // becomes x 1 width 98; a frame narrower than 2 becomes Empty and is
                            // skipped.
                            rectangle.Inflate(-1, 0);
                            if (!rectangle.IsEmpty)
                            {
                                dc.DrawRoundedRectangle(backgroundBrush, pen,
                                    rectangle, 2, 2);
                            }
                        }
                        else
                        {
                            dc.DrawRectangle(backgroundBrush, null, FrameRect);
                        }
                    }
                }
            }
            finally
            {
                dc.Close();
            }
        }

        private bool IsMouseOnMinimap()
        {
            if (this.textEditorView.Editor != null)
            {
                if (this.textEditorView.Editor.MinimapVisible)
                {
                    // Position relative to the editor, which is then passed to the editor's own
                    // hit test.
                    Point p = Mouse.GetPosition(this.textEditorView.Editor);

                    var hwInfo = new HitTestInfo();
                    this.textEditorView.Editor.GetHitTest(p.X, p.Y, hwInfo);
                    return (hwInfo.HitTest & Veldevik.Editor.Wpf.HitTest.Minimap) != 0;
                }
            }

            return false;
        }

        private bool IsEmptyColor(Color color)
        {
            // Compares all four channels against System.Drawing.Color.Empty's ARGB values.
            return color.A == System.Drawing.Color.Empty.A &&
                    color.R == System.Drawing.Color.Empty.R &&
                    color.G == System.Drawing.Color.Empty.G &&
                    color.B == System.Drawing.Color.Empty.B;
        }
    }
}
