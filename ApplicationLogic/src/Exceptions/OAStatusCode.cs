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

        /// <summary>
        /// The program is not set up for the request (e.g. a column kind without wrapper).
        /// </summary>
        public const int ApplicationNotInitialized = 100;
    }
}
