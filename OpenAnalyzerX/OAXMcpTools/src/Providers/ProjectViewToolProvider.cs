/*
 * Offers one tool that selects a node in the project tree and brings it into view once the user
 * agrees. After the release and idle checks, it hands ApprovedChangeAsync the approval subject,
 * the node id and a mutation that resolves the node and asks for it to be shown. It then turns a
 * show outcome into plain flags.
 */
using System.Collections.Generic;

namespace OAXMcpTools.Providers
{
    /// <summary>
    /// Points the user at a node: selects it in the tree and brings it into view.
    /// </summary>
    public sealed class ProjectViewToolProvider : OaxProviderBase
    {
        public ProjectViewToolProvider(IOaxMcpContext context) : base(context)
        {
        }

        /// <summary>
        /// Each read of Tools builds a new array and new tool objects.
        /// </summary>
        public override IReadOnlyList<OaxTool> Tools => new[]
        {
            new OaxTool
            {
                Name = "oax_show_node",
                Description = "Selects a node in the project tree of openAnalyzerX and brings it into view, optionally with its subtree opened, after the user agreed.",
                DataClass = OaxDataClass.Structure,
                ReadOnly = false,
                InputSchema = OaxSchema.Object(
                    OaxSchema.Text("nodeId", "The node to show.", required: true),
                    OaxSchema.Flag("includeSubtree", "Open the subtree below it as well.")),
                Run = async (call, ct) =>
                {
                    RequireReleased(OaxDataClass.Structure);
                    RequireIdle();

                    var nodeId = call.RequiredString("nodeId");
                    // The same flag goes into both the approval subject and the show request, so
                    // what is done matches what the user approved.
                    var includeSubtree = call.Bool("includeSubtree", false);

                    // The node is resolved through the mutation's own access when the change is
                    // applied, not before the approval.
                    var result = await ApprovedChangeAsync(call,
                        new OaxApprovalSubject(OaxApprovalKind.ShowNode, ShowSubtree: includeSubtree),
                        nodeId,
                        mutation => mutation.ShowNode(new OaxShowNodeRequest
                        {
                            Node = mutation.Access.Ids.Node(nodeId),
                            IncludeSubtree = includeSubtree
                        }), ct).ConfigureAwait(false);

                    // A show outcome becomes flags; any other result is returned unchanged.
                    return result is OaxShowNodeOutcome shown
                        ? new { applied = true, inView = shown.InView, selected = shown.Selected, expanded = shown.Expanded }
                        : result;
                }
            }
        };
    }
}
