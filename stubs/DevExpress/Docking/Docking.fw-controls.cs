// Stand-in for DevExpress.Xpf.Docking (DevExpress WPF docking): the layout save/restore of DockLayoutManager that
// the user view of 011 (UserView) calls. Compile-only: the real DockLayoutManager writes and reads the panel
// layout as XML; this stand-in keeps the layout declared in XAML and writes or reads no file.
namespace DevExpress.Xpf.Docking
{
    public partial class DockLayoutManager
    {
        public void SaveLayoutToXml(string path) { }

        public void RestoreLayoutFromXml(string path) { }
    }
}
