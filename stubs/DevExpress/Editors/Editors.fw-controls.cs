// Stand-in for DevExpress.Xpf.Editors (DevExpress WPF editors): members the views and settings editors of 011
// use (EditValue, the item list and selection of ComboBoxEdit, SpinEdit.Value, ValidationEventArgs, the
// MemoEditSettings options of the property grid). Compile-only; nothing draws like the real editors.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.XtraEditors.DXErrorProvider;

namespace DevExpress.Xpf.Editors
{
    public partial class BaseEdit
    {
        public static readonly DependencyProperty EditValueProperty =
            DependencyProperty.Register(nameof(EditValue), typeof(object), typeof(BaseEdit),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }
    }

    /// <summary>
    /// One entry of a ComboBoxEdit's Items.
    /// </summary>
    public partial class ComboBoxEditItem : ListBoxItem { }

    public partial class ComboBoxEdit
    {
        public static readonly RoutedEvent SelectedIndexChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(SelectedIndexChanged), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ComboBoxEdit));

        public event RoutedEventHandler SelectedIndexChanged
        {
            add => AddHandler(SelectedIndexChangedEvent, value);
            remove => RemoveHandler(SelectedIndexChangedEvent, value);
        }

        public IList Items { get; } = new ObservableCollection<object>();


        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(ComboBoxEdit),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object SelectedItem { get; set; }
    }

    public partial class SpinEdit
    {
        public decimal Value { get; set; }
    }

    /// <summary>
    /// Data of an editor's Validate event.
    /// </summary>
    public partial class ValidationEventArgs : RoutedEventArgs
    {
        public object Value { get; }

        public bool IsValid { get; set; } = true;

        public ErrorType ErrorType { get; set; }

        public object ErrorContent { get; set; }

        public ValidationEventArgs(object value)
        {
            Value = value;
        }
    }
}

namespace DevExpress.Xpf.Editors.Settings
{
    public partial class BaseEditSettings
    {
        public static readonly DependencyProperty ShowTextProperty =
            DependencyProperty.Register(nameof(ShowText), typeof(bool), typeof(BaseEditSettings), new PropertyMetadata(true));

        public bool ShowText
        {
            get => (bool)GetValue(ShowTextProperty);
            set => SetValue(ShowTextProperty, value);
        }
    }

    public partial class MemoEditSettings
    {
        public bool ShowIcon { get; set; } = true;

        public TextWrapping MemoTextWrapping { get; set; } = TextWrapping.NoWrap;

        public ScrollBarVisibility MemoVerticalScrollBarVisibility { get; set; } = ScrollBarVisibility.Auto;

        public ScrollBarVisibility MemoHorizontalScrollBarVisibility { get; set; } = ScrollBarVisibility.Auto;

        public double PopupMaxWidth { get; set; } = double.PositiveInfinity;

        public double PopupMaxHeight { get; set; } = double.PositiveInfinity;
    }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    public enum ErrorType
    {
        None,
        Warning
    }
}
