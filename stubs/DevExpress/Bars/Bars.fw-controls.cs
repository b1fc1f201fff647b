// Stand-in for DevExpress.Xpf.Bars (DevExpress WPF bars): the Command of a bar item, as the property view of 011
// sets it on its row menu items. Compile-only.
using System.Windows;
using System.Windows.Input;

namespace DevExpress.Xpf.Bars
{
    public partial class BarItem
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(BarItem));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }
}
