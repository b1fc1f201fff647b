/*
 * Lists the chart kinds a series can take, each pinned to an explicit integer so values stay fixed
 * whatever the member order.
 */
namespace lanvaRix.Template.Settings
{
    public enum SeriesChartType
    {
        /// <summary>
        /// Zero is the enum's default value, so an unset field lands here.
        /// </summary>
        UseChartDefault = 0,
        Bar = 1,
        StackedBar = 2,
        Line = 3,
        Spline = 4,
        StepLine = 5,
        ScatterLine = 6,
        StackedLine = 7,
        Area = 8,
        SplineArea = 9,
        StepArea = 10,
        StackedArea = 11,
        StackedSplineArea = 12,
        StackedStepArea = 13,
        Point = 14,
        Waterfall = 15,
        FullStackedBar = 16,
        FullStackedLine = 17,
        FullStackedArea = 18,
        FullStackedSplineArea = 19,
        FullStackedStepArea = 20
    }
}
