using System;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;
using Veldevik.Common;
using System.Windows;
using System.Windows.Media;
using Veldevik.Common.Wpf;
using Colors = System.Windows.Media.Colors;
using DrawingFont = System.Drawing.Font;
using RectangleF = System.Drawing.RectangleF;
using TextRenderer = System.Windows.Forms.TextRenderer;

namespace Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion
{
    /// <summary>
    /// Contains configuration parameters for initializing a
    /// <see cref="CodeCompletionPopup"/> control.
    /// </summary>
    public class CodeCompletionPopupConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="CodeCompletionPopupConfiguration"/> class.
        /// </summary>
        /// <param name="imageList">An image calalog for list items.</param>
        /// <param name="alphaImageList">
        /// An alpha image calalog for list items.
        /// </param>
        /// <param name="getImageIndexFunc">
        /// The user callback method that returns the index for each
        /// item in the image collection.
        /// </param>
        public CodeCompletionPopupConfiguration(
            ImageSource[] imageList,
            ImageSource[] alphaImageList,
            Func<SymbolKind, int> getImageIndexFunc)
        {
            // The arrays are stored by reference, not copied, so later changes to them are seen
            // through this configuration.
            ImageList = imageList;
            AlphaImageList = alphaImageList;
            // The callback's result is used as an index into ImageList and AlphaImageList. It must
            // lie within both arrays for every SymbolKind passed.
            GetImageListIndexFunc = getImageIndexFunc;
        }

        /// <summary>
        /// A image catalog used by normal items.
        /// </summary>
        public ImageSource[] ImageList { get; private set; }

        /// <summary>
        /// A alpha image catalog used by selection items.
        /// </summary>
        public ImageSource[] AlphaImageList { get; private set; }

        /// <summary>
        /// A method that returns the index for each item in the image collection.
        /// </summary>
        public Func<SymbolKind, int> GetImageListIndexFunc { get; private set; }
    }
}
