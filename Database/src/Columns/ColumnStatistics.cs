/*
 * Collects summary statistics for a column from a map of distinct value to occurrence count.
 * TransformReduceAndSortData records the distinct count, derives typed figures (number range, sum,
 * mean and variances, date range, text lengths, boolean counts), then orders values by count and
 * splits them into main groups and a rest bucket for values below 5% of Count. Count must be set
 * before that call, since shares are computed against it. ColumnGroup is an immutable record of
 * display key, count and value, with preview entries when it stands for the rest bucket.
 */
namespace Database.Columns;

public sealed class ColumnStatistics
{
    /// <summary>
    /// Ordered by count descending: the frequent values, then at most one rest group keyed
    /// "&lt;!R!&gt;".
    /// </summary>
    public List<ColumnGroup> Groups; //This is a sorted list

    /// <summary>
    /// The infrequent values one by one, capped at ThresholdGroupsCutoff entries.
    /// </summary>
    public List<ColumnGroup> GroupsCutoff; //This is a sorted list

    public const double GroupCutoff = 0.05;
    public int Count;

    public int RestCount;

    public int CountDistinct;

    public string CountFormatted
    {
        get { return Count.ToString("###,###,##0"); } 
    }
    /// <summary>
    /// -1 until TransformReduceAndSortData runs; the getter reports 0 in that state.
    /// </summary>
    private int _totalGroupsCount  = -1;

    public int TotalGroupsCount 
    { 
        get 
        { 
            if(_totalGroupsCount <= 0)
                return 0;
            return _totalGroupsCount; 
        } 
    }
    private const int _threshGroupsCutoff = 100_000;
    public int ThresholdGroupsCutoff { get { return _threshGroupsCutoff; }}


    /// <summary>
    /// Display strings default to "--" until a column fills them in.
    /// </summary>
    public string MinValue = "--";
    public string MaxValue = "--";
    public string AvgValue = "--";
    public string SumValue = "--";
    public string CountNull = "--";

    /// <summary>
    /// Typed values over the rows read, set by TransformReduceAndSortData from the value counts; the
    /// typed members stay null where the column has no such values (e.g. no numbers in a text column).
    /// TypedCount below Count means the reading was cancelled and the typed values are incomplete.
    /// </summary>
    public long TypedCount;
    public long TypedCountNull;
    public long TypedCountDistinct;
    public decimal? MinNumber;
    public decimal? MaxNumber;
    public decimal? SumNumber;
    public decimal? AvgNumber;
    public double? VariancePopulation;
    public double? VarianceSample;
    public DateTime? MinDateTime;
    public DateTime? MaxDateTime;
    public int? MinTextLength;
    public int? MaxTextLength;
    public long? CountFalse;
    public long? CountTrue;

    public void TransformReduceAndSortData(Dictionary<object, int> data)
    {
        CountDistinct = data.Count;
        CalcTypedValues(data);

        List<ColumnGroup> groups = new();
        List<ColumnGroup> groups2 = new();
        int collectedCount = 0;
        int rCounter = 0;

        List<object> ids = new();

        int previewValCount = 0;
        object previewId = null;
        string previewKey = "";
        var previews = new List<(string, int)>();
        _totalGroupsCount = 0;
        foreach (var entry in data.OrderByDescending(entry => entry.Value))
        {
            //if less than the cutoff share of all, add to rest
            if((double)entry.Value/Count < GroupCutoff) {

                collectedCount += entry.Value;
                previewKey = entry.Key == DBNull.Value ? "<NULL>" : entry.Key.ToString();
                previewValCount = entry.Value;
                previewId = entry.Key;

                // Because values come in descending count order, the previews are the ten most
                // frequent rest values.
                if (rCounter < 10)
                    previews.Add((previewKey, previewValCount));
                rCounter++;
                if(groups2.Count< ThresholdGroupsCutoff)
                    groups2.Add(new ColumnGroup(previewKey, entry.Value, entry.Key));
            }
            else
            {
                string key = entry.Key == DBNull.Value ? "<NULL>" : entry.Key.ToString();
                groups.Add(new ColumnGroup(key, entry.Value, entry.Key));
                // The keys of the main groups are collected and attached to a combined rest group.
                ids.Add(entry.Key);
            }
            _totalGroupsCount++;
        }

        //Add rest
        if (rCounter > 1)
        {
            groups.Add(new ("<!R!>", collectedCount, ids, previews));
        }
        if(rCounter == 1)
        {
            groups.Add(new("<!R!>", previewValCount, previewId));
        }
        RestCount = rCounter;
        Groups = groups;
        GroupsCutoff = groups2;
    }

    private void CalcTypedValues(Dictionary<object, int> data)
    {
        long numberCount = 0;
        foreach (var entry in data)
        {
            TypedCount += entry.Value;
            switch (entry.Key)
            {
                case null:
                // Null and DBNull count only as nulls; continue skips the distinct count below.
                case DBNull:
                    TypedCountNull += entry.Value;
                    continue;
                // Only long and decimal keys count as numbers, and the sum is weighted, so 5 seen
                // 3 times adds 15; other key types still count as distinct values.
                case long or decimal:
                    decimal number = Convert.ToDecimal(entry.Key);
                    MinNumber = MinNumber.HasValue ? Math.Min(MinNumber.Value, number) : number;
                    MaxNumber = MaxNumber.HasValue ? Math.Max(MaxNumber.Value, number) : number;
                    SumNumber = (SumNumber ?? 0) + number * entry.Value;
                    numberCount += entry.Value;
                    break;
                case DateTime date:
                    MinDateTime = MinDateTime.HasValue && MinDateTime.Value <= date ? MinDateTime : date;
                    MaxDateTime = MaxDateTime.HasValue && MaxDateTime.Value >= date ? MaxDateTime : date;
                    break;
                case string text:
                    // Lengths are taken over distinct strings, independent of how often each
                    // occurs.
                    MinTextLength = Math.Min(MinTextLength ?? int.MaxValue, text.Length);
                    MaxTextLength = Math.Max(MaxTextLength ?? 0, text.Length);
                    break;
                case bool flag:
                    CountTrue = (CountTrue ?? 0) + (flag ? entry.Value : 0);
                    CountFalse = (CountFalse ?? 0) + (flag ? 0 : entry.Value);
                    break;
            }
            TypedCountDistinct++;
        }

        // Without numbers the mean and variances stay null.
        if (numberCount == 0)
        {
            return;
        }
        AvgNumber = SumNumber / numberCount;
        // Sum of squared deviations from the mean, each distinct value weighted with its count.
        double mean = (double)AvgNumber.Value;
        double squares = 0;
        foreach (var entry in data)
        {
            if (entry.Key is long or decimal)
            {
                double deviation = Convert.ToDouble(entry.Key) - mean;
                squares += deviation * deviation * entry.Value;
            }
        }
        // E.g. 2 seen twice and 4 once: mean 8/3 ≈ 2.667, squares ≈ 2.667, population variance ≈
        // 0.889, sample ≈ 1.333; sample variance needs at least two numbers.
        VariancePopulation = squares / numberCount;
        VarianceSample = numberCount > 1 ? squares / (numberCount - 1) : null;
    }
}

/// <summary>
/// One row of the grouped view: display key, occurrence count, raw value, and for a rest group the
/// preview pairs.
/// </summary>
public readonly struct ColumnGroup
{
    public readonly string Key;
    public readonly int Amount;
    public readonly  object Value;
    public readonly List<(string k, int amount)> PreviewValues;

    public ColumnGroup(string key, int amount, object value, List<(string, int)> previewValues = null)
    {
        Key = key;
        Amount = amount;
        Value = value;
        PreviewValues = previewValues;
    }
}
