using System.ComponentModel;

namespace lanvaRix.Template.Settings;

/// <summary>Einstellungen für eine Chart-Achse.</summary>
public class AxisSettings
{
    /// <summary>Unterer Grenzwert. null = automatisch berechnen.</summary>
    [Category("Skalierung")]
    [DisplayName("Minimum")]
    [Description("Untere Grenze der Achse – leer lassen für automatische Skalierung")]
    public double? Min { get; set; }

    /// <summary>Oberer Grenzwert. null = automatisch berechnen.</summary>
    [Category("Skalierung")]
    [DisplayName("Maximum")]
    [Description("Obere Grenze der Achse – leer lassen für automatische Skalierung")]
    public double? Max { get; set; }

    /// <summary>Logarithmische Skalierung aktiv. Nur sinnvoll für numerische Werte.</summary>
    [Category("Skalierung")]
    [DisplayName("Logarithmische Skala")]
    [Description("Aktiviert logarithmische Skalierung der Achse. Minimum muss > 0 sein.")]
    public bool LogScale { get; set; }

    /// <summary>Achsentitel (z.B. "Umsatz in €"). Leer = kein Titel.</summary>
    [Category("Allgemein")]
    [DisplayName("Titel")]
    [Description("Beschriftung der Achse")]
    public string Title { get; set; } = string.Empty;

    /// <summary>Formatstring für Achsenbeschriftungen (z.B. "#,##0.00 €"). Leer = Standard.</summary>
    [Category("Allgemein")]
    [DisplayName("Format")]
    [Description("Formatstring für Achsenbeschriftungen (z.B. #,##0.00 €)")]
    public string Format { get; set; } = string.Empty;

    /// <summary>Basis des Logarithmus. Standard: 10. Nur wirksam wenn LogScale = true.</summary>
    [Category("Skalierung")]
    [DisplayName("Logarithmische Basis")]
    [Description("Basis des Logarithmus (Standard: 10). Nur relevant wenn 'Logarithmische Skala' aktiv ist.")]
    public double LogarithmicBase { get; set; } = 10.0;

    /// <summary>Tick- und Gridline-Einstellungen.</summary>
    [Browsable(false)]
    public AxisTickSettings Ticks { get; set; } = new();
}
