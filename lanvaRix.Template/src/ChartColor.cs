namespace lanvaRix.Template;

/// <summary>ARGB-Farbwert der Vorlagen (ohne WPF-Abhängigkeit, per System.Text.Json als {"A","R","G","B"} gespeichert).</summary>
public struct ChartColor
{
    public byte A { get; set; }
    public byte R { get; set; }
    public byte G { get; set; }
    public byte B { get; set; }

    public static ChartColor FromArgb(byte a, byte r, byte g, byte b) => new() { A = a, R = r, G = g, B = b };

    /// <summary>Standard-Serienfarbe (erste Farbe der Standard-Palette).</summary>
    public static ChartColor Default => FromArgb(255, 30, 136, 229);

    /// <summary>Major-Gridlinien: hellgrau.</summary>
    public static ChartColor GridLineMajor => FromArgb(255, 211, 211, 211);

    /// <summary>Minor-Gridlinien: sehr hellgrau.</summary>
    public static ChartColor GridLineMinor => FromArgb(255, 235, 235, 235);

    /// <summary>Annotationshintergrund: hellgelb.</summary>
    public static ChartColor AnnotationBackground => FromArgb(255, 255, 255, 224);

    /// <summary>Annotationsrahmen: dunkelgrau.</summary>
    public static ChartColor AnnotationBorder => FromArgb(255, 105, 105, 105);
}
