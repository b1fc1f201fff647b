// Stand-in for DevExpress.Xpf.Accordion (DevExpress WPF accordion): AccordionItem as the parameter dialog of 011
// uses it (a header with child items: the parameter's description and its editor). Compile-only; like the real
// AccordionItem it is a TreeViewItem, so it shows in a plain WPF TreeView.
using System.Windows.Controls;

namespace DevExpress.Xpf.Accordion
{
    public partial class AccordionItem : TreeViewItem { }
}
