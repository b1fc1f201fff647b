namespace ApplicationLogic.Exceptions
{
    /// <summary>
    /// Raised when a result cannot be shown because data it depends on is missing. ChainText holds
    /// the description of the missing links (one per line) for the details dialog.
    /// </summary>
    public class ResultDataMissingException(
        string message,
        string chainText = null,
        int priority = 0,
        Exception? innerException = null) :
        OAException(message, priority, innerException)
    {
        /// <summary>
        /// Text describing the chain of missing data; the message when no chain was given.
        /// </summary>
        public string ChainText { get; } = string.IsNullOrWhiteSpace(chainText) ? message : chainText;
    }
}
