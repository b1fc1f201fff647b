/*
 * Supplies theme resources for debugger data tips. XamlTheme is a ResourceDictionary filled either
 * from a caller's dictionary or with built-in default brushes keyed by the XamlThemeConsts names.
 * ThemeBinding builds a binding that looks up a named entry through a CurrentTheme indexer on its
 * source.
 */
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Veldevik.Common.Wpf;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    public class ThemeBinding : Binding
    {
        /// <summary>
        /// The path indexes CurrentTheme by name, so new ThemeBinding("DataTipBorderBrush") gives
        /// the path CurrentTheme[DataTipBorderBrush]; the binding's source must expose that
        /// indexer.
        /// </summary>
        public ThemeBinding(string name)
        {
            Path = new PropertyPath("CurrentTheme[" + name + "]");
        }
    }

    public class XamlTheme : ResourceDictionary
    {
        /// <summary>
        /// Copies every key and value from the given dictionary, so a caller can supply a complete
        /// theme of its own.
        /// </summary>
        public XamlTheme(
            IDictionary<object, object> values)
        {
            foreach (var pair in values)
            {
                this.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Default theme: each of the twelve XamlThemeConsts keys gets its own SolidColorBrush,
        /// whose color ColorHelper.FromRgb builds from the integer given.
        /// </summary>
        public XamlTheme()
        {
            this.Add(
                XamlThemeConsts.DataTipBackgroundBrushNormal,
                new SolidColorBrush(ColorHelper.FromRgb(15198444)));
            this.Add(
                XamlThemeConsts.DataTipBackgroundBrushHasExpandedItem,
                new SolidColorBrush(ColorHelper.FromRgb(15198444)));
            this.Add(
                XamlThemeConsts.DataTipScrollArrowFillBrushDisabled,
                new SolidColorBrush(ColorHelper.FromRgb(7434609)));
            this.Add(
                XamlThemeConsts.DataTipScrollArrowFillBrush,
                new SolidColorBrush(ColorHelper.FromRgb(16645293)));
            this.Add(
                XamlThemeConsts.DataTipExpandArrowExpandedStrokeBrush,
                new SolidColorBrush(ColorHelper.FromRgb(12237501)));
            this.Add(
                XamlThemeConsts.DataTipExpandArrowCollapsedStrokeBrush,
                new SolidColorBrush(ColorHelper.FromRgb(5987164)));
            this.Add(
                XamlThemeConsts.DataTipExpandArrowExpandedFillBrush,
                new SolidColorBrush(ColorHelper.FromRgb(4013373)));
            this.Add(
                XamlThemeConsts.DataTipExpandArrowCollapsedFillBrush,
                new SolidColorBrush(ColorHelper.FromRgb(13159118)));
            this.Add(
                XamlThemeConsts.DataTipBorderBrush,
                new SolidColorBrush(ColorHelper.FromRgb(13422299)));
            this.Add(
                XamlThemeConsts.DataTipTextBrushNormal,
                new SolidColorBrush(ColorHelper.FromRgb(1973790)));
            this.Add(
                XamlThemeConsts.DataTipTextBrushHasExpandedItem,
                new SolidColorBrush(ColorHelper.FromRgb(10658981)));
            this.Add(
                XamlThemeConsts.DataTipHoveredItemBackgroundBrush,
                new SolidColorBrush(ColorHelper.FromRgb(15593200)));
        }
    }

    /// <summary>
    /// Resource keys for theme entries; each value equals its field name, so the same text works as
    /// a ThemeBinding name.
    /// </summary>
    public static class XamlThemeConsts
    {
        public static string DataTipBackgroundBrushNormal = "DataTipBackgroundBrushNormal";
        public static string DataTipBackgroundBrushHasExpandedItem = "DataTipBackgroundBrushHasExpandedItem";
        public static string DataTipScrollArrowFillBrushDisabled = "DataTipScrollArrowFillBrushDisabled";
        public static string DataTipScrollArrowFillBrush = "DataTipScrollArrowFillBrush";
        public static string DataTipExpandArrowExpandedStrokeBrush = "DataTipExpandArrowExpandedStrokeBrush";
        public static string DataTipExpandArrowExpandedFillBrush = "DataTipExpandArrowExpandedFillBrush";
        public static string DataTipExpandArrowCollapsedStrokeBrush = "DataTipExpandArrowCollapsedStrokeBrush";
        public static string DataTipExpandArrowCollapsedFillBrush = "DataTipExpandArrowCollapsedFillBrush";
        public static string DataTipBorderBrush = "DataTipBorderBrush";
        public static string DataTipTextBrushNormal = "DataTipTextBrushNormal";
        public static string DataTipTextBrushHasExpandedItem = "DataTipTextBrushHasExpandedItem";
        public static string DataTipHoveredItemBackgroundBrush = "DataTipHoveredItemBackgroundBrush";
    }
}
