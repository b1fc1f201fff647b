// Stand-in for the Veldevik core helpers Veldevik.Common.Utilities and TiledImageBackground (editor core, not in
// this commit): called members only.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common
{
    public static class Utilities
    {
        public static void Dispose<T>(ref T obj) where T : class, IDisposable
        {
            obj?.Dispose();
            obj = null;
        }

        public static void Nop(object o)
        {
        }
    }

    public class TiledImageBackground : IDisposable
    {
        public Image BackgroundImage { get; private set; }

        public void SetImage(Image image, ImageLayout layout, Rectangle bounds)
        {
            BackgroundImage = image;
        }

        public void Dispose()
        {
        }
    }
}
