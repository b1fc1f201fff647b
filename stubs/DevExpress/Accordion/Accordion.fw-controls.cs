// Stand-in for DevExpress.Xpf.Accordion (DevExpress WPF accordion): AccordionItem, a headed item of the
// accordion control that holds sub items. Compile-only; nothing draws like the real control. Like the real
// AccordionItem it is a TreeViewItem (so the parameter dialog shows its items in a plain WPF TreeView).
using System.Windows.Controls;

namespace DevExpress.Xpf.Accordion
{
    public partial class AccordionItem : TreeViewItem { }
}
