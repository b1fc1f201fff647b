/*
 * Presents an engine statistics object for display. It offers string values and labels for the UI,
 * typed numeric, date, time, text-length and boolean summaries, and lists of value groups.
 * ColumnStatistics keeps the engine object in Stats and builds its ColumnGroup lists lazily,
 * handing each group the overall row count so it can compute its share in percent. ColumnGroup is
 * an immutable struct that formats counts, indexes and shortened keys. A copy of a group can be
 * given a display position and the largest share, so its percentage can be scaled against that
 * share.
 */
using Database.Columns;
using System;
using System.Collections.Generic;
using System.Globalization;


namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class ColumnStatistics
    {
        /// <summary>
        /// Set only in the constructor; the string members dereference it directly, while Count,
        /// RestCount and the typed members use ?. and yield 0 or null when it is null.
        /// </summary>
        internal Database.Columns.ColumnStatistics Stats;
        /// <summary>
        /// The converted lists are cached after their first read; later changes to the engine's
        /// group collections are not reflected.
        /// </summary>
        List<ColumnGroup>? _Groups;
        List<ColumnGroup>? _GroupsCutoff;

        /// <summary>
        /// Labels are read from the language handler on every access rather than stored, each with
        /// a trailing colon.
        /// </summary>
        public static string LabelMin
        { get { return Application.LanguageHandler.AllText.Labels.T_Minimum + ":"; } }
        public static string LabelMax
        { get { return Application.LanguageHandler.AllText.Labels.T_Maximum + ":"; } }
        public static string LabelSum
        { get { return Application.LanguageHandler.AllText.Labels.T_Sum + ":"; } }
        public static string LabelAvg
        { get { return Application.LanguageHandler.AllText.Labels.T_Average + ":"; } }
        public static string LabelCountNull
        { get { return Application.LanguageHandler.AllText.Labels.T_NumNull + ":"; } }
        public static string LabelCountDistinct
        { get { return Application.LanguageHandler.AllText.Labels.T_Variants + ":"; } }
        public static string LabelCount
        { get { return Application.LanguageHandler.AllText.Labels.T_RecordCounters + ":"; } }

        public string MinValue
        { get { return Stats.MinValue; } }
        public string MaxValue
        { get { return Stats.MaxValue; } }
        public string Sum
        { get { return Stats.SumValue; } }
        public string Avg
        { get { return Stats.AvgValue; } }
        public string CountNull
        { get { return Stats.CountNull; } }
        public string CountFormatted
        { get { return Stats.CountFormatted; } }
        public int Count { get { return Stats?.Count ?? 0; } }
        public int RestCount { get { return Stats?.RestCount ?? 0; } }
        /// <summary>
        /// Uses group separators from the current culture; the final 0 placeholder makes zero
        /// render as "0", and 1234567 becomes "1,234,567" where the separator is a comma.
        /// </summary>
        public string CountDistinct
        { get { return Stats.CountDistinct.ToString("###,###,##0"); } }
        public int ThresholdGroupsCutoff
        { get { return Stats.ThresholdGroupsCutoff; } }
        /// <summary>
        /// Built on first access from Stats.Groups with Stats.Count as each group's total, so a
        /// group of 50 in 200 rows reports 25 percent.
        /// </summary>
        public List<ColumnGroup> Groups
        {
            get
            {
                if (_Groups != null)
                {
                    return _Groups;
                }
                _Groups = new();
                foreach (var key in Stats.Groups)
                {
                    _Groups.Add(new ColumnGroup(key, Stats.Count));
                }
                return _Groups;
            }
        }

        public List<ColumnGroup> GroupsCutoff
        {
            get
            {
                if (_GroupsCutoff != null)
                {
                    return _GroupsCutoff;
                }
                _GroupsCutoff = new();
                foreach (var key in Stats.GroupsCutoff)
                {
                    _GroupsCutoff.Add(new ColumnGroup(key, Stats.Count));
                }
                return _GroupsCutoff;
            }
        }

        /// <summary>
        /// Reads the engine's cutoff collection directly, so counting does not build the cached
        /// GroupsCutoff list; a null collection counts as 0.
        /// </summary>
        public int GroupsCutoffCount
        {
            get
            {
                if (Stats.GroupsCutoff != null)
                {
                    return Stats.GroupsCutoff.Count;
                }
                return 0;
            }
        }

        public int TotalGroupsCount
        {
            get
            {
                return Stats.TotalGroupsCount;
            }
        }

        /// <summary>
        /// True when the typed values below cover every row (the reading was not cancelled).
        /// </summary>
        public bool TypedValuesComplete { get { return Stats != null && Stats.TypedCount == Stats.Count; } }
        public long CountNullValue { get { return Stats?.TypedCountNull ?? 0; } }
        /// <summary>
        /// Distinct values without null.
        /// </summary>
        public long CountDistinctValue { get { return Stats?.TypedCountDistinct ?? 0; } }
        public decimal? MinNumber { get { return Stats?.MinNumber; } }
        public decimal? MaxNumber { get { return Stats?.MaxNumber; } }
        public decimal? SumNumber { get { return Stats?.SumNumber; } }
        public decimal? AvgNumber { get { return Stats?.AvgNumber; } }
        public double? VariancePopulation { get { return Stats?.VariancePopulation; } }
        public double? VarianceSample { get { return Stats?.VarianceSample; } }
        /// <summary>
        /// Square roots of the matching variances, so a variance of 6.25 gives 2.5; a null variance
        /// stays null.
        /// </summary>
        public double? StdDevPopulation { get { return VariancePopulation.HasValue ? Math.Sqrt(VariancePopulation.Value) : null; } }
        public double? StdDevSample { get { return VarianceSample.HasValue ? Math.Sqrt(VarianceSample.Value) : null; } }
        /// <summary>
        /// Date and time columns both hold DateTime values; _IsTime tells which pair they fill.
        /// </summary>
        public DateTime? MinDate { get { return _IsTime ? null : Stats?.MinDateTime; } }
        public DateTime? MaxDate { get { return _IsTime ? null : Stats?.MaxDateTime; } }
        public DateTime? MinTime { get { return _IsTime ? Stats?.MinDateTime : null; } }
        public DateTime? MaxTime { get { return _IsTime ? Stats?.MaxDateTime : null; } }
        public int? MinTextLength { get { return Stats?.MinTextLength; } }
        public int? MaxTextLength { get { return Stats?.MaxTextLength; } }
        public long? CountFalse { get { return Stats?.CountFalse; } }
        public long? CountTrue { get { return Stats?.CountTrue; } }

        /// <summary>
        /// Defaults to false, so only callers that pass true for a time column get MinTime and
        /// MaxTime.
        /// </summary>
        private readonly bool _IsTime;

        internal ColumnStatistics(Database.Columns.ColumnStatistics stats, bool isTime = false)
        {
            Stats = stats;
            _IsTime = isTime;
        }

    }

    /// <summary>
    /// Immutable; any field that a constructor does not set keeps its initializer, so Index and
    /// CountValuesTotal stay -1 and _maxPercGlobal stays decimal.MinValue, the values meaning
    /// unset.
    /// </summary>
    public readonly struct ColumnGroup
    {
        public readonly string Key;
        public readonly int Amount;
        public readonly object? Value;
        public readonly string[]? PreviewValues;
        public readonly int CountValuesTotal = -1;
        public readonly int Index = -1;
        private const int _maxLenKey = 1000;
        private readonly Decimal _maxPercGlobal = decimal.MinValue;

        /// <summary>
        /// Up to 18 decimal places with trailing zeros dropped, in the current culture: 25 of 200
        /// gives "12.5".
        /// </summary>
        public string GroupPercentual
        {
            get { return string.Format(CultureInfo.CurrentCulture, "{0:0.##################}", CalcPercentual()); }
        }
        public Decimal GroupPercentualDec
        {
            get { return CalcPercentual(); }
        }
        public Decimal GroupPercentualDecNormed
        {
            get { return CalcPercentualNormed(); }
        }
        public string GroupName
        {
            get { return Key; }
        }
        /// <summary>
        /// Keys of up to 1000 characters are returned whole; a 1500-character key becomes its first
        /// 1000 characters plus "...", 1003 in all.
        /// </summary>
        public string GroupNameCut
        {
            get
            {
                if (Key.Length <= _maxLenKey)
                {
                    return Key;
                }
                return Key.Substring(0, _maxLenKey) + "...";
            }
        }
        public string GroupCount
        {
            get { return string.Format(CultureInfo.CurrentCulture, "{0:N0}", Amount); }
        }
        /// <summary>
        /// Empty while Index is the unset value -1; otherwise N0 formatting, so 1234 shows as
        /// "1,234" where the separator is a comma.
        /// </summary>
        public string GroupIndex
        {
            get
            {
                if (Index < 0)
                {
                    return string.Empty;
                }
                return string.Format(CultureInfo.CurrentCulture, "{0:N0}", Index);
            }
        }
        /// <summary>
        /// Divides before multiplying by 100, so Amount 25 with CountValuesTotal 200 gives 0.125 *
        /// 100 = 12.5. A non-positive amount or a non-positive total yields 0, and so does any
        /// exception, which the empty catch swallows.
        /// </summary>
        private Decimal CalcPercentual()
        {
            try
            {
                if (Amount > 0 && CountValuesTotal > 0)
                {
                    return (Decimal)Amount / (Decimal)CountValuesTotal * new Decimal(100);
                }
            }
            catch
            {
            }
            return Decimal.Zero;
        }
        /// <summary>
        /// Computes the same share and then rescales it against _maxPercGlobal, so the group with
        /// the largest share reads 100. A 15 percent group with maxPerc 60 gives 15 / 60 * 100 =
        /// 25. With no maximum supplied, or a maximum of zero, the raw share is returned.
        /// </summary>
        private Decimal CalcPercentualNormed()
        {
            try
            {
                if (Amount > 0 && CountValuesTotal > 0)
                {
                    Decimal global = (Decimal)Amount / (Decimal)CountValuesTotal * new Decimal(100);
                    if (_maxPercGlobal != decimal.MinValue && _maxPercGlobal != Decimal.Zero)
                    {
                        global = global / _maxPercGlobal * new Decimal(100);
                    }
                    return global;
                }
            }
            catch
            {
            }
            return Decimal.Zero;
        }
        /// <summary>
        /// Copies another group and sets a display index and the maximum share only when they
        /// differ from their unset values. The source's own Index and maximum are not copied, so
        /// skipped arguments leave -1 and decimal.MinValue.
        /// </summary>
        public ColumnGroup(ColumnGroup columnGroup, int itemIndex = -1, Decimal maxPerc = decimal.MinValue)
        {
            Key = columnGroup.Key;
            Amount = columnGroup.Amount;
            Value = columnGroup.Value;
            CountValuesTotal = columnGroup.CountValuesTotal;
            PreviewValues = columnGroup.PreviewValues;
            if (itemIndex >= 0)
            {
                Index = itemIndex;
            }
            if (maxPerc != decimal.MinValue)
            {
                _maxPercGlobal = maxPerc;
            }
        }

        /// <summary>
        /// Converts an engine group. Each preview tuple becomes "first item (count)", with the
        /// count in engineering notation from the shared string helper using the ###,###,##0
        /// pattern. Without engine previews, PreviewValues stays null and Index stays -1.
        /// </summary>
        internal ColumnGroup(Database.Columns.ColumnGroup columnGroup, int countTotal = -1)
        {
            Key = columnGroup.Key;
            Amount = columnGroup.Amount;
            Value = columnGroup.Value;
            CountValuesTotal = countTotal;
            PreviewValues = null;
            if (columnGroup.PreviewValues != null)
            {
                PreviewValues = new string[columnGroup.PreviewValues.Count];
                int i = 0;
                foreach (var preview in columnGroup.PreviewValues)
                {
                    PreviewValues[i++] = preview.Item1 + " (" + NordaRa.Common.StringFunctions.ToEngineeringNotation(preview.Item2, "###,###,##0") + ")";
                }
            }
        }
    }
}
