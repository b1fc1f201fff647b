// Stand-in for DevExpress.Xpf.LayoutControl (DevExpress WPF layout control): FlowLayoutControl with its
// controller and item drag-and-drop controller, as far as the column lanes of the column mapping dialog
// (011 DrillDownEditor.cs) use them. Compile-only: it shows no items and starts no drag itself.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.LayoutControl
{
    public partial interface IFlowLayoutControl : IControl { }

    public partial class FlowLayoutControl : StackPanel, IFlowLayoutControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(FlowLayoutControl));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        private PanelControllerBase _controller;

        public PanelControllerBase Controller => _controller ??= CreateController();

        FrameworkElement IControl.Control => this;

        protected virtual PanelControllerBase CreateController()
        {
            return new FlowLayoutController(this);
        }
    }

    public partial class FlowLayoutController : PanelControllerBase
    {
        public bool AllowAutoScrolling { get; set; } = true;

        public FlowLayoutController(IFlowLayoutControl control) : base(control) { }

        protected virtual DragAndDropController CreateItemDragAndDropControler(Point startDragPoint, FrameworkElement dragControl)
        {
            return new FlowLayoutItemDragAndDropController(this, startDragPoint, dragControl);
        }
    }

    public partial class FlowLayoutItemDragAndDropController : DragAndDropController
    {
        public FlowLayoutItemDragAndDropController(Controller controller, Point startDragPoint, FrameworkElement dragControl)
            : base(controller, startDragPoint, dragControl) { }
    }
}
