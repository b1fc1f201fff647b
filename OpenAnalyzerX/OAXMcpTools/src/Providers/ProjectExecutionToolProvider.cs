/*
 * Offers a single MCP tool that runs one executable node, or its whole branch, once the user
 * approves. The tool first checks that the structure level is released and that the instance is
 * idle. It then counts, inside the project access, how many nodes would run, lose their results or
 * be skipped, and passes these counts to the approval request. Only on approval does it start the
 * run with the same arguments. The node is looked up by its id separately for counting, for the
 * approval and for the run itself.
 */
using System.Collections.Generic;
using ApplicationLogic.Tree;

namespace OAXMcpTools.Providers
{
    /// <summary>
    /// Runs a node or a branch after the user approved it.
    /// </summary>
    public sealed class ProjectExecutionToolProvider : OaxProviderBase
    {
        public ProjectExecutionToolProvider(IOaxMcpContext context) : base(context)
        {
        }

        /// <summary>
        /// Each read of Tools builds a new array and new tool objects.
        /// </summary>
        public override IReadOnlyList<OaxTool> Tools => new[]
        {
            new OaxTool
            {
                Name = "oax_run_node",
                Description = "Runs one app node, or a whole branch, after the user approved it, and waits up to waitSeconds for the end. A run that takes longer goes on; check it with oax_get_instance.",
                DataClass = OaxDataClass.Execution,
                ReadOnly = false,
                InputSchema = OaxSchema.Object(
                    OaxSchema.Text("nodeId", "The node to run (app, switch, group or root).", required: true),
                    OaxSchema.Flag("branch", "Run the node with everything below it."),
                    OaxSchema.Flag("runDependencies", "Run the nodes it depends on first, if they have no results."),
                    OaxSchema.Flag("keepResults", "Keep the results of nodes that are not run again."),
                    OaxSchema.Number("waitSeconds", "How long to wait for the end (default 30).")),
                Run = async (call, ct) =>
                {
                    RequireReleased(OaxDataClass.Structure);
                    RequireIdle();

                    var nodeId = call.RequiredString("nodeId");
                    var branch = call.Bool("branch", false);
                    var runDependencies = call.Bool("runDependencies", false);
                    // Unlike the other flags, keepResults defaults to true, so a plain call keeps
                    // the results of nodes that are not run again.
                    var keepResults = call.Bool("keepResults", true);

                    // This access only yields the counts shown in the approval request; nothing
                    // runs here.
                    var (nodesToRun, losingResults, skipped) = await Context.BuildFromProjectAsync(access =>
                    {
                        // The check throws inside the project access, so a project without the
                        // execution level fails before the user is ever asked.
                        if (!access.Has(OaxReleaseLevel.Execution))
                        {
                            throw new OaxArgumentException("Running nodes is not released in this project. Ask the user to release the execution level if they want you to run nodes.");
                        }

                        // A node that is not an ExecutableNodeHandler is refused with an argument
                        // error, and so is a null lookup.
                        var node = access.Ids.Node(nodeId) as ExecutableNodeHandler
                            ?? throw new OaxArgumentException("This node does not run. Pick a node whose type is 'app', 'switch', 'group' or 'root'.");

                        // A single run clears the results of the app and its subtree (a frozen app
                        // keeps them, a group runs nothing); a branch run that keeps results skips
                        // the executed apps, the same ones the tree skips.
                        var holding = AppNodesHoldingResults(node);

                        if (!branch)
                        {
                            // A single run counts one node, and results are lost only for an
                            // unfrozen app. For example, an unfrozen app with 4 result-holding
                            // apps gives (1, 4, 0), while a group or a frozen app gives (1, 0, 0).
                            return (1, node is AppNodeHandler app && !app.App.IsFrozen ? holding : 0, 0);
                        }

                        // With keepResults, unfrozen apps that are already executed and hold table
                        // results count as skipped. Without it none are skipped, so every holding
                        // app counts as losing its results.
                        var executed = keepResults ? AppNodesHoldingResults(node, app => !app.IsFrozen
                            && app.ExecutionStatus == ApplicationLogic.Apps.BaseApp.Status.Executed && app.HasTableResults) : 0;
                        // Every node below the start counts as a node to run. For example, 5
                        // holding apps of which 3 are executed give 2 losing and 3 skipped.
                        return (node.CountNodes(), holding - executed, executed);
                    }, ct).ConfigureAwait(false);

                    // The approval kind depends on branch, and ExecuteDiscardsResults is the
                    // inverse of keepResults; the last lambda resolves the node again for the
                    // approval.
                    var approval = await Context.AskForApprovalAsync(call.SessionId,
                        new OaxApprovalSubject(
                            branch ? OaxApprovalKind.ExecuteBranch : OaxApprovalKind.ExecuteNode,
                            ExecuteRunsDependencies: runDependencies,
                            ExecuteNodesLosingResults: losingResults,
                            ExecuteNodesSkipped: skipped,
                            ExecuteNodesToRun: nodesToRun,
                            ExecuteDiscardsResults: !keepResults),
                        access => access.Ids.Node(nodeId), ct).ConfigureAwait(false);

                    // Any answer other than Approved returns through NotApproved, and nothing
                    // runs.
                    if (approval != OaxApprovalState.Approved)
                    {
                        return NotApproved(approval);
                    }

                    // waitSeconds defaults to 30 and is passed on as read; the node is resolved
                    // once more by id when the run starts.
                    var state = await Context.RunNodeAsync(new OaxRunRequest
                    {
                        SessionId = call.SessionId,
                        ResolveTarget = access => access.Ids.Node(nodeId),
                        Branch = branch,
                        RunDependencies = runDependencies,
                        KeepResults = keepResults,
                        WaitSeconds = call.Int("waitSeconds", 30)
                    }, ct).ConfigureAwait(false);

                    // The answer pairs the run state with this session's run-through run-end
                    // notice.
                    return new { applied = true, state, runThrough = Context.TakeRunThroughRunEndNotice(call.SessionId) };
                }
            }
        };
    }
}
