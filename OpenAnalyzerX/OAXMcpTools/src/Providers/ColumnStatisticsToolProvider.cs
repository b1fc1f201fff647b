/*
 * Returns statistics for named columns of one table result of an app node, in a single tool. After
 * the release, idle and column checks, one context call asks the user and computes any missing
 * statistics. A second project access then reads them. The local Resolve function finds the target
 * result and is used in both steps.
 */
using System.Collections.Generic;
using System.Linq;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tree;

namespace OAXMcpTools.Providers
{
    /// <summary>
    /// Statistics of chosen columns of a table result; missing ones are computed after the user's
    /// "yes".
    /// </summary>
    public sealed class ColumnStatisticsToolProvider : OaxProviderBase
    {
        public ColumnStatisticsToolProvider(IOaxMcpContext context) : base(context)
        {
        }

        public override IReadOnlyList<OaxTool> Tools => new[]
        {
            new OaxTool
            {
                Name = "oax_get_column_statistics",
                Description = "Returns statistics (counts, minimum, maximum, sum, average, spread, text lengths) of up to 20 columns of a table result of an app node, after the user approved the read. Columns without statistics are computed first.",
                DataClass = OaxDataClass.ColumnStatistics,
                InputSchema = OaxSchema.Object(
                    OaxSchema.Text("nodeId", "The app node whose result is read.", required: true),
                    OaxSchema.Text("result", "The name of the table result (default: the node's first table result)."),
                    OaxSchema.TextList("columns", "The column names.", required: true),
                    OaxSchema.Number("waitSeconds", "How long to wait for the computing (default 30).")),
                Run = async (call, ct) =>
                {
                    RequireReleased(OaxDataClass.ColumnStatistics);
                    RequireIdle();

                    var nodeId = call.RequiredString("nodeId");
                    var resultName = call.String("result");
                    // Column names are passed on as given; an empty list is refused before the
                    // user is asked anything.
                    var columns = call.Strings("columns");

                    if (columns.Count == 0)
                    {
                        throw new OaxArgumentException("Name at least one column.");
                    }

                    // This is a local function, so that each project access resolves the result
                    // itself; it throws when the node is not an app node or has no fitting table
                    // result.
                    BaseResult Resolve(OaxProjectAccess access)
                    {
                        var app = (access.Ids.Node(nodeId) as AppNodeHandler)?.App
                            ?? throw new OaxArgumentException("Only app nodes have results.");

                        // Only TableReferenceResult entries count: with no name given, the first
                        // one is taken, and otherwise the first whose name is exactly equal
                        // (case-sensitive).
                        return app.Results.OfType<TableReferenceResult>()
                                   .FirstOrDefault(result => resultName is null || result.Name == resultName)
                            ?? throw new OaxArgumentException("This node has no such table result.");
                    }

                    // Asking, computing the missing columns and waiting happen in one context
                    // call; the wait time defaults to 30 seconds when not given.
                    var outcome = await Context.AskAndComputeColumnStatisticsAsync(new OaxStatisticsReadRequest
                    {
                        SessionId = call.SessionId,
                        ResolveTarget = access => access.Ids.Node(nodeId),
                        ResolveResult = Resolve,
                        ResultName = resultName,
                        ColumnNames = columns,
                        WaitSeconds = call.Int("waitSeconds", 30)
                    }, ct).ConfigureAwait(false);

                    // Without approval, no statistics are read and the standard not-approved
                    // answer is returned.
                    if (outcome.Approval != OaxApprovalState.Approved)
                    {
                        return NotApproved(outcome.Approval);
                    }

                    // Read in a fresh access after the computation, so Resolve runs again and
                    // throws if the node or result is gone by now.
                    var statistics = await Context.BuildFromProjectAsync(access => access.TryGetColumnStatistics(Resolve(access), columns), ct)
                        .ConfigureAwait(false);

                    // The answer reports the computation outcome of the request next to the read's
                    // own outcome and the per-column statistics.
                    return new { computation = outcome.Computation, outcome = statistics.Outcome, columns = statistics.Columns };
                }
            }
        };
    }
}
