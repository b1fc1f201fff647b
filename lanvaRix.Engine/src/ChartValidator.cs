/*
 * Checks a chart template against structural rules and collects every violation as a German
 * message in a ChartValidationResult. Validate applies the shared series and annotation rules to
 * every template. It then dispatches by template subtype to either the axis-chart or the
 * radial-chart rules. For axis charts, each series' effective type is resolved once, and that list
 * is shared by the 100%-stacking check and the horizontal-bar check. No check stops the run early,
 * so one template can yield many messages.
 */
using lanvaRix.Template;
using lanvaRix.Template.Settings;

namespace lanvaRix.Engine;

/// <summary>
/// Accumulates validation messages in the order the checks add them; only the engine can add
/// messages because Add is internal.
/// </summary>
public sealed class ChartValidationResult {
    private readonly List<string> _errors = [];

    /// <summary>
    /// True exactly when no message has been added, so an empty Errors list means the template
    /// passed every check.
    /// </summary>
    public bool IsValid => _errors.Count == 0;

    public IReadOnlyList<string> Errors => _errors;

    internal void Add(string message) => _errors.Add(message);
}

public static class ChartValidator {
    /// <summary>
    /// The checks run in a fixed order and all write into the same result, so later checks still
    /// run after earlier failures. For example, a template with no series also gets its annotation
    /// and axis errors.
    /// </summary>
    public static ChartValidationResult Validate(ChartTemplate template) {
        ArgumentNullException.ThrowIfNull(template);

        var result = new ChartValidationResult();

        ValidateMinimumSeries(template, result);
        ValidateAnnotations(template, result);

        // Templates of any other subtype receive only the shared series and annotation checks.
        if (template is AxisChartTemplate axisTemplate)
            ValidateAxisChart(axisTemplate, result);
        else if (template is RadialChartTemplate radialTemplate)
            ValidateRadialChart(radialTemplate, result);

        return result;
    }

    // -------------------------------------------------------------------------
    // Gemeinsame Validierungsregeln
    // -------------------------------------------------------------------------

    private static void ValidateMinimumSeries(ChartTemplate template, ChartValidationResult result) {
        if (template.Series.Count == 0)
            result.Add("Das Diagramm enthält keine Serien.");
    }

    private static void ValidateAnnotations(ChartTemplate template, ChartValidationResult result) {
        // The index is shifted by one so that labels count from 1, matching what a user sees.
        foreach (var (ann, i) in template.Annotations.Select((a, i) => (a, i + 1))) {
            string label = $"Annotation {i}";

            if (string.IsNullOrWhiteSpace(ann.Text))
                result.Add($"{label}: Text darf nicht leer sein.");

            // Only Custom mode carries X and Y, so other position modes skip these range
            // checks.
            if (ann.Position.Mode == AnnotationPositionMode.Custom) {
                AnnotationPosition pos = ann.Position;
                // In relative mode both coordinates must lie in [0, 1] inclusive, so X = 1 passes
                // and X = 1.2 fails. In absolute mode only negative values are rejected, and there
                // is no upper limit.
                if (pos.Relative) {
                    if (pos.X is < 0 or > 1)
                        result.Add($"{label}: X-Koordinate '{pos.X:G}' liegt außerhalb des relativen Bereichs [0,0 – 1,0].");
                    if (pos.Y is < 0 or > 1)
                        result.Add($"{label}: Y-Koordinate '{pos.Y:G}' liegt außerhalb des relativen Bereichs [0,0 – 1,0].");
                } else {
                    if (pos.X < 0)
                        result.Add($"{label}: X-Koordinate '{pos.X:G}' ist negativ (außerhalb des sichtbaren Bereichs).");
                    if (pos.Y < 0)
                        result.Add($"{label}: Y-Koordinate '{pos.Y:G}' ist negativ (außerhalb des sichtbaren Bereichs).");
                }
            }
        }
    }

    // -------------------------------------------------------------------------
    // Validierung: Achsen-basierte Diagramme
    // -------------------------------------------------------------------------

    private static void ValidateAxisChart(AxisChartTemplate template, ChartValidationResult result) {
        // Series that use UseChartDefault inherit this value, so if it were UseChartDefault itself
        // they would end up with no concrete type.
        if (template.DefaultSeriesType == SeriesChartType.UseChartDefault)
            result.Add("Der Standard-Serientyp darf nicht 'UseChartDefault' sein.");

        ValidateAxisRanges(template, result);
        ValidateAdditionalYAxes(template, result);
        ValidatePreviewXSeries(template.PreviewXSeries, result);

        // Each series set to UseChartDefault takes the template's DefaultSeriesType. For example,
        // with default StackedBar, such a series is checked as StackedBar.
        List<(SeriesTemplate Series, SeriesChartType Effective)> effective = ResolveEffectiveTypes(template);

        // The two branches exclude each other. 100% charts require every effective type to be
        // full-stacked, and all other axis charts forbid full-stacked types.
        if (template.ChartType is ChartTemplateType.FullStackedAxis or ChartTemplateType.HorizontalFullStackedAxis)
            ValidateFullStackedChart(template, effective, result);
        else
            ValidateAbsoluteChart(template, effective, result);

        // HorizontalFullStackedAxis passes both this and the 100% check, so a series there must be
        // FullStackedBar to satisfy both rule sets.
        if (template.ChartType is ChartTemplateType.HorizontalAxis or ChartTemplateType.HorizontalFullStackedAxis)
            ValidateHorizontalBarChart(template, effective, result);
    }

    private static void ValidateAxisRanges(AxisChartTemplate template, ChartValidationResult result) {
        AxisSettings xAxis = template.XAxis;
        AxisSettings yAxis = template.YAxis;

        if (xAxis.Min.HasValue && xAxis.Max.HasValue && xAxis.Min.Value >= xAxis.Max.Value)
            result.Add($"X-Achse: Minimum ({xAxis.Min.Value:G}) muss kleiner als Maximum ({xAxis.Max.Value:G}) sein.");

        if (yAxis.Min.HasValue && yAxis.Max.HasValue && yAxis.Min.Value >= yAxis.Max.Value)
            result.Add($"Y-Achse: Minimum ({yAxis.Min.Value:G}) muss kleiner als Maximum ({yAxis.Max.Value:G}) sein.");

        // In 100% charts either Y bound is rejected on its own, even a valid one. A
        // FullStackedAxis chart with Min 5 and Max 3 therefore gets both the range error and this
        // one.
        if (template.ChartType is ChartTemplateType.FullStackedAxis or ChartTemplateType.HorizontalFullStackedAxis) {
            if (yAxis.Min.HasValue || yAxis.Max.HasValue)
                result.Add("Y-Achse: Min/Max kann bei 100%-Diagrammen nicht verwendet werden – der Y-Bereich ist fest 0–100 %.");
        }
    }

    private static void ValidateFullStackedChart(
        AxisChartTemplate template,
        List<(SeriesTemplate Series, SeriesChartType Effective)> effective,
        ChartValidationResult result) {
        // The default type is checked separately, so it is reported even when every series sets an
        // explicit full-stacked type.
        if (!IsFullStacked(template.DefaultSeriesType))
            result.Add($"Standard-Serientyp '{template.DefaultSeriesType}' ist kein FullStacked-Typ – bei einem 100%-Diagramm nur FullStacked-Typen verwenden.");

        foreach ((SeriesTemplate series, SeriesChartType type) in effective) {
            if (!IsFullStacked(type))
                result.Add($"Serie \"{Label(series)}\" hat Typ '{type}', der in einem 100%-Diagramm nicht erlaubt ist (nur FullStacked-Typen).");
        }
    }

    private static void ValidateAbsoluteChart(
        AxisChartTemplate template,
        List<(SeriesTemplate Series, SeriesChartType Effective)> effective,
        ChartValidationResult result) {
        foreach ((SeriesTemplate series, SeriesChartType type) in effective) {
            if (IsFullStacked(type))
                result.Add($"Serie \"{Label(series)}\" hat FullStacked-Typ '{type}' – FullStacked-Typen sind nur in 100%-Diagrammen (FullStackedAxis) erlaubt.");
        }
    }

    private static void ValidateAdditionalYAxes(AxisChartTemplate template, ChartValidationResult result) {
        List<AdditionalAxisSettings> additionalAxes = template.AdditionalYAxes;

        // Eindeutigkeit der Achsen-IDs prüfen
        var seenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // The set compares case-insensitively, so "Right" and "right" count as the same axis ID.
        foreach ((AdditionalAxisSettings axis, int i) in additionalAxes.Select((a, i) => (a, i + 1))) {
            string label = $"Zusätzliche Y-Achse {i}";
            // A blank ID skips the duplicate and range checks and is never added to the set. A
            // series that references such an ID is therefore reported as pointing to a missing
            // axis.
            if (string.IsNullOrWhiteSpace(axis.Id)) {
                result.Add($"{label}: Achsen-ID darf nicht leer sein.");
                continue;
            }
            // HashSet.Add returns false on a repeat. The duplicate axis still gets its own range
            // check.
            if (!seenIds.Add(axis.Id))
                result.Add($"{label}: Achsen-ID \"{axis.Id}\" ist doppelt vergeben.");

            if (axis.Min.HasValue && axis.Max.HasValue && axis.Min.Value >= axis.Max.Value)
                result.Add($"{label} (ID \"{axis.Id}\"): Minimum ({axis.Min.Value:G}) muss kleiner als Maximum ({axis.Max.Value:G}) sein.");
        }

        // Referenzen der Serien auf zusätzliche Y-Achsen prüfen
        foreach (SeriesTemplate series in template.Series) {
            // This runs only after all axis IDs are collected. A null or empty YAxisId means the
            // series uses no additional axis, and matching follows the set's case-insensitive
            // comparer.
            if (!string.IsNullOrEmpty(series.YAxisId) && !seenIds.Contains(series.YAxisId))
                result.Add($"Serie \"{Label(series)}\": Y-Achsen-ID \"{series.YAxisId}\" verweist auf eine nicht vorhandene zusätzliche Y-Achse.");
        }
    }

    private static void ValidatePreviewXSeries(PreviewXSeriesSetup setup, ChartValidationResult result) {
        const string context = "Vorschau X-Serie:";

        // The bounds are inclusive, so 3 and 1000 pass while 2 and 1001 fail.
        if (setup.PointCount is < 3 or > 1000)
            result.Add($"{context} Anzahl Datenpunkte ({setup.PointCount}) muss zwischen 3 und 1000 liegen.");

        // The numeric range is checked only when both ends are set, and equal values are rejected.
        if (setup.SeriesType == PreviewXSeriesType.Numerisch) {
            if (setup.NumericMin.HasValue && setup.NumericMax.HasValue && setup.NumericMin.Value >= setup.NumericMax.Value)
                result.Add($"{context} X-Minimum ({setup.NumericMin.Value:G}) muss kleiner als X-Maximum ({setup.NumericMax.Value:G}) sein.");
        }

        if (setup.SeriesType == PreviewXSeriesType.DateTime) {
            // Unlike the numeric case, equal start and end dates pass; only an end before the
            // start is reported.
            if (setup.DateTimeStart.HasValue && setup.DateTimeEnd.HasValue && setup.DateTimeEnd.Value < setup.DateTimeStart.Value)
                result.Add($"{context} Enddatum ({setup.DateTimeEnd.Value:d}) liegt vor dem Startdatum ({setup.DateTimeStart.Value:d}).");
        }
    }

    // -------------------------------------------------------------------------
    // Validierung: Radialdiagramme
    // -------------------------------------------------------------------------

    private static void ValidateRadialChart(RadialChartTemplate template, ChartValidationResult result) {
        // Only Pie and Funnel are limited to a single series; other radial types accept
        // several.
        if (template.ChartType is ChartTemplateType.Pie or ChartTemplateType.Funnel) {
            // An empty Pie or Funnel passes this check; that case is already reported by
            // ValidateMinimumSeries.
            if (template.Series.Count > 1)
                result.Add($"{template.ChartType}-Diagramme dürfen nur eine Serie enthalten (vorhanden: {template.Series.Count}).");
        }
    }

    // -------------------------------------------------------------------------
    // Hilfsmethoden
    // -------------------------------------------------------------------------

    private static List<(SeriesTemplate Series, SeriesChartType Effective)> ResolveEffectiveTypes(
        AxisChartTemplate template) =>
        template.Series
                .Select(s => (s, Effective: s.ChartType == SeriesChartType.UseChartDefault ? template.DefaultSeriesType : s.ChartType))
                .ToList();

    /// <summary>Prüft horizontale Diagramme: Standard-Serientyp und effektive Serientypen müssen Bar-Typen sein.</summary>
    private static void ValidateHorizontalBarChart(
        AxisChartTemplate template,
        List<(SeriesTemplate Series, SeriesChartType Effective)> effective,
        ChartValidationResult result) {
        // As in the 100% check, the default type is judged on its own, apart from the series.
        if (!IsHorizontalBarType(template.DefaultSeriesType))
            result.Add($"Standard-Serientyp '{template.DefaultSeriesType}' ist kein Balken-Typ – horizontale Diagramme unterstützen nur Bar-Serien.");

        foreach ((SeriesTemplate series, SeriesChartType type) in effective) {
            if (!IsHorizontalBarType(type))
                result.Add($"Serie \"{Label(series)}\" hat Typ '{type}' – horizontale Diagramme unterstützen nur Bar-Serien (Bar, StackedBar, FullStackedBar).");
        }
    }

    private static bool IsHorizontalBarType(SeriesChartType type) =>
        type is SeriesChartType.Bar or SeriesChartType.StackedBar or SeriesChartType.FullStackedBar;

    /// <summary>
    /// This predicate serves both rules: it requires these five types in 100% charts and forbids
    /// them in every other axis chart.
    /// </summary>
    private static bool IsFullStacked(SeriesChartType type) =>
        type is SeriesChartType.FullStackedBar or SeriesChartType.FullStackedSplineArea
            or SeriesChartType.FullStackedLine or SeriesChartType.FullStackedArea
            or SeriesChartType.FullStackedStepArea;

    private static bool IsRegularStacked(SeriesChartType type) =>
        type is SeriesChartType.StackedBar or SeriesChartType.StackedSplineArea or SeriesChartType.StepArea
            or SeriesChartType.StackedArea or SeriesChartType.StackedLine;

    /// <summary>
    /// The fallback applies only to a null or empty name; a whitespace-only DisplayName is shown as
    /// it is.
    /// </summary>
    private static string Label(SeriesTemplate s) =>
        !string.IsNullOrEmpty(s.DisplayName) ? s.DisplayName : "(unbenannt)";
}
