namespace ApplicationLogic.Exceptions
{


	/// <summary>
	/// Exception class for record-related issues.
	/// </summary>
	public class RecordException : OAException
	{

		#region +++++ methods +++++

		/// <summary>
		/// Constructor for List<object>.
		/// </summary>
		/// <param name="message"> The error message describing the exception.
		/// The message may contain placeholders (e.g. "{0}") for variables to
		/// be used by String Formatting with the provided arguments. </param>
		/// <param name="record"> The List of objects that caused the exception. </param>
		/// <param name="innerException"> An optional nested `Exception`. If `innerException` is
		/// not a null reference, the current exception is raised in a catch block that handles
		/// the inner exception (default: null). </param>
		public RecordException(string message, List<object> record, Exception innerException = null)
			: base(GetMessage(message, record), 10, innerException)
		{
		}

		/// <summary>
		/// Constructor for List<string>.
		/// </summary>
		/// <param name="message"> The error message describing the exception.
		/// The message may contain placeholders (e.g. "{0}") for variables to
		/// be used by String Formatting with the provided arguments. </param>
		/// <param name="record"> The List of strings that caused the exception. </param>
		/// <param name="innerException"> An optional nested `Exception`. If `innerException` is
		/// not a null reference, the current exception is raised in a catch block that handles
		/// the inner exception (default: null). </param>
		public RecordException(string message, List<string> record, Exception innerException = null)
			: base(GetMessage(message, record), 10, innerException)
		{
		}

		/// <summary>
		/// Constructor for array of object.
		/// </summary>
		/// <param name="message"> The error message describing the exception.
		/// The message may contain placeholders (e.g. "{0}") for variables to
		/// be used by String Formatting with the provided arguments. </param>
		/// <param name="record"> The array of objects that caused the exception. </param>
		/// <param name="innerException"> An optional nested `Exception`. If `innerException` is
		/// not a null reference, the current exception is raised in a catch block that handles
		/// the inner exception (default: null). </param>
		public RecordException(string message, object[] record, Exception innerException = null)
			: base(GetMessage(message, record), 10, innerException)
		{
		}

		/// <summary>
		/// Constructor for an array of string.
		/// </summary>
		/// <param name="message"> The error message describing the exception.
		/// The message may contain placeholders (e.g. "{0}") for variables to
		/// be used by String Formatting with the provided arguments. </param>
		/// <param name="record"> The array of strings that caused the exception. </param>
		/// <param name="innerException"> An optional nested `Exception`. If `innerException` is
		/// not a null reference, the current exception is raised in a catch block that handles
		/// the inner exception (default: null). </param>
		public RecordException(string message, string[] record, Exception innerException = null)
			: base(GetMessage(message, record), 10, innerException)
		{
		}

		/// <summary>
		/// Constructs an message from a list of object.
		/// </summary>
		/// <param name="message"> Existing exception message. </param>
		/// <param name="record"> List of objects to join. </param>
		private static string GetMessage(string message, List<object> record)
		{
			// Every record constructor passes priority 10 to the base. The joined fields are
			// appended after a localized line label, separated by ";".
			string rec = string.Join(";", record);
			// Building the message reads the application's language handler inside the base
			// constructor call, so that handler has to be set up before a RecordException is
			// created.
			message = message + Environment.NewLine + Application.LanguageHandler.AllText.Labels.T_Line + ": " + rec;
			return message;
		}

		/// <summary>
		/// Constructs an message from a list of strings.
		/// </summary>
		/// <param name="message"> Existing message of the exception. </param>
		/// <param name="record"> List of strings to join. </param>
		private static string GetMessage(string message, List<string> record)
		{
			string rec = string.Join(";", record);
			message = message + Environment.NewLine + Application.LanguageHandler.AllText.Labels.T_Line + ": " + rec;
			return message;
		}

		/// <summary>
		/// Constructs an message from an array of objects.
		/// </summary>
		/// <param name="message"> Existing message of the exception. </param>
		/// <param name="record"> Array of objects to join. </param>
		private static string GetMessage(string message, object[] record)
		{
			string rec = string.Join(";", record);
			message = message + Environment.NewLine + Application.LanguageHandler.AllText.Labels.T_Line + ": " + rec;
			return message;
		}

		/// <summary>
		/// Constructs an message from an array of strings.
		/// </summary>
		/// <param name="message"> Exiting message of the exception. </param>
		/// <param name="record"> Array of strings to join. </param>
		private static string GetMessage(string message, string[] record)
		{
			string rec = string.Join(";", record);
			message = message + Environment.NewLine + Application.LanguageHandler.AllText.Labels.T_Line + ": " + rec;
			return message;
		}
		#endregion
	}
}
