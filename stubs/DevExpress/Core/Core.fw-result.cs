// Stand-in for DevExpress.Xpf.Core members the result view uses: SimpleButton.CornerRadius, the
// LayoutHelper tree search (DevExpress.Xpf.Core.Native) and the GetVisualParent extension.
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Xpf.Core
{
    public partial class SimpleButton
    {
        public CornerRadius CornerRadius { get; set; }
    }

    public static partial class VisualTreeExtensions
    {
        /// <summary>The element's visual parent as a FrameworkElement (null if none).</summary>
        public static FrameworkElement GetVisualParent(this DependencyObject element) =>
            element == null ? null : VisualTreeHelper.GetParent(element) as FrameworkElement;
    }
}

namespace DevExpress.Xpf.Core.Native
{
    public static partial class LayoutHelper
    {
        /// <summary>First element below <paramref name="root"/> (root included) whose Name is <paramref name="name"/>.</summary>
        public static FrameworkElement FindElementByName(DependencyObject root, string name) =>
            FindElement(root, e => e.Name == name);

        /// <summary>First FrameworkElement below <paramref name="root"/> (root included, depth first) matching the predicate.</summary>
        public static FrameworkElement FindElement(DependencyObject root, Predicate<FrameworkElement> predicate)
        {
            if (root == null) return null;
            if (root is FrameworkElement fe && predicate(fe)) return fe;
            int count = root is Visual ? VisualTreeHelper.GetChildrenCount(root) : 0;
            for (int i = 0; i < count; i++)
            {
                FrameworkElement found = FindElement(VisualTreeHelper.GetChild(root, i), predicate);
                if (found != null) return found;
            }
            return null;
        }
    }
}
