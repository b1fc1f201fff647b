namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Where a chart's legend is placed (the positions the chart engine knows).
    /// </summary>
    public enum ChartLegendPosition
    {
        TopOutside,
        BottomOutside,
        LeftOutside,
        RightOutside,
        LeftTop,
        LeftBottom,
        RightTop,
        RightBottom
    }
}
