// Stand-in for DevExpress.Xpf.Accordion (DevExpress WPF accordion): AccordionItem, a headed item of the
// accordion control that holds sub items. Compile-only; nothing draws like the real control.
using System.Windows.Controls;

namespace DevExpress.Xpf.Accordion
{
    public partial class AccordionItem : HeaderedItemsControl { }
}
