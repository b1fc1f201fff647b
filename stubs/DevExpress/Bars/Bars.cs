// Stand-in for DevExpress.Xpf.Bars and DevExpress.Xpf.Ribbon (DevExpress WPF bars and ribbon): compile-only base
// types; members as the callers use them are added in partial files beside this one.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Bars
{
    public partial class BarItem : FrameworkContentElement { }

    public partial class BarButtonItem : BarItem { }

    public partial class BarCheckItem : BarButtonItem { }

    public partial class BarSplitButtonItem : BarButtonItem { }

    public partial class BarSubItem : BarItem { }

    public partial class BarItemSeparator : BarItem { }

    public partial class BarStaticItem : BarItem { }

    public interface IPopupControl { }

    public partial class PopupMenu : Popup, IPopupControl { }
}

namespace DevExpress.Xpf.Ribbon
{
    public partial class RibbonControl : Control { }

    public partial class RibbonPage : FrameworkContentElement { }
}
