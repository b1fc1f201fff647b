namespace ApplicationLogic.DataObjects.ChartData.DataPoints
{
    /// <summary>
    /// Value range that forms a group of data points (bounds inclusive, null = open).
    /// </summary>
    [Serializable]
    public class DataPointGroup
    {
        public string Name { get; set; }
        public double? MinValue { get; set; }
        public double? MaxValue { get; set; }

        public DataPointGroup() { }

        public DataPointGroup(string name, double? minValue, double? maxValue)
        {
            Name = name;
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public bool Contains(double value)
        {
            return (!MinValue.HasValue || value >= MinValue.Value) && (!MaxValue.HasValue || value <= MaxValue.Value);
        }
    }

    /// <summary>
    /// Assigns data points of a series to the first group whose range holds the point's value.
    /// </summary>
    [Serializable]
    public class DataPointGroupHandler
    {
        public List<DataPointGroup> Groups { get; set; }

        public DataPointGroupHandler()
        {
            Groups = new List<DataPointGroup>();
        }

        public void AssignGroup(BaseDataPoint point)
        {
            if (point == null)
            {
                return;
            }
            point.Group = null;
            double? value = point.GroupValue;
            if (!value.HasValue || Groups == null)
            {
                return;
            }
            foreach (DataPointGroup group in Groups)
            {
                if (group != null && group.Contains(value.Value))
                {
                    point.Group = group.Name;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Parameters handed to a drilldown function (e.g. the labels of a clicked chart point); listed in
    /// Application.EXTRA_TYPES so that it can be serialized where an object is expected.
    /// </summary>
    [Serializable]
    public class DrilldownParameterContainer
    {
        public string FunctionName { get; set; }
        public List<object> Parameters { get; set; }

        public DrilldownParameterContainer()
        {
            Parameters = new List<object>();
        }

        public DrilldownParameterContainer(string functionName, List<object> parameters)
        {
            FunctionName = functionName;
            Parameters = parameters ?? new List<object>();
        }
    }
}
