/*
 * Holds four independent, settable integer counts grouped into one object; nothing here computes
 * or checks them.
 */
namespace ApplicationLogic.DataTypes.DataObjects
{
    public class ColumnMatchingCandidatesCheckValues
    {
        public int MaxMatchCount { get; set; }
        public int NoMatchCount { get; set; }
        public int NameDiffCount { get; set; }
        public int TargetMultipleUseCount { get; set; }
    }
}
