/*
 * Two alignments: Left is 0 and the default value, Right is 1.
 */
namespace auditAnalyzer {
    public enum GroupAlignment { Left, Right }
}
