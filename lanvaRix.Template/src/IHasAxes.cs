using lanvaRix.Template.Settings;

namespace lanvaRix.Template;

/// <summary>Schnittstelle für Templates mit X/Y-Achsen (nur für Achsen-Charts verfügbar).</summary>
public interface IHasAxes
{
    /// <summary>X-Achsen-Einstellungen.</summary>
    AxisSettings XAxis { get; }

    /// <summary>Y-Achsen-Einstellungen.</summary>
    AxisSettings YAxis { get; }
}
