using ApplicationLogic.Tree;

namespace Framework.GUI;

/// <summary>
/// Pre-run answers for the user questions an execution can raise.
/// </summary>
public sealed class ExecutionAnswers
{
    /// <summary>
    /// Answer to the question whether to keep the results.
    /// </summary>
    public System.Func<bool?>? KeepResults { get; init; }

    /// <summary>
    /// Answer to whether the predecessors of the given nodes should run.
    /// </summary>
    public System.Func<IReadOnlyList<AppNodeHandler>, bool>? RunPredecessors { get; init; }
}

/// <summary>The observable outcome of an execution.</summary>
public sealed class ExecutionReport
{
    /// <summary>Whether execution aborted.</summary>
    public bool Aborted { get; set; }
}
