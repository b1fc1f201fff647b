/*
 * Loads a fixed set of PNG images from the assembly's embedded resources once, at construction,
 * and serves them by name. Each name maps to a resource named like
 * "Veldevik.Scripter.Debugger.UI.Wpf.Resources.Evaluation.Error_HighDpi.png" for "Error".
 */
using System.Collections.Generic;
using System.Windows.Media;
using Veldevik.Common.Wpf;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    public class EvaluationResultsTreeImages
    {
        /// <summary>
        /// Must include every name the tree helper asks for, since GetImage has no fallback.
        /// </summary>
        public EvaluationResultsTreeImages()
            : this(new[]
            {
                "Error",
                "FieldPublic",
                "FieldPrivate",
                "FieldProtected",
                "FieldInternal",
                "PropertyPublic",
                "PropertyPrivate",
                "PropertyProtected",
                "PropertyInternal",
                "StaticMembers",
                "Evaluating",
            })
        {
        }

        private EvaluationResultsTreeImages(IEnumerable<string> imageNames)
        {
            Images = BuildImages(imageNames);
        }

        /// <summary>
        /// Filled once by the constructor; the setter is private, but the dictionary itself is
        /// returned as is.
        /// </summary>
        public Dictionary<string, ImageSource> Images { get; private set; }

        public ImageSource GetImage(string imageName)
        {
            // An unknown name throws KeyNotFoundException.
            return Images[imageName];
        }

        private static Dictionary<string, ImageSource> BuildImages(IEnumerable<string> imageNames)
        {
            var result = new Dictionary<string, ImageSource>();

            foreach (string imageName in imageNames)
            {
                var image = LoadImage(imageName);
                // Add throws on a duplicate name, so each name may appear only once in the list.
                result.Add(imageName, image);
            }

            return result;
        }

        private static ImageSource LoadImage(string imageName)
        {
            return ImageUtility.LoadBitmap(typeof(EvaluationResultsTreeImages).Assembly
                .GetManifestResourceStream(
                "Veldevik.Scripter.Debugger.UI.Wpf.Resources.Evaluation." +
                $"{imageName}_HighDpi.png")!);
        }
    }
}
