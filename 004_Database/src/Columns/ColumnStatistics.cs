namespace Database.Columns;

/// <summary>
/// Value frequency summary for one column. Count must be set before TransformReduceAndSortData,
/// because it divides by Count.
/// </summary>
public sealed class ColumnStatistics
{
    /// <summary>
    /// Groups are ordered by descending count, with the rest group last when present.
    /// </summary>
    public List<ColumnGroup> Groups; //This is a sorted list

    public List<ColumnGroup> GroupsCutoff; //This is a sorted list

    public const double GroupCutoff = 0.05;
    public int Count;

    public int RestCount;

    public int CountDistinct;

    public string CountFormatted
    {
        get { return Count.ToString("###,###,##0"); } 
    }
    private int _totalGroupsCount  = -1;

    public int TotalGroupsCount 
    { 
        get 
        { 
            // Before any transform the field is -1, which is reported as 0.
            if(_totalGroupsCount <= 0)
                return 0;
            return _totalGroupsCount; 
        } 
    }
    /// <summary>
    /// Caps GroupsCutoff at 100,000 entries; values beyond that are still counted in the rest
    /// total.
    /// </summary>
    private const int _threshGroupsCutoff = 100_000;
    public int ThresholdGroupsCutoff { get { return _threshGroupsCutoff; }}


    public string MinValue = "--";
    public string MaxValue = "--";
    public string AvgValue = "--";
    public string SumValue = "--";
    public string CountNull = "--";

    public void TransformReduceAndSortData(Dictionary<object, int> data)
    {
        CountDistinct = data.Count;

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

                // Only the ten largest rest values are kept as previews.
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
                ids.Add(entry.Key);
            }
            _totalGroupsCount++;
        }

        //Add rest
        if (rCounter > 1)
        {
            groups.Add(new ("<!R!>", collectedCount, ids, previews));
        }
        // A single small value keeps its own value and count under the "<!R!>" key.
        if(rCounter == 1)
        {
            groups.Add(new("<!R!>", previewValCount, previewId));
        }
        RestCount = rCounter;
        Groups = groups;
        GroupsCutoff = groups2;
    }
}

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
