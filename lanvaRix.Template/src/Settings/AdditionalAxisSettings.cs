using System.ComponentModel;

namespace lanvaRix.Template.Settings;

/// <summary>Einstellungen einer zusätzlichen Y-Achse (z.B. rechte Y-Achse).</summary>
public class AdditionalAxisSettings : AxisSettings
{
    /// <summary>Eindeutige ID der Achse – dient als Referenz in <see cref="SeriesTemplate.YAxisId"/>.</summary>
    [Category("Allgemein")]
    [DisplayName("Achsen-ID")]
    [Description("Eindeutige ID – Datenserien werden über diese ID zugeordnet")]
    public string Id { get; set; } = string.Empty;
}
