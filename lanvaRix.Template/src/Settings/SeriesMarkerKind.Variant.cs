namespace lanvaRix.Template.Settings;

/// <summary>Form der Datenpunkt-Marker bei Scatter-Line- und Point-Serien.</summary>
public enum SeriesMarkerKind
{
    /// <summary>Gefüllter Kreis.</summary>
    Round,

    /// <summary>Gefüllter Stern.</summary>
    Star,

    /// <summary>Gefüllter Diamant.</summary>
    Diamond,

    /// <summary>Gefülltes Dreieck (Spitze oben).</summary>
    TriangleUp,

    /// <summary>Gefülltes Dreieck (Spitze unten).</summary>
    TriangleDown,

    /// <summary>Gefülltes Pentagon.</summary>
    Pentagon,

    /// <summary>Nur Umriss – Kreis.</summary>
    DottedRound,

    /// <summary>Nur Umriss – Stern.</summary>
    DottedStar,

    /// <summary>Nur Umriss – Diamant.</summary>
    DottedDiamond,

    /// <summary>Nur Umriss – Dreieck (Spitze oben).</summary>
    DottedTriangleUp,

    /// <summary>Nur Umriss – Dreieck (Spitze unten).</summary>
    DottedTriangleDown,

    /// <summary>Nur Umriss – Pentagon.</summary>
    DottedPentagon
}
