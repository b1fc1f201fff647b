/*
 * Round-trips an axis template through a chart container file in memory and checks which settings
 * come back: explicit nulls, changed colours, added axes, series, palette colours and annotations,
 * as well as the defaults of untouched values. The second test covers the default series palette,
 * the default marker and the rules of SeriesNaming.
 */
using lanvaRix.Data;
using lanvaRix.Engine;
using lanvaRix.Template;
using lanvaRix.Template.Settings;
using Xunit;

namespace OpenAnalyzerX.Tests.LanvaRix;

public class LanvaRixTemplateTests
{
    [Fact]
    public void Template_SettingsRoundTripThroughTheContainerFile()
    {
        var axis = new AxisChartTemplate { Name = "Umsatz", ChartType = ChartTemplateType.Axis, DefaultSeriesType = SeriesChartType.Line };
        // An explicit null survives the round trip, while the untouched minor grid line of the Y
        // axis comes back with its default GridLineMinor.
        axis.YAxis.Ticks.MajorGridLineColor = null;
        axis.XAxis.Ticks.MinorGridLineColor = ChartColor.FromArgb(128, 1, 2, 3);
        axis.AdditionalYAxes.Add(new AdditionalAxisSettings { Id = "rechts", Min = 0 });
        axis.Series.Add(new SeriesTemplate { DisplayName = "Ist", Color = ChartColor.FromArgb(200, 10, 20, 30), MarkerKind = SeriesMarkerKind.Star, YAxisId = "rechts" });
        axis.ColorPalette.Colors.Add(new PaletteColor { Color = ChartColor.FromArgb(255, 9, 8, 7) });
        axis.Annotations.Add(new ChartAnnotation { Text = "Hinweis", BorderColor = null });

        // The engine writes and reads the template with its template serializer.
        using var stream = new MemoryStream();
        ChartContainerFile.Create(axis, new ChartDataContainer(), "DevExpress WPF Charts").Save(stream);
        // Rewinds the stream, or Load would start reading at its end.
        stream.Position = 0;

        var a = Assert.IsType<AxisChartTemplate>(ChartContainerFile.Load(stream).Template);
        Assert.Equal(SeriesChartType.Line, a.DefaultSeriesType);
        Assert.Null(a.YAxis.Ticks.MajorGridLineColor);
        Assert.Equal(ChartColor.GridLineMinor, a.YAxis.Ticks.MinorGridLineColor);
        Assert.Equal(ChartColor.FromArgb(128, 1, 2, 3), a.XAxis.Ticks.MinorGridLineColor);
        Assert.Equal("rechts", a.AdditionalYAxes.Single().Id);
        var s = a.Series.Single();
        Assert.Equal((200, 10, 20, 30), (s.Color.A, s.Color.R, s.Color.G, s.Color.B));
        Assert.Equal(SeriesMarkerKind.Star, s.MarkerKind);
        // Index 5 gives the added colour after the round trip.
        Assert.Equal(ChartColor.FromArgb(255, 9, 8, 7), a.ColorPalette.GetColor(5));
        Assert.Null(a.Annotations.Single().BorderColor);
        // The untouched background keeps its default while the border stays null.
        Assert.Equal(ChartColor.AnnotationBackground, a.Annotations.Single().BackgroundColor);
    }

    [Fact]
    public void Defaults_PaletteAndNamingRules()
    {
        var palette = new ChartColorPalette();
        // An empty palette falls back to the 32 series colours and wraps: 33 modulo 32 gives index
        // 1.
        Assert.Equal(SeriesColorPalette.Colors[1], palette.GetColor(33));
        Assert.Equal(32, SeriesColorPalette.Colors.Distinct().Count());
        Assert.Equal(SeriesMarkerKind.Circle, new SeriesTemplate().MarkerKind);

        // Default names are matched after trimming and regardless of case, and they need a number,
        // so "Serie A" counts as a user name.
        Assert.True(SeriesNaming.IsDefaultName(" Serie 12 "));
        Assert.True(SeriesNaming.IsDefaultName("segment 2"));
        Assert.False(SeriesNaming.IsDefaultName("Serie A"));
        // A blank display name gives the default name from the index plus one (2 → "Serie 3"); a
        // DataSeriesName wins over the display name.
        Assert.Equal("Serie 3", SeriesNaming.EffectiveDataKey(new SeriesTemplate { DisplayName = "  " }, 2));
        Assert.Equal("Ist", SeriesNaming.EffectiveDataKey(new SeriesTemplate { DisplayName = "Ist" }, 2));
        Assert.Equal("col", SeriesNaming.EffectiveDataKey(new SeriesTemplate { DisplayName = "Ist", DataSeriesName = "col" }, 2));
    }
}
