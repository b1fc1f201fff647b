/*
 * Holds a transformation script as its Value, a property reference to the table it works on, and
 * the settings for the columns it adds. TableName resolves the reference against Project on every
 * read, and GetNewColumns creates one database column per setting in Project.Database. Both need
 * Project, which comes from the constructor or from RebuildAfterLoad.
 */
using ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DataObjects.ColumnMappingSettings;

namespace ApplicationLogic.DataObjects
{
	[Serializable]
	public class TransformationScriptDataObject : PropertyReferenceDataObject
	{
		public override string ImageKey
		{
			get { return "script"; }
		}

		public string TableName
		{
			get { return GetTableName(Project); }
		}
		
		public List<ImportMappingSettings> NewColumnSettings { get; set; }

		public string Script 
		{
			// A null Value reads as "", so callers always get a string.
			get { return Value?.ToString() ?? ""; }
			set { Value = value; }
		}
		
		protected TransformationScriptDataObject() 
		{
			// Every constructor chains here, so the list starts out empty rather than null.
			NewColumnSettings = new List<ImportMappingSettings>();
		}

		public TransformationScriptDataObject(Project project) : this()
		{
			Project = project;
		}

		public TransformationScriptDataObject(Project project, PropertyReference reference) : this(project)
		{
			Reference = reference;
		}

		public override string GetValueDisplayString()
		{
			// A null list counts as 0 new columns.
			return "{" + string.Format(Application.LanguageHandler.AllText.Labels.T1_NewColumns, NewColumnSettings?.Count ?? 0) + "}";
		}

		/// <summary>
		/// No reference gives ReferenceInvalid with an empty message; otherwise the reference
		/// validates itself against Project.
		/// </summary>
		public override ValidationStatus IsValid()
		{
			if (Reference == null)
				return new ValidationStatus(ValidationStatus.ValidationCode.ReferenceInvalid, "");

			return Reference.Validate(Project);
		}

		public override void RebuildAfterLoad(Project project)
		{
			Project = project;
		}

		/// <summary>
		/// Creating the list has a side effect: each setting creates its column in the database.
		/// The list keeps the order of NewColumnSettings.
		/// </summary>
		public List<BaseColumn> GetNewColumns()
		{
			List<BaseColumn> lstColumns = new List<BaseColumn>();
			foreach (ImportMappingSettings importMappingSettings in NewColumnSettings)
			{
				lstColumns.Add(importMappingSettings.GetColumn(Project.Database));
			}
			return lstColumns;
		}
		
		/// <summary>
		/// The archive form is the raw script text.
		/// </summary>
		public override string GetArchiveString()
		{
			return Script;
		}

		public override BaseResult ToResult(string resultID, Project project, string functionName)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Returns null when there is no reference or it does not resolve to a table reference.
		/// </summary>
		private string GetTableName(Project project)
		{
			TableReferenceDataObject referencedTable = Reference?.Resolve(project) as TableReferenceDataObject;

			if (referencedTable != null)
			{
				return referencedTable.TableName;
			}
			return null;
		}
	}
}
