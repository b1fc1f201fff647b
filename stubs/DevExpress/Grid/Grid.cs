// Stand-in for DevExpress.Xpf.Grid (DevExpress WPF grid and tree list): compile-only base types; members as the
// callers use them are added in partial files beside this one.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    public partial class DataControlBase : Control { }

    public partial class GridControl : DataControlBase { }

    public partial class TreeListControl : DataControlBase { }

    public partial class DataViewBase : Control { }

    public partial class TableView : DataViewBase { }

    public partial class TreeListView : DataViewBase { }

    public partial class ColumnBase : FrameworkContentElement { }

    public partial class GridColumn : ColumnBase { }

    public partial class TreeListColumn : ColumnBase { }

    public partial class TreeListNode { }
}
