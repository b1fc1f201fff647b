using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.ParameterSignatures;
using System.Data.Common;
using Sort = ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Column selection over a referenced table, organised as lanes of column settings. Within a
    /// lane, filters are ANDed; across lanes, they are ORed. The same settings also drive sorting,
    /// aggregation and import mapping.
    /// </summary>
    [Serializable]
    public class ColumnMappingDataObject : PropertyReferenceDataObject
    {
        #region ignored proprties

        /// <summary>
        /// CALCULATED.
        /// </summary>
        public string TableName
        {
            get { return GetTableName(Project); }
        }

        /// <summary>
        /// CALCULATED. Returns TRUE if the receiving settings are based on an ImportMappingFormDataObject.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsBasedOnImportMapping
        {
            get
            {
                // With neither a node id nor an item id, the settings count as coming from an
                // import mapping; a null reference also counts as such.
                return string.IsNullOrEmpty(Reference?.NodeID) && string.IsNullOrEmpty(Reference?.ItemID);
            }
        }

        #endregion ignored proprties

        #region properties

        /// <summary>
        /// Outer list = lanes (OR groups); inner list = column settings in that lane (AND terms).
        /// Filter evaluation depends on this order matching LaneMapping.
        /// </summary>
        public List<List<ColumnMappingSettings.ColumnMappingSettings>> ColumnLanes { get; set; } // used by manual mappings

        /// <summary>
        /// CALCULATED. Maps the positions of the selected columns in ColumnLanes based on ColumnNames
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<List<int>> LaneMapping { get; private set; }

        /// <summary>
        /// CALCULATED. The names of all selected columns (individually including duplicates, i.e. won't deliver a list of all names once and only once)
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<string> ColumnNames
        {
            get
            {
                // Reading this property rebuilds LaneMapping as a side effect; FilterFunctions
                // reads it to get the mapping for the current lanes.
                LaneMapping = new List<List<int>>();
                HashSet<string> registeredNames = new HashSet<string>();

                List<string> colNames = new List<string>();
                // build the struct
                foreach (List<ColumnMappingSettings.ColumnMappingSettings> setting in ColumnLanes)
                {
                    List<int> laneIntSetting = new List<int>();
                    foreach (ColumnMappingSettings.ColumnMappingSettings colSett in setting)
                    {
                        // Each distinct name gets the next index on first sight, and repeats reuse
                        // it. For example, lanes [A,B],[B,C] give names [A,B,C] and mapping
                        // [[0,1],[1,2]].
                        if (!registeredNames.Contains(colSett.ColumnName))
                        {
                            registeredNames.Add(colSett.ColumnName);
                            laneIntSetting.Add(colNames.Count);
                            colNames.Add(colSett.ColumnName);
                        }
                        else
                        {
                            laneIntSetting.Add(colNames.IndexOf(colSett.ColumnName));
                        }
                    }
                    LaneMapping.Add(laneIntSetting);
                }
                return colNames;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<string> AllSelectedColumnNames
        {
            get
            {
                // Unlike ColumnNames, this keeps every occurrence in lane order, including
                // duplicates.
                List<string> cols = new List<string>();
                foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
                {
                    foreach (ColumnMappingSettings.ColumnMappingSettings settings in lane)
                    {
                        cols.Add(settings.ColumnName);
                    }
                }
                return cols;
            }
        }

        /// <summary>
        /// CALCULATED, INTERNAL. returns a summary of all column settings which might be used to generate a detailed information about the column selections.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<string> AllSelectedColumnSettingsSummary
        {
            get
            {
                List<string> results = new List<string>();
                foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
                {
                    foreach (ColumnMappingSettings.ColumnMappingSettings settings in lane)
                    {
                        // Trimmed because the prefix or suffix may be empty, which would otherwise
                        // leave stray spaces.
                        results.Add($"{settings.GetDisplayValuePrefix()} '{GetColumnDisplayName(settings.ColumnName)}' {settings.GetDisplayValueSuffix()}".Trim());
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// CALCULATED. Returns a single string referencing each filter created using the value external language strings
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string CriteriumDisplayString
        {
            get
            {
                List<string> groupedCriteria = new List<string>();
                foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
                {
                    string groupString = "(";
                    List<string> settings = new List<string>();
                    foreach (ColumnMappingSettings.ColumnMappingSettings setting in lane)
                    {
                        settings.Add("'" + GetColumnDisplayName(setting.ColumnName) + "' " + setting.GetDisplayValueSuffix());
                    }
                    // Renders the AND within a lane as ∩ and the OR between lanes as ∪, for
                    // example ('A' x ∩ 'B' y) ∪ ('C' z).
                    groupString += string.Join(" ∩ ", settings);
                    groupString += ")";
                    groupedCriteria.Add(groupString);
                }
                return string.Join(" ∪ ", groupedCriteria);
            }
        }

        /// <summary>
        /// CALCULATED. Byte-typed (object[]) Filter function to be used for import filtering. Not including Column Data Types.
        /// Returns false if no filter was defined.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Func<object[], bool> CombinedFilterFunction
        {
            get
            {
                // Captured once per read, so a later change to the lanes does not affect an
                // already returned function.
                List<Func<object[], bool>> functions = FilterFunctions;
                return (row) =>
                {
                    for (int i = 0; i < (functions?.Count ?? 0); i++)
                    {
                        // A row passes when any lane passes; with no lanes, every row is rejected.
                        if (functions[i](row)) //if any successful
                        {
                            return true;
                        }
                    }
                    return false;
                };
            }
        }

        /// <summary>
        /// CALCULATED. Bundles filter functions based on the definition in the ColumnLanes. Set filter functions can be ORed,
        /// while the individual filter functions are ANDed. returns a list of filter functions for each lane. This function
        /// is commonly used for the ImportMapping where in the later import structure these filter functions are cross-chained
        /// as Exists(Store1 Filter, Exists(Store2 Filter, Exists(Store3 Filter ...
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<Func<object[], bool>> FilterFunctions
        {
            get
            {
                // If any setting lacks filter settings the whole property is null, not a partial
                // list.
                List<Func<object[], bool>> output = new List<Func<object[], bool>>();
                _ = ColumnNames;
                int curLane = 0;
                foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
                {
                    List<Func<object, bool>> filters = new List<Func<object, bool>>();
                    foreach (ColumnMappingSettings.ColumnMappingSettings settings in lane)
                    {
                        if (!settings.HasFilterSettings) //means ... no filter settings defined!
                        {
                            return null;
                        }
                        filters.Add(settings.FilterSettings.GetFilterFunction());
                    }
                    // The indices come from LaneMapping, which only the ColumnNames getter fills,
                    // so the row is expected in ColumnNames order.
                    List<int> columnIndices = LaneMapping[curLane++];
                    output.Add(CombineFilterFunctions(filters, columnIndices, true));
                }
                return output;
            }
        }

        /// <summary>
        /// CALCULATED. Sort-function used for sorting the result later. Returns NULL if nothing was specified.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<Sort.ColumnSortSettingsContainer> SortSetup
        {
            get
            {
                List<Sort.ColumnSortSettingsContainer> containers = new List<Sort.ColumnSortSettingsContainer>();
                foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
                {
                    foreach (ColumnMappingSettings.ColumnMappingSettings settings in lane)
                    {
                        if (!settings.HasSortSettings)
                        {
                            // One unsorted column makes the whole setup null, meaning no sort at
                            // all.
                            return null;
                        }
                        containers.Add(new Sort.ColumnSortSettingsContainer(settings.ColumnName, settings.SortSettings.Mode));
                    }
                }
                return containers;
            }
        }

        #endregion properties

        /// <summary>
        /// Blank names are ignored, and the comparison is exact and case-sensitive.
        /// </summary>
        public void RenameColumn(string nameFrom, string nameTo)
        {
            if (string.IsNullOrWhiteSpace(nameFrom) || string.IsNullOrWhiteSpace(nameTo))
            {
                return;
            }
            foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
            {
                foreach (ColumnMappingSettings.ColumnMappingSettings setting in lane)
                {
                    if (setting.ColumnName.Equals(nameFrom))
                    {
                        setting.ColumnName = nameTo;
                    }
                }
            }
        }

        public void CreateDefaultSortSetup(Sort.SortSettings.SortMode useMode)
        {
            foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
            {
                foreach (ColumnMappingSettings.ColumnMappingSettings settings in lane)
                {
                    if (!settings.HasSortSettings)
                    {
                        // Existing sort settings are kept; only columns without one get the given
                        // mode.
                        settings.SortSettings = new Sort.SortSettings() { Mode = useMode };
                    }
                }
            }
        }

        public DatabaseWrapper.TableOperations.Grouping.Schemas.GroupSchema GetGroupSchema()
        {
            DatabaseWrapper.TableOperations.Grouping.Schemas.GroupSchema output = new DatabaseWrapper.TableOperations.Grouping.Schemas.GroupSchema();
            foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
            {
                foreach (ColumnMappingSettings.ColumnMappingSettings settings in lane)
                {
                    // Columns without aggregate settings are skipped, so the schema may contain no
                    // aggregates at all.
                    if (!settings.HasAggregateSettings)
                    {
                        continue;
                    }
                    output.AddAggregate(settings.AggregateSettings.GetAggregate(settings.ColumnName));
                }
            }
            return output;
        }

        /// <summary>
        /// Serializer constructor.
        /// </summary>
        protected ColumnMappingDataObject() : base()
        {
            // Lanes start empty so that every constructor path, including deserialization, can
            // iterate them.
            ColumnLanes = new List<List<ColumnMappingSettings.ColumnMappingSettings>>();
        }

        public ColumnMappingDataObject(Project project) : this()
        {
            Project = project;
        }

        public ColumnMappingDataObject(Project project, PropertyReference reference) : this(project)
        {
            Reference = reference;
        }

        /// <summary>
        /// Emergency mapping group creator that maps to the first matching column. Used for old-data
        /// object creation only.
        /// </summary>
        public void SelectFirstMatchingColumn(ParameterSignatures.ColumnMappingParameterSignature colSig)
        {
            if (Reference == null) //no referenced at all just leave
            {
                return;
            }

            // The fallback only applies to plain column selections: those that cannot aggregate or
            // filter and are not import mappings.
            if (TableName != null && !colSig.CanAggregate && !colSig.CanFilter && !colSig.IsImportMapping)
            {
                foreach (DatabaseWrapper.Columns.BaseColumn col in Project.Database.GetTable(TableName).GetAllColumns())
                {
                    // only check base column settings since we got no other ones in place yet!
                    if (colSig.AcceptsValue(null, col.GetType()))
                    {
                        List<ColumnMappingSettings.ColumnMappingSettings> workerList = new List<ColumnMappingSettings.ColumnMappingSettings>();
                        workerList.Add(new ColumnMappingSettings.ColumnMappingSettings(col.GetName()));
                        ColumnLanes.Add(workerList);
                        break;
                    }
                }
            }
        }

        public override string ImageKey
        {
            get { return "table_field"; }
        }

        public override string GetValueDisplayString()
        {
            if (!string.IsNullOrWhiteSpace(DisplayValue))
            {
                return DisplayValue;
            }
            string disp = "{" + string.Join(", ", AllSelectedColumnSettingsSummary) + "}";
            if (ColumnLanes.Count == 0)
            {
                disp = Application.LanguageHandler.AllText.Messages.Informations.T_NoColumnsSelected;
            }
            else
            {
                // When the first setting of the first lane has a filter, the criterion text
                // replaces the summary. A first lane with no settings would fail the indexer
                // before the null-conditional helps.
                if (ColumnLanes[0]?[0]?.HasFilterSettings == true)
                {
                    disp = CriteriumDisplayString;
                }
            }
            return disp;
        }

        public override string GetArchiveString()
        {
            if (!string.IsNullOrWhiteSpace(DisplayValue))
            {
                return DisplayValue;
            }
            string disp = "{" + string.Join(", ", AllSelectedColumnSettingsSummary) + "}";
            if (ColumnLanes.Count == 0)
            {
                disp = Application.LanguageHandler.AllText.Messages.Informations.T_NoColumnsSelected;
            }
            else
            {
                if (ColumnLanes[0]?[0]?.HasFilterSettings == true)
                {
                    disp = CriteriumDisplayString;
                }
            }

            // Table-based selections append the referenced table so the archived text identifies
            // its source.
            if (!IsBasedOnImportMapping)
            {
                disp = $"{disp} {Application.LanguageHandler.AllText.Labels.T_OfTable}: {Reference}";
            }

            return disp;
        }

        /// <summary>
        /// Loads the display name for the received column name from the ColumnSettingDataObjects referenced by
        /// the GenericTableReference inside this ColumnMappingDataObject.
        /// </summary>>
        public string GetColumnDisplayName(string columnName)
        {
            // Import-mapped or invalid references fall back to the raw column name, as does a
            // layout without a display name.
            if (IsBasedOnImportMapping || Reference.Validate(Project).Code != ValidationStatus.ValidationCode.Valid)
            {
                return columnName;
            }

            // load the column settings from the referenced node
            ColumnLayoutDataObject layout = Reference.GetReferencedNode(Project).GetColumnLayout(columnName);
            if (layout != null && !string.IsNullOrWhiteSpace(layout.ColumnDisplayName))
            {
                return layout.ColumnDisplayName;
            }
            return columnName;
        }

        /// <summary>
        /// Returns the bases of the selected columns to be imported.
        /// </summary>
        /// <returns></returns>
        public List<DatabaseWrapper.Columns.BaseColumn> GetColumnsFromImportSettings(DatabaseWrapper.DatabaseWrapper database)
        {
            List<DatabaseWrapper.Columns.BaseColumn> output = new List<DatabaseWrapper.Columns.BaseColumn>();
            foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
            {
                foreach (ColumnMappingSettings.ColumnMappingSettings colSett in lane)
                {
                    // Settings without import mapping contribute no column, so the output may be
                    // shorter than the selection.
                    if (!colSett.HasImportMappingSettings)
                    {
                        continue;
                    }
                    output.Add(colSett.ImportMappingSettings.GetColumn(database));
                }
            }
            return output;
        }

        /// <summary>
        /// Returns a function to extract data from rows, which were extracted from an excel or csv file and to converts them in the appropriate destination datatypes
        /// </summary>
        public Func<object[], object[]> GetImportValueMappingFunction(bool emptyAsNull)
        {
            // Source position maps to destination position; a repeated source position keeps the
            // last destination.
            Dictionary<int, int> mapping = new Dictionary<int, int>();

            foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
            {
                foreach (ColumnMappingSettings.ColumnMappingSettings colSett in lane)
                {
                    mapping[colSett.ImportMappingSettings.SourceColumnPosition] = colSett.ImportMappingSettings.DestColumnPosition;
                }
            }
            return (record) =>
            {
                // Output length equals the number of mapped sources, so the destination positions
                // are expected to lie in 0..Count-1. Source columns not mapped are dropped, and
                // unfilled slots stay null.
                object[] output = new object[mapping.Count];
                for (int i = 0; i < record.Length; i++)
                {
                    int pos;
                    if (mapping.TryGetValue(i, out pos))
                    {
                        object val = record[i];
                        // Only whitespace strings become null; non-string empty values pass
                        // through unchanged.
                        if (emptyAsNull && val is string sVal && string.IsNullOrWhiteSpace(sVal))
                        {
                            val = null;
                        }
                        output[pos] = val;
                    }
                }
                return output;
            };
        }

        /// <summary>
        /// Returns a function to extract data from rows, which were extracted from an excel or csv file and to converts them in the appropriate destination datatypes
        /// </summary>
        /// <param name="record">List object is expected</param>
        public Func<List<object>, object[]> GetImportValueMappingFunction2(bool emptyAsNull)
        {
            Dictionary<int, int> mapping = new Dictionary<int, int>();

            foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
            {
                foreach (ColumnMappingSettings.ColumnMappingSettings colSett in lane)
                {
                    mapping[colSett.ImportMappingSettings.SourceColumnPosition] = colSett.ImportMappingSettings.DestColumnPosition;
                }
            }
            return (record) =>
            {
                object?[] output = new object[mapping.Count];
                for (int i = 0; i < record.Count; i++)
                {
                    int pos;
                    if (mapping.TryGetValue(i, out pos))
                    {
                        object? val = record[i];
                        if (emptyAsNull && val is string sVal && string.IsNullOrWhiteSpace(sVal))
                        {
                            val = null;
                        }
                        output[pos] = val;
                    }
                }
                return output;
            };
        }

        /// <summary>
        /// Returns a function to extract data from rows, which were extracted from an excel or csv file and to converts them in the appropriate destination datatypes
        /// (string data type only!)
        /// </summary>
        public Func<object[], string[]> GetImportValueMappingFunctionForStrings(bool emptyAsNull)
        {
            Dictionary<int, int> mapping = new Dictionary<int, int>();

            foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
            {
                foreach (ColumnMappingSettings.ColumnMappingSettings colSett in lane)
                {
                    mapping[colSett.ImportMappingSettings.SourceColumnPosition] = colSett.ImportMappingSettings.DestColumnPosition;
                }
            }
            return (record) =>
            {
                string[] output = new string[mapping.Count];
                for (int i = 0; i < record.Length; i++)
                {
                    int pos;
                    if (mapping.TryGetValue(i, out pos))
                    {
                        // Values are converted with ToString, and null stays null; with
                        // emptyAsNull, blank text also becomes null.
                        string val = record[i]?.ToString();
                        if (emptyAsNull && string.IsNullOrWhiteSpace(val))
                        {
                            val = null;
                        }
                        output[pos] = val;
                    }
                }
                return output;
            };
        }

        /// <summary>
        /// Returns a function to extract data from rows, which were extracted from an excel or csv file and to converts them in the appropriate destination datatypes
        /// (string data type only!)
        /// </summary>
        /// <param name="record">List object is expected</param>
        public Func<List<object>, string[]> GetImportValueMappingFunctionForStrings2(bool emptyAsNull)
        {
            Dictionary<int, int> mapping = new Dictionary<int, int>();

            foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
            {
                foreach (ColumnMappingSettings.ColumnMappingSettings colSett in lane)
                {
                    mapping[colSett.ImportMappingSettings.SourceColumnPosition] = colSett.ImportMappingSettings.DestColumnPosition;
                }
            }
            return (record) =>
            {
                string[] output = new string[mapping.Count];
                for (int i = 0; i < record.Count; i++)
                {
                    int pos;
                    if (mapping.TryGetValue(i, out pos))
                    {
                        string val = record[i]?.ToString();
                        if (emptyAsNull && string.IsNullOrWhiteSpace(val))
                        {
                            val = null;
                        }
                        output[pos] = val;
                    }
                }
                return output;
            };
        }

        public List<string> GetSelectedColumns()
        {
            return AllSelectedColumnNames;
        }

        /// <summary>
        /// Filter i is applied to the row value at columnIndices[i], so filters and indices must
        /// have equal length and the same order.
        /// </summary>
        private Func<object[], bool> CombineFilterFunctions(List<Func<object, bool>> filters, List<int> columnIndices, bool combineWithAnd)
        {
            if (combineWithAnd)
            {
                return (values) =>
                {
                    int curCol = 0;
                    for (int i = 0; i < filters.Count; i++)
                    {
                        int colIndex = columnIndices[curCol++];
                        if (!filters[i](values[colIndex])) //if any fails
                        {
                            return false;
                        }
                    }
                    return true;
                };
            }
            return (values) =>
            {
                int curCol = 0;
                for (int i = 0; i < filters.Count; i++)
                {
                    int colIndex = columnIndices[curCol++];
                    if (filters[i](values[colIndex])) //if any successful
                    {
                        return true;
                    }
                }
                return false;
            };
        }

        private string GetTableName(Project project)
        {
            if (Reference?.Resolve(project) is TableReferenceDataObject refObj)
            {
                return refObj.TableName;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// This override checks for ValidationStatus other than Valid or NotAssignedButOptional in the filters and sorts
        /// returning them instead of the Valid code in case an issue is found.
        /// </summary>
        /// <returns></returns>
        public override ValidationStatus IsValid()
        {
            // Import-mapped settings are always reported valid without checking their lanes.
            if (IsBasedOnImportMapping)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
            }

            foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
            {
                foreach (ColumnMappingSettings.ColumnMappingSettings settings in lane)
                {
                    ValidationStatus status = settings.Validate(Project);
                    // The first setting that is neither valid nor optionally unassigned decides
                    // the result; the reference is checked only after all settings pass.
                    if (status.Code != ValidationStatus.ValidationCode.Valid && status.Code != ValidationStatus.ValidationCode.NotAssignedButOptional)
                    {
                        return status;
                    }
                }
            }
            return Reference.Validate(Project);
        }

        public override List<AppNodeReference> GetInvalidReferences()
        {
            List<AppNodeReference> invalidRefs = new List<AppNodeReference>();
            // Only a missing referenced object counts here; other invalid reference codes are not
            // collected.
            if (Reference.Validate(Project).Code == ValidationStatus.ValidationCode.ReferencedObjectMissing)
            {
                invalidRefs.Add(Reference);
            }
            //foreach all assignments with reference!
            foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
            {
                foreach (ColumnMappingSettings.ColumnMappingSettings settings in lane)
                {
                    ValidationStatus status = settings.Validate(Project);
                    if (status.Code != ValidationStatus.ValidationCode.Valid && status.Code != ValidationStatus.ValidationCode.NotAssignedButOptional)
                    {
                        // Of the invalid settings, only those whose filter assignment is a
                        // reference assignment contribute a reference.
                        if (settings.FilterSettings.Assignment is Assignments.ReferenceAssignment refAssignment)
                        {
                            invalidRefs.Add(refAssignment.Reference);
                        }
                    }
                }
            }
            return invalidRefs;
        }

        public override BaseResult ToResult(string resultID, Project project, string functionName)
        {
            return new ColumnMappingResult(resultID, this, project, functionName);
        }

        public override void RebuildAfterLoad(Project project)
        {
            // The project is set before the settings rebuild, so each setting is rebuilt against
            // the same project.
            Project = project;
            //also run through all filters and subfilters again
            foreach (List<ColumnMappingSettings.ColumnMappingSettings> lane in ColumnLanes)
            {
                foreach (ColumnMappingSettings.ColumnMappingSettings setting in lane)
                {
                    setting.RebuildAfterLoad(project);
                }
            }
        }
    }
}
