// Stand-in for DevExpress.Xpf.LayoutControl (DevExpress WPF layout control): FlowLayoutControl with its
// controller and item drag-and-drop controller, as far as the column lanes of the column mapping dialog
// (011 DrillDownEditor.cs) use them. Compile-only: the panel stacks its items and starts no drag itself.
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.LayoutControl
{
    public partial interface IFlowLayoutControl : IControl { }

    /// <summary>
    /// A panel that flows its items; with ItemsSource set, the items are the elements of that list.
    /// </summary>
    public partial class FlowLayoutControl : StackPanel, IFlowLayoutControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(FlowLayoutControl),
                new PropertyMetadata(null, (d, e) => ((FlowLayoutControl)d).OnItemsSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable)));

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

        private void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotify)
                oldNotify.CollectionChanged -= ItemsSource_CollectionChanged;
            if (newSource is INotifyCollectionChanged newNotify)
                newNotify.CollectionChanged += ItemsSource_CollectionChanged;
            FillChildren();
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FillChildren();
        }

        private void FillChildren()
        {
            Children.Clear();
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
            {
                if (item is UIElement element)
                {
                    // An element moved from another lane leaves that panel first.
                    if (System.Windows.Media.VisualTreeHelper.GetParent(element) is Panel oldPanel)
                        oldPanel.Children.Remove(element);
                    Children.Add(element);
                }
            }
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
