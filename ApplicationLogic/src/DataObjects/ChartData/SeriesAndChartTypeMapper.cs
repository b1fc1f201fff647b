/*
 * Maps the chart-type and series-type enums to display data: localized names, image keys, the
 * value names each series type needs, which series types each chart type accepts, and a few
 * classification checks. Every method is static, switches on the enum value and reads no shared
 * state other than the application's language text. Lookups that list only named members throw
 * OAException with a localized, formatted message when given a value outside their cases, such as
 * an integer cast to the enum. GetSeriesValueNames and the three value-count lists describe the
 * same grouping, so adding a series type means changing them together.
 */
using ApplicationLogic.Exceptions;

namespace ApplicationLogic.DataObjects.ChartData;

public class SeriesAndChartTypeMapper
{
	/// <summary>
	/// Diagram kinds a chart can use; GetSeriesTypesSupportedByChart decides which series types
	/// each one accepts, and GetChartTypeName gives its label.
	/// </summary>
	public enum ChartTypes
	{
		NoAxisSingleSeriesDiagram2D,
		NoAxisMultiSeriesDiagram2D,
		XYDiagramAbsolute2D,
		XYDiagramRelative2D,
	}

	/// <summary>
	/// None is a placeholder that GetSeriesTypeName and GetSeriesImageKey accept, but
	/// GetSeriesValueNames throws for it and no chart type offers it.
	/// </summary>
	public enum SeriesTypes
	{
		None,
		Pie,
		Donut,
		NestedDonut,
		Funnel,
		Line,
		Area,
		StackedArea,
		FullStackedArea,
		FullStackedSplineArea,
		SplineArea,
		StackedSplineArea,
		StepArea,
		SideBySideBar,
		SideBySideStackedBar,
		SideBySideFullStackedBar,
		FullStackedBar,
		Spline,
		StackedLine,
		FullStackedLine,
		StepLine,
		ScatterLine,
		Point,
		StackedStepArea,
		FullStackedStepArea,
		Waterfall,
		RangeArea,
		SideBySideRangeBar,
		OverlappedRangeBar,
		Bubble,
		Stock,
		CandleStick,
		Boxplot,
	}

	/// <summary>
	/// Reads the label from the language text at call time rather than caching it here; None gets a
	/// fixed placeholder instead of a translated label.
	/// </summary>
	public static string GetSeriesTypeName(SeriesTypes seriesType)
	{
		switch (seriesType)
		{
			case SeriesTypes.None:
				return "<NULL>";
			case SeriesTypes.Pie:
				return Application.LanguageHandler.AllText.Labels.T_PieSeries;
			case SeriesTypes.Donut:
				return Application.LanguageHandler.AllText.Labels.T_DonutSeries;
			case SeriesTypes.NestedDonut:
				return Application.LanguageHandler.AllText.Labels.T_NestedDonutSeries;
			case SeriesTypes.Funnel:
				return Application.LanguageHandler.AllText.Labels.T_FunnelSeries;
			case SeriesTypes.Line:
				return Application.LanguageHandler.AllText.Labels.T_LineSeries;
			case SeriesTypes.Area:
				return Application.LanguageHandler.AllText.Labels.T_AreaSeries;
			case SeriesTypes.StackedArea:
				return Application.LanguageHandler.AllText.Labels.T_StackedAreaSeries;
			case SeriesTypes.FullStackedArea:
				return Application.LanguageHandler.AllText.Labels.T_FullStackedAreaSeries;
			case SeriesTypes.FullStackedSplineArea:
				return Application.LanguageHandler.AllText.Labels.T_FullStackedSplineAreaSeries;
			case SeriesTypes.SplineArea:
				return Application.LanguageHandler.AllText.Labels.T_SplineAreaSeries;
			case SeriesTypes.StackedSplineArea:
				return Application.LanguageHandler.AllText.Labels.T_StackedSplineAreaSeries;
			case SeriesTypes.StepArea:
				return Application.LanguageHandler.AllText.Labels.T_StepAreaSeries;
			case SeriesTypes.SideBySideBar:
				return Application.LanguageHandler.AllText.Labels.T_SideBySideBarSeries;
			case SeriesTypes.SideBySideStackedBar:
				return Application.LanguageHandler.AllText.Labels.T_SideBySideStackedBarSeries;
			case SeriesTypes.SideBySideFullStackedBar:
				return Application.LanguageHandler.AllText.Labels.T_SideBySideFullStackedBarSeries;
			case SeriesTypes.FullStackedBar:
				return Application.LanguageHandler.AllText.Labels.T_FullStackedBarSeries;
			case SeriesTypes.Spline:
				return Application.LanguageHandler.AllText.Labels.T_SplineSeries;
			case SeriesTypes.StackedLine:
				return Application.LanguageHandler.AllText.Labels.T_StackedLineSeries;
			case SeriesTypes.FullStackedLine:
				return Application.LanguageHandler.AllText.Labels.T_FullStackedLineSeries;
			case SeriesTypes.StepLine:
				return Application.LanguageHandler.AllText.Labels.T_StepLineSeries;
			case SeriesTypes.ScatterLine:
				return Application.LanguageHandler.AllText.Labels.T_ScatterLineSeries;
			case SeriesTypes.Point:
				return Application.LanguageHandler.AllText.Labels.T_PointSeries;
			case SeriesTypes.StackedStepArea:
				return Application.LanguageHandler.AllText.Labels.T_StackedStepAreaSeries;
			case SeriesTypes.FullStackedStepArea:
				return Application.LanguageHandler.AllText.Labels.T_FullStackedStepAreaSeries;
			case SeriesTypes.Waterfall:
				return Application.LanguageHandler.AllText.Labels.T_WaterfallSeries;
			case SeriesTypes.OverlappedRangeBar:
				return Application.LanguageHandler.AllText.Labels.T_OverlappedRangeBar;
			case SeriesTypes.RangeArea:
				return Application.LanguageHandler.AllText.Labels.T_RangeArea;
			case SeriesTypes.SideBySideRangeBar:
				return Application.LanguageHandler.AllText.Labels.T_SideBySideRangeBar;
			case SeriesTypes.Bubble:
				return Application.LanguageHandler.AllText.Labels.T_Bubble;
			case SeriesTypes.CandleStick:
				return Application.LanguageHandler.AllText.Labels.T_CandleStick;
			case SeriesTypes.Stock:
				return Application.LanguageHandler.AllText.Labels.T_Stock;
			case SeriesTypes.Boxplot:
				return Application.LanguageHandler.AllText.Labels.T_Boxplot;
		}

		// All 33 named members return above, so only a value outside the enum gets here; an
		// undefined value such as (SeriesTypes)99 formats as its number, 99.
		throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_SeriesTypeNotSupported,
			seriesType));
	}

	public static string GetChartImageKey(ChartTypes chartType)
	{
		switch (chartType)
		{
			case ChartTypes.NoAxisSingleSeriesDiagram2D:
				return "";
			case ChartTypes.NoAxisMultiSeriesDiagram2D:
				return "";
			case ChartTypes.XYDiagramAbsolute2D:
				return "";
			case ChartTypes.XYDiagramRelative2D:
				return "";
		}

		throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ChartTypeNotSupported, chartType));
	}

	/// <summary>
	/// Returns the localized names of the values one data point of this series type carries, so the
	/// list length is the value count: 1 for single-value types, 2 for range types and Bubble, 4
	/// for Stock and CandleStick, 0 for Boxplot. None has no case and throws. Each call builds a
	/// new list, so callers may change it.
	/// </summary>
	public static List<string> GetSeriesValueNames(SeriesTypes seriesType)
	{
		switch (seriesType)
		{
			case SeriesTypes.Pie:
			case SeriesTypes.Donut:
			case SeriesTypes.NestedDonut:
			case SeriesTypes.Funnel:
			case SeriesTypes.Line:
			case SeriesTypes.Area:
			case SeriesTypes.StackedArea:
			case SeriesTypes.FullStackedArea:
			case SeriesTypes.FullStackedSplineArea:
			case SeriesTypes.SplineArea:
			case SeriesTypes.StackedSplineArea:
			case SeriesTypes.StepArea:
			case SeriesTypes.SideBySideBar:
			case SeriesTypes.SideBySideStackedBar:
			case SeriesTypes.SideBySideFullStackedBar:
			case SeriesTypes.FullStackedBar:
			case SeriesTypes.Spline:
			case SeriesTypes.StackedLine:
			case SeriesTypes.FullStackedLine:
			case SeriesTypes.StepLine:
			case SeriesTypes.ScatterLine:
			case SeriesTypes.Point:
			case SeriesTypes.StackedStepArea:
			case SeriesTypes.FullStackedStepArea:
			case SeriesTypes.Waterfall:
				// These 25 cases are the same types, in the same order, that
				// GetSingleValueSeriesTypes returns.
				return new List<string>
				{
					Application.LanguageHandler.AllText.Labels.T_Values,
				};
			// Range types are described by minimum and maximum labels, matching the first three
			// entries of GetDoubleValueSeriesTypes.
			case SeriesTypes.RangeArea:
			case SeriesTypes.SideBySideRangeBar:
			case SeriesTypes.OverlappedRangeBar:
				return new List<string>
				{
					Application.LanguageHandler.AllText.Labels.T_Minimum,
					Application.LanguageHandler.AllText.Labels.T_Maximum,
				};
			// Bubble has two values like the range types and is listed with them in
			// GetDoubleValueSeriesTypes, but its second value name is a size.
			case SeriesTypes.Bubble:
				return new List<string>
				{
					Application.LanguageHandler.AllText.Labels.T_Values,
					Application.LanguageHandler.AllText.Labels.T_BubbleSize,
				};
			// Stock and CandleStick share four names, matching GetFourValueSeriesTypes.
			case SeriesTypes.Stock:
			case SeriesTypes.CandleStick:
				return new List<string>
				{
					Application.LanguageHandler.AllText.Labels.T_Minimum,
					Application.LanguageHandler.AllText.Labels.T_Maximum,
					Application.LanguageHandler.AllText.Labels.T_OpeningPrice,
					Application.LanguageHandler.AllText.Labels.T_ClosingPrice,
				};
			// Boxplot returns an empty list instead of throwing, and it appears in none of the
			// three value-count lists.
			case SeriesTypes.Boxplot:
				return new List<string>();
		}

		throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_SeriesTypeNotSupported,
			seriesType));
	}

	/// <summary>
	/// Localized label for a chart type, read from the language text at call time; all four named
	/// members are covered.
	/// </summary>
	public static string GetChartTypeName(ChartTypes chartType)
	{
		switch (chartType)
		{
			case ChartTypes.NoAxisSingleSeriesDiagram2D:
				return Application.LanguageHandler.AllText.Labels.T_NoAxisSingleSeriesDiagram2D;
			case ChartTypes.NoAxisMultiSeriesDiagram2D:
				return Application.LanguageHandler.AllText.Labels.T_NoAxisMultiSeriesDiagram2D;
			case ChartTypes.XYDiagramAbsolute2D:
				return Application.LanguageHandler.AllText.Labels.T_XYDiagramAbsolute2D;
			case ChartTypes.XYDiagramRelative2D:
				return Application.LanguageHandler.AllText.Labels.T_XYDiagramRelative2D;
		}

		throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ChartTypeNotSupported, chartType));
	}

	/// <summary>
	/// Returns a fixed key string for each series type that does not depend on the current
	/// language; every named member has a case, so only values outside the enum reach the throw.
	/// </summary>
	public static string GetSeriesImageKey(SeriesTypes seriesType)
	{
		switch (seriesType)
		{
			case SeriesTypes.None:
				return "";
			case SeriesTypes.Pie:
				return "PieChart";
			case SeriesTypes.Donut:
				return "DoughnutChart";
			case SeriesTypes.NestedDonut:
				return "NestedDoughnutChart";
			case SeriesTypes.Funnel:
				return "FunnelChart";
			case SeriesTypes.Line:
				return "LineChart";
			case SeriesTypes.Area:
				return "AreaChart";
			case SeriesTypes.StackedArea:
				return "StackedAreaChart";
			case SeriesTypes.FullStackedArea:
				return "FullStackedAreaChart";
			case SeriesTypes.FullStackedSplineArea:
				return "FullStackedSplineAreaChart";
			case SeriesTypes.SplineArea:
				return "SplineAreaChart";
			case SeriesTypes.StackedSplineArea:
				return "SplineStackedAreaChart";
			case SeriesTypes.StepArea:
				return "StepAreaChart";
			case SeriesTypes.SideBySideBar:
				return "ColumnChart";
			case SeriesTypes.SideBySideStackedBar:
				return "StackedColumnSydeBySideChart";
			case SeriesTypes.SideBySideFullStackedBar:
				return "FullStackedColumnSydeBySideChart";
			case SeriesTypes.FullStackedBar:
				return "FullStackedColumnChart";
			case SeriesTypes.Spline:
				return "SplineChart";
			case SeriesTypes.StackedLine:
				return "StackedLineChart";
			case SeriesTypes.FullStackedLine:
				return "FullStackedLineChart";
			case SeriesTypes.StepLine:
				return "StepLineChart";
			case SeriesTypes.ScatterLine:
				return "ScatterLineChart";
			case SeriesTypes.Point:
				return "PointChart";
			case SeriesTypes.StackedStepArea:
				return "StackedStepAreaChart";
			case SeriesTypes.FullStackedStepArea:
				return "FullStackedStepAreaChart";
			case SeriesTypes.Waterfall:
				return "Waterfall";
			case SeriesTypes.Boxplot:
				return "BoxPlotChart";
			case SeriesTypes.RangeArea:
				return "RangeAreaChart";
			case SeriesTypes.OverlappedRangeBar:
				return "OverlappedRangeBarChart";
			case SeriesTypes.SideBySideRangeBar:
				return "SideBySideRangeBarChart";
			case SeriesTypes.CandleStick:
				return "CandleStickChart";
			case SeriesTypes.Stock:
				return "StockChart";
			case SeriesTypes.Bubble:
				return "BubbleChart";
		}

		throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_SeriesTypeNotSupported,
			seriesType));
	}

	/// <summary>
	/// Returns a new list on each call. The single-series no-axis kind takes Pie, Donut and Funnel,
	/// the multi-series one takes NestedDonut, XYDiagramRelative2D takes five FullStacked types,
	/// and XYDiagramAbsolute2D takes 21 axis types, including the plain Stacked ones.
	/// </summary>
	public static List<SeriesTypes> GetSeriesTypesSupportedByChart(ChartTypes chartType)
	{
		switch (chartType)
		{
			case ChartTypes.NoAxisSingleSeriesDiagram2D:
				return new List<SeriesTypes>
				{
					SeriesTypes.Pie,
					SeriesTypes.Donut,
					SeriesTypes.Funnel,
				};
			case ChartTypes.NoAxisMultiSeriesDiagram2D:
				return new List<SeriesTypes>
				{
					SeriesTypes.NestedDonut,
				};
			case ChartTypes.XYDiagramAbsolute2D:
				return new List<SeriesTypes>
				{
					SeriesTypes.Line,
					SeriesTypes.Point,
					SeriesTypes.ScatterLine,
					SeriesTypes.SideBySideBar,
					SeriesTypes.SideBySideStackedBar,
					SeriesTypes.Spline,
					SeriesTypes.Area,
					SeriesTypes.SplineArea,
					SeriesTypes.StackedArea,
					SeriesTypes.StackedLine,
					SeriesTypes.StackedSplineArea,
					SeriesTypes.StackedStepArea,
					SeriesTypes.StepArea,
					SeriesTypes.StepLine,
					SeriesTypes.Waterfall,
					SeriesTypes.Bubble,
					SeriesTypes.RangeArea,
					SeriesTypes.SideBySideRangeBar,
					SeriesTypes.OverlappedRangeBar,
					SeriesTypes.CandleStick,
					SeriesTypes.Stock,
				};
			case ChartTypes.XYDiagramRelative2D:
				return new List<SeriesTypes>
				{
					SeriesTypes.FullStackedArea,
					SeriesTypes.FullStackedBar,
					SeriesTypes.FullStackedLine,
					SeriesTypes.FullStackedSplineArea,
					SeriesTypes.FullStackedStepArea,
				};
		}

		// Only an integer cast to ChartTypes outside the four named members reaches this throw.
		throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ChartTypeNotSupported, chartType));
	}

	/// <summary>
	/// A new list of the 25 types for which GetSeriesValueNames gives exactly one value name.
	/// </summary>
	public static List<SeriesTypes> GetSingleValueSeriesTypes()
	{
		return new List<SeriesTypes>
		{
			SeriesTypes.Pie,
			SeriesTypes.Donut,
			SeriesTypes.NestedDonut,
			SeriesTypes.Funnel,
			SeriesTypes.Line,
			SeriesTypes.Area,
			SeriesTypes.StackedArea,
			SeriesTypes.FullStackedArea,
			SeriesTypes.FullStackedSplineArea,
			SeriesTypes.SplineArea,
			SeriesTypes.StackedSplineArea,
			SeriesTypes.StepArea,
			SeriesTypes.SideBySideBar,
			SeriesTypes.SideBySideStackedBar,
			SeriesTypes.SideBySideFullStackedBar,
			SeriesTypes.FullStackedBar,
			SeriesTypes.Spline,
			SeriesTypes.StackedLine,
			SeriesTypes.FullStackedLine,
			SeriesTypes.StepLine,
			SeriesTypes.ScatterLine,
			SeriesTypes.Point,
			SeriesTypes.StackedStepArea,
			SeriesTypes.FullStackedStepArea,
			SeriesTypes.Waterfall,
		};
	}

	/// <summary>
	/// The four types with two value names: three range types and Bubble.
	/// </summary>
	public static List<SeriesTypes> GetDoubleValueSeriesTypes()
	{
		return new List<SeriesTypes>
		{
			SeriesTypes.RangeArea,
			SeriesTypes.SideBySideRangeBar,
			SeriesTypes.OverlappedRangeBar,
			SeriesTypes.Bubble,
		};
	}

	/// <summary>
	/// The two types with four value names.
	/// </summary>
	public static List<SeriesTypes> GetFourValueSeriesTypes()
	{
		return new List<SeriesTypes>
		{
			SeriesTypes.Stock,
			SeriesTypes.CandleStick,
		};
	}

	/// <summary>
	/// True for the 11 stacked and full-stacked area, line and bar types; every other value, None
	/// and out-of-range values included, gives false instead of throwing.
	/// </summary>
	public static bool IsStackedSeriesType(SeriesTypes seriesType)
	{
		switch (seriesType)
		{
			case SeriesTypes.StackedArea:
			case SeriesTypes.FullStackedArea:
			case SeriesTypes.StackedSplineArea:
			case SeriesTypes.FullStackedSplineArea:
			case SeriesTypes.StackedLine:
			case SeriesTypes.FullStackedLine:
			case SeriesTypes.StackedStepArea:
			case SeriesTypes.FullStackedStepArea:
			case SeriesTypes.SideBySideStackedBar:
			case SeriesTypes.SideBySideFullStackedBar:
			case SeriesTypes.FullStackedBar:
				return true;
		}

		return false;
	}

	/// <summary>
	/// True for 25 axis-based types; the default branch gives false for None, Pie, Donut,
	/// NestedDonut, Funnel, Stock, CandleStick, Boxplot and any value outside the enum.
	/// </summary>
	public static bool NeedsPixelDeduplication(SeriesTypes seriesType)
	{
		switch (seriesType)
		{
			case SeriesTypes.Point:
			case SeriesTypes.Bubble:
			case SeriesTypes.ScatterLine:
			case SeriesTypes.SideBySideBar:
			case SeriesTypes.SideBySideStackedBar:
			case SeriesTypes.SideBySideFullStackedBar:
			case SeriesTypes.FullStackedBar:
			case SeriesTypes.Waterfall:
			case SeriesTypes.SideBySideRangeBar:
			case SeriesTypes.OverlappedRangeBar:
			case SeriesTypes.Line:
			case SeriesTypes.StackedLine:
			case SeriesTypes.FullStackedLine:
			case SeriesTypes.StepLine:
			case SeriesTypes.Spline:
			case SeriesTypes.Area:
			case SeriesTypes.StackedArea:
			case SeriesTypes.FullStackedArea:
			case SeriesTypes.SplineArea:
			case SeriesTypes.StackedSplineArea:
			case SeriesTypes.FullStackedSplineArea:
			case SeriesTypes.StepArea:
			case SeriesTypes.StackedStepArea:
			case SeriesTypes.FullStackedStepArea:
			case SeriesTypes.RangeArea:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Reads the layout's SeriesType and defers to the enum overload, so both give the same answer;
	/// a null layout throws NullReferenceException.
	/// </summary>
	public static bool NeedsPixelDeduplication(DataSeriesLayoutDataObject layout)
	{
		return NeedsPixelDeduplication(layout.SeriesType);
	}

	/// <summary>
	/// True for exactly the four types the no-axis chart kinds accept: Pie, Donut, Funnel and
	/// NestedDonut. A null layout throws NullReferenceException.
	/// </summary>
	public static bool IsPieType(DataSeriesLayoutDataObject layout)
	{
		switch (layout.SeriesType)
		{
			case SeriesTypes.Pie:
			case SeriesTypes.Donut:
			case SeriesTypes.NestedDonut:
			case SeriesTypes.Funnel:
				return true;
			default:
				return false;
		}
	}
}
