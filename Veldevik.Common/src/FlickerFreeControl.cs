using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Represents a flicker-free control with support for buffered graphics and transparent background.
    /// </summary>
    public class FlickerFreeControl : Control
    {
        /// <summary>
        /// Rendering mode for the background of the control when <see cref="Transparent"/> is set to <b>True</b>.
        /// </summary>
        public enum BackgroundRenderingMode
        {
            /// <summary>
            /// Background is not rendered.
            /// </summary>
            None,

            /// <summary>
            /// Use automatic style based rendering.
            /// </summary>
            Default,

            /// <summary>
            /// Simulates the parent background.
            /// </summary>
            Internal,
        }

        /// <summary>
        /// Default background rendering mode.
        /// </summary>
        public static BackgroundRenderingMode DefaultBackgroundRenderingMode = BackgroundRenderingMode.Default;

        /// <summary>
        /// Default value of <see cref="UseBufferedGraphics"/> property.
        /// </summary>
        public static bool DefaultUseBufferedGraphics = true;

        /// <summary>
        /// These styles are what the buffered path depends on; the SetStyle override below refuses
        /// to clear them while buffering is on.
        /// </summary>
        private const ControlStyles BufferedStyles =
            ControlStyles.UserPaint |
            ControlStyles.AllPaintingInWmPaint;

        private readonly bool designMode;
        private BufferedGraphicsContext? context;
        private BufferedGraphics? buffer;
        private bool transparent;
        private TiledImageBackground? tiledImageBackground;
        private bool useBufferedGraphics = DefaultUseBufferedGraphics;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlickerFreeControl"/> class.
        /// </summary>
        public FlickerFreeControl()
        {
            // Captured once at construction because the DesignMode property is usually false until
            // the control is sited, so the license usage mode is checked as well.
            designMode = DesignMode || (LicenseManager.UsageMode == LicenseUsageMode.Designtime);

            // Reads the field initialized from DefaultUseBufferedGraphics, so changing that static
            // affects only controls created afterwards.
            if (UseBufferedGraphics)
                InitBufferedGraphics();
        }

        /// <summary>
        /// Occurs when control should paint its background in transparent mode.
        /// </summary>
        [Category("Appearance")]
        [Description("Occurs when control should paint its background in transparent mode.")]
        public event PaintEventHandler? PaintBackground;

        /// <summary>
        /// Gets a value indicating whether control is in design mode.
        /// </summary>
        [Browsable(false)]
        public virtual bool IsDesignMode
        {
            get
            {
                return designMode;
            }
        }

        /// <summary>
        /// Gets or sets the background rendering mode for the control.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the background rendering mode for the control.")]
        [DefaultValue(typeof(BackgroundRenderingMode), "Internally")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual BackgroundRenderingMode? BackgroundRendering
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether control background is dark (light foreground color can be used on a control).
        /// Good for adjusting colors to dark themes.
        /// </summary>
        /// <value><c>true</c> if control background is dark; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public virtual bool IsDarkBackground
        {
            get
            {
                return ColorHelper.IsDark(BackColor);
            }
        }

        /// <summary>
        /// Gets or sets a boolean value that indicates whether control should draw its background.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets a boolean value that indicates whether control should draw its background.")]
        [DefaultValue(false)]
        public virtual bool Transparent
        {
            get
            {
                return transparent;
            }

            set
            {
                if (Transparent == value)
                    return;
                transparent = value;

                OnTransparentChanged();
            }
        }

        /// <summary>
        /// Gets or sets a boolean value that indicates whether back buffer should be used when drawing the control.
        /// Buffered graphics can improve performance when the control draws itself many times.
        /// Also it removes flickering.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool UseBufferedGraphics
        {
            get
            {
                return useBufferedGraphics;
            }

            set
            {
                if (UseBufferedGraphics == value)
                    return;

                useBufferedGraphics = value;

                if (UseBufferedGraphics)
                    InitBufferedGraphics();
                else
                    InitUnbufferedGraphics();
            }
        }

        /// <summary>
        /// Gets bool value whether control is transparent. The control will be transparent when
        /// <see cref="Transparent"/> is True.
        /// </summary>
        protected virtual bool IsTransparent
        {
            get
            {
                return Transparent;
            }
        }

        /// <summary>
        /// Gets the styles as string.
        /// </summary>
        /// <returns>A string containing all enabled styles.</returns>
        public string GetStylesAsString()
        {
            var values = Enum.GetValues(typeof(ControlStyles))
                .Cast<ControlStyles>()
                .Where(s => GetStyle(s))
                .Select(s => s.ToString());
            return string.Join(", ", values);
        }

        internal void DoPaintBackground(PaintEventArgs e, Rectangle rectangle)
        {
            DoPaintBackground(e, rectangle, BackColor, Point.Empty);
        }

        internal void DoPaintBackground(PaintEventArgs e, Rectangle rectangle, Color backColor)
        {
            DoPaintBackground(e, rectangle, backColor, Point.Empty);
        }

        internal void PaintTransparentBackground(PaintEventArgs e, Rectangle rectangle)
        {
            PaintTransparentBackground(e, rectangle, null);
        }

        internal void PaintTransparentBackground(
            PaintEventArgs e,
            Rectangle rectangle,
            Region? transparentRegion)
        {
            var graphics = e.Graphics;
            var parent = Parent;
            // A null answer from the helper is treated the same as false, which sends painting
            // down the parent-repaint path.
            var buttonRenderer = ControlUtilities.GetRenderTransparencyWithVisualStyles(parent) ?? false;

            if (parent != null)
            {
                if (Application.RenderWithVisualStyles && buttonRenderer)
                {
                    // The graphics state is saved only when a clip region is applied, so the
                    // finally block restores only what was changed.
                    GraphicsState? gInitialState = null;

                    if (transparentRegion != null)
                        gInitialState = graphics.Save();

                    try
                    {
                        if (transparentRegion != null)
                            graphics.Clip = transparentRegion;
                        ButtonRenderer.DrawParentBackground(graphics, rectangle, this);
                    }
                    finally
                    {
                        if (gInitialState != null)
                        {
                            graphics.Restore(gInitialState);
                        }
                    }
                }
                else
                {
                    // The parent's full area, expressed in this control's coordinates; only its
                    // offset is used, to move the clip region into parent coordinates and back.
                    var clipBounds = new Rectangle(
                        -Left,
                        -Top,
                        parent.Width,
                        parent.Height);
                    // The requested rectangle shifted into parent coordinates. For example, with
                    // the control at Left 10, Top 5, the rectangle (0,0,20,20) becomes
                    // (10,5,20,20).
                    var paintBounds = new Rectangle(
                        rectangle.Left + Left,
                        rectangle.Top + Top,
                        rectangle.Width,
                        rectangle.Height);
                    var state = e.Graphics.Save();
                    try
                    {
                        // Shifts drawing so that the parent paints itself at its own coordinates
                        // while the pixels land under this control.
                        e.Graphics.TranslateTransform(-Left, -Top);
                        using var recreated = new PaintEventArgs(e.Graphics, paintBounds);
                        if (transparentRegion != null)
                        {
                            recreated.Graphics.Clip = transparentRegion;
                            // The region arrives in this control's coordinates; after the
                            // transform it has to be moved by (Left, Top) to line up with what the
                            // parent draws.
                            recreated.Graphics.TranslateClip(-clipBounds.X, -clipBounds.Y);
                        }

                        try
                        {
                            // The parent's background is painted first and its foreground on top,
                            // as in a normal paint, to copy what is visible behind this control.
                            InvokePaintBackground(parent, recreated);
                            InvokePaint(parent, recreated);
                        }
                        finally
                        {
                            if (transparentRegion != null)
                            {
                                // Undoes the clip translation before the saved state is restored,
                                // keeping the clip balanced even if the parent's paint throws.
                                recreated.Graphics.TranslateClip(
                                    clipBounds.X,
                                    clipBounds.Y);
                            }
                        }
                    }
                    finally
                    {
                        e.Graphics.Restore(state);
                    }
                }
            }
            else
            {
                // With no parent there is nothing to imitate, so the system control color is used.
                graphics.FillRectangle(SystemBrushes.Control, rectangle);
            }
        }

        internal void DoPaintBackground(PaintEventArgs e, Rectangle rectangle, Color backColor, Point scrollOffset)
        {
            if (IsTransparent)
            {
                // A transparent path is taken only when the color is partly see-through and the
                // control supports transparent back colors, or when the background image has
                // transparency; otherwise the color is filled as usual.
                if (RenderColorTransparent(backColor) || DrawingUtilities.IsImageTransparent(BackgroundImage))
                {
                    PaintTransparentBackground(e, rectangle);
                    return;
                }

                PaintBackColor(e, rectangle, backColor);
            }
            else
            {
                PaintBackColor(e, rectangle, backColor);
            }
        }

        /// <summary>
        /// Specifies a control style.
        /// </summary>
        /// <param name="flag">The control style to set.</param>
        /// <param name="value"><c>true</c> to apply the specified style to the control; otherwise, <c>false</c>.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected new void SetStyle(ControlStyles flag, bool value)
        {
            // While buffering is on, any request to clear UserPaint or AllPaintingInWmPaint is
            // dropped, and the rest of the flags still apply. A call that asks to clear only those
            // styles does nothing.
            if (!value && UseBufferedGraphics)
            {
                flag &= ~BufferedStyles;

                if (flag == 0)
                    return;
            }

            base.SetStyle(flag, value);
        }

        /// <summary>
        /// Initializes <see cref="UseBufferedGraphics"/> styles.
        /// </summary>
        protected virtual void InitBufferedGraphics()
        {
            // Double buffering is handled by the private buffer, so the built-in
            // OptimizedDoubleBuffer is turned off to avoid buffering twice. ResizeRedraw repaints
            // the whole control after a size change.
            SetStyle(BufferedStyles, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
            ResizeRedraw = true;
        }

        /// <summary>
        /// Initializes unbuffered graphics styles.
        /// </summary>
        protected virtual void InitUnbufferedGraphics()
        {
            // UserPaint is kept on, so OnPaint still runs; only the paint-everything-in-WM_PAINT
            // style is dropped, so the system erases the background again.
            Utilities.Dispose(ref buffer);
            SetStyle(ControlStyles.AllPaintingInWmPaint, false);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // In buffered mode the background is drawn into the buffer from OnPaint, and skipping
            // it here prevents a separate erase that would flicker.
            if (!UseBufferedGraphics)
                base.OnPaintBackground(e);
        }

        protected virtual void OnPaint(Rectangle bounds, Graphics graphics)
        {
        }

        /// <summary>
        /// Default <see cref="OnPaintBackground"/> implementation.
        /// <param name="pe">Specifies information about a control being painted.</param>
        /// <param name="r">Control's rectangle (maybe, client rectangle).</param>
        /// </summary>
        protected virtual void DefaultPaintBackground(PaintEventArgs pe, Rectangle r)
        {
            if (IsTransparent)
            {
                // A per-control setting takes priority; a null value falls back to the shared
                // static default.
                BackgroundRenderingMode bm = BackgroundRendering ?? DefaultBackgroundRenderingMode;

                switch (bm)
                {
                    case BackgroundRenderingMode.None:
                        // Do nothing
                        break;
                    case BackgroundRenderingMode.Default:
                        try
                        {
                            BaseOnPaintBackground(pe);
                        }
                        catch (Exception e)
                        {
                            // Set to internal automatically
                            if (DefaultBackgroundRenderingMode == BackgroundRenderingMode.Default)
                            {
                                // After a failure of the native background paint, this switches
                                // the shared default for every control that has not set its own
                                // mode, so later paints use the internal simulation.
                                DefaultBackgroundRenderingMode = BackgroundRenderingMode.Internal;
                            }

                            if (BackgroundRendering == BackgroundRenderingMode.Default)
                                BackgroundRendering = BackgroundRenderingMode.Internal;

                            Utilities.Nop(e);
                        }

                        break;
                    case BackgroundRenderingMode.Internal:
                        DoPaintBackground(pe, r);

                        // Render background image if required
                        if (BackgroundImage != null)
                        {
                            // Created lazily and kept for reuse; it is disposed together with the
                            // control.
                            tiledImageBackground ??= new();

                            tiledImageBackground.SetImage(
                                BackgroundImage,
                                BackgroundImageLayout,
                                ClientRectangle);
                            var img = tiledImageBackground.BackgroundImage;
                            if (img != null)
                            {
                                pe.Graphics.DrawImageUnscaled(img, Point.Empty);
                            }
                        }

                        break;
                    default:
                        break;
                }
            }
            else
            {
                DoPaintBackground(pe, r);
            }

            // Raised in every mode, including None, but RaisePaintBackgroundEvent fires only while
            // the control is transparent.
            RaisePaintBackgroundEvent(pe);
        }

        /// <summary>
        /// Paint control's background using native OnPaintBackground.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"></see> that contains information about the
        /// control to paint.</param>
        protected virtual void BaseOnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        /// <summary>
        /// Raises <see cref="PaintBackground"/> event.
        /// </summary>
        /// <param name="e">An argument.</param>
        protected virtual void RaisePaintBackgroundEvent(PaintEventArgs e)
        {
            if (IsTransparent)
            {
                PaintBackground?.Invoke(this, e);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            void InternalPaint(PaintEventArgs pe, Rectangle r)
            {
                DefaultPaintBackground(pe, r);
                OnPaint(pe.ClipRectangle, pe.Graphics);
            }

            var bounds = e.ClipRectangle;
            var r = ClientRectangle;
            // An empty invalid area has nothing to draw and also avoids clipping the buffer to an
            // empty rectangle.
            if (bounds.IsEmpty)
            {
                return;
            }

            if (UseBufferedGraphics)
            {
                context ??= BufferedGraphicsManager.Current;

                // The buffer is the size of the client area and is allocated once, then reused
                // until OnResize throws it away.
                buffer ??= context.Allocate(e.Graphics, r);
                var g = buffer.Graphics;
                // The buffer is reused across paints, so the clip left over from the previous
                // paint is reset and narrowed to the current invalid area.
                g.ResetClip();
                g.IntersectClip(bounds);
                InternalPaint(new(g, e.ClipRectangle), r);
                // Copies the buffer to the screen in one step; this is what removes flicker.
                buffer.Render(e.Graphics);
            }
            else
            {
                // Without buffering, the background comes from the base OnPaintBackground instead
                // of DefaultPaintBackground.
                OnPaint(e.ClipRectangle, e.Graphics);
            }

            base.OnPaint(e);
        }

        protected virtual void OnTransparentChanged()
        {
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // A buffer sized for the old client area would be wrong, so it is dropped and
            // reallocated on the next paint.
            buffer?.Dispose();
            buffer = null;

            if (UseBufferedGraphics)
                Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Utilities.Dispose(ref tiledImageBackground);
                Utilities.Dispose(ref buffer);
            }

            base.Dispose(disposing);
        }

        private static void PaintBackColor(PaintEventArgs e, Rectangle rectangle, Color backColor)
        {
            // A fully transparent color draws nothing, so the fill is skipped.
            if (backColor.A > 0)
            {
                // Paint background color
                using var backBrush = new SolidBrush(backColor);
                e.Graphics.FillRectangle(backBrush, rectangle);
            }
        }

        private bool RenderColorTransparent(Color c)
        {
            return GetStyle(ControlStyles.SupportsTransparentBackColor) && (c.A < 255);
        }
    }
}
