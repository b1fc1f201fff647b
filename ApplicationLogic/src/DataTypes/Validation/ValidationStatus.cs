/*
 * Carries an immutable validation outcome: a code naming the kind of failure, or Valid, together
 * with a message. There is no IsValid shortcut, so callers compare Code with Valid themselves.
 */
namespace ApplicationLogic.DataTypes.Validation
{
    public readonly struct ValidationStatus
    {
        public enum ValidationCode
        {
            /// <summary>
            /// Declared first, so default(ValidationStatus) has Code Valid and a null Message.
            /// </summary>
            Valid,
            NotAssigned,
            NotAssignedButOptional,
            TooManyAssignments,
            DataObjectTypeMissmatch,
            DataObjectInvalid,
            EmptyAssignment,
            ReferenceInvalid,
            ReferencedObjectMissing,
            AppInWrongState,
        }

        public ValidationCode Code { get; }
        public string Message { get; }

        public ValidationStatus(ValidationCode code, string message)
        {
            Code = code;
            Message = message;
        }

        public override string ToString()
        {
            return $"[{Code}]: {Message}";
        }
    }
}
