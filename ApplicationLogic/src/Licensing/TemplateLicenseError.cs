using System;

namespace ApplicationLogic.Licensing
{
    /// <summary>
    /// Values are bits, so one check can report several failures at once; None means all checks
    /// passed.
    /// </summary>
    [Flags]
    public enum TemplateLicenseError
    {
        None = 0,
        Expired = 1 << 0,   // License expired
        UsernameNotFound = 1 << 1,   // license username not found
        InvalidSignature = 1 << 2,   // license signature is invalid
    }
}
