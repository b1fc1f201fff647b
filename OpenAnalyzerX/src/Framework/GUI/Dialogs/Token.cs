/*
 * Holds the display data for one column: a fixed column name, plus an editable display name,
 * color, data type, format, preview values and culture. Its brushes are rebuilt from Color and
 * Enabled on every read.
 */
using GUIToolbox.Handlers;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Framework.GUI.Dialogs
{
  public class Token
  {
    public static BitmapImage HiddenIcon => IconHandler.ImageSource("eye-remove");

    public Visibility HiddenIconVisibility { get; set; }

    public string DisplayName { get; set; }
    public string ColumnName { get; }

    public Color Color { get; set; }
    public System.Type DataType { get; set; }
    public string DataFormat { get; set; }

    /// <summary>
    /// When enabled, a Transparent color falls back to Gainsboro for the column but White for the
    /// chip; when disabled, both use Gainsboro.
    /// </summary>
    public SolidColorBrush ColumnBackground => new SolidColorBrush(Enabled ? Color != Colors.Transparent ? Color : Colors.Gainsboro : Colors.Gainsboro);
    public SolidColorBrush ChipBackground => new SolidColorBrush(Enabled ? Color != Colors.Transparent ? Color : Colors.White : Colors.Gainsboro);

    /// <summary>
    /// When enabled, the text color is chosen to contrast with Color; when disabled, it is gray.
    /// </summary>
    public SolidColorBrush TextColor => new SolidColorBrush(Enabled ? new GUIToolbox.Converter.ColorContainerConverter().ContrastColor(Color) : Colors.Gray);
    public bool Enabled { get; set; }
    public string Tooltip { get; set; }
    public List<string> PreviewValues { get; set; }

    public System.Globalization.CultureInfo UsedCultureInfo { get; set; }

    public Token(string columnName)
    {
      ColumnName = columnName;
    }
  }
}
