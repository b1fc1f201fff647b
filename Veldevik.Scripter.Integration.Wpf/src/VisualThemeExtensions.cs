/*
 * Converts a visual theme's named colors into the brushes of a data tip XAML theme.
 * GetDataTipTheme starts from a new XamlTheme and copies three background colors and nine
 * foreground colors, each into one named brush. A color the theme lacks, or one equal to
 * Color.Empty, leaves that brush as the new XamlTheme already holds it.
 */
using System.Drawing;
using System.Windows.Media;
using Veldevik.Editor.Wpf;
using Veldevik.Scripter.Debugger.UI.Wpf;
using Brush = System.Windows.Media.Brush;
using Color = System.Drawing.Color;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Extension methods for <see cref="IVisualTheme"/>.
    /// </summary>
    public static class VisualThemeExtensions
    {
        /// <summary>
        /// Returns a value based on a visual theme.
        /// </summary>
        /// <param name="theme">Visual theme.</param>
        /// <returns>Data tip theme.</returns>
        public static XamlTheme GetDataTipTheme(this IVisualTheme theme)
        {
            // A new XamlTheme is built on each call, and each brush is a new SolidColorBrush, so
            // results from separate calls share no brush objects.
            var xamlTheme = new XamlTheme();

            // The three background brushes use the entry's BackColor: the popup's normal and
            // has-expanded-item backgrounds, and the hovered item.
            SetBackBrush(
                theme,
                xamlTheme,
                VisualThemeConsts.PopupBackgroundNormalColorInternalName,
                XamlThemeConsts.DataTipBackgroundBrushNormal);

            SetBackBrush(
                theme,
                xamlTheme,
                VisualThemeConsts.PopupBackgroundHasExpandedItemColorInternalName,
                XamlThemeConsts.DataTipBackgroundBrushHasExpandedItem);

            SetBackBrush(
                theme,
                xamlTheme,
                VisualThemeConsts.ItemBackgroundHoveredColorInternalName,
                XamlThemeConsts.DataTipHoveredItemBackgroundBrush);

            // The remaining nine use ForeColor, including the border and both text brushes, even
            // where the brush fills a shape such as the scroll and expand arrows.
            SetForeBrush(
                theme,
                xamlTheme,
                VisualThemeConsts.ScrollArrowFillDisabledColorInternalName,
                XamlThemeConsts.DataTipScrollArrowFillBrushDisabled);

            SetForeBrush(
                theme,
                xamlTheme,
                VisualThemeConsts.ScrollArrowFillColorInternalName,
                XamlThemeConsts.DataTipScrollArrowFillBrush);

            SetForeBrush(
                theme,
                xamlTheme,
                VisualThemeConsts.ExpandArrowExpandedStrokeColorInternalName,
                XamlThemeConsts.DataTipExpandArrowExpandedStrokeBrush);

            SetForeBrush(
                theme,
                xamlTheme,
                VisualThemeConsts.ExpandArrowCollapsedStrokeColorInternalName,
                XamlThemeConsts.DataTipExpandArrowCollapsedStrokeBrush);

            SetForeBrush(
                theme,
                xamlTheme,
                VisualThemeConsts.ExpandArrowExpandedFillColorInternalName,
                XamlThemeConsts.DataTipExpandArrowExpandedFillBrush);

            SetForeBrush(
                theme,
                xamlTheme,
                VisualThemeConsts.ExpandArrowCollapsedFillColorInternalName,
                XamlThemeConsts.DataTipExpandArrowCollapsedFillBrush);

            SetForeBrush(
                theme,
                xamlTheme,
                VisualThemeConsts.PopupBorderColorInternalName,
                XamlThemeConsts.DataTipBorderBrush);

            SetForeBrush(
                theme,
                xamlTheme,
                VisualThemeConsts.ItemTextNormalColorInternalName,
                XamlThemeConsts.DataTipTextBrushNormal);

            SetForeBrush(
                theme,
                xamlTheme,
                VisualThemeConsts.ItemTextHasExpandedItemColorInternalName,
                XamlThemeConsts.DataTipTextBrushHasExpandedItem);

            return xamlTheme;
        }

        /// <summary>
        /// Looks the entry up by name and writes the brush only when the entry exists and its
        /// ForeColor differs from Color.Empty. A missing or unset color therefore leaves brushName
        /// untouched instead of failing. The entry is looked up again for each test and for the
        /// read.
        /// </summary>
        private static void SetForeBrush(IVisualTheme theme,  XamlTheme xamlTheme, string colorName, string brushName)
        {
            if (theme[colorName] != null && theme[colorName].ForeColor != Color.Empty)
            {
                xamlTheme[brushName] = GetBrush(theme[colorName].ForeColor!);
            }
        }

        /// <summary>
        /// Same rule as SetForeBrush, reading BackColor instead.
        /// </summary>
        private static void SetBackBrush(IVisualTheme theme, XamlTheme xamlTheme, string colorName, string brushName)
        {
            if (theme[colorName] != null && theme[colorName].BackColor != Color.Empty)
            {
                xamlTheme[brushName] = GetBrush(theme[colorName].BackColor!);
            }
        }

        private static void GetBackBrush(IVisualTheme theme, XamlTheme xamlTheme, string colorName, string brushName)
        {
            if (theme[colorName] != null)
            {
                theme[colorName].BackColor = GetColor((Brush)xamlTheme[brushName]!);
            }
        }

        /// <summary>
        /// Copies alpha, red, green and blue one to one, so ARGB 255,30,30,30 gives an opaque
        /// dark-gray WPF brush.
        /// </summary>
        private static SolidColorBrush GetBrush(Color color)
        {
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        private static Color GetColor(Brush brush)
        {
            var color = ((SolidColorBrush)brush).Color;
            return Color.FromArgb(color.R, color.G, color.B);
        }
    }
}
