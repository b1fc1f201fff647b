using System.ComponentModel;

namespace lanvaRix.Template.Settings;

/// <summary>Definiert eine Textannotation auf dem Chart.</summary>
public class ChartAnnotation
{
    /// <summary>Anzeigetext der Annotation.</summary>
    [Category("Inhalt")]
    [DisplayName("Text")]
    [Description("Anzeigetext der Annotation")]
    public string Text { get; set; } = string.Empty;

    /// <summary>Positionsangabe (Voreinstellung oder Koordinaten).</summary>
    [Browsable(false)]
    public AnnotationPosition Position { get; set; } = new();

    /// <summary>Hintergrundfarbe der Annotation inkl. Alpha-Kanal für Transparenz (Standard: hellgelb).</summary>
    [Category("Darstellung")]
    [DisplayName("Hintergrundfarbe")]
    [Description("Hintergrundfarbe der Annotation (Alpha-Kanal für Transparenz nutzbar)")]
    public ChartColor? BackgroundColor { get; set; } = ChartColor.AnnotationBackground;

    /// <summary>Rahmenfarbe der Annotation inkl. Alpha-Kanal für Transparenz (Standard: dunkelgrau).</summary>
    [Category("Darstellung")]
    [DisplayName("Rahmenfarbe")]
    [Description("Rahmenfarbe der Annotation (Alpha-Kanal für Transparenz nutzbar)")]
    public ChartColor? BorderColor { get; set; } = ChartColor.AnnotationBorder;
}
