/*
 * Carries the data passed between the MCP tools and the running instance through IOaxMcpContext.
 * Results such as OaxInstanceInfo, OaxConsentState, OaxRunSigns, OaxUnlockResult,
 * OaxResourcePoolSnapshot and OaxCustomAppFinding come back from its members. OaxApprovalSubject,
 * OaxRunRequest and OaxStatisticsReadRequest go into AskForApprovalAsync, RunNodeAsync and
 * AskAndComputeColumnStatisticsAsync. The types use init-only properties or positional records, so
 * a value is fixed once it is built. The requests carry callbacks rather than nodes: the node or
 * result is found from an OaxProjectAccess that the callee supplies. Several types offer static
 * factories that set only the fields of their case and leave the rest at their defaults.
 */
using System;
using System.Collections.Generic;
using ApplicationLogic.Apps;
using ApplicationLogic.Tree;

namespace OAXMcpTools
{
    // ------------------------------------------------------------------------------------------
    // Instance, consent, activity
    // ------------------------------------------------------------------------------------------

    public sealed class OaxInstanceInfo
    {
        /// <summary>
        /// GetInstanceInfoAsync returns this; every property is init-only and stays null or 0 when
        /// the host does not set it.
        /// </summary>
        public string Application { get; init; }
        public string InstanceId { get; init; }
        public string Version { get; init; }
        public string Mode { get; init; }
        public string Language { get; init; }
        public string ProjectTitle { get; init; }
        public int AppCount { get; init; }
        public string StructureAccess { get; init; }
        public string StructureHint { get; init; }
    }

    /// <summary>
    /// Whether project content of a data class can be read right now, and what to tell the user if
    /// not. State is one of released, notConfigured, noProject, emptyUnnamedProject,
    /// emptyNamedProject, notReleased.
    /// </summary>
    public sealed class OaxConsentState
    {
        public string State { get; init; }
        public string Hint { get; init; }

        /// <summary>
        /// Compares with == on strings, which is ordinal and case-sensitive: "Released" or a null
        /// State gives false.
        /// </summary>
        public bool IsReleased => State == "released";
    }

    public sealed record OaxRunSigns
    {
        public long UiIdleMs { get; init; }
        public long RunIdleMs { get; init; }
        public bool IsExecuting { get; init; }
        public int StepsRemaining { get; init; }
        /// <summary>
        /// Nullable, so a snapshot can carry no current step id at all; the name and running time
        /// beside it are separate fields and are not tied to it by the type.
        /// </summary>
        public Contracts.OaxNodeId? CurrentStepId { get; init; }
        public string CurrentStepName { get; init; }
        public long CurrentStepRunningMs { get; init; }
    }

    // ------------------------------------------------------------------------------------------
    // Pairing
    // ------------------------------------------------------------------------------------------

    public sealed class OaxUnlockResult
    {
        /// <summary>
        /// TryUnlockSession returns this for a session ID and pin; AttemptsLeft is a plain int with
        /// no range the type enforces.
        /// </summary>
        public OaxUnlockStatus Status { get; init; }
        public int AttemptsLeft { get; init; }
    }

    /// <summary>
    /// How a pairing through the pin form ended; AttemptsLeft only counts after a wrong pin.
    /// </summary>
    public readonly record struct OaxPinPromptResult(OaxPinPromptState State, int AttemptsLeft = 0)
    {
        /// <summary>
        /// A cast such as (OaxPinPromptResult)state builds the result with AttemptsLeft 0, the
        /// default used for every state other than a wrong pin.
        /// </summary>
        public static explicit operator OaxPinPromptResult(OaxPinPromptState state) => new(state);
    }

    // ------------------------------------------------------------------------------------------
    // Approval
    // ------------------------------------------------------------------------------------------

    /// <summary>
    /// What an approval question is about. Only the fields of its kind are set.
    /// </summary>
    public sealed record OaxApprovalSubject(
        OaxApprovalKind Kind,
        string TargetName = null,
        int AffectedNodeCount = 0,
        string AppName = null,
        string NewName = null,
        bool ShowSubtree = false,
        bool? SubnodesIncluded = null,
        string NodePosition = null,
        bool MoveDiscardsResults = false,
        int BranchNodeCount = 0,
        int ParameterCount = 0,
        IReadOnlyList<OaxAssignmentSummary> Assignments = null,
        int SourceScriptCount = 0,
        int SourceLength = 0,
        int MarkNodeCount = 0,
        bool MappingSourceReplaced = false,
        int ConditionCount = 0,
        int LaneCount = 0,
        int RowsDropped = 0,
        string Formula = null,
        int ImportColumnsChanged = 0,
        int ImportColumnCount = 0,
        int ImportColumnsRemoved = 0,
        bool ImportSchemaChanged = false,
        string MappingMode = null,
        string MappingParameterName = null,
        int MappingColumnsAdded = 0,
        int MappingColumnsRemoved = 0,
        int MappingValuesChanged = 0,
        bool MappingReordered = false,
        string ResultName = null,
        IReadOnlyList<string> ColumnNames = null,
        int ColumnCount = 0,
        int StatisticsColumnsToCompute = 0,
        string StatisticsRowCountText = null,
        bool ExecuteRunsDependencies = false,
        int ExecuteNodesLosingResults = 0,
        int ExecuteNodesSkipped = 0,
        int ExecuteNodesToRun = 0,
        bool ExecuteDiscardsResults = false);

    /// <summary>
    /// One parameter assignment as the parameter question shows it.
    /// </summary>
    public sealed record OaxAssignmentSummary(
        string Parameter,
        string Value,
        OaxAssignmentDisplay Kind = OaxAssignmentDisplay.Value,
        int Count = 0,
        int AddedCount = 0,
        int RemovedCount = 0);

    // ------------------------------------------------------------------------------------------
    // Run-through
    // ------------------------------------------------------------------------------------------

    public readonly record struct OaxRunThroughDecision(
        OaxRunThroughVerdict Verdict,
        int Step = 0,
        int PackageSize = 0,
        OaxRunThroughEndReason Reason = OaxRunThroughEndReason.UserSwitchedOff,
        bool NoticeRepeated = false,
        bool ClosedByClient = false,
        int Generation = 0);

    /// <summary>
    /// Positional record struct: equality compares all six fields, and a default value has IsOn
    /// false, a null SessionId and zero counts.
    /// </summary>
    public readonly record struct OaxRunThroughStatus(
        bool IsOn,
        string SessionId,
        OaxReleaseLevel Levels,
        int PackageSize,
        int Used,
        int Packages);

    /// <summary>
    /// How many packages the mode approved so far and how many steps they covered.
    /// </summary>
    public sealed record OaxRunThroughCounts(int Packages, int Steps);

    // ------------------------------------------------------------------------------------------
    // Running, statistics, tables
    // ------------------------------------------------------------------------------------------

    public sealed class OaxRunRequest
    {
        /// <summary>
        /// Identifies the session whose approval and run state the request belongs to.
        /// </summary>
        public string SessionId { get; init; }
        /// <summary>
        /// Resolves the node only when the callee applies it to its own OaxProjectAccess, so the
        /// request holds no node reference.
        /// </summary>
        public Func<OaxProjectAccess, BaseNodeHandler> ResolveTarget { get; init; }
        public bool Branch { get; init; }
        public bool RunDependencies { get; init; }
        /// <summary>
        /// Nullable, so an unset value can be told apart from an explicit true or false.
        /// </summary>
        public bool? KeepResults { get; init; }
        /// <summary>
        /// Defaults to 30 when the initializer leaves it out; an explicit 0 or a negative number is
        /// not rejected by this type.
        /// </summary>
        public int WaitSeconds { get; init; } = 30;
        /// <summary>
        /// Has no default, so it is null unless the caller sets it.
        /// </summary>
        public Action Started { get; init; }
        /// <summary>
        /// Also null unless set; it is given a node and answers whether that node has a failed
        /// step.
        /// </summary>
        public Func<BaseNodeHandler, bool> HasFailedStep { get; init; }
    }

    public sealed class OaxStatisticsReadRequest
    {
        public string SessionId { get; init; }
        public Func<OaxProjectAccess, BaseNodeHandler> ResolveTarget { get; init; }
        /// <summary>
        /// Resolves the result whose columns are read, in the same way ResolveTarget resolves the
        /// node.
        /// </summary>
        public Func<OaxProjectAccess, ApplicationLogic.DataObjects.Results.BaseResult> ResolveResult { get; init; }
        public string ResultName { get; init; }
        /// <summary>
        /// Column names of the result to compute statistics for; may be null, since no default is
        /// given.
        /// </summary>
        public IReadOnlyList<string> ColumnNames { get; init; }
        public int WaitSeconds { get; init; } = 30;
        public Action Started { get; init; }
    }

    /// <summary>
    /// Pairs the user's answer to the approval question with the computation, so both come back
    /// from one call.
    /// </summary>
    public readonly record struct OaxStatisticsReadOutcome(OaxApprovalState Approval, OaxStatisticsComputation Computation);

    public readonly record struct OaxTableShape(long RowCount, int ColumnCount);

    public sealed record OaxTableColumn(string Name, string DisplayName, string DataType);

    /// <summary>
    /// Every measure is nullable, so a measure that is not set stays null; they fall into groups by
    /// column type: decimal numbers, double variances, DateTime dates and times, text lengths and
    /// false/true counts.
    /// </summary>
    public sealed class OaxColumnStatistics
    {
        public string Name { get; init; }
        public string DataType { get; init; }
        public OaxColumnStatisticsState State { get; init; }
        public long? RowCount { get; init; }
        public long? CountNull { get; init; }
        public long? CountDistinct { get; init; }
        public decimal? MinNumber { get; init; }
        public decimal? MaxNumber { get; init; }
        public decimal? SumNumber { get; init; }
        public decimal? AvgNumber { get; init; }
        public double? VariancePopulation { get; init; }
        public double? StdDevPopulation { get; init; }
        public double? VarianceSample { get; init; }
        public double? StdDevSample { get; init; }
        public DateTime? MinDate { get; init; }
        public DateTime? MaxDate { get; init; }
        public DateTime? MinTime { get; init; }
        public DateTime? MaxTime { get; init; }
        public int? MinTextLength { get; init; }
        public int? MaxTextLength { get; init; }
        public long? CountFalse { get; init; }
        public long? CountTrue { get; init; }

        /// <summary>
        /// Sets only Name and State; DataType and all measures stay null, as the column was not
        /// found.
        /// </summary>
        public static OaxColumnStatistics UnknownColumn(string name) =>
            new() { Name = name, State = OaxColumnStatisticsState.UnknownColumn };

        /// <summary>
        /// Keeps the name and type of a known column but leaves every measure null.
        /// </summary>
        public static OaxColumnStatistics NotComputed(string name, string dataType) =>
            new() { Name = name, DataType = dataType, State = OaxColumnStatisticsState.NotComputed };
    }

    public sealed class OaxColumnStatisticsResult
    {
        /// <summary>
        /// The private init means that only the factories below can set it, so each instance is
        /// built through Nothing or Delivered.
        /// </summary>
        public OaxColumnStatisticsOutcome Outcome { get; private init; }
        /// <summary>
        /// Never null: Nothing keeps this empty default, and Delivered turns a null list into an
        /// empty one.
        /// </summary>
        public IReadOnlyList<OaxColumnStatistics> Columns { get; private init; } = Array.Empty<OaxColumnStatistics>();

        /// <summary>
        /// Gives the outcome with an empty Columns list.
        /// </summary>
        public static OaxColumnStatisticsResult Nothing(OaxColumnStatisticsOutcome outcome) => new() { Outcome = outcome };

        /// <summary>
        /// For example, Delivered(null) yields Outcome Delivered with zero columns.
        /// </summary>
        public static OaxColumnStatisticsResult Delivered(IReadOnlyList<OaxColumnStatistics> columns) =>
            new() { Outcome = OaxColumnStatisticsOutcome.Delivered, Columns = columns ?? Array.Empty<OaxColumnStatistics>() };
    }

    // ------------------------------------------------------------------------------------------
    // Resource pool
    // ------------------------------------------------------------------------------------------

    public sealed record OaxResourceBaseFolder(string DisplayName, bool Shared, bool Network, bool ReadOnly, bool Available);

    public sealed record OaxResourcePoolRow(int BaseIndex, string Path, bool IsFolder, string Name, string Extension, long? SizeBytes, string InsertKind);

    /// <summary>
    /// Positional record; BaseFolders and Rows are lists held as given, with no copy taken in this
    /// type.
    /// </summary>
    public sealed record OaxResourcePoolSnapshot(
        OaxResourcePoolScope Scope,
        bool WithheldSharedBases,
        bool CanReadResources,
        bool ProjectStructureReleased,
        string ReleaseSwitchLabel,
        string ReleaseLevelsMenuLabel,
        string ResourcePoolLevelLabel,
        IReadOnlyList<OaxResourceBaseFolder> BaseFolders,
        IReadOnlyList<OaxResourcePoolRow> Rows);

    // ------------------------------------------------------------------------------------------
    // Custom apps, documentation
    // ------------------------------------------------------------------------------------------

    /// <summary>
    /// A custom app found in the project: the app, the nodes that use it, why it is not signed
    /// (0 = signed) and whether it can be exported.
    /// </summary>
    public sealed record OaxCustomAppFinding(BaseApp App, IReadOnlyList<AppNodeHandler> Nodes, int ErrorCode, bool Exportable);

    /// <summary>
    /// TryGetCuratedDocumentation returns this for a global ID and version.
    /// </summary>
    public sealed class OaxAppDocumentation
    {
        public string Text { get; init; }
        public string Version { get; init; }
        public bool VersionMatches { get; init; }
    }

    // ------------------------------------------------------------------------------------------
    // Parameter values, mappings, formulas
    // ------------------------------------------------------------------------------------------

    /// <summary>
    /// A parameter value as it may go out: a published value, or the reason it is withheld.
    /// </summary>
    public sealed record OaxParameterValue(
        string Value,
        string DisplayValue,
        bool? IsSensible,
        string WithheldReason,
        string ValueTreatment = null,
        OaxColumnMapping ColumnMapping = null,
        bool? DynamicList = null,
        OaxFormula Formula = null,
        string ValueSource = null,
        IReadOnlyList<OaxParameterEntry> Entries = null);

    /// <summary>
    /// One entry of a list parameter: a typed value, a link to another node, or withheld.
    /// </summary>
    public sealed record OaxParameterEntry(
        int Index,
        string Value = null,
        string DisplayValue = null,
        string ValueTreatment = null,
        string LinkNodeId = null,
        string LinkPropertyId = null,
        string LinkParameterId = null,
        string WithheldReason = null)
    {
        /// <summary>
        /// Sets the value fields only; the three link fields and WithheldReason stay null.
        /// </summary>
        public static OaxParameterEntry Typed(int index, string value, string displayValue, string treatment) =>
            new(index, Value: value, DisplayValue: displayValue, ValueTreatment: treatment);

        /// <summary>
        /// Sets only the link fields: Link(2, node, prop, param) leaves Value, DisplayValue,
        /// ValueTreatment and WithheldReason null.
        /// </summary>
        public static OaxParameterEntry Link(int index, string nodeId, string propertyId, string parameterId) =>
            new(index, LinkNodeId: nodeId, LinkPropertyId: propertyId, LinkParameterId: parameterId);

        /// <summary>
        /// Keeps only the index and the reason, so no value or link of a withheld entry is carried.
        /// </summary>
        public static OaxParameterEntry Withheld(int index, string reason) =>
            new(index, WithheldReason: reason);
    }

    /// <summary>
    /// Positional record; its properties take the lower-case parameter names as written, so
    /// renaming a parameter renames the property.
    /// </summary>
    public sealed record OaxColumnMapping(
        string mode,
        bool canFilter,
        bool canAggregate,
        bool canSort,
        bool isImportMapping,
        int minColumns,
        int maxColumns,
        string allowedColumnType,
        int selectedColumnCount,
        IReadOnlyList<OaxMappedColumn> columns,
        string unreleasedPart);

    /// <summary>
    /// Many fields are strings or nullable, and each stays as given; lane and sourceColumnPosition
    /// are nullable ints.
    /// </summary>
    public sealed record OaxMappedColumn(
        int? lane,
        int index,
        string columnName,
        string displayName,
        string dataType,
        bool dataTypeUnknown,
        string condition,
        string compareValue,
        string compareValue2,
        string compareColumn,
        string options,
        string aggregate,
        string sortMode,
        int? sourceColumnPosition,
        string destColumnName,
        string destType,
        string destFormat);

    /// <summary>
    /// Positional record with lower-case property names; the three lists are held as given.
    /// </summary>
    public sealed record OaxFormula(
        int settingsCount,
        IReadOnlyList<OaxFormulaColumn> createdColumns,
        IReadOnlyList<string> createdNames,
        IReadOnlyList<string> readNames);

    public sealed record OaxFormulaColumn(string name, string type);
}
