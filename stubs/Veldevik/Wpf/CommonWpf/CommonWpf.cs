// Stand-in for the Veldevik core WPF helpers (Veldevik.Common.Wpf; editor core, not in this commit): called members
// only, no behaviour: calling a helper throws.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Veldevik.Common.Wpf
{
    /// <summary>
    /// Members that return a value throw from StandIn.NotAvailable, while constructors, void
    /// methods and event accessors have empty bodies, so the Images and Image getters stay null,
    /// ValueChanged is never raised, and handlers added to CanExecuteChanged are dropped; only
    /// Consts holds real values: a 500 default delay and two SystemColors.
    /// </summary>
    public class RelayCommand : ICommand
    {
        public RelayCommand(Action execute)
        {
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => throw StandIn.NotAvailable();

        public void Execute(object parameter) => throw StandIn.NotAvailable();
    }

    public static class MessageBoxWpfHandler
    {
        public static MessageBoxResult Show(string message, string caption = "") => throw StandIn.NotAvailable();

        public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton button, MessageBoxImage icon) => throw StandIn.NotAvailable();
    }

    public static class WindowHelper
    {
        public static void HideMinimizeAndMaximizeButtons(Window window)
        {
        }

        public static void RemoveIcon(Window window)
        {
        }
    }

    public static class DeviceTransformUtility
    {
        public static Point TransformToDevice(Point point, Visual visual) => throw StandIn.NotAvailable();
    }

    public static class SystemMenuDropAlignmentFixer
    {
        public static void Fix()
        {
        }
    }

    public static class TreeViewUtility
    {
        public static TreeViewItem GetItemAtMouseCursor(TreeView treeView) => throw StandIn.NotAvailable();
    }

    public static class ItemsControlUtility
    {
        public static T GetItemAtPoint<T>(ItemsControl control, Point point) where T : DependencyObject => throw StandIn.NotAvailable();
    }

    public static class ImageUtility
    {
        public static BitmapImage LoadBitmap(Stream stream) => throw StandIn.NotAvailable();

        public static ImageSource FromSystemDrawingImage(System.Drawing.Image image) => throw StandIn.NotAvailable();

        public static ImageSource SystemDrawingBitmapToWpf(System.Drawing.Image image) => throw StandIn.NotAvailable();

        public static ImageSource FromSystemDrawingIcon(System.Drawing.Icon icon, int width, int height) => throw StandIn.NotAvailable();
    }

    public static class ScaledImageLoader
    {
        public static ImageSource GetImage(Type type, string resourcePrefix, string imageName) => throw StandIn.NotAvailable();
    }

    public static class ColorHelper
    {
        public static Color FromRgb(int rgb) => throw StandIn.NotAvailable();
    }

    public static class RectExtensions
    {
        public static Rect InflatedWithPadding(this Rect rect, Thickness padding) => throw StandIn.NotAvailable();

        public static Rect WithLocation(this Rect rect, Point location) => throw StandIn.NotAvailable();

        public static Rect Inflated(this Rect rect, double size) => throw StandIn.NotAvailable();
    }

    public static class ThicknessExtensions
    {
        public static double Horizontal(this Thickness thickness) => throw StandIn.NotAvailable();
    }

    public static class KeyboardUtility
    {
        public static void SendKey(Key key) => throw StandIn.NotAvailable();
    }
}

namespace Veldevik.Common
{
    public static class DisplayScaling
    {
        public static double DpiScale => throw StandIn.NotAvailable();

        public static int AutoScale(int value) => throw StandIn.NotAvailable();
    }

    public static class Check
    {
        public static Exception GetEnumValueNotSupportedException(object value) => throw StandIn.NotAvailable();
    }

    public class AlphaImageList : IDisposable
    {
        public AlphaImageList(IList<System.Drawing.Image> images)
        {
        }

        public IList<System.Drawing.Image> Images { get; }

        public void Dispose()
        {
        }
    }

    public class DisplayScaledAlphaImages
    {
        public DisplayScaledAlphaImages(Func<AlphaImageList> loadNormal, Func<AlphaImageList> loadHighDpi)
        {
        }

        public AlphaImageList Images { get; }
    }

    public class DisplayScaledImages
    {
        public DisplayScaledImages(Func<System.Windows.Forms.ImageList> loadNormal, Func<System.Windows.Forms.ImageList> loadHighDpi)
        {
        }

        public System.Windows.Forms.ImageList Images { get; }
    }

    public class PropertyChangeNotifier
    {
        public PropertyChangeNotifier(System.Windows.DependencyObject source, DependencyProperty property)
        {
        }

        public event EventHandler ValueChanged;
    }

    public static class DrawingExtensions
    {
        public static System.Drawing.Rectangle DeflatedWithPadding(this System.Drawing.Rectangle r, System.Windows.Forms.Padding p) => throw StandIn.NotAvailable();
    }


    public static class Consts
    {
        public const int DefaultCodeCompletionDelay = 500;
        public static readonly System.Drawing.Color DefaultHighlightMenuBackgroundColor = System.Drawing.SystemColors.Highlight;
        public static readonly System.Drawing.Color DefaultHighlightMenuBorderColor = System.Drawing.SystemColors.HotTrack;
    }

    public class DisplayScaledImage
    {
        public DisplayScaledImage(Func<System.Drawing.Image> loadNormal, Func<System.Drawing.Image> loadHighDpi)
        {
        }

        public System.Drawing.Image Image { get; }
    }
}
