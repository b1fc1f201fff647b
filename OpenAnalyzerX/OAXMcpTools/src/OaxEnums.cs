using System;

namespace OAXMcpTools
{
    /// <summary>
    /// What the user released of the open project for the AI client, per project. The ribbon names
    /// the levels after the project model (attribute/element), the tools after what they carry; both
    /// spellings name the same bit.
    /// </summary>
    [Flags]
    public enum OaxReleaseLevel
    {
        None = 0,

        /// <summary>Parameter values of the nodes (and the column lists of mappings and formulas).</summary>
        ParameterValues = 1,
        AttributeValues = ParameterValues,
        Values = ParameterValues,
        Tools = ParameterValues,

        /// <summary>Column names of tables and mappings.</summary>
        ColumnNames = 2,
        ElementValues = ColumnNames,
        SchemaNames = ColumnNames,
        TableColumns = ColumnNames,

        /// <summary>The names the user gave the nodes.</summary>
        NodeNames = 4,
        ElementNames = NodeNames,

        /// <summary>The texts of the apps (names and descriptions as installed).</summary>
        AppTexts = 8,
        AttributeNames = AppTexts,

        /// <summary>The comments (notes) on the nodes.</summary>
        NodeComments = 16,
        ElementComments = NodeComments,

        /// <summary>The user's own base folders of the resource pool.</summary>
        ResourcePool = 32,
        ResourceValue = ResourcePool,

        /// <summary>Column statistics computed over the data.</summary>
        Data = 64,
        StatisticValues = Data,

        /// <summary>Running nodes and branches.</summary>
        Execution = 128,
        ExecutionModel = Execution,

        All = ParameterValues | ColumnNames | NodeNames | AppTexts | NodeComments | ResourcePool | Data | Execution
    }

    /// <summary>
    /// The data classes an installation may serve at all (the licensed deployment grant). Both
    /// spellings callers use name the same class.
    /// </summary>
    public enum OaxDataClass
    {
        Structure = 1,
        ProjectStructure = Structure,

        AppDocumentation = 2,
        AppDocs = AppDocumentation,

        ParameterValues = 3,
        AttributesAndParameters = ParameterValues,

        ColumnStatistics = 4,
        Measurements = ColumnStatistics,

        Execution = 5,
        Resources = 6,
        ConceptDocs = 7,
        EffectReferences = 8
    }

    public enum OaxApprovalKind
    {
        InsertAppNode,
        InsertBranch,
        CopyNode,
        MoveNode,
        RenameNode,
        SetParameters,
        SetFilter,
        SetColumnMapping,
        SetImportMapping,
        MarkCustomAppReviewed,
        ReadStatistics,
        ReadAppSource,
        ExecuteNode,
        ExecuteBranch,
        ShowNode,
        RunThroughPackage
    }

    public enum OaxApprovalState
    {
        Approved,
        Declined,
        Unanswered,
        Withdrawn
    }

    public enum OaxPinPromptState
    {
        Unlocked,
        Failed,
        LockedOut,
        HeldElsewhere,
        Busy,
        Withdrawn
    }

    public enum OaxUnlockStatus
    {
        Unlocked,
        WrongPin,
        LockedNow,
        Locked,
        LineHeldElsewhere
    }

    public enum OaxRunState
    {
        Completed,
        Stopped,
        NotRun,
        RunFailed,
        AppNotReady,
        TimedOut
    }

    public enum OaxActivity
    {
        Idle,
        Running,
        ReloadingApps,
        RestoringResults
    }

    public enum OaxRunThroughEndReason
    {
        UserSwitchedOff,
        SwitchedOff = UserSwitchedOff,
        ReleaseLevelsChanged,
        QuestionUnanswered,
        CouplingEnded,
        ReleaseWithdrawn,
        ProjectReplaced,
        ResultsReloaded,
        UserStoppedRun,
        RunFailed
    }

    public enum OaxRunThroughVerdict
    {
        /// <summary>The mode does not cover the call: the ordinary question is put.</summary>
        Ask,
        AutoApprove,
        AskPackage,
        PackageUsedUp,
        Stop
    }

    public enum OaxRunThroughCloseResult
    {
        Closed,
        NoPackage,
        NotOwner
    }

    public enum OaxAppSourceState
    {
        Served,
        ModeNotOffered,
        MfaRequired
    }

    public enum OaxStatisticsComputation
    {
        NotDue,
        Completed,
        Stopped,
        NotCalculable,
        TakenOver
    }

    public enum OaxColumnStatisticsOutcome
    {
        Delivered,
        NotReleased,
        NotATable,
        Unavailable
    }

    public enum OaxColumnStatisticsState
    {
        Computed,
        NotComputed,
        UnknownColumn
    }

    public enum OaxAssignmentDisplay
    {
        Value,
        Reference,
        Removed,
        Multiple,
        Edited
    }

    public enum OaxResourcePoolScope
    {
        OwnRootsOnly,
        ReleasedRoots
    }
}
