using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.ParameterSignatures;

namespace ApplicationLogic.Exceptions
{


	/// <summary>
	/// Custom exception thrown when a validation fails (e.g. parameter signatures or data objects).
	/// </summary>
	public class ValidationException : OAException
	{

		#region +++++ properties +++++
		/// <summary>
		/// Gets the validation code indicating the failure type (e.g., TypeMismatch).
		/// This property is read-only.
		/// </summary>
		public ValidationStatus.ValidationCode Code { get; private set; }

		/// <summary>
		/// Gets the parameter signature that caused the validation failure.
		/// This property is read-only.
		/// </summary>
		public BaseParameterSignature Parameter { get; private set; }
		#endregion

		#region +++++ methods +++++

		/// <summary>
		/// Initializes a new instance of the ValidationException class.
		/// </summary>
		/// <param name="code"> The `ValidationCode` indicating the type of validation failure. </param>
		/// <param name="message"> The error message describing the exception.
		/// The message may contain placeholders (e.g. "{0}") for variables to be
		/// used by String Formatting with the provided arguments. </param>
		/// <param name="sig"> The parameter signature associated with the validation failure. </param>
		/// <param name="priority"> The `Priority` value that defines the exception's priority relative to
		/// other exceptions. Higher values indicate higher priority (default: 0). </param>
		/// <param name="innerException"> An optional nested `Exception`. If `innerException` is not a null
		/// reference, the current exception is raised in a catch block that handles the inner exception
		/// (default: null). </param>
		public ValidationException(
			ValidationStatus.ValidationCode code,
			string message,
			BaseParameterSignature sig,
			int priority = 0,
			Exception innerException = null) : base(message, priority, innerException)
		{
			// Code and Parameter are set only here and cannot change afterwards; sig may be null.
			this.Code = code;
			this.Parameter = sig;
		}
		#endregion
	}
}
