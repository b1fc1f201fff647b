// Stand-in for the Veldevik core WPF helpers (Veldevik.Common.Wpf; editor core, not in this commit): called members
// only. Small helpers do the plain thing their names say; nothing here runs on Linux.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Veldevik.Common.Wpf
{
    public class RelayCommand : ICommand
    {
        private readonly Action execute;

        public RelayCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute();
    }

    public static class MessageBoxWpfHandler
    {
        public static MessageBoxResult Show(string message, string caption = "") => MessageBox.Show(message, caption);

        public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton button, MessageBoxImage icon) =>
            owner != null ? MessageBox.Show(owner, message, caption, button, icon) : MessageBox.Show(message, caption, button, icon);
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
        public static Point TransformToDevice(Point point, Visual visual)
        {
            var source = PresentationSource.FromVisual(visual);
            return source?.CompositionTarget != null ? source.CompositionTarget.TransformToDevice.Transform(point) : point;
        }
    }

    public static class SystemMenuDropAlignmentFixer
    {
        public static void Fix()
        {
        }
    }

    public static class TreeViewUtility
    {
        public static TreeViewItem GetItemAtMouseCursor(TreeView treeView) =>
            ItemsControlUtility.GetItemAtPoint<TreeViewItem>(treeView, Mouse.GetPosition(treeView));
    }

    public static class ItemsControlUtility
    {
        public static T GetItemAtPoint<T>(ItemsControl control, Point point) where T : DependencyObject
        {
            DependencyObject element = control.InputHitTest(point) as DependencyObject;
            while (element != null && element is not T)
                element = VisualTreeHelper.GetParent(element);
            return element as T;
        }
    }

    public static class ImageUtility
    {
        public static BitmapImage LoadBitmap(Stream stream)
        {
            if (stream == null)
                return null;
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }

        public static ImageSource FromSystemDrawingImage(System.Drawing.Image image)
        {
            if (image == null)
                return null;
            var stream = new MemoryStream();
            image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            stream.Position = 0;
            return LoadBitmap(stream);
        }

        public static ImageSource SystemDrawingBitmapToWpf(System.Drawing.Image image) => FromSystemDrawingImage(image);

        public static ImageSource FromSystemDrawingIcon(System.Drawing.Icon icon, int width, int height)
        {
            using var sized = new System.Drawing.Icon(icon, width, height);
            using var bitmap = sized.ToBitmap();
            return FromSystemDrawingImage(bitmap);
        }
    }

    public static class ScaledImageLoader
    {
        public static ImageSource GetImage(Type type, string resourcePrefix, string imageName) =>
            ImageUtility.LoadBitmap(type.Assembly.GetManifestResourceStream(resourcePrefix + imageName + ".png"));
    }

    public static class ColorHelper
    {
        public static Color FromRgb(int rgb) => Color.FromRgb((byte)((rgb >> 16) & 0xFF), (byte)((rgb >> 8) & 0xFF), (byte)(rgb & 0xFF));
    }

    public static class RectExtensions
    {
        public static Rect InflatedWithPadding(this Rect rect, Thickness padding) =>
            new Rect(rect.X - padding.Left, rect.Y - padding.Top, rect.Width + padding.Left + padding.Right, rect.Height + padding.Top + padding.Bottom);

        public static Rect WithLocation(this Rect rect, Point location) => new Rect(location, rect.Size);

        public static Rect Inflated(this Rect rect, double size)
        {
            if (!rect.IsEmpty)
                rect.Inflate(size, size);
            return rect;
        }
    }

    public static class ThicknessExtensions
    {
        public static double Horizontal(this Thickness thickness) => thickness.Left + thickness.Right;
    }

    public static class KeyboardUtility
    {
        /// <summary>Sends a press of <paramref name="key"/> to the element that has the keyboard focus.</summary>
        public static void SendKey(Key key)
        {
            var target = Keyboard.FocusedElement;
            var source = target is Visual visual ? PresentationSource.FromVisual(visual) : Keyboard.PrimaryDevice.ActiveSource;
            if (target == null || source == null)
                return;
            // The keyboard device raises KeyDown after an unhandled PreviewKeyDown, as for a real press.
            InputManager.Current.ProcessInput(new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, key) { RoutedEvent = Keyboard.PreviewKeyDownEvent });
        }
    }
}

namespace Veldevik.Common
{
    public static class DisplayScaling
    {
        public static double DpiScale => 1.0;

        public static int AutoScale(int value) => value;
    }

    public static class Check
    {
        public static Exception GetEnumValueNotSupportedException(object value) =>
            new NotSupportedException($"Enum value '{value}' is not supported.");
    }

    public class AlphaImageList : IDisposable
    {
        public AlphaImageList(IList<System.Drawing.Image> images)
        {
            Images = images;
        }

        public IList<System.Drawing.Image> Images { get; }

        public void Dispose()
        {
            foreach (var image in Images)
                image?.Dispose();
            if (!Images.IsReadOnly)
                Images.Clear();
        }
    }

    public class DisplayScaledAlphaImages
    {
        public DisplayScaledAlphaImages(Func<AlphaImageList> loadNormal, Func<AlphaImageList> loadHighDpi)
        {
            Images = loadNormal();
        }

        public AlphaImageList Images { get; }
    }

    public class DisplayScaledImages
    {
        public DisplayScaledImages(Func<System.Windows.Forms.ImageList> loadNormal, Func<System.Windows.Forms.ImageList> loadHighDpi)
        {
            Images = loadNormal();
        }

        public System.Windows.Forms.ImageList Images { get; }
    }

    public class PropertyChangeNotifier
    {
        public PropertyChangeNotifier(System.Windows.DependencyObject source, DependencyProperty property)
        {
            var descriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(property, source.GetType());
            descriptor?.AddValueChanged(source, (s, e) => ValueChanged?.Invoke(this, EventArgs.Empty));
        }

        public event EventHandler ValueChanged;
    }

    public static class DrawingExtensions
    {
        public static System.Drawing.Rectangle DeflatedWithPadding(this System.Drawing.Rectangle r, System.Windows.Forms.Padding p) =>
            new System.Drawing.Rectangle(r.X + p.Left, r.Y + p.Top, r.Width - p.Horizontal, r.Height - p.Vertical);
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
            Image = loadNormal();
        }

        public System.Drawing.Image Image { get; }
    }
}
