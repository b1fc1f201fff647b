/*
 * Carries why signature help was triggered and the optional typed character.
 */
namespace Veldevik.Syntax.Parsers.Roslyn
{
    public struct SignatureHelpTriggerInfo
    {
        public SignatureHelpTriggerReason TriggerReason { get; set; }

        public char? TriggerCharacter { get; set; }
    }
}
