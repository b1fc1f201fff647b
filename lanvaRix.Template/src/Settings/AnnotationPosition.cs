using System.ComponentModel;

namespace lanvaRix.Template.Settings;

/// <summary>Modus der Annotations-Positionierung.</summary>
public enum AnnotationPositionMode
{
    /// <summary>Voreingestellte Position nutzen.</summary>
    Preset,

    /// <summary>Freie Koordinaten verwenden.</summary>
    Custom
}

/// <summary>Bezugspunkt für absolute Koordinaten.</summary>
public enum AnnotationAnchor
{
    /// <summary>Canvas-Ursprung – linke obere Ecke des gesamten Chart-Controls.</summary>
    ChartCanvas,

    /// <summary>Plot-Panel-Ursprung – linke obere Ecke des eigentlichen Datenbereichs.</summary>
    PlotPanel
}

/// <summary>Voreinstellbare Annotations-Position.</summary>
public enum AnnotationPresetPosition
{
    /// <summary>Horizontal zentriert, oben.</summary>
    Top,

    /// <summary>Horizontal zentriert, unten.</summary>
    Bottom,

    /// <summary>Vertikal zentriert, links.</summary>
    Left,

    /// <summary>Vertikal zentriert, rechts.</summary>
    Right,

    /// <summary>Links oben.</summary>
    LeftTop,

    /// <summary>Links unten.</summary>
    LeftBottom,

    /// <summary>Rechts oben.</summary>
    RightTop,

    /// <summary>Rechts unten.</summary>
    RightBottom,

    /// <summary>Horizontal und vertikal zentriert.</summary>
    Center
}

/// <summary>Position einer Text-Annotation – voreingestellt oder als freie Koordinaten.</summary>
public class AnnotationPosition
{
    /// <summary>Gibt an welcher Positionierungsmodus gilt.</summary>
    [Category("Allgemein")]
    [DisplayName("Modus")]
    [Description("Voreingestellte Position oder freie Koordinaten")]
    public AnnotationPositionMode Mode { get; set; } = AnnotationPositionMode.Preset;

    /// <summary>X-Koordinate – linke obere Ecke der Annotation (Pixel, abhängig von <see cref="Anchor"/> und <see cref="Relative"/>).</summary>
    [Category("Koordinaten")]
    [DisplayName("X")]
    [Description("Horizontaler Abstand der linken oberen Ecke der Annotation vom linken Rand des Bezugsrahmens – wird verwendet wenn Modus = Custom")]
    public double X { get; set; }

    /// <summary>Y-Koordinate – linke obere Ecke der Annotation (Pixel, abhängig von <see cref="Anchor"/> und <see cref="Relative"/>).</summary>
    [Category("Koordinaten")]
    [DisplayName("Y")]
    [Description("Vertikaler Abstand der linken oberen Ecke der Annotation vom oberen Rand des Bezugsrahmens – wird verwendet wenn Modus = Custom")]
    public double Y { get; set; }

    /// <summary>Interpretiert <see cref="X"/> und <see cref="Y"/> als relative Werte 0,0–1,0 bezogen auf die Bezugsfläche.</summary>
    [Category("Koordinaten")]
    [DisplayName("Relativ")]
    [Description("Koordinaten als relative Werte (0,0–1,0): 0,75 entspricht 75 % der Breite bzw. Höhe des Bezugsrahmens; sonst absolute Pixel")]
    public bool Relative { get; set; }

    /// <summary>Gibt an ob die Koordinaten auf das Chart-Canvas oder das Plot-Panel bezogen werden sollen.</summary>
    [Category("Koordinaten")]
    [DisplayName("Bezugspunkt")]
    [Description("Bezugsfläche für Koordinaten: gesamtes Chart-Canvas oder nur das Plot-Panel")]
    public AnnotationAnchor Anchor { get; set; }

    /// <summary>Gibt an welche Vorgabeposition verwendet wird wenn <see cref="Mode"/> = <see cref="AnnotationPositionMode.Preset"/>.</summary>
    [Category("Voreinstellung")]
    [DisplayName("Position")]
    [Description("Standardposition der Annotation – wird verwendet wenn Modus = Preset")]
    public AnnotationPresetPosition Preset { get; set; } = AnnotationPresetPosition.RightTop;
}
