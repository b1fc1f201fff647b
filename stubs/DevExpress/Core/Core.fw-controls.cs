// Stand-in for DevExpress.Xpf.Core (DevExpress WPF): members and types the views and controls of 011 use
// (toggle SimpleButton, record drag event data, the panel/drag controller bases of the layout control,
// GetRootParent). Compile-only; nothing draws like the real controls.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    public enum ButtonKind
    {
        Simple,
        Repeat,
        Toggle
    }

    public partial class SimpleButton
    {
        public static readonly DependencyProperty ButtonKindProperty =
            DependencyProperty.Register(nameof(ButtonKind), typeof(ButtonKind), typeof(SimpleButton), new PropertyMetadata(ButtonKind.Simple));

        public ButtonKind ButtonKind
        {
            get => (ButtonKind)GetValue(ButtonKindProperty);
            set => SetValue(ButtonKindProperty, value);
        }

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(nameof(IsChecked), typeof(bool?), typeof(SimpleButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
    }

    /// <summary>
    /// Raised when a grid or tree list starts dragging records.
    /// </summary>
    public partial class StartRecordDragEventArgs : RoutedEventArgs
    {
        public IDataObject Data { get; set; }

        public DragDropEffects AllowedEffects { get; set; }
    }

    /// <summary>
    /// Raised when a record drag of a grid or tree list ends.
    /// </summary>
    public partial class CompleteRecordDragDropEventArgs : RoutedEventArgs
    {
        public IDataObject Data { get; set; }

        public DragDropEffects Effects { get; set; }
    }

    /// <summary>
    /// A control that a controller drives.
    /// </summary>
    public partial interface IControl
    {
        FrameworkElement Control { get; }
    }

    /// <summary>
    /// Base of the controllers that the layout panels create for themselves.
    /// </summary>
    public partial class Controller
    {
        public IControl IControl { get; }

        public FrameworkElement Control => IControl?.Control;

        public Controller(IControl control)
        {
            IControl = control;
        }
    }

    public partial class PanelControllerBase : Controller
    {
        public PanelControllerBase(IControl control) : base(control) { }
    }

    /// <summary>
    /// Moves one element of a panel with the mouse; the panel's controller creates it.
    /// </summary>
    public partial class DragAndDropController
    {
        public Controller Controller { get; }

        protected FrameworkElement DragControl { get; }

        public DragAndDropController(Controller controller, Point startDragPoint, FrameworkElement dragControl)
        {
            Controller = controller;
            DragControl = dragControl;
        }

        public virtual void DragAndDrop(Point p) { }

        public virtual void EndDragAndDrop(bool accept) { }
    }

    public static partial class FrameworkElementExtensions
    {
        public static FrameworkElement GetRootParent(this FrameworkElement element)
        {
            return null;
        }
    }
}
