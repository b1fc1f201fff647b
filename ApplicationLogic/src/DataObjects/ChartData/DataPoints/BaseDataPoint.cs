using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ChartData.DataPoints
{
    /// <summary>
    /// One point of a chart data series: its label values (from the label columns or the row index) and the group
    /// a DataPointGroupHandler assigned to it.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SingleValueDataPoint))]
    [XmlInclude(typeof(DoubleValueDataPoint))]
    [XmlInclude(typeof(FourValueDataPoint))]
    public abstract class BaseDataPoint : IComparable<BaseDataPoint>, IComparable
    {
        public List<object> Labels { get; set; }

        /// <summary>
        /// Name of the assigned group, null when none.
        /// </summary>
        public string Group { get; set; }

        protected BaseDataPoint()
        {
            Labels = new List<object>();
        }

        protected BaseDataPoint(List<object> labels)
        {
            Labels = labels ?? new List<object>();
        }

        /// <summary>
        /// Value that decides the group of the point.
        /// </summary>
        [XmlIgnore]
        public abstract double? GroupValue { get; }

        /// <summary>
        /// Labels joined for display.
        /// </summary>
        [XmlIgnore]
        public string LabelText
        {
            get { return string.Join(" | ", Labels.Select(l => l == null || l == DBNull.Value ? string.Empty : l.ToString())); }
        }

        /// <summary>
        /// Points are ordered by their labels (element by element), then by GroupValue.
        /// </summary>
        public int CompareTo(BaseDataPoint other)
        {
            if (other == null) return 1;
            int count = Math.Min(Labels.Count, other.Labels.Count);
            for (int i = 0; i < count; i++)
            {
                int cmp = CompareValues(Labels[i], other.Labels[i]);
                if (cmp != 0) return cmp;
            }
            if (Labels.Count != other.Labels.Count) return Labels.Count.CompareTo(other.Labels.Count);
            return Nullable.Compare(GroupValue, other.GroupValue);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as BaseDataPoint);
        }

        private static int CompareValues(object a, object b)
        {
            bool aNull = a == null || a == DBNull.Value;
            bool bNull = b == null || b == DBNull.Value;
            if (aNull || bNull) return aNull == bNull ? 0 : (aNull ? -1 : 1);
            if (a.GetType() == b.GetType() && a is IComparable ca) return ca.CompareTo(b);
            if (IsNumber(a) && IsNumber(b)) return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
        }

        private static bool IsNumber(object o)
        {
            return o is long || o is int || o is decimal || o is double || o is float || o is short;
        }
    }

    /// <summary>
    /// Point with one value.
    /// </summary>
    [Serializable]
    public class SingleValueDataPoint : BaseDataPoint
    {
        public double? Value { get; set; }

        public SingleValueDataPoint() : base() { }

        public SingleValueDataPoint(double? value, List<object> labels) : base(labels)
        {
            Value = value;
        }

        public override double? GroupValue => Value;
    }

    /// <summary>
    /// Point with two values (x and y).
    /// </summary>
    [Serializable]
    public class DoubleValueDataPoint : BaseDataPoint
    {
        public double? Value1 { get; set; }
        public double? Value2 { get; set; }

        public DoubleValueDataPoint() : base() { }

        public DoubleValueDataPoint(double? value1, double? value2, List<object> labels) : base(labels)
        {
            Value1 = value1;
            Value2 = value2;
        }

        public override double? GroupValue => Value2;
    }

    /// <summary>
    /// Point with four values (e.g. open, high, low, close).
    /// </summary>
    [Serializable]
    public class FourValueDataPoint : BaseDataPoint
    {
        public double? Value1 { get; set; }
        public double? Value2 { get; set; }
        public double? Value3 { get; set; }
        public double? Value4 { get; set; }

        public FourValueDataPoint() : base() { }

        public FourValueDataPoint(double? value1, double? value2, double? value3, double? value4, List<object> labels) : base(labels)
        {
            Value1 = value1;
            Value2 = value2;
            Value3 = value3;
            Value4 = value4;
        }

        public override double? GroupValue => Value4;
    }
}
