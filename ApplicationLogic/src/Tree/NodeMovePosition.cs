namespace ApplicationLogic.Tree
{
    /// <summary>
    /// Where a moved or copied node goes relative to its target: before or after it among the
    /// target's siblings, or into it as its last child.
    /// </summary>
    public enum NodeMovePosition
    {
        Before,
        After,
        Into
    }
}
