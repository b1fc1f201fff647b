// Stand-in for DevExpress.Xpf.Editors members the result view uses: TextEditSettings display options,
// EditSettingsHorizontalAlignment and the FlyoutControl (DevExpress.Xpf.Editors.Flyout).
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors.Settings
{
    public enum EditSettingsHorizontalAlignment
    {
        Default,
        Left,
        Right,
        Center,
        Stretch
    }

    public partial class TextEditSettings
    {
        public string DisplayFormat { get; set; }
        public string NullText { get; set; }
        public EditSettingsHorizontalAlignment HorizontalContentAlignment { get; set; }
        public bool ShowNullTextForEmptyValue { get; set; }
    }
}

namespace DevExpress.Xpf.Editors.Flyout
{
    /// <summary>A popup-like panel that is shown while IsOpen is true.</summary>
    public partial class FlyoutControl : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(FlyoutControl), new PropertyMetadata(false));

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public UIElement PlacementTarget { get; set; }
    }
}
