/*
 * Data object holding a string value, with a word-wrap display flag. Display prefers a non-blank
 * DisplayValue over the raw value and shows "<NULL>" for null. Validation requires the value to be
 * exactly a string. ToResult wraps the object in a TextResult, and XmlInclude lets the
 * file-reference and freezable subclasses serialize through this type.
 */
using System.Xml.Serialization;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.Validation;

namespace ApplicationLogic.DataObjects
{
	[Serializable]
	[XmlInclude(typeof(FileReferenceDataObject))]
	[XmlInclude(typeof(FreezableTextDataObject))]
	public class TextDataObject : BaseDataObject
	{
		public bool DisplayFlagWordWrap { get; set; }

		/// <summary>
		/// This constructor is used for serializing
		/// </summary>
		public TextDataObject() { }

		public TextDataObject(string value) : this()
		{
			Value = value;
		}

		public override string ImageKey
		{
			get { return "format_text"; }
		}

		/// <summary>
		/// Order matters: null first, then DisplayValue, then the raw value. With Value "abc" and a
		/// blank DisplayValue, this returns "abc".
		/// </summary>
		public override string GetValueDisplayString()
		{
			if (Value == null)
				return "<NULL>";
			if(!string.IsNullOrWhiteSpace(DisplayValue))
				return DisplayValue;
			return Value.ToString();
		}

		public override ValidationStatus IsValid()
		{
			if (Value == null)
				return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, Application.LanguageHandler.AllText.Messages.Errors.T_DataObjectValueNotSet);
			// Exact type comparison, so only a string passes.
			if (Value.GetType() != typeof(string))
				return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, Application.LanguageHandler.AllText.Messages.Errors.T_DataObjectValueWrongType);
			return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
		}

		public override void RebuildAfterLoad(Project project)
		{
			//nothing to do
		}

		public override BaseResult ToResult(string resultID, Project project, string functionName)
		{
			return new TextResult(resultID, this, project, functionName);
		}
	}
}
