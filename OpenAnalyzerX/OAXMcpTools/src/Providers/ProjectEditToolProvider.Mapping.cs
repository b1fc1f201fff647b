/*
 * Sets one column mapping parameter of an app node: its filter, its column selection, sort or
 * aggregation, or its import mapping. PlanMapping checks the call against the project and builds
 * the new lanes of MappingSettings, and DescribeMapping turns that plan into an approval question.
 * After approval, PlanMapping runs again inside the mutation, and its lanes either replace the
 * node's assignments or are written into the ColumnMappingDataObject the node already has.
 * FilterSetting, ImportSetting and SetEnum fill the settings objects by reflection, so the names
 * given in the call are checked against each settings class's own properties and enums.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ApplicationLogic;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;
using MappingSettings = ApplicationLogic.DataObjects.ColumnMappingSettings.ColumnMappingSettings;

namespace OAXMcpTools.Providers
{
    /// <summary>
    /// oax_set_parameters for a column mapping parameter: the filter, the column mapping (selection,
    /// sort, aggregation) or the import mapping of an app node, built as the settings editors build
    /// them (lanes of ColumnMappingSettings with filter, sort, aggregate or import settings).
    /// </summary>
    public sealed partial class ProjectEditToolProvider
    {
        /// <summary>
        /// The settings classes a column type gets, as ColumnMappingParameterSignature.AssignValue
        /// picks them.
        /// </summary>
        private static readonly Dictionary<Type, (Func<BaseFilterSettings> Filter, Func<BaseAggregateSettings> Aggregate)> SettingsOfColumn = new()
        {
            [typeof(TextColumn)] = (() => new TextFilterSettings(), () => new TextAggregateSettings()),
            [typeof(LongColumn)] = (() => new LongFilterSettings(), () => new LongAggregateSettings()),
            [typeof(DecimalColumn)] = (() => new DecimalFilterSettings(), () => new DecimalAggregateSettings()),
            [typeof(BoolColumn)] = (() => new BoolFilterSettings(), () => new BoolAggregateSettings()),
            [typeof(DateColumn)] = (() => new DateFilterSettings(), () => new DateAggregateSettings()),
            [typeof(TimeColumn)] = (() => new TimeFilterSettings(), () => new TimeAggregateSettings()),
            [typeof(GuidColumn)] = (() => new GuidFilterSettings(), () => new GuidAggregateSettings()),
        };

        /// <summary>
        /// A mapping change worked out on the project as it is: the parameter, its current mapping,
        /// the source table and the new lanes.
        /// </summary>
        private sealed record MappingChange(
            ColumnMappingParameterSignature Signature, ColumnMappingDataObject Current, PropertyReference Source,
            bool SourceReplaced, List<List<MappingSettings>> Lanes);

        /// <summary>
        /// Reached from SetParametersAsync when mappingParameter is given and values is empty; the
        /// planning pass only produces the approval subject, so an invalid call throws before
        /// anything is asked.
        /// </summary>
        private async Task<object> SetMappingAsync(OaxToolCall call, string nodeId, string parameter, CancellationToken ct)
        {
            var subject = await Context.BuildFromProjectAsync(access =>
            {
                var node = access.Ids.Node(nodeId) as AppNodeHandler
                    ?? throw new OaxArgumentException("Only app nodes have parameters.");

                var change = PlanMapping(call, access, node, parameter);
                // The affected count comes from AppNodesHoldingResults on this node, and the app
                // name comes from TryGetInstalledAppName for the node's app.
                return DescribeMapping(change, access.Project, AppNodesHoldingResults(node), access.TryGetInstalledAppName(node.App.GlobalID));
            }, ct).ConfigureAwait(false);

            return await ApprovedChangeAsync(call, subject, nodeId, mutation =>
            {
                // Worked out again on the project as it is now, so the change applied is the one the
                // current settings give.
                var node = (AppNodeHandler)mutation.Access.Ids.Node(nodeId);
                var change = PlanMapping(call, mutation.Access, node, parameter);

                // With no ColumnMappingDataObject assigned yet, all assignments are removed and
                // one new value assignment is added; otherwise the existing object keeps its
                // identity and only its reference and lanes are overwritten.
                if (change.Current is null)
                {
                    change.Signature.RemoveAllAssignments();
                    change.Signature.AddAssignment(new ValueAssignment(
                        new ColumnMappingDataObject(mutation.Access.Project, change.Source) { ColumnLanes = change.Lanes }, mutation.Access.Project));
                }
                else
                {
                    change.Current.Reference = change.Source;
                    change.Current.ColumnLanes = change.Lanes;
                }

                return new { applied = true, nodeId, viewsUpdated = mutation.AfterParametersChanged(node) };
            }, ct).ConfigureAwait(false);
        }

        private static MappingChange PlanMapping(OaxToolCall call, OaxProjectAccess access, AppNodeHandler node, string parameter)
        {
            // Settable with mapping: true throws unless the signature is a
            // ColumnMappingParameterSignature with MustBeReferenced false, so this cast cannot
            // fail.
            var signature = (ColumnMappingParameterSignature)Settable(node, parameter, mapping: true);
            // Takes the first value assignment whose data object is a ColumnMappingDataObject; it
            // is null when Assignments is null or holds no such object.
            var current = signature.Assignments?.OfType<ValueAssignment>().Select(assignment => assignment.DataObject).OfType<ColumnMappingDataObject>().FirstOrDefault();
            var entries = call.Objects("columns");

            // Both bounds are inclusive: with MinColumns 1 and MaxColumns 3, giving 0 or 4 entries
            // throws, while giving 1 to 3 entries passes.
            if (entries.Count < signature.MinColumns || entries.Count > signature.MaxColumns)
            {
                throw new OaxArgumentException($"The parameter '{parameter}' takes {signature.MinColumns} to {signature.MaxColumns} columns.");
            }

            // An import mapping without filtering reads no source table, so column names are not
            // checked against one. The current reference (possibly null) is kept, SourceReplaced
            // is false, and all entries form one lane in the order given.
            if (signature.IsImportMapping && !signature.CanFilter)
            {
                var importLane = entries.Select((entry, index) => ImportSetting(entry, index)).ToList();
                return new MappingChange(signature, current, current?.Reference, false, new List<List<MappingSettings>> { importLane });
            }

            var source = Source(call, access, current);
            // Builds a lookup of the source table's columns by exact name. Columns with null names
            // are skipped, and for duplicate names only the first is kept. If the table is
            // missing, the lookup is empty, so every entry fails below.
            var columns = (access.Project.Database.GetTable(((TableReferenceDataObject)source.Resolve(access.Project)).TableName)?.GetAllColumns() ?? new List<BaseColumn>())
                .Where(column => column?.GetName() != null)
                .GroupBy(column => column.GetName(), StringComparer.Ordinal)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.Ordinal);

            var lanes = new SortedDictionary<int, List<MappingSettings>>();

            foreach (var entry in entries)
            {
                var name = entry.RequiredString("columnName");

                // A column whose type has no entry in SettingsOfColumn is rejected with the same
                // message as a missing column.
                if (!columns.TryGetValue(name, out var column) || !SettingsOfColumn.TryGetValue(column.GetType(), out var kinds))
                {
                    throw new OaxArgumentException($"The source table has no column '{name}'.");
                }

                var settings = new MappingSettings(name);

                // The flags are tested in this order, so only one kind of settings is set; when
                // none of the flags holds, the setting is a plain selection that holds just the
                // column name.
                if (signature.CanFilter)
                {
                    settings.FilterSettings = FilterSetting(entry, kinds.Filter());
                }
                else if (signature.CanSort)
                {
                    settings.SortSettings = new SortSettings();
                    // If sortMode is left out, SetEnum returns without setting anything, and the
                    // new SortSettings keeps its default Mode; aggregate behaves the same way
                    // below.
                    SetEnum(settings.SortSettings, "Mode", entry.String("sortMode"), "sortMode");
                }
                else if (signature.CanAggregate)
                {
                    settings.AggregateSettings = kinds.Aggregate();
                    SetEnum(settings.AggregateSettings, "Aggregate", entry.String("aggregate"), "aggregate");
                }

                // Only a filter has several lanes (rows that are ORed); the other mappings keep one.
                var lane = signature.CanFilter ? entry.Int("lane", 0) : 0;

                // Lanes are keyed by number in a SortedDictionary, so their order follows the
                // numbers and not the order of the entries, and gaps close up: entries in lanes 5,
                // 0, 5 become two lanes, lane 0 first and then both lane-5 settings.
                if (!lanes.TryGetValue(lane, out var settingsOfLane))
                {
                    lanes[lane] = settingsOfLane = new List<MappingSettings>();
                }

                settingsOfLane.Add(settings);
            }

            // True only when there was an old reference and its NodeID or ItemID differs from the
            // new source; a first mapping never counts as replaced.
            var replaced = current?.Reference is { } old && (old.NodeID != source.NodeID || old.ItemID != source.ItemID);
            return new MappingChange(signature, current, source, replaced, lanes.Values.ToList());
        }

        /// <summary>
        /// The table the mapping reads: the one named in the call, else the one it reads now.
        /// </summary>
        private static PropertyReference Source(OaxToolCall call, OaxProjectAccess access, ColumnMappingDataObject current)
        {
            // Without sourceNodeId the current reference is reused, but only if it still resolves
            // to a table; a mapping that reads nothing yet must name both sourceNodeId and
            // sourceResult.
            var sourceNodeId = call.String("sourceNodeId");

            if (string.IsNullOrEmpty(sourceNodeId))
            {
                return current?.Reference is { } reference && reference.Resolve(access.Project) is TableReferenceDataObject
                    ? reference
                    : throw new OaxArgumentException("The mapping reads no table yet. Name the table with sourceNodeId and sourceResult.");
            }

            var sourceNode = access.Ids.Node(sourceNodeId) as AppNodeHandler
                ?? throw new OaxArgumentException("The source of a mapping is a result of an app node.");
            var resultName = call.RequiredString("sourceResult");

            // The result must currently be a TableReferenceDataObject on the source node's app;
            // any other value, or no value, is rejected.
            if (sourceNode.App.GetProperty(resultName) is not TableReferenceDataObject)
            {
                throw new OaxArgumentException($"The source node has no table result '{resultName}'. Run it first, or pick another result.");
            }

            // The reference is built from the node's LocalID and the result name.
            return new PropertyReference(sourceNode.LocalID, resultName);
        }

        /// <summary>
        /// A filter condition as the filter settings editors set it: the criterion and the compare
        /// value as a value assignment (through the settings' own CompareValue).
        /// </summary>
        private static BaseFilterSettings FilterSetting(OaxToolCall entry, BaseFilterSettings filter)
        {
            // The condition is required and must name a member of this filter class's Criteria
            // enum.
            SetEnum(filter, "Criteria", entry.RequiredString("condition"), "condition");

            var value = entry.String("compareValue");
            // CompareValue is looked up by reflection because each filter class declares it with
            // its own type; if the class has no such property, the compare value is ignored.
            var property = filter.GetType().GetProperty("CompareValue");

            if (value is not null && property is not null)
            {
                try
                {
                    // Text is stored as given; any other type goes through Convert.ChangeType with
                    // the invariant culture, so "3.5" becomes 3.5 for a decimal filter, while
                    // "abc" for a long filter raises a FormatException, which is reported as an
                    // argument error.
                    property.SetValue(filter, property.PropertyType == typeof(string)
                        ? value
                        : Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                }
                catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
                {
                    throw new OaxArgumentException($"'{value}' is no valid compare value for this column: {ex.Message}");
                }
            }

            // The options are matched by ordinal substring, so "caseSensitive,trimText" turns on
            // both. Once options is given, each flag it does not name is set to false; when
            // options is left out, both keep their defaults.
            if (filter is TextFilterSettings text && entry.String("options") is { } options)
            {
                text.CaseSensitive = options.Contains("caseSensitive", StringComparison.Ordinal);
                text.TrimText = options.Contains("trimText", StringComparison.Ordinal);
            }

            try
            {
                // The display string is built only as a probe: a NotImplementedException from it
                // is taken to mean that the criterion cannot be used in a filter, and the string
                // itself is discarded.
                filter.GetSettingsDisplayString();
            }
            catch (NotImplementedException)
            {
                throw new OaxArgumentException($"The condition '{entry.String("condition")}' cannot be used in a filter.");
            }

            return filter;
        }

        /// <summary>
        /// One column of an import mapping: the source column (position in the file) and the column
        /// it becomes, as the import settings editor sets it.
        /// </summary>
        private static MappingSettings ImportSetting(OaxToolCall entry, int index)
        {
            // The destination name defaults to the column name, and the source position defaults
            // to the entry's index. The destination position is always that index, so the order of
            // the entries sets the column order of the import.
            var name = entry.RequiredString("columnName");
            var import = new ImportMappingSettings(entry.String("destColumnName") ?? name, default)
            {
                SourceColumnPosition = entry.Int("sourceColumnPosition", index),
                DestColumnPosition = index,
                DataFormat = entry.String("destFormat")
            };

            SetEnum(import, "DestinationType", entry.String("destType"), "destType");
            return new MappingSettings(name) { ImportMappingSettings = import };
        }

        /// <summary>
        /// Sets an enum property of the settings (Criteria, Aggregate, Mode, DestinationType; each
        /// settings class declares its own enum).
        /// </summary>
        private static void SetEnum(object settings, string property, string value, string argument)
        {
            // Does nothing when the settings class lacks the property or the value was not given,
            // so optional arguments keep the class's default.
            var info = settings.GetType().GetProperty(property);

            if (info is null || value is null)
            {
                return;
            }

            // Parsing ignores case. IsDefined also rejects numeric text such as "42" that parses
            // but names no member, and the error lists every valid name.
            if (!Enum.TryParse(info.PropertyType, value, true, out var parsed) || !Enum.IsDefined(info.PropertyType, parsed))
            {
                throw new OaxArgumentException($"'{value}' is no valid {argument}; use one of {string.Join(", ", Enum.GetNames(info.PropertyType))}.");
            }

            info.SetValue(settings, parsed);
        }

        /// <summary>
        /// The approval question of the change: its kind by the parameter's mapping mode and the
        /// counts (and for a column mapping the app) its message names.
        /// </summary>
        private static OaxApprovalSubject DescribeMapping(MappingChange change, Project project, int affected, string appName)
        {
            // Old and new settings are flattened across lanes, so the counts below compare columns
            // and not rows.
            var signature = change.Signature;
            var before = change.Current?.ColumnLanes?.SelectMany(lane => lane).ToList() ?? new List<MappingSettings>();
            var after = change.Lanes.SelectMany(lane => lane).ToList();

            if (signature.CanFilter)
            {
                // The formula is read from a temporary ColumnMappingDataObject that is never
                // assigned, so describing the change alters nothing.
                var formula = new ColumnMappingDataObject(project, change.Source) { ColumnLanes = change.Lanes }.CriteriumDisplayString;

                // RowsDropped is the old lane count minus the new one, never below 0: going from 3
                // lanes to 1 reports 2.
                return new OaxApprovalSubject(OaxApprovalKind.SetFilter,
                    AffectedNodeCount: affected,
                    MappingSourceReplaced: change.SourceReplaced,
                    ConditionCount: after.Count,
                    LaneCount: change.Lanes.Count,
                    RowsDropped: Math.Max(0, (change.Current?.ColumnLanes?.Count ?? 0) - change.Lanes.Count),
                    Formula: formula);
            }

            if (signature.IsImportMapping)
            {
                // Old import settings are keyed by column name; for duplicate names the first one
                // wins, and a null name becomes the empty string.
                var oldByName = before.Where(setting => setting.HasImportMappingSettings)
                    .GroupBy(setting => setting.ColumnName).ToDictionary(group => group.Key ?? string.Empty, group => group.First().ImportMappingSettings);

                // A column counts as changed if its name is new or SameImport differs. It counts
                // as removed if no new setting has its name. The schema has changed if the ordered
                // list of (destination name, type) pairs differs in any way, including its order.
                return new OaxApprovalSubject(OaxApprovalKind.SetImportMapping,
                    AffectedNodeCount: affected,
                    ImportColumnCount: after.Count,
                    ImportColumnsChanged: after.Count(setting => !oldByName.TryGetValue(setting.ColumnName, out var old) || !SameImport(old, setting.ImportMappingSettings)),
                    ImportColumnsRemoved: oldByName.Keys.Count(name => after.All(setting => setting.ColumnName != name)),
                    ImportSchemaChanged: !before.Where(setting => setting.HasImportMappingSettings)
                        .Select(setting => (setting.ImportMappingSettings.DestColumnName, setting.ImportMappingSettings.DestinationType))
                        .SequenceEqual(after.Select(setting => (setting.ImportMappingSettings.DestColumnName, setting.ImportMappingSettings.DestinationType))));
            }

            // Column mappings are compared by name: for old A,B,C and new C,A, B is removed,
            // nothing is added, and the kept order C,A differs from the old order A,C, so the
            // mapping is reported as reordered.
            var oldNames = before.Select(setting => setting.ColumnName).ToList();
            var newNames = after.Select(setting => setting.ColumnName).ToList();
            var kept = newNames.Where(oldNames.Contains).ToList();

            return new OaxApprovalSubject(OaxApprovalKind.SetColumnMapping,
                AffectedNodeCount: affected,
                AppName: appName,
                MappingSourceReplaced: change.SourceReplaced,
                MappingMode: signature.CanSort ? "sort" : signature.CanAggregate ? "aggregation" : "selection",
                MappingParameterName: signature.Name,
                MappingColumnsAdded: newNames.Count(name => !oldNames.Contains(name)),
                MappingColumnsRemoved: oldNames.Count(name => !newNames.Contains(name)),
                MappingValuesChanged: after.Count(setting => before.FirstOrDefault(old => old.ColumnName == setting.ColumnName) is { } old
                    && old.GetDisplayValuePrefix() + old.GetDisplayValueSuffix() != setting.GetDisplayValuePrefix() + setting.GetDisplayValueSuffix()),
                MappingReordered: !kept.SequenceEqual(oldNames.Where(newNames.Contains)));
        }

        /// <summary>
        /// DestColumnPosition is not compared, because ImportSetting always derives it from the
        /// entry's index.
        /// </summary>
        private static bool SameImport(ImportMappingSettings old, ImportMappingSettings now) =>
            old.SourceColumnPosition == now.SourceColumnPosition && old.DestColumnName == now.DestColumnName
            && old.DestinationType == now.DestinationType && old.DataFormat == now.DataFormat;
    }
}
