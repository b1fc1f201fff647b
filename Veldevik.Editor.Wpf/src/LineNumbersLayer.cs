/*
 * Hosts the line-number gutter: a background visual plus one visual item per displayed line, with
 * the items supplied by SetVisualItems. The layer measures itself to the gutter width, which is
 * the two margins plus the width of the widest digit repeated once per digit of the line count. In
 * arrange it pushes that digit width into every item and hands the sorted item list to
 * TextEditorView.ArrangeLineNumbersLayer for positioning. Visual children are indexed with the
 * background first, then the items in Index order. RemoveAllItems and SetVisualItems keep the
 * visuals list and the WPF child set in step.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Veldevik.Common.Wpf;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// Represents layer which displays line numbers.
    /// </summary>
    public class LineNumbersLayer : Layer
    {
        /// <summary>
        /// Created by the first SetVisualItems call and dropped by RemoveAllItems; when present it
        /// is always visual child 0.
        /// </summary>
        private LineNumbersBackgroundVisual backgroundVisual;
        /// <summary>
        /// Items currently attached as visual children, kept sorted by Index so child order follows
        /// line order.
        /// </summary>
        private List<LineNumbersVisualItem> visuals = new List<LineNumbersVisualItem>();

        /// <summary>
        /// Initializes a new instance of the <see cref="LineNumbersLayer"/> class.
        /// </summary>
        public LineNumbersLayer(TextEditorView view)
            : base(view)
        {
            // Aliased edge mode keeps rectangle edges crisp instead of antialiased.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }

        /// <inheritdoc/>
        protected override int VisualChildrenCount
        {
            // Counts the background only when it exists, matching the offset GetVisualChild
            // applies.
            get { return visuals.Count + (backgroundVisual != null ? 1 : 0); }
        }

        /// <inheritdoc/>
        public override void GetHitTest(double x, double y, IHitTestInfo hitTestInfo)
        {
            var mousePoint = new Point(x, y);

            // Uses the size from the last measure, so a zero width (line numbers hidden) never
            // reports a hit.
            var rfSize = DesiredSize;
            if (rfSize.Width == 0)
                return;

            var rect = new Rect(0, 0, rfSize.Width, rfSize.Height);

            var inRect = rect.Contains(mousePoint);
            if (!inRect)
                return;

            // Rect.Contains includes the edges; this stricter test also rejects points on the
            // border, such as x = 0 or x = width.
            if (mousePoint.X > 0 && mousePoint.Y > 0 && mousePoint.X < rfSize.Width && mousePoint.Y < rfSize.Height)
                hitTestInfo.HitTest |= HitTest.LineNumber;
        }

        /// <summary>
        /// Removes all visual items.
        /// </summary>
        public void RemoveAllItems()
        {
            if (backgroundVisual != null)
            {
                this.RemoveVisualChild(backgroundVisual);
                backgroundVisual = null;
            }

            foreach (var visual in visuals)
            {
                this.RemoveVisualChild(visual);
            }

            visuals.Clear();
        }

        /// <summary>
        /// Returns width of line numbers.
        /// </summary>
        /// <returns>Width of line numbers.</returns>
        public double GetLineNumbersWidth()
        {
            var editor = TextEditorView.Editor;

            // Treat a negative LineNumbersRightMargin as zero.
            double LineNumbersRightMargin = editor.LineNumbersRightMargin;

            if (LineNumbersRightMargin < 0)
            {
                LineNumbersRightMargin = 0;
            }

            if (!editor.LineNumbersVisible)
            {
                return 0;
            }

            // The left margin is used as is, only the right one is clamped; e.g. margins 4 and -3
            // with a digit run of 30 give 4 + 0 + 30 = 34.
            return editor.LineNumbersLeftMargin + LineNumbersRightMargin + GetLineNumberWidth();
        }

        internal void SetVisualItems(ICollection<LineNumbersVisualItem> visualItems)
        {
            // Adding the background before any item is what keeps it at child index 0.
            if (backgroundVisual == null)
            {
                backgroundVisual = new LineNumbersBackgroundVisual(TextEditorView);
                AddVisualChild(backgroundVisual);
            }

            // Removals are collected first because removing from visuals while enumerating it
            // would throw.
            var removedVisuals = new List<LineNumbersVisualItem>();

            foreach (var visual in visuals)
            {
                if (visualItems.Contains(visual))
                    continue;
                RemoveVisualChild(visual);
                removedVisuals.Add(visual);
            }

            foreach (var visual in removedVisuals)
            {
                visuals.Remove(visual);
            }

            // Items already held are skipped, so each one is attached as a child only once.
            foreach (var item in visualItems)
            {
                if (visuals.Contains(item))
                    continue;
                AddVisualChild(item);
                visuals.Add(item);
            }

            // Sorting after the merge restores Index order whatever order visualItems enumerates
            // in.
            visuals.Sort((a, b) => a.Index.CompareTo(b.Index));

            // The arrange pass then sets the digit width on each item and positions it.
            InvalidateArrange();
        }

        internal void UpdateBackground()
        {
            // Size.Empty has negative-infinity dimensions, which MeasureCore turns into height 0,
            // so the layer is arranged at gutter width and zero height.
            Measure(System.Windows.Size.Empty);
            Arrange(new Rect(DesiredSize));
        }

        /// <inheritdoc/>
        protected override Visual GetVisualChild(int index)
        {
            // With a background, index 0 is the background and item indexes shift down by one.
            if (backgroundVisual != null)
            {
                if (index == 0)
                    return backgroundVisual;
            }

            return visuals[index - (backgroundVisual != null ? 1 : 0)];
        }

        /// <inheritdoc/>
        protected override void ArrangeCore(Rect finalRect)
        {
            base.ArrangeCore(finalRect);

            if (backgroundVisual != null)
            {
                backgroundVisual.Height = finalRect.Height;
            }

            foreach (var visualItem in visuals)
            {
                // Every item gets the current width; the item's setter redraws only when the value
                // actually changes.
                visualItem.LineNumberWidth = GetLineNumberWidth();
            }

            TextEditorView.ArrangeLineNumbersLayer(visuals);
        }

        /// <inheritdoc/>
        protected override Size MeasureCore(Size availableSize)
        {
            double width = GetLineNumbersWidth();
            // An infinite available height is reported as 0, since a measured size must be finite.
            double height = double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height;
            return new Size(width, height);
        }

        private double GetLineModificatorWidth()
        {
            var editor = this.TextEditorView.Editor;
            if (!editor.LineModificatorsVisible)
                return 0;
            // Zero when modificators are hidden; otherwise their width plus left and right
            // padding.
            return editor.LineModificatorWidth + editor.LineModificatorPadding.Horizontal();
        }

        private double GetLineNumberWidth()
        {
            var editor = this.TextEditorView.Editor;

            int maxLineNumber = editor.Lines.Count;
            // Never fewer than two digits, e.g. 5 lines measure as 10 and so two copies of the
            // widest digit, while 1234 lines give four copies.
            maxLineNumber = Math.Max(maxLineNumber, 10);
            return LineNumbersVisualItem.MeasureLineNumberText(
                new string(LineNumbersVisualItem.GetWidestDigitForLineNumbersFont(editor), maxLineNumber.ToString().Length),
                this.TextEditorView.Editor);
        }
    }
}
