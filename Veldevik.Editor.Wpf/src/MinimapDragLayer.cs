using System.Windows;
using System.Windows.Media;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// Represents layer which allow to draw drag form.
    /// </summary>
    public sealed class MinimapDragLayer : Layer
    {
        /// <summary>
        /// Only the x position of the marker is kept; the line spans the full arranged height.
        /// </summary>
        private bool isVisible;
        private double pos;
        private double height;

        /// <summary>
        /// Initializes a new instance of the <see cref="MinimapDragLayer"/> class.
        /// </summary>
        public MinimapDragLayer(TextEditorView view)
            : base(view)
        {
            // Not hit-testable, so the marker never takes mouse input from the minimap beneath it.
            this.IsHitTestVisible = false;
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }

        /// <summary>
        /// Shows drag form.
        /// </summary>
        /// <param name="pos">The position of drag form on minimap.</param>
        public void Show(double pos)
        {
            this.pos = pos;
            isVisible = true;
            InvalidateVisual();
        }

        /// <summary>
        /// Hides drag form.
        /// </summary>
        public void Hide()
        {
            // Redraws only when the marker was shown, avoiding needless invalidation.
            if (isVisible)
            {
                isVisible = false;
                InvalidateVisual();
            }
        }

        /// <inheritdoc/>
        protected override void ArrangeCore(Rect finalRect)
        {
            base.ArrangeCore(finalRect);
            // Stored for OnRender, which has no arrange rectangle of its own.
            height = finalRect.Height;
        }

        /// <inheritdoc/>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (isVisible)
            {
                drawingContext.DrawLine(
                    new Pen(
                        new SolidColorBrush(this.TextEditorView.Editor.MinimapDragBorderColor), 1),
                    new Point(pos, 0),
                    new Point(pos, height));
            }
        }
    }
}
