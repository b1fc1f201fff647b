/*
 * Supplies the icons for the code completion list, one for each SymbolKind, loaded from embedded
 * PNG resources. Each image set is loaded on first request and then cached. GetImageListIndex maps
 * a kind to its position in the enum. Because LoadImageList also loads images in enum order, that
 * position is the kind's index in the image array. Alpha images come from separate "Alpha"
 * resources and are converted from System.Drawing images into WPF bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;
using Colors = System.Windows.Media.Colors;
using DrawingFont = System.Drawing.Font;
using RectangleF = System.Drawing.RectangleF;
using TextRenderer = System.Windows.Forms.TextRenderer;

namespace Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion
{
    /// <summary>
    /// Customizes <see cref="CodeCompletionPopup"/> images.
    /// </summary>
    public class CodeCompletionImages
    {
        /// <summary>
        /// Maps each SymbolKind to its position in the enum; filled on the first call to
        /// GetImageListIndex.
        /// </summary>
        private Dictionary<SymbolKind, int>? imageListIndices;
        private ImageSource[]? imageList;
        private ObservableCollection<ImageSource>? alphaImageList;

        /// <summary>
        /// Returns images of <see cref="CodeCompletionPopup"/>.
        /// </summary>
        /// <returns></returns>
        public virtual ImageSource[] GetImageList()
        {
            imageList ??= LoadImageList();
            return imageList;
        }

        /// <summary>
        /// Returns alpha images of <see cref="CodeCompletionPopup"/>.
        /// </summary>
        /// <returns></returns>
        public virtual ObservableCollection<ImageSource> GetAlphaImageList()
        {
            alphaImageList ??= LoadAlphaImages();
            return alphaImageList;
        }

        public virtual int GetImageListIndex(SymbolKind kind)
        {
            if (imageListIndices == null)
            {
                imageListIndices = new Dictionary<SymbolKind, int>();
                // GetValues and GetNames both follow the enum's value order, so index i here
                // matches the i-th image loaded by LoadImageList.
                var symbols = Enum.GetValues(typeof(SymbolKind)).Cast<SymbolKind>().ToArray();
                for (int i = 0; i < symbols.Length; i++)
                    imageListIndices.Add(symbols[i], i);
            }
            // The lookup throws for a value that is not a declared SymbolKind.
            return imageListIndices[kind];
        }

        private static ImageSource[] LoadImageList()
        {
            List<ImageSource> images = new List<ImageSource>();
            Assembly resourceAssembly = typeof(CodeCompletionImages).Assembly;
            foreach (string name in Enum.GetNames(typeof(SymbolKind)))
            {
                // One resource is read per kind name, so every SymbolKind needs a matching
                // "{name}.png" resource.
                string resourcePath = $"Veldevik.Scripter.Debugger.UI.Wpf.Resources.CodeComletionSymbols.{name}.png";
                BitmapImage image = ImageUtility.LoadBitmap(resourceAssembly.GetManifestResourceStream(resourcePath));
                images.Add(image);
            }
            return images.ToArray();
        }

        private static ObservableCollection<ImageSource> LoadAlphaImages()
        {
            var images = new ObservableCollection<ImageSource>();
            Assembly resourceAssembly = typeof(CodeCompletionImages).Assembly;
            // Builds an AlphaImageList from "{name}Alpha{suffix}.png" resources, with one image
            // per kind in enum order. The suffix is empty for normal images and "_HighDpi" for the
            // high-DPI set.
            Func<string, AlphaImageList> load = (suffix) =>
            {
                IList<System.Drawing.Image?> nativeImages = new List<System.Drawing.Image?>();
                foreach (string name in Enum.GetNames(typeof(SymbolKind)))
                {
                    string resourcePath = $"Veldevik.Scripter.Debugger.UI.Wpf.Resources.CodeComletionSymbols.{name}Alpha{suffix}.png";
                    System.Drawing.Image? image = System.Drawing.Image.FromStream(resourceAssembly.GetManifestResourceStream(resourcePath));
                    nativeImages.Add(image);
                }
                return new AlphaImageList(nativeImages);
            };
            AlphaImageList? imgList = new DisplayScaledAlphaImages(() =>
            {
                return load(string.Empty);
            }, () =>
            {
                return load("_HighDpi");
            }).Images;

            // If no image set is produced, the result is an empty collection instead of null.
            if (imgList != null && imgList.Images != null)
            {
                foreach (var item in imgList.Images)
                    AddImage(images, item);
            }
            return images;
        }

        /// <summary>
        /// Converts a System.Drawing image into a WPF BitmapImage by encoding it as PNG into a
        /// memory stream and decoding that stream.
        /// </summary>
        private static void AddImage(ObservableCollection<ImageSource> collection, System.Drawing.Image source)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            MemoryStream ms = new MemoryStream();
            source.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            // Save leaves the stream at its end, so it must be rewound; otherwise the bitmap would
            // be decoded from an empty read.
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            image.StreamSource = ms;
            
            image.EndInit();
            collection.Add(image);
        }
    }
}
