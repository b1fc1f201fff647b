using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;

using Veldevik.Common;
using Veldevik.Syntax;

using Point = System.Drawing.Point;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// Represents a minimap that displays a scaled-down view of the text.
    /// </summary>
    public class Minimap : IMinimap, IUpdate, IDisposable
    {
        private MinimapOptions options = EditConsts.DefaultMinimapOptions;
        private bool visible;
        private bool isDragging;
        private bool isScrolling;
        private bool allowDrag;
        private bool allowScroll = true;
        private int scrollPos = -1;
        private double windowLine;
        private double draggingPos;
        private TextEditor owner;
        private int updateCount;
        private int borderWidth = EditConsts.DefaultRulerHitWidth;
        private int minimumWidth = EditConsts.DefaultMinimapMinWidth;

        /// <summary>
        /// Initializes a new instance of the <see cref="Minimap"/> class.
        /// </summary>
        public Minimap()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Minimap"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public Minimap(TextEditor owner)
            : this()
        {
            this.owner = owner;
        }

        /// <summary>
        /// Gets or sets options.
        /// </summary>
        public virtual MinimapOptions Options
        {
            get
            {
                return options;
            }

            set
            {
                if (options != value)
                {
                    options = value;
                    OnOptionsChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether minimap area should be painted.
        /// </summary>
        [DefaultValue(false)]
        [Description("Gets or sets a value indicating whether minimap area should be painted.")]
        public virtual bool Visible
        {
            get
            {
                return visible;
            }

            set
            {
                if (visible != value)
                {
                    visible = value;
                    OnVisibleChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is dragging.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsDragging
        {
            get
            {
                return isDragging;
            }

            set
            {
                if (isDragging != value)
                {
                    isDragging = value;
                    if (isDragging)
                    {
                        // Records the minimap layer's left edge at drag start; DragTo then
                        // replaces it with the border's new x.
                        var point = owner.TextView.MinimapLayer
                            .TranslatePoint(new(0, 0), owner.TextView);
                        draggingPos = point.X;
                    }

                    OnIsDragingChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is scrolling.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsScrolling
        {
            get
            {
                return isScrolling;
            }

            set
            {
                if (isScrolling != value)
                {
                    isScrolling = value;
                    OnIsScrollingChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether drag operation
        /// can performed to "Minimap".
        /// </summary>
        [DefaultValue(false)]
        [Description(
            "Indicates whether drag operation can performed to \"Minimap\".")]
        public virtual bool AllowDrag
        {
            get
            {
                return allowDrag;
            }

            set
            {
                if (allowDrag != value)
                {
                    allowDrag = value;
                    OnAllowDragChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether scroll operation
        /// can be performed.
        /// </summary>
        [DefaultValue(true)]
        [Description(
            "Indicates whether scroll operation can performed to \"Minimap\".")]
        public virtual bool AllowScroll
        {
            get
            {
                return allowScroll;
            }

            set
            {
                if (allowScroll != value)
                {
                    allowScroll = value;
                    OnAllowScrollChanged();
                }
            }
        }

        /// <summary>
        /// Gets tooltip text at the specified position.
        /// </summary>
        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "It is not used")]
        public virtual string GetHint(int x, int y)
        {
            // A zero scale would make GetDisplayPoint divide by zero, so no hint is built at all.
            if (owner.MinimapScale == 0d)
                return string.Empty;

            Point point = GetDisplayPoint(y);
            // A pointer below the last display line gets no hint.
            if (point.Y >= owner.DisplayLines.DisplayCount)
                return string.Empty;

            var sb = new System.Text.StringBuilder();
            point = owner.DisplayLines.DisplayPointToPoint(point);
            // The hint covers at most DefaultMinimapHintLines + 1 lines from the pointed line,
            // clamped to the last line of the text.
            int n = Math.Min(owner.Lines.Count - 1, point.Y + EditConsts.DefaultMinimapHintLines);

            int count = 0;

            bool filtered = owner.DisplayLines.AllowHiddenLines;

            for (int i = point.Y; i <= n; i++)
            {
                IStringItem stringItem = owner.Lines.GetItem(i);

                // Lines with no item are skipped and add nothing to the hint.
                if (stringItem is null)
                    continue;

                string str;
                // A filtered-out collapsed line is shown as a single null character and does not
                // count toward the line limit, so the loop still ends at n.
                bool filter = filtered && (stringItem.State & StringState.FilteredOutCollapsed) != 0;

                if (filter)
                    str = "\0";
                else
                    str = stringItem.String;

                // The final line is added without a trailing line break.
                if (count >= EditConsts.DefaultMinimapHintLines || i == n)
                {
                    sb.AppendFormat("{0}", str);
                    break;
                }
                else
                {
                    sb.AppendFormat("{0}{1}", str, "\r\n");

                    if (!filter)
                        count++;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets a display rendering line index, which display point
        /// is calculated from the minimap coordinates.
        /// </summary>
        public virtual int GetDisplayLine(int y)
        {
            return GetDisplayPoint(y).Y;
        }

        /// <summary>
        /// Gets a display rendering point, which display point
        /// is calculated from the minimap coordinates.
        /// </summary>
        public Point GetDisplayPoint(int y)
        {
            // Maps a minimap y to a display point. The map start tracks the editor's scroll
            // position in proportion to how far it has scrolled.
            int lineCount = owner.DisplayLines.Count;
            int linesInView = owner.LinesInHeight;
            int linesInMap = (int)Math.Round(linesInView / owner.MinimapScale);
            int start = Convert.ToInt32(owner.TextView.VerticalOffset / owner.LineHeight);
            double dy;

            if (linesInMap < lineCount)
            {
                float factor = Math.Min(1, start / (float)(lineCount - linesInView));
                start = (int)Math.Round((lineCount - (linesInView / owner.MinimapScale)) * factor);
            }
            else
            {
                // Everything fits in the map, so it always starts at the first line.
                start = 0;
            }

            // Dividing by the scale turns minimap pixels into editor pixels below the map's first
            // line.
            dy = owner.DisplayToScreen(0, start).Y + (y / owner.MinimapScale);
            return owner.ScreenToDisplay(owner.GutterWidth, dy);
        }

        /// <summary>
        /// Cancels "Minimap" dragging.
        /// </summary>
        public virtual void CancelDragging()
        {
            if (IsDragging)
            {
                // Hides the drag preview, then applies the drag to the width. A leftward move
                // gives a positive x and widens the map, never below minimumWidth.
                owner.TextView.MinimapDragLayer.Hide();

                var point = owner.TextView.MinimapLayer
                    .TranslatePoint(new(0, 0), owner.TextView);
                int x = (int)(point.X - draggingPos);

                if (x != 0)
                    owner.MinimapWidth = Math.Max(owner.MinimapWidth + x, minimumWidth);
            }

            // Safe to reach when not dragging, since the setter ignores an unchanged value.
            IsDragging = false;
        }

        /// <summary>
        /// Cancels "Minimap" scrolling.
        /// </summary>
        public virtual void CancelScrolling()
        {
            IsScrolling = false;
        }

        /// <summary>
        /// Indicates whether point is contained in the minimap area.
        /// </summary>
        public virtual bool Contains(int x, int y)
        {
            return false;
        }

        /// <summary>
        /// Indicates whether point is contained in the minimap border area.
        /// </summary>
        public virtual bool ContainsBorder(double x, double y)
        {
            var point = owner.TextView
                .TranslatePoint(new(x, y), owner.TextView.MinimapLayer);

            // The hit width of the border is passed through DisplayScaling.AutoScale.
            return point.X >= 0 && point.X < DisplayScaling
                .AutoScale(borderWidth);
        }

        /// <summary>
        /// Repositions minimap border when dragging.
        /// </summary>
        public virtual void DragTo(double x, double y)
        {
            var point = owner.TextView.MinimapLayer
                .TranslatePoint(new(0, 0), owner.TextView);
            // Keeps at least minimumWidth. Example: layer at 600, width 200, minimum 50 gives x at
            // most 750.
            x = Math.Min(x, point.X + owner.MinimapWidth - minimumWidth);

            // The preview moves only once the border is at least a whole pixel away from the
            // layer's edge.
            if ((int)(x - point.X) != 0)
            {
                owner.TextView.MinimapDragLayer.Show(x);
                draggingPos = x;
            }
        }

        /// <summary>
        /// Scroll the text editor view, which point is calculated
        /// from the minimap coordinates.
        /// </summary>
        public virtual void ScrollTo(double x, double y)
        {
            // max is the free track the view frame can travel over in the minimap.
            double max = owner.ClientHeight - owner.TextView.MinimapLayer.CurrentFrameRect.Height;

            if (max <= 0)
                return;

            // Maps pixel travel since OnClick to lines. Example: a 400 px track, 2000 lines and a
            // 20 px move give 100 lines, added to the origin stored in windowLine.
            int delta = (int)Math.Round((y - scrollPos) * owner.DisplayLines.Count / max);

            owner.Scrolling.WindowOriginY = windowLine + delta;
        }

        /// <summary>
        /// Scroll text editor view to specified minimap coordinates.
        /// </summary>
        public virtual void OnClick(Point pos)
        {
            if (owner.MinimapScale == 0d)
                return;

            Rect rect = owner.TextView.MinimapLayer.CurrentFrameRect;

            // The field is set directly so that OnIsScrollingChanged does not clear the scrollPos
            // and windowLine anchor set just below.
            isScrolling = pos.Y >= rect.Top && pos.Y <= rect.Bottom;
            windowLine = owner.Scrolling.WindowOriginY;

            if (isScrolling)
                scrollPos = pos.Y;
            else
                scrollPos = -1;

            // The clicked line is brought into view whether or not the click hit the view frame.
            pos = GetTextPoint(pos.Y);
            owner.MakeVisible(pos, true);
        }

        /// <summary>
        /// Gets suspended layout update count.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int UpdateCount
        {
            get
            {
                return updateCount;
            }
        }

        /// <summary>
        /// Increases update counter by 1.
        /// </summary>
        public virtual int BeginUpdate()
        {
            updateCount++;
            return updateCount;
        }

        /// <summary>
        /// Decreases update counter by 1. Updates the object content, if update
        /// counter equals 0.
        /// </summary>
        public virtual int EndUpdate()
        {
            // Update runs only when the count returns to zero, so nested Begin/End pairs give one
            // update.
            updateCount--;
            if (updateCount == 0)
                Update();

            return updateCount;
        }

        /// <summary>
        /// Increases update counter by 1.
        /// </summary>
        public virtual int DisableUpdate()
        {
            updateCount++;
            return updateCount;
        }

        /// <summary>
        /// Decreases update counter by 1.
        /// </summary>
        public virtual int EnableUpdate()
        {
            // Unlike EndUpdate, this never calls Update.
            updateCount--;
            return updateCount;
        }

        /// <summary>
        /// Updates an object content, if update counter equals 0.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Performs tasks associated with freeing, releasing, or resetting
        /// unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs tasks associated with freeing, releasing, or resetting
        /// managed and unmanaged resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <inheritdoc/>
        protected virtual void OnIsDragingChanged()
        {
        }

        /// <inheritdoc/>
        protected virtual void OnIsScrollingChanged()
        {
            // Clears the anchor that OnClick records for ScrollTo.
            scrollPos = -1;
            windowLine = 0;
        }

        /// <inheritdoc/>
        protected virtual void OnAllowDragChanged()
        {
        }

        /// <inheritdoc/>
        protected virtual void OnAllowScrollChanged()
        {
        }

        /// <inheritdoc/>
        protected virtual void OnOptionsChanged()
        {
            Update();
        }

        /// <inheritdoc/>
        protected virtual void OnVisibleChanged()
        {
            Update();
        }

        private Point GetTextPoint(int y)
        {
            Point point = GetDisplayPoint(y);
            return owner.DisplayLines.DisplayPointToPoint(point);
        }
    }
}
