using System.ComponentModel;

namespace lanvaRix.Template.Settings;

/// <summary>Datentyp der X-Achse für die Vorschau-Testdaten.</summary>
public enum PreviewXSeriesType
{
    /// <summary>Text / Kategorie – als String ("1","2",...).</summary>
    Text,

    /// <summary>Numerisch – fortlaufende Nummern (0, 1, 2, ...).</summary>
    Numerisch,

    /// <summary>Datum und Zeit – fortlaufende Datumswerte ab Startdatum.</summary>
    DateTime
}

/// <summary>Parameter zum Erzeugen der X-Achsenwerte für die Vorschau-Testdaten.</summary>
public class PreviewXSeriesSetup
{
    /// <summary>Datentyp der X-Achse.</summary>
    [Category("Allgemein")]
    [DisplayName("X-Serien-Typ")]
    [Description("Datentyp der X-Achsenwerte für die Testdaten-Vorschau")]
    public PreviewXSeriesType SeriesType { get; set; } = PreviewXSeriesType.Numerisch;

    /// <summary>Anzahl zu erzeugender Punkte.</summary>
    [Category("Allgemein")]
    [DisplayName("Anzahl Datenpunkte")]
    [Description("Anzahl der Testdatenpunkte in der Vorschau")]
    public int PointCount { get; set; } = 10;

    /// <summary>Minimum der numerischen X-Werte. null = 0.</summary>
    [Category("Numerisch")]
    [DisplayName("X-Minimum")]
    [Description("Untere Grenze der numerischen X-Werte; leer = 0")]
    public double? NumericMin { get; set; }

    /// <summary>Maximum der numerischen X-Werte. null = PointCount - 1.</summary>
    [Category("Numerisch")]
    [DisplayName("X-Maximum")]
    [Description("Obere Grenze der numerischen X-Werte; leer = Anzahl Datenpunkte − 1")]
    public double? NumericMax { get; set; }

    /// <summary>Startdatum der DateTime-X-Werte. null = heute minus (PointCount - 1) Tage.</summary>
    [Category("Datum")]
    [DisplayName("Startdatum")]
    [Description("Startdatum der DateTime-X-Werte; leer = heute minus (Anzahl − 1) Tage")]
    public DateTime? DateTimeStart { get; set; }

    /// <summary>Enddatum der DateTime-X-Werte. null = heute.</summary>
    [Category("Datum")]
    [DisplayName("Enddatum")]
    [Description("Enddatum der DateTime-X-Werte; leer = heute")]
    public DateTime? DateTimeEnd { get; set; }
}
