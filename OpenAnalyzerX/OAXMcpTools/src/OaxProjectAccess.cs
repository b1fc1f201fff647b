using System;
using System.Collections.Generic;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;

namespace OAXMcpTools
{
    /// <summary>
    /// One snapshot of the open project as a tool may read it: the project, the release levels in
    /// force and the lookups of the host, each already limited by those levels. Valid only inside
    /// the call that hands it out.
    /// </summary>
    public sealed class OaxProjectAccess
    {
        public Project Project { get; init; }
        public OaxReleaseLevel Levels { get; init; }
        public bool StatisticsServed { get; init; }
        public Func<BaseParameterSignature, OaxParameterValue> DescribeParameterValue { get; init; }

        public BaseNodeHandler SelectedNode { get; set; }
        public bool SelectionCameFromTool { get; set; }
        public OaxIdScope Ids { get; set; }

        public Func<BaseNodeHandler, bool?> TryGetExpanded { get; set; } = _ => null;
        public Func<BaseResult, OaxTableShape?> TryGetTableShape { get; set; } = _ => null;
        public Func<BaseApp, BaseResult, int, int, IReadOnlyList<OaxTableColumn>> TryGetTableColumns { get; set; } = (_, _, _, _) => Array.Empty<OaxTableColumn>();
        public Func<BaseResult, IReadOnlyList<string>, OaxColumnStatisticsResult> TryGetColumnStatistics { get; set; } =
            (_, _) => OaxColumnStatisticsResult.Nothing(OaxColumnStatisticsOutcome.Unavailable);
        public Func<string, string> TryGetInstalledAppVersion { get; set; } = _ => null;
        public Func<string, string> TryGetInstalledAppName { get; set; } = _ => null;
        public Func<string, string> TryGetDocumentedAppVersion { get; set; } = _ => null;
        public Func<string, OaxAppProfileInfo> TryGetAppProfile { get; set; } = _ => null;
        public Func<int?> TryGetAppProfileDocVersion { get; set; } = () => null;
        public Func<string, string, string> TryGetInstalledAppDocumentation { get; set; } = (_, _) => null;

        public bool Has(OaxReleaseLevel level) => (Levels & level) == level;
    }

    /// <summary>
    /// The changes a tool may make, each done by the host on its own thread inside the same call as
    /// the snapshot in Access.
    /// </summary>
    public sealed class OaxProjectMutation
    {
        public OaxProjectAccess Access { get; init; }
        public Func<OaxInsertAppNodeRequest, AppNodeHandler> InsertAppNode { get; init; }
        public Func<OaxInsertBranchRequest, IReadOnlyList<BaseNodeHandler>> InsertBranch { get; init; }
        public Func<string, BaseApp> FindApp { get; init; }
        public Func<AppNodeHandler, bool> AfterParametersChanged { get; init; }
        public Func<BaseNodeHandler, bool> AfterNodeRenamed { get; init; }
        public Action<OaxMoveNodeRequest> MoveNode { get; init; }
        public Func<OaxCopyNodeRequest, BaseNodeHandler> CopyNode { get; init; }
        public Func<OaxShowNodeRequest, OaxShowNodeOutcome> ShowNode { get; init; }
    }

    public sealed class OaxInsertAppNodeRequest
    {
        public BaseApp App { get; init; }
        public BaseNodeHandler Parent { get; init; }
        public string DisplayName { get; init; }
        /// <summary>Position among the parent's children; -1 appends.</summary>
        public int Index { get; init; } = -1;
    }

    /// <summary>
    /// One node of a branch to insert. The nodes come in pre-order; ParentIndex names an earlier
    /// entry, -1 the root of the branch.
    /// </summary>
    public sealed class OaxDescribedNode
    {
        public bool IsGroup { get; init; }
        public string GlobalId { get; init; }
        public string DisplayName { get; init; }
        public int ParentIndex { get; init; } = -1;
    }

    public sealed class OaxInsertBranchRequest
    {
        public BaseNodeHandler Parent { get; init; }
        public IReadOnlyList<OaxDescribedNode> Nodes { get; init; }
        public int Index { get; init; } = -1;
    }

    public sealed class OaxMoveNodeRequest
    {
        public BaseNodeHandler Node { get; init; }
        public BaseNodeHandler Destination { get; init; }
        public NodeMovePosition Position { get; init; }
    }

    public sealed class OaxCopyNodeRequest
    {
        public BaseNodeHandler Node { get; init; }
        public BaseNodeHandler Destination { get; init; }
        public NodeMovePosition Position { get; init; }
        public bool IncludeSubtree { get; init; }
    }

    public sealed class OaxShowNodeRequest
    {
        public BaseNodeHandler Node { get; init; }
        public bool IncludeSubtree { get; init; }
    }

    public readonly record struct OaxShowNodeOutcome(bool InView, bool Selected, bool Expanded);
}
