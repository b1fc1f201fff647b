/*
 * Wraps a System.Drawing.Color so XmlSerializer stores it as element text. The Color field itself
 * is skipped, and the Argb string carries the color in both directions.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;

namespace NordaRa.GeneralTypes
{
    /// <summary>
    /// A Color that XmlSerializer writes as its ARGB value in hex, e.g. "FFABC5AB".
    /// </summary>
    [Serializable]
    public class SerializableColor
    {
        [XmlIgnore]
        public Color Color;

        public SerializableColor()
        {
        }

        public SerializableColor(Color color)
        {
            Color = color;
        }

        [XmlText]
        public string Argb
        {
            // X8 gives eight hex digits, and a negative ToArgb result prints as its
            // two's-complement bits, so opaque colors start with FF.
            get { return Color.ToArgb().ToString("X8", CultureInfo.InvariantCulture); }
            // HexNumber reads the eight digits back into the same int bit pattern, so "FFABC5AB"
            // round-trips; a "0x" prefix or non-hex text throws.
            set { Color = Color.FromArgb(int.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture)); }
        }

        public static implicit operator SerializableColor(Color color)
        {
            return new SerializableColor(color);
        }
    }
}
