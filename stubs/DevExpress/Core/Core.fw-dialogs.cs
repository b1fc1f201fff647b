// Stand-in for DevExpress.Xpf.Core (DevExpress WPF): members of SimpleButton that the dialogs of 011 use
// (Glyph). Compile-only: the glyph is kept as a property; the plain WPF button shows only its content.
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Xpf.Core
{
    public partial class SimpleButton
    {
        public static readonly DependencyProperty GlyphProperty =
            DependencyProperty.Register(nameof(Glyph), typeof(ImageSource), typeof(SimpleButton));

        public ImageSource Glyph
        {
            get => (ImageSource)GetValue(GlyphProperty);
            set => SetValue(GlyphProperty, value);
        }
    }
}
