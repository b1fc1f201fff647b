/*
 * Abstract base for typed column filters: each subclass supplies its data type, a row predicate, a
 * display string and a clone, while the base keeps the assignment that provides the comparison
 * value. The XmlInclude list lets XML serialization read and write the five listed subclasses
 * through a property typed as this base.
 */
using System.Xml.Serialization;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataTypes.Validation;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
	[Serializable]
	[XmlInclude(typeof(NumberFilterSettings))]
	[XmlInclude(typeof(TextFilterSettings))]
	[XmlInclude(typeof(DateFilterSettings))]
	[XmlInclude(typeof(GuidFilterSettings))]
	[XmlInclude(typeof(BoolFilterSettings))]
	public abstract class BaseFilterSettings : IValidated
	{
		public abstract Type DataType { get; }
		
		public BaseAssignment Assignment { get; set; }

        public abstract Func<Object, bool> GetFilterFunction();
        public abstract string GetSettingsDisplayString();
        public abstract BaseFilterSettings Clone();
		
		/// <summary>
		/// Both DBNull.Value and null count as empty, so database cells and plain objects are
		/// handled alike.
		/// </summary>
		protected bool Null(Object value)
		{
			if (value == DBNull.Value || value == null)
				return true;
			return false;
		}

		protected bool NotNull(Object value)
		{
			if (value == DBNull.Value || value == null)
				return false;
			return true;
		}
		
		public void RebuildAfterLoad(Project project)
		{
			Assignment?.RebuildAfterLoad(project);
		}

		/// <summary>
		/// A missing assignment gives EmptyAssignment; otherwise the status comes from the
		/// assignment itself.
		/// </summary>
		public virtual ValidationStatus Validate(Project project)
		{
			if (Assignment == null)
				return new ValidationStatus(ValidationStatus.ValidationCode.EmptyAssignment, Application.LanguageHandler.AllText.Messages.Informations.T_ParameterNotAssigned);
			return Assignment.IsValid();
		}
	}
}
