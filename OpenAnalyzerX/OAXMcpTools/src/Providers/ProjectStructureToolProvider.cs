/*
 * Offers two read-only tools over the open project: the node tree from the root or from one node
 * down to a depth, and a single node with its parameters and result tables. Both check that the
 * structure level is released and the instance is idle, then build an anonymous answer inside one
 * project access. The recursive Describe shapes each node for both tools. Names, comments, app
 * texts and parameter values appear only while the matching level is released or served; otherwise
 * they are null.
 */
using System.Collections.Generic;
using System.Linq;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tree;

namespace OAXMcpTools.Providers
{
    /// <summary>
    /// The tree of the open project and the details of one node, as far as the user released them.
    /// </summary>
    public sealed class ProjectStructureToolProvider : OaxProviderBase
    {
        /// <summary>
        /// Number of levels below the start node that the tree tool includes when no depth is
        /// given.
        /// </summary>
        private const int DefaultDepth = 3;
        /// <summary>
        /// Upper bound on columnLimit; a request for 500 columns gets 200.
        /// </summary>
        private const int MaxColumnPage = 200;

        public ProjectStructureToolProvider(IOaxMcpContext context) : base(context)
        {
        }

        public override IReadOnlyList<OaxTool> Tools => new[]
        {
            new OaxTool
            {
                Name = "oax_get_project_tree",
                Description = "Returns the node tree of the open project (ids, node types, apps, and the names and comments the user released), from the root or from one node, down to the given depth.",
                DataClass = OaxDataClass.Structure,
                InputSchema = OaxSchema.Object(
                    OaxSchema.Text("nodeId", "Start at this node instead of the root."),
                    OaxSchema.Number("depth", "How many levels below the start node to include (default 3).")),
                Run = async (call, ct) =>
                {
                    RequireReleased(OaxDataClass.Structure);
                    RequireIdle();

                    var startId = call.String("nodeId");
                    // A negative depth is raised to 0, which lists only the start node, with its
                    // childCount and with children null.
                    var depth = System.Math.Max(0, call.Int("depth", DefaultDepth));

                    return await Context.BuildFromProjectAsync(access =>
                    {
                        // A missing or empty nodeId starts the tree at the root.
                        var start = string.IsNullOrEmpty(startId) ? access.Project.RootNode : access.Ids.Node(startId);

                        // The cast makes the answer a plain object rather than the anonymous type.
                        return (object)new
                        {
                            levels = access.Levels.ToString(),
                            selectedNodeId = access.Ids.NodeId(access.SelectedNode),
                            selectionCameFromTool = access.SelectionCameFromTool,
                            tree = Describe(access, start, depth)
                        };
                    }, ct).ConfigureAwait(false);
                }
            },
            new OaxTool
            {
                Name = "oax_get_node",
                Description = "Returns one node with its parameters (values as far as released), its results with their table size and a page of their columns.",
                DataClass = OaxDataClass.Structure,
                InputSchema = OaxSchema.Object(
                    OaxSchema.Text("nodeId", "The node id from oax_get_project_tree.", required: true),
                    OaxSchema.Number("columnOffset", "First column of the column page (default 0)."),
                    OaxSchema.Number("columnLimit", "Columns per result (default 50, at most 200).")),
                Run = async (call, ct) =>
                {
                    RequireReleased(OaxDataClass.Structure);
                    RequireIdle();

                    var nodeId = call.RequiredString("nodeId");
                    // columnOffset is passed on unchanged; only the limit is capped.
                    var offset = call.Int("columnOffset", 0);
                    var limit = System.Math.Min(call.Int("columnLimit", 50), MaxColumnPage);
                    // Whether parameter values are served is read before entering the project
                    // access.
                    var valuesServed = Context.IsServed(OaxDataClass.ParameterValues);

                    return await Context.BuildFromProjectAsync(access =>
                    {
                        var node = access.Ids.Node(nodeId);
                        // For any node that is not an app, app is null, and so are parameters and
                        // results.
                        var app = (node as AppNodeHandler)?.App;

                        // Null signatures and null results are dropped. A description needs the
                        // app texts level, and a value needs both served values and a
                        // DescribeParameterValue delegate. A result's kind is "table" for a
                        // TableReferenceResult; otherwise it is its type name with "Result"
                        // removed, so a class named ScalarResult would read "Scalar".
                        return (object)new
                        {
                            // Depth 0 describes the node alone, with childCount but no children
                            // list.
                            node = Describe(access, node, 0),
                            parameters = app?.ParameterSignatures.Where(signature => signature is not null).Select(signature => new
                            {
                                name = signature.Name,
                                description = access.Has(OaxReleaseLevel.AppTexts) ? signature.Description : null,
                                hidden = signature.IsHidden,
                                value = valuesServed ? access.DescribeParameterValue?.Invoke(signature) : null
                            }).ToList(),
                            results = app?.Results.Where(result => result is not null).Select(result => new
                            {
                                name = result.Name,
                                kind = result is TableReferenceResult ? "table" : result.GetType().Name.Replace("Result", string.Empty),
                                shape = access.TryGetTableShape(result),
                                columns = access.TryGetTableColumns(app, result, offset, limit)
                            }).ToList()
                        };
                    }, ct).ConfigureAwait(false);
                }
            }
        };

        /// <summary>
        /// Describes one node and recurses into its executable children while depth stays above 0.
        /// With depth 3, the start node lists children at 2, grandchildren at 1 and
        /// great-grandchildren at 0, whose children are null. Only ExecutableNodeHandler children
        /// are counted or listed.
        /// </summary>
        private static object Describe(OaxProjectAccess access, BaseNodeHandler node, int depth)
        {
            var app = (node as AppNodeHandler)?.App;
            // The filtered list is built once, so childCount and the recursion see the same
            // children.
            var children = node.Children.OfType<ExecutableNodeHandler>().ToList();

            // The name needs the node names level. The comment needs the node comments level and a
            // non-empty note. The app name needs the app texts level, while the app version and
            // installed version are given whenever the node is an app.
            return new
            {
                id = access.Ids.NodeId(node),
                type = NodeType(node),
                name = access.Has(OaxReleaseLevel.NodeNames) ? node.DisplayName : null,
                appId = app is null ? null : access.Ids.AppId(app.GlobalID),
                appName = app is not null && access.Has(OaxReleaseLevel.AppTexts) ? access.TryGetInstalledAppName(app.GlobalID) : null,
                appVersion = app?.VersionString,
                installedVersion = app is null ? null : access.TryGetInstalledAppVersion(app.GlobalID),
                comment = access.Has(OaxReleaseLevel.NodeComments) && !string.IsNullOrEmpty(node.Note?.Text) ? node.Note.Text : null,
                selected = ReferenceEquals(node, access.SelectedNode),
                expanded = access.TryGetExpanded(node),
                childCount = children.Count,
                children = depth > 0 ? children.Select(child => Describe(access, child, depth - 1)).ToList() : null
            };
        }
    }
}
