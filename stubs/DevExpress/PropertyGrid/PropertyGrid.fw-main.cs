// Stand-in for DevExpress.Xpf.PropertyGrid (DevExpress WPF property grid): the object the main window's property
// windows edit. Compile-only: nothing draws like the real control.
using System.Windows;

namespace DevExpress.Xpf.PropertyGrid
{
    public partial class PropertyGridControl
    {
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register(nameof(SelectedObject), typeof(object), typeof(PropertyGridControl));

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }
    }
}
