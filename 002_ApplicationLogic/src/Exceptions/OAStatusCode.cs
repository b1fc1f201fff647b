namespace ApplicationLogic.Exceptions
{
    /// <summary>
    /// Status codes passed as the priority of an OAException.
    /// </summary>
    public static class OAStatusCode
    {
        /// <summary>
        /// Failure without a more specific code (the priority most OAExceptions use).
        /// </summary>
        public const int UnknownError = 100;
    }
}
