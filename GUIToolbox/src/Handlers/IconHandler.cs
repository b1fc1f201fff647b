using System.Windows.Media.Imaging;
using ApplicationLogic;

namespace GUIToolbox.Handlers;

/// <summary>
/// Icons of the program: PNG files in repository/icons/&lt;n&gt;x&lt;n&gt;/ beside the program (the folders the
/// siteoforigin URIs of the main window name), read once per name and size and kept frozen.
/// </summary>
public static class IconHandler
{
    /// <summary>
    /// Edge length in pixels; the callers' spellings of one size share its value.
    /// </summary>
    public enum ImageSizes
    {
        Small = 16, Smaller16 = 16, Size16 = 16, Size16x16 = 16, size16x16 = 16, _16x16 = 16,
        Size24x24 = 24, _24x24 = 24, oneAndHalfTimes = 24,
        Size32x32 = 32, Size32px = 32, Large = 32, large = 32,
    }

    private static readonly Dictionary<string, BitmapImage> _cache = new();

    /// <summary>
    /// Returns null when the icon file does not exist.
    /// </summary>
    public static BitmapImage ImageSource(string name, ImageSizes size = ImageSizes.Small)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;
        string key = $"{(int)size}x{(int)size}/{name}";
        lock (_cache)
        {
            if (_cache.TryGetValue(key, out var cached)) return cached;

            string file = Path.Combine(Application.ApplicationStartupPath ?? AppContext.BaseDirectory, "repository", Application.IconsSubDir, $"{(int)size}x{(int)size}", name + ".png");
            if (!File.Exists(file)) return null;

            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(file);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            _cache[key] = image;
            return image;
        }
    }

    /// <summary>
    /// Drops the cached icons whose name holds the app's global ID, so an updated app shows its new icon.
    /// </summary>
    public static void ClearIconCacheForGlobalID(string globalID)
    {
        if (string.IsNullOrWhiteSpace(globalID)) return;
        lock (_cache)
        {
            foreach (string key in _cache.Keys.Where(k => k.Contains(globalID, StringComparison.OrdinalIgnoreCase)).ToList())
                _cache.Remove(key);
        }
    }
}
