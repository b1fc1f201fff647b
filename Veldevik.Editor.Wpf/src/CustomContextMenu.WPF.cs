using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// Custom context menu.
    /// </summary>
    [DesignTimeVisible(false)]
    [ToolboxItem(false)]
    [BrowsableAttribute(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class CustomContextMenu : System.Windows.Controls.ContextMenu
    {
        /// <summary>
        /// Defines the default background color of the control.
        /// </summary>
        public static readonly Color DefaultBackgroundColor = Color.FromRgb(253, 253, 253);

        /// <summary>
        /// Defines the default border color of the control.
        /// </summary>
        public static readonly Color DefaultBorderColor = Color.FromRgb(128, 128, 128);

        /// <summary>
        /// Defines a <see cref="BackgroundColor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register(
                nameof(BackgroundColor),
                typeof(Color),
                typeof(CustomContextMenu),
                new System.Windows.UIPropertyMetadata(DefaultBackgroundColor));

        /// <summary>
        /// Defines a <see cref="BorderColor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BorderColorProperty =
            DependencyProperty.Register(
                nameof(BorderColor),
                typeof(Color),
                typeof(CustomContextMenu),
                new System.Windows.UIPropertyMetadata(DefaultBorderColor));

        /// <summary>
        /// Gets or sets a background color of the menu.
        /// </summary>
        public Color BackgroundColor
        {
            // Falls back to DefaultBackgroundColor (253, 253, 253) until a value is set. This is
            // separate from the inherited Background brush, so setting one does not change the
            // other.
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        /// <summary>
        /// Gets or sets a border color of the menu.
        /// </summary>
        public Color BorderColor
        {
            // Falls back to DefaultBorderColor (128, 128, 128) until a value is set. It is
            // independent of the inherited BorderBrush property.
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }
    }
}
