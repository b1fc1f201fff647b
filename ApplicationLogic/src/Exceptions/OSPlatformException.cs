namespace ApplicationLogic.Exceptions
{


	/// <summary>
	/// Custom exception thrown when OS platform is not matching.
	/// </summary>
	/// <remarks> Initializes a new instance of the OSPlatformException class. </remarks>
	/// <param name="message"> The error message describing the OS platform exception.
	/// The message may contain placeholders (e.g. "{0}") for variables to be used by
	/// String Formatting with the provided arguments. </param>
	/// <param name="priority"> The `Priority` value that defines the exception's priority
	/// relative to other exceptions. Higher values indicate higher priority (default: 0). </param>
	/// <param name="innerException"> An optional nested `Exception`. If `innerException` is
	/// not a null reference, the current exception is raised in a catch block that
	/// handles the inner exception (default: null). </param>
	public class OSPlatformException(
		string message,
		int priority = 0,
		Exception innerException = null) :
		OAException(message, priority, innerException)
	{
	}
}
