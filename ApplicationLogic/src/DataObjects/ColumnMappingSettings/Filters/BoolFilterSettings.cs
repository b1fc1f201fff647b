/*
 * Filters a boolean column with one of five criteria, picking the predicate in GetFilterFunction.
 * The compare value is not a serialized field of its own but lives in the assignment: setting it
 * wraps the bool in a ValueAssignment, and reading it converts the first assigned data object's
 * value. GetFilterFunction copies that value into _CompareValue before it returns RefEquals, so
 * the predicate keeps the value read at that moment.
 */
using System.Xml.Serialization;
using ApplicationLogic.Assignments;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
	[Serializable]
	public class BoolFilterSettings : BaseFilterSettings
	{
		[XmlType("BoolFilterCriteria")]
		public enum FilterCriteria
		{
			True,
			False,
			Null,
			NotNull,
			Reference
		}
		
		/// <summary>
		/// Snapshot that RefEquals reads; it is only refreshed by GetFilterFunction.
		/// </summary>
		protected bool _CompareValue;
		[XmlIgnore]
		public bool CompareValue
		{
			get
			{
				// Convert.ToBoolean(null) yields false, so with no assignment or no data object
				// this reads false.
				return Convert.ToBoolean(Assignment?.FirstAssignedDataObject?.Value);
			}
			set
			{
				// Replaces any existing assignment, including a reference assignment.
				Assignment = new ValueAssignment(new BoolDataObject(value));
			}
		}
		
		public FilterCriteria Criteria { get; set; }

		public override Type DataType
		{
			get { return typeof(bool); }
		}

		public BoolFilterSettings(){}
		
		public BoolFilterSettings(FilterCriteria filterCriteria)
		{
			Criteria = filterCriteria;
		}

		public override Func<Object, bool> GetFilterFunction()
		{
			// Reads the assignment once per call, so a predicate does not resolve the assignment
			// again for every row.
			_CompareValue = CompareValue;
			switch (Criteria)
			{
				case FilterCriteria.True:
					return True;
				case FilterCriteria.False:
					return False;
				case FilterCriteria.Null:
					return Null;
				case FilterCriteria.NotNull:
					return NotNull;
				case FilterCriteria.Reference:
					return RefEquals;
				default:
					throw new NotImplementedException($"Criteria {Criteria} not implemented");
			}
		}
        
		public override string GetSettingsDisplayString()
		{
			// A reference assignment is shown first, whatever the criteria, as the resolved value
			// followed by the reference in braces.
			ReferenceAssignment referenceAssignment = Assignment as ReferenceAssignment;
			if (referenceAssignment != null)
			{
				return "= " + CompareValue.ToString() + " {" + referenceAssignment.Reference.ToString(referenceAssignment.Project) + "}";
			}
			switch (Criteria)
			{
				case FilterCriteria.True:
					return "= " + Application.LanguageHandler.AllText.Labels.T_Yes;
				case FilterCriteria.False:
					return "= " + Application.LanguageHandler.AllText.Labels.T_No;
				case FilterCriteria.Null:
					return "= <NULL>";
				case FilterCriteria.NotNull:
					return "<> <NULL>";
				case FilterCriteria.Reference:
					return "<NULL>"; // Must not happen, Assignment is set and so it is a ReferenceAssignment.
				default:
					throw new NotImplementedException($"Criteria {Criteria} not implemented");
			}
		}

		public override DataTypes.Validation.ValidationStatus Validate(Project project)
		{
			// Only the Reference criteria needs an assignment; the other criteria are always
			// valid.
			if (Criteria == FilterCriteria.Reference)
				return base.Validate(project);
			return new DataTypes.Validation.ValidationStatus(DataTypes.Validation.ValidationStatus.ValidationCode.Valid, "");
		}

		/// <summary>
		/// Null cells never match; a non-bool value makes the cast throw InvalidCastException.
		/// </summary>
		private bool True(Object value)
		{
			if (value == DBNull.Value || value == null)
				return false;
			return (bool)value;
		}
		
		private bool False(Object value)
		{
			if (value == DBNull.Value || value == null)
				return false;
			return !(bool)value;
		}
		
		/// <summary>
		/// bool.Equals(object) is true only for a boxed bool of the same value, so null and
		/// DBNull.Value never match.
		/// </summary>
		private bool RefEquals(Object value)
        {
	        return _CompareValue.Equals(value);
        }
		/// <summary>
		/// The assignment is cloned as well, so the copy does not share it with the source.
		/// </summary>
		public override BaseFilterSettings Clone()
		{
			return new BoolFilterSettings(Criteria)
			{
				Assignment = Assignment?.Clone()
			};
		}
	}
}
