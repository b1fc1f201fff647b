// Stand-in for DevExpress.Xpf.Docking (DevExpress WPF docking): compile-only base types; members as the callers
// use them are added in partial files beside this one.
using System.Windows.Controls;

namespace DevExpress.Xpf.Docking
{
    public partial class DockLayoutManager : Control { }

    public partial class BaseLayoutItem : ContentControl { }

    public partial class LayoutPanel : BaseLayoutItem { }

    public partial class LayoutGroup : BaseLayoutItem { }
}
