/*
 * Loads the data tip's icon images from embedded PNG resources and picks dark-theme variants when
 * the visual theme asks for dark images. The constructor fixes the resource suffix from the theme.
 * LoadImages then builds one WPF image for each name of DataTipPainter.Image, each backed by a
 * normal and a high-DPI resource.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Editor.Wpf;
using Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// <see cref="DataTipPainter"/> with visual theme looks.
    /// </summary>
    public class ThemedDataPainter : DataTipPainter
    {
        private readonly IVisualTheme theme;

        /// <summary>
        /// Gets or set theme-dependent images resource suffix.
        /// </summary>
        public string ImagesResourceNameSuffix { get; set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThemedDataPainter"/> class.
        /// </summary>
        /// <param name="theme">A visual theme.</param>
        public ThemedDataPainter(IVisualTheme theme)
        {
            this.theme = theme;

            // A null theme, or any images color other than Dark, gives an empty suffix and the
            // default images. The lambdas in LoadImages read the property when they run, so a
            // later assignment takes effect on the next load.
            ImagesResourceNameSuffix = theme != null &&
                theme.ImagesColor == VisualThemeImagesColor.Dark ? "_Dark" : string.Empty;
        }

        /// <inheritdoc/>
        protected override List<ImageSource> LoadImages()
        {
            var result = new List<ImageSource>();

            Func<string, System.Drawing.Image> load = (name) =>
            {
                var typeName = typeof(DataTipPainter);
                // For a member named X under a dark theme this is
                // Veldevik.Scripter.Debugger.UI.Wpf.Resources.Evaluation.X_Dark.png, read from the
                // assembly that defines DataTipPainter.
                var resourceName =
                    $"Veldevik.Scripter.Debugger.UI.Wpf.Resources.Evaluation.{name}{ImagesResourceNameSuffix}.png";
                return System.Drawing.Image.FromStream(
                    typeName.Assembly.GetManifestResourceStream(resourceName));
            };

            Func<string, System.Drawing.Image> loadHighDpi = (name) =>
            {
                var typeName = typeof(DataTipPainter);
                // The high-DPI name puts _HighDpi after the theme suffix, for example
                // X_Dark_HighDpi.png.
                var resourceName =
                    $"Veldevik.Scripter.Debugger.UI.Wpf.Resources.Evaluation.{name}{ImagesResourceNameSuffix}_HighDpi.png";
                return System.Drawing.Image.FromStream(
                    typeName.Assembly.GetManifestResourceStream(resourceName));
            };

            Func<string, System.Drawing.Image> loadScaled = (name) =>
            {
                // Both variants are passed as deferred loaders, so no resource is read until
                // DisplayScaledImage invokes one.
                var res = new DisplayScaledImage(
                    () => load(name),
                    () => loadHighDpi(name));
                return res.Image;
            };

            // One image per enum name, in the order Enum.GetNames returns, which is sorted by
            // underlying value, so list positions follow the enum's values.
            foreach (var enumName in Enum.GetNames(typeof(DataTipPainter.Image)))
            {
                result.Add(ImageUtility.FromSystemDrawingImage(loadScaled(enumName))!);
            }

            return result;
        }
    }
}
