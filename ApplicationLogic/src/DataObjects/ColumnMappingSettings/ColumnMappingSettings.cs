/*
 * Holds the optional per-column settings for filtering, aggregation, sorting and import mapping; a
 * null property means that kind of setting is absent, and the Has… flags report exactly that.
 * Display text is built from these settings: the prefix comes from the aggregate settings, and the
 * suffix comes from the filter settings or else the sort settings. Loading, rebuilding and
 * validation pass only through the filter settings.
 */
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings;
using ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DatabaseWrapper.Columns;


namespace ApplicationLogic.DataObjects.ColumnMappingSettings
{
	[Serializable]
	// ColumnMappingSettings class to Merge Sum Min Max, etc.
	public class ColumnMappingSettings : IValidated
	{
		/// <summary>
		/// Column this mapping applies to; it is copied as is into clones.
		/// </summary>
		public string ColumnName { get; set; }
		public BaseFilterSettings FilterSettings { get; set; }
		public BaseAggregateSettings AggregateSettings { get; set; }
		public SortSettings SortSettings { get; set; }
		public ImportMappingSettings ImportMappingSettings { get; set; }
		
		public bool HasFilterSettings
		{
			get { return !(FilterSettings == null); }
		}
		
		public bool HasSortSettings
		{
			get { return !(SortSettings == null); }
		}
		
		public bool HasAggregateSettings
		{
			get { return !(AggregateSettings == null); }
		}		
		
		public bool HasImportMappingSettings
		{
			get { return !(ImportMappingSettings == null); }
		}
		
		public ColumnMappingSettings()
		{
			
		}
		
		public ColumnMappingSettings(string colName)
		{
			ColumnName = colName;
		}

		/// <summary>
		/// Returns "" when no aggregate is set, so callers can concatenate it without a null check.
		/// </summary>
		public string GetDisplayValuePrefix()
		{
			if (HasAggregateSettings)
				return AggregateSettings.GetSettingsDisplayString();
			return "";
		}

		/// <summary>
		/// Filter text wins over sort text: when both are set, only the filter is shown.
		/// </summary>
		public string GetDisplayValueSuffix()
		{
			if (HasFilterSettings)
				return FilterSettings.GetSettingsDisplayString();
			if(HasSortSettings)
				return SortSettings.GetSettingsDisplayString();
			return "";
		}

		/// <summary>
		/// The clone gets the column name plus separate clones of the aggregate and filter
		/// settings, so editing those on the copy does not touch the source.
		/// </summary>
		public ColumnMappingSettings Clone()
		{
			ColumnMappingSettings clonedColumnMapping = new ColumnMappingSettings(ColumnName);
			if (HasAggregateSettings)
				clonedColumnMapping.AggregateSettings = AggregateSettings.Clone();
            
			if (HasFilterSettings)
				clonedColumnMapping.FilterSettings = FilterSettings.Clone();
            
			return clonedColumnMapping;
		}

		/// <summary>
		/// Only the filter settings hold an assignment that needs the project, so only they are
		/// rebuilt.
		/// </summary>
		public void RebuildAfterLoad(Project project)
		{
			FilterSettings?.RebuildAfterLoad(project);
		}

        /// <summary>
        /// With no filter the column counts as valid; otherwise the filter's own status is
        /// returned.
        /// </summary>
        public ValidationStatus Validate(Project project)
        {
            if (FilterSettings != null)
                return FilterSettings.Validate(project);
            return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
        }

	}
}
