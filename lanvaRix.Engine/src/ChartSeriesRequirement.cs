/*
 * Positional record holding a series name, role and suggested data types.
 */
using System.Collections.Generic;
using lanvaRix.Data;

namespace lanvaRix.Engine
{
    /// <summary>
    /// Record equality compares SuggestedTypes by list reference, not element by element.
    /// </summary>
    public sealed record ChartSeriesRequirement(
        string Name,
        ChartSeriesRole Role,
        IReadOnlyList<SeriesDataType> SuggestedTypes);
}
