// Stand-in for DevExpress.Xpf.Core members the result view uses: SimpleButton.CornerRadius, the
// LayoutHelper tree search (DevExpress.Xpf.Core.Native) and the GetVisualParent extension.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    public partial class SimpleButton
    {
        public CornerRadius CornerRadius { get; set; }
    }

    public static partial class VisualTreeExtensions
    {
        public static FrameworkElement GetVisualParent(this DependencyObject element)
        {
            return null;
        }
    }
}

namespace DevExpress.Xpf.Core.Native
{
    public static partial class LayoutHelper
    {
        public static FrameworkElement FindElementByName(DependencyObject root, string name)
        {
            return null;
        }

        public static FrameworkElement FindElement(DependencyObject root, Predicate<FrameworkElement> predicate)
        {
            return null;
        }
    }
}
