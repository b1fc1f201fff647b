namespace HTMLReport_Core
{
    /// <summary>
    /// Represents an ID, should be associated with a BaseHtmlElement
    /// </summary>
    public class IdAttribute : BaseHtmlAttribute
    {
        /// <summary>
        /// Nothing stops two elements from getting the same id.
        /// </summary>
        public IdAttribute(string psValue)
            : base("id", psValue) { }   // call the base class with the attribute "id".
    }
}
