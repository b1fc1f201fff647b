/*
 * Renders each ReferenceBadgeData item as a Border built in code rather than from a data template.
 * The constructor switches the items panel to a horizontal WrapPanel, so badges flow onto new
 * lines when space runs out. PrepareContainerForItemOverride then fills every generated
 * ContentPresenter with a coloured Border holding a TextBlock.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ApplicationLogic;

namespace Framework.GUI.Controls.DataObjectEditors
{
    /// <summary>
    /// Shows ReferenceBadgeData items side by side as small coloured badges (colour of the referenced node,
    /// node name as tool tip). With HasEvents false the badges only show and take no mouse input.
    /// </summary>
    public class ReferenceBadgesControl : ItemsControl
    {
        /// <summary>
        /// Read when each container is prepared, so a later change affects only badges prepared
        /// after it.
        /// </summary>
        public bool HasEvents { get; set; } = true;

        public ReferenceBadgesControl()
        {
            var panel = new FrameworkElementFactory(typeof(WrapPanel));
            panel.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            // Items of any other type keep the presentation set up by the base call.
            if (element is ContentPresenter presenter && item is ReferenceBadgeData badge)
            {
                var converter = new GUIToolbox.Converter.ColorContainerConverter();
                // Both colours come from the badge's colour containers. An empty or null node name
                // falls back to the badge's RefIndex as the text.
                presenter.Content = new Border
                {
                    Margin = new Thickness(2, 2, 0, 2),
                    Padding = new Thickness(4, 0, 4, 0),
                    CornerRadius = new CornerRadius(3),
                    Background = new SolidColorBrush(converter.ColorFromContainer(badge.BackGroundColor)),
                    ToolTip = badge.ToolTip,
                    Visibility = badge.IsVisible ? Visibility.Visible : Visibility.Collapsed,
                    IsHitTestVisible = HasEvents,
                    Child = new TextBlock
                    {
                        Text = string.IsNullOrEmpty(badge.AppNodeDisplayName) ? badge.RefIndex.ToString() : badge.AppNodeDisplayName,
                        FontSize = 10,
                        Foreground = new SolidColorBrush(converter.ColorFromContainer(badge.ForeGroundColor)),
                    },
                };
                // Clears any template, so the presenter shows the Border itself.
                presenter.ContentTemplate = null;
            }
        }
    }
}
