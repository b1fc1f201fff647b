/*
 * Lists marker shapes for a series, each with a fixed integer value.
 */
namespace lanvaRix.Template.Settings
{
    public enum SeriesMarkerKind
    {
        /// <summary>
        /// Zero, so an unassigned value means Default.
        /// </summary>
        Default = 0,
        Circle = 1,
        Square = 2,
        Diamond = 3,
        Triangle = 4,
        InvertedTriangle = 5,
        Star = 6,
        Cross = 7,
        Plus = 8,
        Ring = 9,
        Pentagon = 10,
        Polygon = 11
    }
}
