namespace ApplicationLogic.Tree
{
    public enum NodeHighlightKind
    {
        Highlight,
        HighlightRunning,
        HighlightFocus
    }

    /// <summary>
    /// A marking of one node in the tree view (not saved with the project).
    /// </summary>
    public class NodeHighlight
    {
        public BaseNodeHandler Node { get; }
        public string Reason { get; }
        public NodeHighlightKind Kind { get; }

        public NodeHighlight(BaseNodeHandler node, string reason, NodeHighlightKind kind)
        {
            Node = node;
            Reason = reason;
            Kind = kind;
        }
    }
}
