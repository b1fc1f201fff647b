/*
 * Supplies a data tip's item styles and member icons. The styles come from a XAML resource
 * dictionary, and the icons are PNG images embedded in the assembly. Both are loaded on first
 * access and then cached. Icons are stored in a list in the declaration order of the Image enum,
 * and GetImage uses an enum value's integer as its list index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Brushes = System.Windows.Media.Brushes;
using Colors = System.Windows.Media.Colors;
using DrawingFont = System.Drawing.Font;
using RectangleF = System.Drawing.RectangleF;

namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting
{
    /// <summary>
    /// Customizes <see cref="DataTipPopup"/> or <see cref="CodeCompletion.CodeCompletionPopup"/> control painting.
    /// </summary>
    public class DataTipPainter
    {
        /// <summary>
        /// Represents a image used to paint data tips.
        /// </summary>
        public enum Image
        {
            /// <summary>
            /// The values count up from zero in this order, which is both the icon list index and
            /// the order of loading.
            /// </summary>
            Error,
            FieldPublic,
            FieldPrivate,
            FieldInternal,
            FieldProtected,
            PropertyPublic,
            PropertyPrivate,
            PropertyInternal,
            PropertyProtected,
            StaticMembers
        }

        private List<ImageSource>? images;
        private ResourceDictionary resources;

        /// <summary>
        /// Gets a resource dictionary with styles for data tip items.
        /// </summary>
        public ResourceDictionary Resources
        {
            get
            {
                if (resources == null)
                {
                    // A pack-style relative URI made from the assembly name and a path to the XAML
                    // inside that assembly.
                    string uriString = typeof(DataTipPainter).Assembly.GetName().Name + ";component/Evaluation/DataTips/DataTip.xaml";
                    resources = new ResourceDictionary()
                    {
                        Source = new Uri(uriString, UriKind.RelativeOrAbsolute),
                    };
                }

                return resources;
            }
        }

        protected List<ImageSource> Images
        {
            get
            {
                images ??= LoadImages();
                return images;
            }
        }

        public ImageSource GetImage(Image image)
        {
            return Images[(int)image];
        }

        /// <summary>
        /// Loads one icon for each Image name, in enum order. An override must return the same
        /// number of icons in the same order, or GetImage will return the wrong icon or go out of
        /// range.
        /// </summary>
        protected virtual List<ImageSource> LoadImages()
        {
            List<ImageSource> images = new List<ImageSource>();

            Func<string, System.Drawing.Image?> load = (name) =>
            {
                // A name such as Error maps to the resource "…Resources.Evaluation.Error.png".
                return System.Drawing.Image.FromStream(typeof(DataTipPainter).Assembly.GetManifestResourceStream(
                    $"Veldevik.Scripter.Debugger.UI.Wpf.Resources.Evaluation.{name}.png"));
            };

            Func<string, System.Drawing.Image?> getScaledImage = (name) =>
            {
                // Gives DisplayScaledImage two loaders, one for the normal image and one for the
                // "_HighDpi" image, and uses the Image it returns.
                return new DisplayScaledImage(() =>
                {
                    return load(name);
                }, () =>
                {
                    return load(name + "_HighDpi");
                }).Image;
            };

            foreach (var name in Enum.GetNames(typeof(Image)))
                images.Add(ImageUtility.FromSystemDrawingImage(getScaledImage(name)));

            return images;
        }
    }
}
