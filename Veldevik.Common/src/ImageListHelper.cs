using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Provides helper methods for <see cref="ImageList"/>.
    /// </summary>
    public static class ImageListHelper
    {
        private static IDictionary<string, ImageList> images =
            new Dictionary<string, ImageList>();

        /// <summary>
        /// Saves an image list to the image strip as a single image file.
        /// </summary>
        /// <param name="imageList">List of images.</param>
        /// <param name="fileName">File name.</param>
        public static void SaveImageListAsStrip(ImageList imageList, string fileName)
        {
            int count = imageList.Images.Count;
            // The cell width comes from the height, so the strip assumes square images, which
            // matches the square cells that TryLoadImageListFromStrip creates.
            int w = imageList.ImageSize.Height;
            // The bitmap is sized for every entry. Null entries are skipped without advancing the
            // offset, so any unused width is left at the end of the strip.
            using var stripImage = new Bitmap(count * w, w);
            using (var g = Graphics.FromImage(stripImage))
            {
                int n = 0;
                foreach (Image item in imageList.Images)
                {
                    if (item != null)
                    {
                        g.DrawImageUnscaled(item, new Point(n, 0));
                        n += w;
                    }
                }
            }

            // The image format is picked by Image.Save from the file name extension.
            stripImage.Save(fileName);
        }

        /// <summary>
        /// Loads the image list from the embedded resource with the specified name and that was placed
        /// at the same path as the specified type.
        /// </summary>
        /// <param name="resourceType">Type of the resource.</param>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns>A new instance of the <see cref="ImageList"/> with the images loaded from the specified embedded
        /// resource.</returns>
        /// <exception cref="InvalidOperationException">Embedded resource with the specified
        /// <paramref name="resourceName" /> is not found.</exception>
        /// <exception cref="System.InvalidOperationException">Throws when resource is not found.</exception>
        public static ImageList LoadImageListFromStrip(Type resourceType, string resourceName)
        {
            var imageList = TryLoadImageListFromStrip(resourceType.Assembly, resourceName);
            if (imageList is null)
            {
                throw new InvalidOperationException();
            }

            return imageList;
        }

        /// <summary>
        /// Fast loads the image list from the embedded resource with the specified name and that was placed
        /// at the same path as the specified type. Use it if you sure that the image list is used only for
        /// drawing and not modified. It will always return the same image list for the specified resource.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns>A new instance of the <see cref="ImageList"/> with the images loaded from the specified embedded
        /// resource.</returns>
        /// <exception cref="InvalidOperationException">Embedded resource with the specified
        /// <paramref name="resourceName" /> is not found.</exception>
        /// <exception cref="System.InvalidOperationException">Throws when resource is not found.</exception>
        public static ImageList FastLoadImageListFromStrip(
            [NotNull] Assembly assembly,
            [NotNull] string resourceName)
        {
            // The cache is shared across threads and is locked for the whole load, so two callers
            // never build the same list twice.
            lock (images)
            {
                // The key includes the assembly name, so resources with the same name in different
                // assemblies are cached separately.
                var key = $"{assembly.FullName?.ToString()}-{resourceName}";
                if (!images.TryGetValue(key, out var imageList))
                {
                    imageList = LoadImageListFromStrip(assembly, resourceName);
                    // Cached lists are shared by every caller and never removed, which is why
                    // callers must not modify or dispose them.
                    images[key] = imageList;
                }

                return imageList;
            }
        }

        /// <summary>
        /// Loads the image list from the embedded resource with the specified name and that was placed
        /// at the same path as the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns>A new instance of the <see cref="ImageList"/> with the images loaded from the specified embedded
        /// resource.</returns>
        /// <exception cref="InvalidOperationException">Embedded resource with the specified
        /// <paramref name="resourceName" /> is not found.</exception>
        public static ImageList LoadImageListFromStrip(
            [NotNull] Assembly assembly,
            [NotNull] string resourceName)
        {
            var imageList = TryLoadImageListFromStrip(assembly, resourceName);
            if (imageList is null)
            {
                throw new InvalidOperationException(
                    $"Couldn't load embedded resource {resourceName} from assembly {assembly}");
            }

            return imageList;
        }

        /// <summary>
        /// Tries the load image list from the embedded resource with the specified name and that was placed
        /// at the same path as the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns>A new instance of the <see cref="ImageList"/> with the images loaded from the specified embedded
        /// resource.</returns>
        public static ImageList? TryLoadImageListFromStrip(
            [NotNull] Assembly assembly,
            [NotNull] string resourceName)
        {
            using var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                return null;
            }

            // The image is decoded before the stream is disposed at the end of the method.
            var stripImage = Image.FromStream(stream);

            var imageList = new ImageList
            {
                ColorDepth = ColorDepth.Depth32Bit,
                ImageSize = new Size(stripImage.Height, stripImage.Height),
            };

            // Called before the images are added so that the list's background setting is already
            // in place when AddStrip loads them.
            PlatformUtils.ImageListMakeBkColorTransparent(imageList);

            imageList.Images.AddStrip(stripImage);

            return imageList;
        }
    }
}
