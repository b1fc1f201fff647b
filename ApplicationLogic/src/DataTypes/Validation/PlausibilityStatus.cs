/*
 * Pairs a severity code with a message in an immutable value. Only Valid counts as valid, so
 * Default, Info, Warning and Critical all give IsValid false.
 */
namespace ApplicationLogic.DataTypes.Validation
{
    public readonly struct PlausibilityStatus
    {
        public enum PlausibilityCode
        {
            Valid,
            Default,
            Info,
            Warning,
            Critical
        }

        public PlausibilityCode Code { get; }
        public string Message { get; }

        public bool IsValid => Code == PlausibilityCode.Valid;

        public PlausibilityStatus(PlausibilityCode code, string message)
        {
            Code = code;
            Message = message;
        }

        public override string ToString()
        {
            // Formats as "[Warning]: text"; a null message yields "[Warning]: ".
            return $"[{Code}]: {Message}";
        }
    }
}
