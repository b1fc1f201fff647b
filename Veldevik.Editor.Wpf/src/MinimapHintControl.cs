/*
 * Sizes the hint box to a fixed text area rather than its content, and takes the template's border
 * part once the template is applied.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// Represents the inner control for <see cref="MinimapHint"/>.
    /// </summary>
    [DesignTimeVisible(false)]
    public class MinimapHintControl : CodeCompletionHintControl
    {
        static MinimapHintControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
               typeof(MinimapHintControl),
               new FrameworkPropertyMetadata(typeof(MinimapHintControl)));
        }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The cast yields null if the template has no "PART_Border" element.
            Border = GetTemplateChild("PART_Border") as Border;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The width comes from a run of 'w' characters, a wide glyph, so the box is the same
            // width whatever text is shown.
            Size result = MeasureTextSize(
                new string('w', EditConsts.DefaultMinimapHintChars),
                FontFamily,
                FontStyle,
                FontWeight,
                FontStretch,
                FontSize);
            // GetHint can return one line more than DefaultMinimapHintLines, so the height allows
            // for that extra line.
            result.Height *= (EditConsts.DefaultMinimapHintLines + 1);

            return result;
        }
    }
}
