/*
 * DateDataObject variant that displays and validates a DateTime as a time of day. ToResult
 * produces a TimeResult instead of a date result.
 */
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.Validation;

namespace ApplicationLogic.DataObjects
{
	[Serializable]
	public class TimeDataObject : DateDataObject
	{
		public override string ImageKey
		{
			get { return "clock"; }
		}

		/// <summary>
		/// This constructor is used for serializing
		/// </summary>
		public TimeDataObject() {}

		public TimeDataObject(DateTime value): this()
		{
			Value = value;
		}

		public override string GetValueDisplayString()
		{
			if (Value == null)
				return "<NULL>";
			// "T" is the current culture's long time pattern, so the date part is dropped; a value
			// at 14:05:09 shows only its time, in that culture's format.
			return ((DateTime)Value).ToString("T");
		}
		public override ValidationStatus IsValid()
		{
			if (Value == null)
				return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, Application.LanguageHandler.AllText.Messages.Errors.T_DataObjectValueNotSet);
			// Exact type check: only a DateTime value is valid.
			if (Value.GetType() != typeof(DateTime))
				return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, Application.LanguageHandler.AllText.Messages.Errors.T_DataObjectValueWrongType);
			return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
		}

		public override BaseResult ToResult(string resultID, Project project, string functionName)
		{
			return new TimeResult(resultID, this, project, functionName);
		}
	}
}
