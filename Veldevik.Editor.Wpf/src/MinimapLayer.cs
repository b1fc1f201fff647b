/*
 * Hosts the minimap: a background visual, a current-frame visual and one item per minimap line.
 * SetVisualLines creates the two fixed visuals on first use and merges the line items, so children
 * are ordered background, frame, then lines by Index. Measure takes MinimapWidth when the minimap
 * is visible and fills the available height. Arrange stretches the background, places the frame
 * from the editor's scroll offset, clips to the arranged bounds and hands the lines to
 * TextEditorView.ArrangeMinimapLayer for positioning. WPF hit testing is turned off, but
 * GetHitTest still reports Minimap for points strictly inside the measured size.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Veldevik.Editor.Wpf
{
    public class MinimapLayer : Layer
    {
        private MinimapBackgroundVisual backgroundVisual;
        private MinimapCurrentFrameVisual currentFrameVisual;
        private List<MinimapVisualItem> visuals = new List<MinimapVisualItem>();

        public MinimapLayer(TextEditorView view)
            : base(view)
        {
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            // WPF hit testing is off; hits are found through GetHitTest instead.
            IsHitTestVisible = false;
        }

        public Rect CurrentFrameRect
        {
            get
            {
                // Rect.Empty before the first SetVisualLines call or after RemoveAllItems.
                if (currentFrameVisual == null)
                    return Rect.Empty;
                return currentFrameVisual.FrameRect;
            }
        }

        internal IEnumerable<MinimapVisualItem> MinimapLines
        {
            // Exposes the live list, sorted by Index after each SetVisualLines.
            get { return visuals; }
        }

        /// <inheritdoc/>
        protected override int VisualChildrenCount
        {
            get
            {
                return visuals.Count + (backgroundVisual != null ? 1 : 0) +
                    (currentFrameVisual != null ? 1 : 0);
            }
        }

        /// <inheritdoc/>
        public override void GetHitTest(double x, double y, IHitTestInfo hitTestInfo)
        {
            var mousePoint = new Point(x, y);

            var rfSize = DesiredSize;
            // Width is zero when the minimap is hidden, so no hit is reported.
            if (rfSize.Width == 0)
                return;

            var rect = new Rect(0, 0, rfSize.Width, rfSize.Height);

            var inRect = rect.Contains(mousePoint);
            if (!inRect)
                return;

            // Points on the border are rejected, as in the line-number layer.
            if (mousePoint.X > 0 && mousePoint.Y > 0 && mousePoint.X < rfSize.Width && mousePoint.Y < rfSize.Height)
                hitTestInfo.HitTest |= HitTest.Minimap;
        }

        public void RemoveAllItems()
        {
            if (backgroundVisual != null)
            {
                this.RemoveVisualChild(backgroundVisual);
                backgroundVisual = null;
            }

            if (currentFrameVisual != null)
            {
                this.RemoveVisualChild(currentFrameVisual);
                currentFrameVisual = null;
            }

            foreach (var visual in visuals)
            {
                this.RemoveVisualChild(visual);
            }

            visuals.Clear();
        }

        internal void SetVisualLines(ICollection<MinimapVisualItem> visualLines)
        {
            // Background is added before the frame so they take child indexes 0 and 1.
            if (backgroundVisual == null)
            {
                backgroundVisual = new MinimapBackgroundVisual(TextEditorView);
                AddVisualChild(backgroundVisual);
            }

            if (currentFrameVisual == null)
            {
                currentFrameVisual = new MinimapCurrentFrameVisual(TextEditorView);
                AddVisualChild(currentFrameVisual);
            }

            // Removals are collected first because visuals cannot change while it is enumerated.
            var removedVisuals = new List<MinimapVisualItem>();
            foreach (var visual in visuals)
            {
                if (visualLines.Contains(visual))
                    continue;
                RemoveVisualChild(visual);
                removedVisuals.Add(visual);
            }

            foreach (var visual in removedVisuals)
            {
                visuals.Remove(visual);
            }

            foreach (var item in visualLines)
            {
                if (visuals.Contains(item))
                    continue;
                AddVisualChild(item);
                visuals.Add(item);
            }

            // Sorting after the merge keeps child order by Index whatever order visualLines
            // enumerates in.
            visuals.Sort((a, b) => a.Index.CompareTo(b.Index));

            InvalidateArrange();
        }

        /// <inheritdoc/>
        protected override Visual GetVisualChild(int index)
        {
            if (backgroundVisual != null)
            {
                if (index == 0)
                    return backgroundVisual;

                if (currentFrameVisual != null)
                {
                    if (index == 1)
                        return currentFrameVisual;
                }
            }
            else
            {
                if (currentFrameVisual != null)
                {
                    if (index == 0)
                        return currentFrameVisual;
                }
            }

            // Subtracts one for each fixed visual present, e.g. with both present index 2 maps to
            // visuals[0].
            return visuals[index - (backgroundVisual != null ? 1 : 0) - (currentFrameVisual != null ? 1 : 0)];
        }

        /// <inheritdoc/>
        protected override void ArrangeCore(Rect finalRect)
        {
            base.ArrangeCore(finalRect);

            if (backgroundVisual != null)
            {
                backgroundVisual.Height = finalRect.Height;
            }

            if (currentFrameVisual != null)
            {
                // Rounds the scroll offset to a line (Convert.ToInt32 rounds halves to even), e.g.
                // offset 400 with LineHeight 20 gives 20.
                var minPos = Convert.ToInt32(TextEditorView.VerticalOffset / TextEditorView.Editor.LineHeight);
                var currentPos = TextEditorView.Editor.Minimap.GetDisplayPoint(0).Y;
                // Offset from the minimap's display point 0 scaled to minimap pixels, e.g. (20 -
                // 5) * 3 = 45.
                var y = (int)Math.Round((minPos - currentPos) * TextEditorView.Editor.MinimapLineHeight);

                currentFrameVisual.FrameRect = new Rect(
                    0, y, finalRect.Width, Math.Max(
                    TextEditorView.Editor.DesiredSize.Height * TextEditorView.Editor.MinimapScale, 0));
            }

            // Clipping keeps a frame or lines lying past the arranged area from drawing outside
            // it.
            Clip = new RectangleGeometry(new Rect(0, 0, finalRect.Width, finalRect.Height));

            TextEditorView.ArrangeMinimapLayer(visuals);
        }

        /// <inheritdoc/>
        protected override Size MeasureCore(Size availableSize)
        {
            var editor = this.TextEditorView.Editor;
            double width = editor.MinimapVisible ? editor.MinimapWidth : 0;
            // An infinite height becomes double.MaxValue, because a measured size must be finite;
            // the line-number layer uses 0 instead.
            double height = double.IsInfinity(availableSize.Height) ? double.MaxValue : availableSize.Height;
            return new Size(width, height);
        }
    }
}
