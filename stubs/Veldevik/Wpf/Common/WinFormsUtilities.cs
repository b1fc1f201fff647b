// Stand-in for the Veldevik core WinForms helpers (ControlUtilities, DrawingUtilities, PlatformUtils; editor core,
// not in this commit): called members only, compile-only.
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common
{
    public static class ControlUtilities
    {
        public static bool? GetRenderTransparencyWithVisualStyles(Control control) => null;
    }

    public static class DrawingUtilities
    {
        public static bool IsImageTransparent(Image image) => false;
    }

    public static class PlatformUtils
    {
        public static void ImageListMakeBkColorTransparent(ImageList imageList)
        {
        }
    }
}
