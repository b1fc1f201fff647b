namespace lanvaRix.Engine;

/// <summary>
/// Wird geworfen, wenn beim Binden Template und Datencontainer nicht
/// kompatibel zueinander sind. Die <see cref="MissingMappings"/> listen
/// alle fehlenden Zuordnungen auf – kein Fehler wird verschluckt.
/// </summary>
public sealed class ChartDataMismatchException : Exception
{
    public IReadOnlyList<string> MissingMappings { get; }

    /// <summary>
    /// The list is kept as given, not copied; the message is built from it once at construction.
    /// </summary>
    internal ChartDataMismatchException(IReadOnlyList<string> missing)
        : base(BuildMessage(missing))
    {
        MissingMappings = missing;
    }

    /// <summary>
    /// Each missing mapping appears on its own bulleted line below the heading; an empty list gives
    /// the heading alone.
    /// </summary>
    private static string BuildMessage(IReadOnlyList<string> missing) =>
        "Folgende Zuordnungen fehlen im Daten-Container:\n" +
        string.Join("\n", missing.Select(m => $"  • {m}"));
}
