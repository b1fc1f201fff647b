/*
 * Builds the MCP descriptions of a column-mapping parameter and of a transformation script, with
 * release-level flags deciding how much is shown. The column-mapping side walks every lane of the
 * mapping and numbers each non-null setting. It turns each one into an entry carrying its name,
 * its source-table data type and its filter, sort, aggregate or import details, and flags the
 * answer when a setting had to be left out. The formula side counts the new-column settings and,
 * once schema names are released, also reports the named created columns and the column names read
 * from the script's lines. Failures while reading tables, display names or setting properties give
 * null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.ParameterSignatures;
using static Database.DatabaseDataModel;

namespace Framework.Handlers
{
    /// <summary>
    /// Which columns a <see cref="ColumnMappingParameterSignature"/> asks for, and the columns
    /// its mapping currently holds.
    /// </summary>
    internal static class OaxMcpColumnMappingPolicy
    {
        /// <summary>
        /// Returns null only for a null signature; a null mapping still gives the mode and limits
        /// with a zero count and no columns. Positions run across all lanes, so lanes [[a,b],[c]]
        /// give indexes 0, 1, 2, and in filter mode lanes 0, 0, 1.
        /// </summary>
        public static OAXMcpTools.OaxColumnMapping Describe(ColumnMappingParameterSignature signature,
            ColumnMappingDataObject mapping, OAXMcpTools.OaxReleaseLevel levels)
        {
            if (signature == null)
            {
                return null;
            }

            // Tools decides whether entries are built at all, and SchemaNames decides whether
            // column names appear in them; each check needs every bit of its flag to be set.
            bool listColumns = (levels & OAXMcpTools.OaxReleaseLevel.Tools) == OAXMcpTools.OaxReleaseLevel.Tools;
            bool columnNames = (levels & OAXMcpTools.OaxReleaseLevel.SchemaNames) == OAXMcpTools.OaxReleaseLevel.SchemaNames;

            // The first flag that is set determines the mode.
            string mode = ModeOf(signature);
            var columns = new List<OAXMcpTools.OaxMappedColumn>();
            // Counts every non-null setting, whether it is listed, dropped or not built at all, so
            // selectedColumnCount can exceed the number of entries.
            int selected = 0;
            bool anonymized = false;

            // The source table's column types, only read when columns are listed at all. Null
            // keys off columns absent from the table.
            var tableColumnTypes = listColumns ? ColumnTypesOf(mapping) : null;

            var lanes = mapping?.ColumnLanes;
            if (lanes != null)
            {
                // Only filter mappings report the lane an entry came from; every other mode passes
                // a null lane.
                bool laned = mode == "filter";

                for (int i = 0; i < lanes.Count; i++)
                {
                    // A null lane counts as an empty one.
                    foreach (ColumnMappingSettings settings in lanes[i] ?? new List<ColumnMappingSettings>())
                    {
                        if (settings == null)
                        {
                            continue;
                        }

                        // The position is taken before deciding whether to list the setting, so
                        // dropped settings leave gaps: if the second of three is dropped, the
                        // entries carry indexes 0 and 2.
                        int position = selected++;
                        if (listColumns)
                        {
                            var entry = Describe(settings, mapping, tableColumnTypes,
                                laned ? i : (int?)null, columnNames, position);
                            if (entry == null)
                            {
                                // A null entry only happens when names are withheld and the
                                // setting has no aspect, and it marks the answer's unreleased
                                // part.
                                anonymized = true;
                            }
                            else
                            {
                                columns.Add(entry);
                            }
                        }
                    }
                }
            }

            return new OAXMcpTools.OaxColumnMapping(
                mode: mode,
                canFilter: signature.CanFilter,
                canAggregate: signature.CanAggregate,
                canSort: signature.CanSort,
                isImportMapping: signature.IsImportMapping,
                minColumns: signature.MinColumns,
                maxColumns: signature.MaxColumns,
                allowedColumnType: signature.AllowedColumnType.ToString(),
                selectedColumnCount: selected,
                columns: columns,
                unreleasedPart: anonymized ? "columnNamesNotReleased" : null);
        }

        // Per-column data types of the mapped source table - Null when no project is attached
        // or the table can't be resolved. No-fail, like DisplayNameOf.
        private static Dictionary<string, string> ColumnTypesOf(ColumnMappingDataObject mapping)
        {
            // Any failure while reading the table is logged and gives null, which the caller
            // treats like "no types known".
            if (mapping?.Project == null)
            {
                return null;
            }

            try
            {
                var tableName = mapping.TableName;
                if (string.IsNullOrEmpty(tableName) || !mapping.Project.Database.TableExists(tableName))
                {
                    return null;
                }

                // Keys compare ordinally, and a repeated column name keeps the type of its last
                // occurrence.
                var answer = new Dictionary<string, string>(StringComparer.Ordinal);
                foreach (BaseColumn column in mapping.Project.Database.GetTable(tableName).GetAllColumns())
                {
                    var name = column?.GetName();
                    if (!string.IsNullOrEmpty(name))
                    {
                        answer[name] = OAXMcpTools.OaxColumnTypeName.Of(column);
                    }
                }

                return answer;
            }
            catch (Exception exc)
            {
                _Log.Warn(exc, "MCP could not read the column types of a mapping's source table.");
                return null;
            }
        }

        // The structure definition is the first of the flags that is set.
        private static string ModeOf(ColumnMappingParameterSignature signature)
        {
            // The order gives the priority: a signature that can both filter and sort reports
            // "filter".
            if (signature.CanFilter) return "filter";
            if (signature.CanSort) return "sort";
            if (signature.CanAggregate) return "aggregation";
            if (signature.IsImportMapping) return "importMapping";
            return "selection";
        }

        private static OAXMcpTools.OaxMappedColumn Describe(ColumnMappingSettings settings,
            ColumnMappingDataObject mapping, Dictionary<string, string> columnTypes,
            int? lane, bool columnNames, int position)
        {
            // With names withheld, name and display name stay null, but the raw ColumnName is
            // still used below to look up the data type.
            string columnName = columnNames ? settings.ColumnName : null;
            string displayName = columnNames ? DisplayNameOf(mapping, settings.ColumnName) : null;
            string condition = null;
            string compareValue = null;
            string compareValue2 = null;
            string compareColumn = null;
            string options = null;

            // The filter details are read before the drop check, so a filter-only setting still
            // survives without a released name.
            if (settings.HasFilterSettings)
            {
                condition = EnumNameOf(settings.FilterSettings, "Criteria");
                (compareValue, compareColumn, compareValue2) = CompareValueOf(settings.FilterSettings);
                options = OptionsOf(settings.FilterSettings);
            }

            // A setting without a released name and without any aspect is left out.
            if (columnName == null && !settings.HasFilterSettings
                && !settings.HasSortSettings && !settings.HasAggregateSettings
                && !settings.HasImportMappingSettings)
            {
                return null;
            }

            string dataType = null;
            bool dataTypeUnknown = false;
            // This separates two cases: with no table types both fields stay null/false, while a
            // table lacking the column sets dataTypeUnknown to true.
            if (columnTypes != null && settings.ColumnName != null)
            {
                dataTypeUnknown = !columnTypes.TryGetValue(settings.ColumnName, out dataType);
            }

            // The aggregate name is read through reflection, while the sort mode and import
            // destination type are converted with ToString; the destination column name is also
            // withheld unless names are released.
            return new OAXMcpTools.OaxMappedColumn(
                lane: lane,
                index: position,
                columnName: columnName,
                displayName: displayName,
                dataType: dataType,
                dataTypeUnknown: dataTypeUnknown,
                condition: condition,
                compareValue: compareValue,
                compareValue2: compareValue2,
                compareColumn: compareColumn,
                options: options,
                aggregate: settings.HasAggregateSettings ? EnumNameOf(settings.AggregateSettings, "Aggregate") : null,
                sortMode: settings.HasSortSettings ? settings.SortSettings.Mode.ToString() : null,
                sourceColumnPosition: settings.HasImportMappingSettings
                    ? settings.ImportMappingSettings.SourceColumnPosition
                    : (int?)null,
                destColumnName: settings.HasImportMappingSettings & columnNames
                    ? settings.ImportMappingSettings.DestColumnName
                    : null,
                destType: settings.HasImportMappingSettings ? settings.ImportMappingSettings.DestinationType.ToString() : null,
                destFormat: settings.HasImportMappingSettings ?  settings.ImportMappingSettings.DataFormat : null);
        }

        // A column's title as the UI shows it.
        private static string DisplayNameOf(ColumnMappingDataObject mapping, string columnName)
        {
            if (mapping == null || string.IsNullOrEmpty(columnName))
            {
                return null;
            }

            try
            {
                // The UI shows the transformation-created name rather than the raw one.
                var displayName = mapping.GetColumnDisplayName(columnName);
                // A display name equal to the raw name is reported as null, so only a differing
                // title reaches the answer.
                return string.Equals(displayName, columnName, StringComparison.Ordinal) ? null : displayName;
            }
            catch (Exception)
            {
                // Any failure here gives null without logging.
                return null;
            }
        }

        // The compare operands come from the filter's assignment: a constant value, or the
        // referenced column's node ID; DateTimes as ISO 8601. The third slot is not filled.
        private static (string Value, string Column, string Value2) CompareValueOf(BaseFilterSettings filter)
        {
            var assignment = filter.Assignment;
            if (assignment == null)
            {
                return (null, null, null);
            }

            string value;
            if (assignment is ReferenceAssignment referenceAssignment)
            {
                // A reference compares against another column, so only the column slot is filled,
                // with the referenced node ID.
                return (null, referenceAssignment.Reference?.NodeID, null);
            }

            var constant = assignment.DataObject?.Value;
            if (constant == null)
            {
                return (null, null, null);
            }

            if (constant is DateTime date)
            {
                // A value at exactly midnight is written as year-month-day only; any other time
                // adds hours, minutes and seconds in 24-hour form.
                value = date.TimeOfDay == TimeSpan.Zero ? date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : date.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                return (value, null, null);
            }

            if (constant is bool flag)
            {
                // Lowercase, unlike Convert.ToString, which would give "True" or "False".
                value = flag ? "true" : "false";
                return (value, null, null);
            }

            // The invariant culture keeps numbers stable, so 1.5 stays "1.5" whatever the
            // machine's locale.
            return (Convert.ToString(constant, System.Globalization.CultureInfo.InvariantCulture), null, null);
        }

        // The options serialize as one string with comma separated flags.
        private static string OptionsOf(BaseFilterSettings filter)
        {
            // Only text filters carry options; with both flags set the result is
            // "caseSensitive,trimText", and with none it is null rather than an empty string.
            if (!(filter is TextFilterSettings textFilter))
            {
                return null;
            }

            var flags = new List<string>();
            if (textFilter.CaseSensitive) flags.Add("caseSensitive");
            if (textFilter.TrimText) flags.Add("trimText");

            return flags.Count > 0 ? string.Join(",", flags) : null;
        }

        // An enum property's value name - Null and logged when the settings type has no such
        // property (a renamed one would silently drop the setting).
        private static string EnumNameOf(object settings, string propertyName)
        {
            if (settings == null)
            {
                return null;
            }

            try
            {
                var settingsType = settings.GetType();
                System.Reflection.PropertyInfo property;
                bool firstContact = false;
                // The cache is static and shared by every caller, so lookups and inserts happen
                // under the lock.
                lock (PropertyCache)
                {
                    if (!PropertyCache.TryGetValue((settingsType, propertyName), out property))
                    {
                        property = settingsType.GetProperty(propertyName,
                            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                        PropertyCache[(settingsType, propertyName)] = property;
                        // The missing-property warning below is logged only for the call that
                        // first stores the miss, so each type and name pair warns once.
                        firstContact = true;
                    }
                }

                if (firstContact && (object)property == null)
                {
                    _Log.Warn($"MCP found no '{propertyName}' on '{settingsType.Name}'; the setting is left out of the answer.");
                }

                // A property whose value is not an enum also yields null.
                return (property?.GetValue(settings) as Enum)?.ToString();
            }
            catch (Exception exc)
            {
                _Log.Warn(exc, "MCP could not read '" + propertyName + "' of a column mapping setting.");
                return null;
            }
        }

        // Properties looked up by settings type and name; a null entry remembers a miss.
        private static readonly Dictionary<(Type, string), System.Reflection.PropertyInfo> PropertyCache =
            new Dictionary<(Type, string), System.Reflection.PropertyInfo>();

        /// <summary>
        /// Shared by both the table-type read and the property lookups.
        /// </summary>
        private static readonly NLog.Logger _Log = NLog.LogManager.GetLogger("MCP");
    }

    /// <summary>
    /// A transformation script as the MCP contract describes it: the new columns it creates
    /// and the existing columns it reads.
    /// </summary>
    internal static class OaxMcpFormulaPolicy
    {
        // Reads are a lexical read - names inside [brackets] and outside string constants,
        // all reported. Created columns are leading [x] = assignments; a bare leading
        // column - "[x] contains 'y'" - is no assignment.
        public static OAXMcpTools.OaxFormula Describe(TransformationScriptDataObject formula,
            OAXMcpTools.OaxReleaseLevel levels)
        {
            // Without the Tools flag no formula description is given at all.
            if (formula == null)
            {
                return null;
            }

            if ((levels & OAXMcpTools.OaxReleaseLevel.Tools) != OAXMcpTools.OaxReleaseLevel.Tools)
            {
                return null;
            }

            var settings = formula.NewColumnSettings ?? new List<ImportMappingSettings>();

            // Without SchemaNames only the count of new-column settings is given, with no names.
            if ((levels & OAXMcpTools.OaxReleaseLevel.SchemaNames) != OAXMcpTools.OaxReleaseLevel.SchemaNames)
            {
                return new OAXMcpTools.OaxFormula(settings.Count, null, null, null);
            }

            // Declared destination names, trimmed; Parse leaves them out of its created list, so
            // that list only holds assignment targets that no setting declares.
            var namedSetting = new HashSet<string>(settings
                .Select(setting => setting.DestColumnName?.Trim())
                .Where(name => !string.IsNullOrEmpty(name)), StringComparer.Ordinal);

            (var createdNames, var readNames) = Parse(formula.Script, namedSetting);

            // Unnamed settings are left out.
            var createdColumns = settings
                .Where(setting => !string.IsNullOrWhiteSpace(setting.DestColumnName))
                .Select(setting => new OAXMcpTools.OaxFormulaColumn(
                    name: setting.DestColumnName.Trim(),
                    type: OaxTypeNameOf(setting.DestinationType)))
                .ToList();

            // The count includes unnamed settings, while createdColumns leaves them out, so the
            // two can differ.
            return new OAXMcpTools.OaxFormula(settings.Count, createdColumns, createdNames, readNames);
        }

        /// <summary>
        /// Anchored at the line start: a bracketed name followed, after optional whitespace, by an
        /// equals sign.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _Assignment =
            new System.Text.RegularExpressions.Regex(@"^\[([^\]]+)\]\s*=", System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// A name runs up to the first closing bracket; brackets do not nest.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _Column =
            new System.Text.RegularExpressions.Regex(@"\[([^\]]+)\]", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Example: with "Total" declared, "[Total] = [Price] * [Qty]" creates nothing and reads
        /// Price and Qty, while "[Tmp] = [Price]" creates Tmp and reads Price.
        /// </summary>
        private static (List<string> createdNames, List<string> readNames) Parse(string script, HashSet<string> createdNames)
        {
            var created = new List<string>();
            var read = new List<string>();
            var inCreated = new HashSet<string>(StringComparer.Ordinal);
            var inRead = new HashSet<string>(StringComparer.Ordinal);

            if (string.IsNullOrWhiteSpace(script))
            {
                return (created, read);
            }

            // Splitting on '\n' alone leaves a trailing '\r', which the Trim below removes.
            foreach (var rawLine in script.Split('\n'))
            {
                var line = Strip(rawLine).Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                // A leading column reference assigns that column - unless the line opens with a
                // keyword (see the keyword list below).
                string assigned = null;
                if (!OpensWithKeyword(line))
                {
                    var assignment = _Assignment.Match(line);
                    if (assignment.Success)
                    {
                        assigned = assignment.Groups[1].Value.Trim();
                    }
                }

                foreach (System.Text.RegularExpressions.Match match in _Column.Matches(line))
                {
                    var name = match.Groups[1].Value.Trim();
                    if (name.Length == 0)
                    {
                        continue;
                    }

                    // Only the occurrence at the very start of the line counts as the created
                    // column, so in "[n] = [n] + 1" the later [n] is still reported as read; a
                    // declared name at that start goes into neither list.
                    if (assigned != null && string.Equals(name, assigned, StringComparison.Ordinal) && match.Index == 0)
                    {
                        if (!createdNames.Contains(name) && inCreated.Add(name))
                        {
                            created.Add(name);
                        }
                    }
                    else if (inRead.Add(name))
                    {
                        // Read names keep first-seen order across all lines, appear once each, and
                        // may also be in the created list.
                        read.Add(name);
                    }
                }
            }

            return (created, read);
        }

        // Blank string constants (keeping columns in between apart), keep column references
        // whole (column names may contain quotes), and cut off line comments.
        private static string Strip(string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return string.Empty;
            }

            // Each string character is replaced by a space instead of being removed, so column
            // positions, and the index 0 test in Parse, stay valid: in [a] = "x[b]" & [c] only a
            // and c remain.
            var scanner = new System.Text.StringBuilder(line.Length);
            bool inString = false;
            bool inColumn = false;
            for (int n = 0; n < line.Length; n++)
            {
                var character = line[n];
                if (inColumn)
                {
                    // Inside a bracket everything is copied as is, so an apostrophe in [it's]
                    // neither ends the line nor toggles a string; an unclosed bracket copies the
                    // rest of the line.
                    scanner.Append(character);
                    if (character == ']')
                    {
                        inColumn = false;
                    }
                }
                else if (character == '"')
                {
                    inString = !inString;
                    scanner.Append(' ');
                }
                else if (inString)
                {
                    scanner.Append(' ');
                }
                else if (character == '\'')
                {
                    // An apostrophe outside a string or column starts a line comment, so the rest
                    // of the line is dropped.
                    break;
                }
                else
                {
                    if (character == '[')
                    {
                        inColumn = true;
                    }
                    scanner.Append(character);
                }
            }

            return scanner.ToString();
        }

        // Lines opening with these keywords hold no assignment.
        private static readonly string[] _NoAssignmentKeywords =
        {
            "If", "ElseIf", "Else", "End", "Dim",
        };

        private static bool OpensWithKeyword(string line)
        {
            foreach (var keyword in _NoAssignmentKeywords)
            {
                // The comparison ignores case and the keyword must be followed by whitespace or
                // end the line: "end if" matches, "Ending" does not.
                if (line.StartsWith(keyword, StringComparison.OrdinalIgnoreCase)
                    && (line.Length == keyword.Length || char.IsWhiteSpace(line[keyword.Length])))
                {
                    return true;
                }
            }

            return false;
        }

        // An import data type as a type name.
        private static string OaxTypeNameOf(DataType type)
        {
            // Any data type not listed here gives a null type name in the answer.
            switch (type)
            {
                case DataType.Text: return "Text";
                case DataType.WholeNumber: return "WholeNumber";
                case DataType.RealNumber: return "RealNumber";
                case DataType.Date: return "Date";
                case DataType.Time: return "Time";
                case DataType.Bool: return "Bool";
                case DataType.Guid: return "Guid";
                default: return null;
            }
        }
    }
}
