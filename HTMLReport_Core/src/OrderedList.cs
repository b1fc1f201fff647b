namespace HTMLReport_Core
{
    /// <summary>
    /// Represents an ordered list
    /// </summary>
    public class OrderedList : List
    {
        public OrderedList()
        {
        }

        /// <summary>
        /// Only the tag differs; items are added as in List.
        /// </summary>
        protected override string Name => "ol";
    }
}
