namespace ApplicationLogic.Exceptions
{


	/// <summary>
	/// Custom exception class in namespace `Exceptions` that inherits from the base `Exception`
	/// class and includes an additional `Priority` value. Use it as base class for all other
	/// exceptions defined in this namespace.
	/// </summary>
	/// <remarks> Initializes a new instance of the OAException class. </remarks>
	/// <param name="message"> The error message describing the exception.
	/// The message may contain placeholders (e.g. "{0}") for variables to be
	/// used by String Formatting with the provided arguments. </param>
	/// <param name="priority"> The `Priority` value that defines the exception's priority
	/// relative to other exceptions. Higher values indicate higher priority (default: 0). </param>
	/// <param name="innerException"> An optional nested `Exception`. If `innerException` is
	/// not a null reference, the current exception is raised in a catch block that handles
	/// the inner exception (default: null). </param>
	public class OAException(
		string message,
		int priority = 0,
		Exception? innerException = null) :
		Exception(message, innerException)
	{
		#region +++++ properties +++++
		/// <summary>
		/// Gets the priority value of the exception, which indicates its precedence
		/// relative to other exceptions.
		/// This property is read-only.
		/// </summary>
		public int Priority { get; protected set; } = priority;
		#endregion
	}
}
