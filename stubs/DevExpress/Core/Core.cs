// Stand-in for DevExpress.Xpf.Core (DevExpress WPF): compile-only base types; members as the callers use them
// are added in partial files beside this one. Nothing draws like the real controls.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public partial class ThemedWindow : Window { }

    public partial class SimpleButton : Button { }
}
