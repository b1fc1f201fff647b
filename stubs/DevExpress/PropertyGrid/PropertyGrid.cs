// Stand-in for DevExpress.Xpf.PropertyGrid (DevExpress WPF property grid): compile-only base types; members as
// the callers use them are added in partial files beside this one.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.PropertyGrid
{
    public partial class PropertyGridControl : Control { }

    public partial class PropertyDefinitionBase : FrameworkContentElement { }

    public partial class PropertyDefinition : PropertyDefinitionBase { }

    public partial class CategoryDefinition : PropertyDefinitionBase { }
}
