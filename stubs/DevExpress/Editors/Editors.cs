// Stand-in for DevExpress.Xpf.Editors (DevExpress WPF editors): compile-only base types; members as the callers
// use them are added in partial files beside this one.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    public partial class BaseEdit : Control { }

    public partial class TextEditBase : BaseEdit { }

    public partial class TextEdit : TextEditBase { }

    public partial class ButtonEdit : TextEdit { }

    public partial class ComboBoxEdit : ButtonEdit { }

    public partial class SpinEdit : ButtonEdit { }

    public partial class PasswordBoxEdit : TextEditBase { }
}

namespace DevExpress.Xpf.Editors.Settings
{
    public partial class BaseEditSettings : DependencyObject { }

    public partial class TextEditSettings : BaseEditSettings { }

    public partial class CheckEditSettings : BaseEditSettings { }

    public partial class MemoEditSettings : TextEditSettings { }
}
