/*
 * Two alignment choices, Left as 0 and Right as 1, so the default is Left.
 */
namespace auditAnalyzer
{
    public enum GroupAlignment
    {
        Left,
        Right,
    }
}
