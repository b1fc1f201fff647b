/*
 * Holds the chart-wide settings and the per-series layouts for one chart. Series enter through
 * AddSeriesLayout, which fills in a missing series type from DefaultSeriesTypes using the current
 * ChartType and the series' value count. It also replaces a transparent color, then appends the
 * series name to SeriesOrder and the layout to SeriesLayouts. GetSeriesLayouts re-indexes that
 * list by name, GetNumHidden counts the hidden series, and IsValid only checks that both lists
 * exist.
 */
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataObjects.ChartData;
using ApplicationLogic.DataTypes.DataObjects;
using ApplicationLogic.DataTypes.Validation;
using NordaRa.GeneralTypes;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;

namespace ApplicationLogic.DataObjects;

[Serializable]
public class ChartLayoutDataObject : LayoutDataObject
{
    public override string ImageKey => "charts_color-paint";
    //Chart Settings
    public string ID { get; set; }
    public string ChartTitle { get; set; }
    public string XAxisTitle { get; set; }
    public string YAxisTitle { get; set; }
    public string YAxisFormat { get; set; }
    public SeriesAndChartTypeMapper.ChartTypes ChartType { get; set; }
    public bool ShowLegend { get; set; }
    public string LegendTitle { get; set; }
    public int PreviewLimit { get; set; }
    public bool PreviewLimitDisabled { get; set; }

    //Aesthetics
    public ChartLegendPosition LegendPosition { get; set; }
    public List<string> SeriesOrder { get; set; }
    public List<DataSeriesLayoutDataObject> SeriesLayouts { get; set; }
    /// <summary>
    /// The outer key is the chart type and the inner key is the number of values each series point
    /// carries. The value is the series type that AddSeriesLayout assigns when a layout has none.
    /// </summary>
    public SerializableDictionary<SeriesAndChartTypeMapper.ChartTypes, SerializableDictionary<int, SeriesAndChartTypeMapper.SeriesTypes>> DefaultSeriesTypes { get; set; }

    public ChartLayoutDataObject() : base()
    {
        SeriesOrder = new List<string>();
        SeriesLayouts = new List<DataSeriesLayoutDataObject>();
        ShowLegend = true;
        // Legend display starts on and the preview limit starts at 1000; the remaining settings
        // keep their type defaults.
        PreviewLimit = 1000;

        // Only these chart types and counts are present; the absolute XY diagram accepts 1, 2 or 4 values per
        // series.
        DefaultSeriesTypes = new()
        {
            {
                SeriesAndChartTypeMapper.ChartTypes.NoAxisSingleSeriesDiagram2D,
                new()
                {
                    { 1, SeriesAndChartTypeMapper.SeriesTypes.Pie },
                }
            },
            {
                SeriesAndChartTypeMapper.ChartTypes.NoAxisMultiSeriesDiagram2D,
                new()
                {
                    { 1, SeriesAndChartTypeMapper.SeriesTypes.NestedDonut },
                }
            },
            {
                SeriesAndChartTypeMapper.ChartTypes.XYDiagramAbsolute2D,
                new()
                {
                    { 1, SeriesAndChartTypeMapper.SeriesTypes.SideBySideBar },
                    { 2, SeriesAndChartTypeMapper.SeriesTypes.SideBySideRangeBar },
                    { 4, SeriesAndChartTypeMapper.SeriesTypes.Stock }
                }
            },
            {
                SeriesAndChartTypeMapper.ChartTypes.XYDiagramRelative2D,
                new()
                {
                    { 1, SeriesAndChartTypeMapper.SeriesTypes.FullStackedBar },
                }
            },
        };
    }

    #region custom code
    /// <summary>
    /// ChartType must be set before calling, because the default lookup reads it. A chart type or
    /// count with no entry, such as 3 on XYDiagramAbsolute2D, throws KeyNotFoundException from the
    /// indexer. Example: with XYDiagramAbsolute2D and seriesValueCount 4, a layout whose type is
    /// None becomes Stock.
    /// </summary>
    public void AddSeriesLayout(DataSeriesLayoutDataObject layout, int seriesValueCount = 1)
    {
        if (layout.SeriesType == SeriesAndChartTypeMapper.SeriesTypes.None)
        {
            layout.SeriesType = DefaultSeriesTypes[ChartType][seriesValueCount];
        }
        // Only a transparent color is replaced, with the fixed color built from 0, 85, 124; any
        // other color set by the caller is kept.
        if (layout.SeriesColor.IsTransparentColor)
        {
            layout.SeriesColor = new ColorContainer(0, 85, 124);
        }
        // The name and the layout are appended together, so SeriesOrder lines up with
        // SeriesLayouts as long as series are added only here.
        SeriesOrder.Add(layout.SeriesName);
        SeriesLayouts.Add(layout);
    }

    /// <summary>
    /// Builds a new dictionary on every call from the current list. Dictionary.Add throws on a
    /// duplicate SeriesName and on a null one.
    /// </summary>
    public Dictionary<string, DataSeriesLayoutDataObject> GetSeriesLayouts()
    {
        Dictionary<string, DataSeriesLayoutDataObject> res = new Dictionary<string, DataSeriesLayoutDataObject>();
        foreach (DataSeriesLayoutDataObject serLayout in SeriesLayouts)
        {
            res.Add(serLayout.SeriesName, serLayout);
        }
        return res;
    }
    #endregion

    #region abstract code
    public override string GetValueDisplayString()
    {
        return SeriesAndChartTypeMapper.GetChartTypeName(ChartType);
    }

    /// <summary>
    /// Checks only that both lists are non-null, with an empty message in either case; the series
    /// themselves are not validated.
    /// </summary>
    public override ValidationStatus IsValid()
    {
        if (SeriesLayouts == null)
        {
            return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, "");
        }
        if (SeriesOrder == null)
        {
            return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, "");
        }
        return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
    }

    public override BaseResult ToResult(string resultID, Project project, string functionName)
    {
        throw new NotSupportedException();
    }
    /// <summary>
    /// Counts the series whose Hidden flag is set; a null SeriesLayouts list would throw here.
    /// </summary>
    public override int GetNumHidden()
    {
        int res = 0;
        foreach (DataSeriesLayoutDataObject item in SeriesLayouts)
        {
            if (item.Hidden)
            {
                res++;
            }
        }

        return res;
    }
    #endregion
}
