/*
 * Holds the display settings of one chart series: name, display name, color, series type,
 * visibility and label flags, and a data point group handler. The public constructor sets the
 * display name to the series name, turns legend display on and leaves SeriesType at None.
 * ChartLayoutDataObject.AddSeriesLayout then replaces None with the chart's default type.
 */
using ApplicationLogic.DataObjects.ChartData;
using ApplicationLogic.DataObjects.ChartData.DataPoints;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.DataObjects;
using ApplicationLogic.DataTypes.Validation;
using System;

namespace ApplicationLogic.DataObjects;

[Serializable]
public class DataSeriesLayoutDataObject : LayoutDataObject
{
    public override string ImageKey => "charts_color-paint";
    public string SeriesName { get; set; }
    public string SeriesDisplayName { get; set; }
    public bool ShowInLegend { get; set; }
    public ColorContainer SeriesColor { get; set; }
    public SeriesAndChartTypeMapper.SeriesTypes SeriesType { get; set; }
    public bool Hidden { get; set; }
    public bool SeriesPointLabels { get; set; }
    public bool ShowDataPointLabels { get; set; }

    public DataPointGroupHandler GroupHandler { get; set; }

    /// <summary>
    /// Only creates the group handler; the public constructor chains here so every instance has
    /// one.
    /// </summary>
    protected DataSeriesLayoutDataObject() : base()
    {
        GroupHandler = new DataPointGroupHandler();
    }
    public DataSeriesLayoutDataObject(string seriesName) : this()
    {
        SeriesName = seriesName;
        SeriesDisplayName = seriesName;
        SeriesType = SeriesAndChartTypeMapper.SeriesTypes.None;
        SeriesColor = new ColorContainer(0, 255, 255, 255);
        ShowInLegend = true;
    }

    #region abstract code
    /// <summary>
    /// Example: display name "Revenue" with a bar type gives "Revenue: " followed by the mapper's
    /// name for that type.
    /// </summary>
    public override string GetValueDisplayString()
    {
        return SeriesDisplayName + ": " + SeriesAndChartTypeMapper.GetSeriesTypeName(SeriesType);
    }

    /// <summary>
    /// Only a blank SeriesName is invalid; the error text is formatted with that blank name.
    /// </summary>
    public override ValidationStatus IsValid()
    {
        if (string.IsNullOrWhiteSpace(SeriesName))
        {
            return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DataObjectInvalidValue, SeriesName));
        }

        return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
    }

    public override BaseResult ToResult(string resultID, Project project, string functionName)
    {
        throw new NotSupportedException();
    }
    /// <summary>
    /// A series counts as either 0 or 1 hidden item.
    /// </summary>
    public override int GetNumHidden()
    {
        if (Hidden)
        {
            return 1;
        }
        return 0;
    }
    #endregion
}
