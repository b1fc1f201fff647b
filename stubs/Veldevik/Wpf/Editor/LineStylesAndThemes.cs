// Stand-in for the Veldevik WPF editor core (Veldevik.Editor.Wpf; not in this commit): line styles, scroll bar
// annotations and visual theme names that the WPF debug editor (005) uses. Plain compile-only declarations of the
// called members; the holders keep what they are given.
using System.Collections.Generic;
using Veldevik.Common;

namespace Veldevik.Editor.Wpf
{
    /// <summary>How lines of a given style are drawn: colours and gutter image.</summary>
    public class EditLineStyle
    {
        public EditLineStyle(System.Windows.Controls.Control owner)
        {
            Owner = owner;
        }

        public System.Windows.Controls.Control Owner { get; }

        public string Name { get; set; }

        public System.Drawing.Color BackColor { get; set; }

        public System.Drawing.Color ForeColor { get; set; }

        public System.Drawing.Color PenColor { get; set; }

        public int ImageIndex { get; set; } = -1;
    }

    /// <summary>A line style (by its index in the editor's line styles) set on a line or a range.</summary>
    public interface ILineStyle
    {
        int Line { get; }

        int Index { get; }

        IRange Range { get; }
    }

    /// <summary>The line styles set on the lines of a text source.</summary>
    public interface ILineStyles : IEnumerable<ILineStyle>
    {
        void SetLineStyle(int line, int style);

        void SetLineStyle(int line, int priority, int style);

        void SetLineStyle(IRange range, int priority, int style);

        void RemoveLineStyle(int line, int style);

        ILineStyle GetLineStyle(int line, int style);
    }

    public enum ScrollBarAnnotationHorizontalAlignment
    {
        Left,
        Center,
        Right,
    }

    public enum ScrollBarAnnotationVerticalAlignment
    {
        Top,
        Center,
        Bottom,
    }

    /// <summary>How an annotation mark is drawn on the vertical scroll bar.</summary>
    public class ScrollBarAnnotationTypeAppearance
    {
        public ScrollBarAnnotationTypeAppearance(
            ScrollBarAnnotationHorizontalAlignment horizontalAlignment,
            ScrollBarAnnotationVerticalAlignment verticalAlignment,
            System.Windows.Media.Color color,
            double size)
        {
            HorizontalAlignment = horizontalAlignment;
            VerticalAlignment = verticalAlignment;
            Color = color;
            Size = size;
        }

        public ScrollBarAnnotationHorizontalAlignment HorizontalAlignment { get; }

        public ScrollBarAnnotationVerticalAlignment VerticalAlignment { get; }

        public System.Windows.Media.Color Color { get; }

        public double Size { get; }
    }

    /// <summary>The scroll bar annotation appearances by line style index.</summary>
    public class ScrollBarAnnotations
    {
        private readonly Dictionary<int, ScrollBarAnnotationTypeAppearance> lineStyleAppearances = new Dictionary<int, ScrollBarAnnotationTypeAppearance>();

        public void SetLineStyleAnnotationAppearance(int lineStyle, ScrollBarAnnotationTypeAppearance appearance)
        {
            lineStyleAppearances[lineStyle] = appearance;
        }
    }

    public enum VisualThemeImagesColor
    {
        Light,
        Dark,
    }

    /// <summary>One named colour pair of a visual theme.</summary>
    public class VisualThemeColor
    {
        public string Name { get; set; }

        public System.Drawing.Color ForeColor { get; set; }

        public System.Drawing.Color BackColor { get; set; }
    }

    /// <summary>Names of the visual theme colours the debugger data tips take.</summary>
    public static class VisualThemeConsts
    {
        public const string PopupBackgroundNormalColorInternalName = "PopupBackgroundNormal";

        public const string PopupBackgroundHasExpandedItemColorInternalName = "PopupBackgroundHasExpandedItem";

        public const string ItemBackgroundHoveredColorInternalName = "ItemBackgroundHovered";

        public const string ScrollArrowFillDisabledColorInternalName = "ScrollArrowFillDisabled";

        public const string ScrollArrowFillColorInternalName = "ScrollArrowFill";

        public const string ExpandArrowExpandedStrokeColorInternalName = "ExpandArrowExpandedStroke";

        public const string ExpandArrowCollapsedStrokeColorInternalName = "ExpandArrowCollapsedStroke";

        public const string ExpandArrowExpandedFillColorInternalName = "ExpandArrowExpandedFill";

        public const string ExpandArrowCollapsedFillColorInternalName = "ExpandArrowCollapsedFill";

        public const string PopupBorderColorInternalName = "PopupBorder";

        public const string ItemTextNormalColorInternalName = "ItemTextNormal";

        public const string ItemTextHasExpandedItemColorInternalName = "ItemTextHasExpandedItem";
    }
}
