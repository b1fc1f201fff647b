/*
 * Offers the tools that change the project tree: inserting an app node or a branch, setting
 * parameter values or a column mapping, renaming, moving and copying nodes. Each handler first
 * calls RequireReleased and RequireIdle, then checks the input in a BuildFromProjectAsync pass
 * that throws OaxArgumentException on bad input. It then builds an OaxApprovalSubject and passes a
 * mutation delegate to ApprovedChangeAsync. That delegate finds its nodes again by id, and when
 * ApprovedChangeAsync returns something other than the expected node or list, that value goes back
 * to the caller unchanged. New nodes get their ids only after the node register is invalidated and
 * built again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ApplicationLogic.Tree;

namespace OAXMcpTools.Providers
{
    /// <summary>
    /// Changes to the project tree. Every change is put to the user as a question first and done
    /// only after a "yes".
    /// </summary>
    public sealed partial class ProjectEditToolProvider : OaxProviderBase
    {
        public ProjectEditToolProvider(IOaxMcpContext context) : base(context)
        {
        }

        /// <summary>
        /// A new array is built on every read; the names and input schemas are what callers see,
        /// and each Run delegate points at one handler below.
        /// </summary>
        public override IReadOnlyList<OaxTool> Tools => new[]
        {
            new OaxTool
            {
                Name = "oax_insert_app_node",
                Description = "Inserts an installed app as a new node under a parent node, after the user approved it. Returns the id of the new node.",
                DataClass = OaxDataClass.Structure,
                ReadOnly = false,
                InputSchema = OaxSchema.Object(
                    OaxSchema.Text("parentId", "The node to insert under (root, group or app).", required: true),
                    OaxSchema.Text("appId", "The app id from oax_get_catalogue or oax_find_apps.", required: true),
                    OaxSchema.Text("name", "A name for the new node; leave it out to keep the app's name."),
                    OaxSchema.Number("index", "Position among the parent's children; leave it out to append.")),
                Run = InsertAppNodeAsync
            },
            new OaxTool
            {
                Name = "oax_insert_branch",
                Description = "Inserts a branch of new nodes (groups and installed apps) under a parent node in one step, after the user approved it. The nodes come in pre-order: the first is the root of the branch (parent -1), every other names the index of an earlier entry as its parent.",
                DataClass = OaxDataClass.Structure,
                ReadOnly = false,
                InputSchema = OaxSchema.Object(
                    OaxSchema.Text("parentId", "The node to insert the branch under.", required: true),
                    OaxSchema.ObjectList("nodes", "The nodes of the branch in pre-order.", true,
                        OaxSchema.Choice("type", "A group or an app.", new[] { "group", "app" }, required: true),
                        OaxSchema.Text("appId", "For an app: the id from oax_get_catalogue or oax_find_apps."),
                        OaxSchema.Text("name", "A name for the node."),
                        OaxSchema.Number("parent", "Index of the parent entry in this list; -1 for the root of the branch.")),
                    OaxSchema.Number("index", "Position among the parent's children; leave it out to append.")),
                Run = InsertBranchAsync
            },
            new OaxTool
            {
                Name = "oax_set_parameters",
                Description = "Sets parameter values of an app node, given as texts (numbers with a dot, dates as yyyy-MM-dd, times as HH:mm:ss, true/false), or the columns of one column mapping parameter (its filter, column selection, sort, aggregation or import mapping, in the mode oax_get_node names), after the user approved it. The results of the node and the nodes below it are discarded. Passwords, confidential and hidden parameters cannot be set.",
                DataClass = OaxDataClass.Structure,
                ReadOnly = false,
                InputSchema = OaxSchema.Object(
                    OaxSchema.Text("nodeId", "The app node.", required: true),
                    OaxSchema.TextMap("values", "Parameter names and their new values as text; an empty text removes the value."),
                    OaxSchema.Text("mappingParameter", "Instead of values: the column mapping parameter whose columns are replaced by 'columns'."),
                    OaxSchema.Text("sourceNodeId", "Filter and column mappings: the node whose table result the mapping reads; leave it out to keep the current one."),
                    OaxSchema.Text("sourceResult", "With sourceNodeId: the name of the table result."),
                    OaxSchema.ObjectList("columns", "The new columns of the mapping, in order; names, conditions and modes as oax_get_node lists them.", false,
                        OaxSchema.Text("columnName", "The column of the source table (import mapping: of the file).", required: true),
                        OaxSchema.Number("lane", "Filter: the row of conditions it belongs to (conditions of a row must all hold, one row must hold); default 0."),
                        OaxSchema.Text("condition", "Filter: the condition, e.g. Equal, Contains, Greater."),
                        OaxSchema.Text("compareValue", "Filter: the value to compare with, as text."),
                        OaxSchema.Text("options", "Text filter: caseSensitive and/or trimText, comma separated."),
                        OaxSchema.Text("aggregate", "Aggregation: the aggregate, e.g. Sum, Count."),
                        OaxSchema.Text("sortMode", "Sort: Ascending or Descending."),
                        OaxSchema.Number("sourceColumnPosition", "Import mapping: position of the column in the file (from 0)."),
                        OaxSchema.Text("destColumnName", "Import mapping: the name of the imported column."),
                        OaxSchema.Choice("destType", "Import mapping: the type of the imported column.", Enum.GetNames<Database.DatabaseDataModel.DataType>()),
                        OaxSchema.Text("destFormat", "Import mapping: the format of the values (e.g. of dates)."))),
                Run = SetParametersAsync
            },
            new OaxTool
            {
                Name = "oax_rename_node",
                Description = "Renames a node, after the user approved it. App nodes can only be renamed while their names are released.",
                DataClass = OaxDataClass.Structure,
                ReadOnly = false,
                InputSchema = OaxSchema.Object(
                    OaxSchema.Text("nodeId", "The node to rename.", required: true),
                    OaxSchema.Text("name", "The new name.", required: true)),
                Run = RenameNodeAsync
            },
            new OaxTool
            {
                Name = "oax_move_node",
                Description = "Moves a node with its subtree before, after or inside a target node, after the user approved it. The moved nodes lose their results.",
                DataClass = OaxDataClass.Structure,
                ReadOnly = false,
                InputSchema = OaxSchema.Object(
                    OaxSchema.Text("nodeId", "The node to move.", required: true),
                    OaxSchema.Text("targetId", "The node to move it to.", required: true),
                    OaxSchema.Choice("position", "Where, relative to the target (default inside).", Positions)),
                Run = (call, ct) => MoveOrCopyAsync(call, copy: false, ct)
            },
            new OaxTool
            {
                Name = "oax_copy_node",
                Description = "Copies a node, with or without its subtree, before, after or inside a target node, after the user approved it.",
                DataClass = OaxDataClass.Structure,
                ReadOnly = false,
                InputSchema = OaxSchema.Object(
                    OaxSchema.Text("nodeId", "The node to copy.", required: true),
                    OaxSchema.Text("targetId", "The node to copy it to.", required: true),
                    OaxSchema.Choice("position", "Where, relative to the target (default inside).", Positions),
                    OaxSchema.Flag("includeSubtree", "Copy the nodes below it as well (default true).")),
                Run = (call, ct) => MoveOrCopyAsync(call, copy: true, ct)
            }
        };

        private async Task<object> InsertAppNodeAsync(OaxToolCall call, CancellationToken ct)
        {
            RequireReleased(OaxDataClass.Structure);
            RequireIdle();

            var parentId = call.RequiredString("parentId");
            var appId = call.RequiredString("appId");
            var name = call.String("name");
            // -1 is the default when index is left out, and the schema describes leaving it out as
            // appending.
            var index = call.Int("index", -1);

            // App ids from the catalogue are translated to global ids before anything else is
            // checked, so an unknown id fails without reading the tree.
            var apps = await AppIdsAsync(ct).ConfigureAwait(false);

            if (!apps.TryGetAppGlobalId(appId, out var globalId))
            {
                throw new OaxArgumentException($"There is no app '{appId}'. Get current ids from oax_get_catalogue or oax_find_apps.");
            }

            // The parent must be an executable node; the approval message shows the installed
            // app's name, or the global id when no name is found.
            var appName = await Context.BuildFromProjectAsync(access =>
            {
                if (access.Ids.Node(parentId) is not ExecutableNodeHandler)
                {
                    throw new OaxArgumentException("Apps can only be inserted under the root, a group or an app node.");
                }

                return access.TryGetInstalledAppName(globalId) ?? globalId;
            }, ct).ConfigureAwait(false);

            var result = await ApprovedChangeAsync(call,
                new OaxApprovalSubject(OaxApprovalKind.InsertAppNode, AppName: appName),
                parentId,
                mutation =>
                {
                    // The app is looked up again inside the mutation, and a failed lookup is
                    // reported as an app that is no longer installed.
                    var app = mutation.FindApp(globalId)
                        ?? throw new OaxArgumentException("The app is not installed on this instance any more. Get current ids from oax_get_catalogue or oax_find_apps.");

                    var node = mutation.InsertAppNode(new OaxInsertAppNodeRequest
                    {
                        App = app,
                        Parent = mutation.Access.Ids.Node(parentId),
                        DisplayName = name,
                        Index = index
                    });

                    return node;
                }, ct).ConfigureAwait(false);

            // A node handler as the result means the insert ran, and its id is read from a rebuilt
            // register; any other result is returned as it is.
            return result is BaseNodeHandler inserted
                ? new { applied = true, nodeId = await FreshIdAsync(inserted, ct).ConfigureAwait(false) }
                : result;
        }

        private async Task<object> InsertBranchAsync(OaxToolCall call, CancellationToken ct)
        {
            RequireReleased(OaxDataClass.Structure);
            RequireIdle();

            var parentId = call.RequiredString("parentId");
            var index = call.Int("index", -1);
            var entries = call.Objects("nodes");

            // An empty list is rejected before app ids are fetched.
            if (entries.Count == 0)
            {
                throw new OaxArgumentException("Give at least one node.");
            }

            var apps = await AppIdsAsync(ct).ConfigureAwait(false);

            // Each entry is converted before approval. Only the exact, case-sensitive text "group"
            // makes a group, and anything else is treated as an app whose appId must exist.
            // Positions in the error messages count from 0, and the parent indexes are passed on
            // without being checked here.
            var nodes = entries.Select((entry, position) =>
            {
                var isGroup = entry.RequiredString("type") == "group";
                string globalId = null;

                if (!isGroup && !apps.TryGetAppGlobalId(entry.RequiredString("appId"), out globalId))
                {
                    throw new OaxArgumentException($"Node {position} names an app id that does not exist. Get current ids from oax_get_catalogue or oax_find_apps.");
                }

                return new OaxDescribedNode
                {
                    IsGroup = isGroup,
                    GlobalId = globalId,
                    DisplayName = entry.String("name"),
                    ParentIndex = entry.Int("parent", -1)
                };
            }).ToList();

            var result = await ApprovedChangeAsync(call,
                new OaxApprovalSubject(OaxApprovalKind.InsertBranch, BranchNodeCount: nodes.Count),
                parentId,
                mutation => mutation.InsertBranch(new OaxInsertBranchRequest
                {
                    Parent = mutation.Access.Ids.Node(parentId),
                    Nodes = nodes,
                    Index = index
                }), ct).ConfigureAwait(false);

            // Only a list of built nodes counts as applied; the register is then invalidated and
            // all their ids are read in one pass, in the same order as the list.
            if (result is not IReadOnlyList<BaseNodeHandler> built)
            {
                return result;
            }

            Context.InvalidateNodeRegister();
            var ids = await Context.BuildFromProjectAsync(access => built.Select(access.Ids.NodeId).ToList(), ct).ConfigureAwait(false);

            return new { applied = true, nodeIds = ids };
        }

        private async Task<object> SetParametersAsync(OaxToolCall call, CancellationToken ct)
        {
            RequireReleased(OaxDataClass.Structure);
            RequireIdle();

            var nodeId = call.RequiredString("nodeId");
            var values = call.Map("values");
            var mappingParameter = call.String("mappingParameter");

            // A mapping and plain values are exclusive: a call that gives both is refused, and a
            // call that gives only the mapping goes to SetMappingAsync.
            if (!string.IsNullOrEmpty(mappingParameter))
            {
                return values.Count == 0
                    ? await SetMappingAsync(call, nodeId, mappingParameter, ct).ConfigureAwait(false)
                    : throw new OaxArgumentException("Set the values and the mapping in two calls.");
            }

            if (values.Count == 0)
            {
                throw new OaxArgumentException("Give at least one parameter value.");
            }

            // Every value is checked on a copy of its parameter first, so a value that does not fit
            // fails the call before anything is asked or changed.
            var affected = await Context.BuildFromProjectAsync(access =>
            {
                var node = access.Ids.Node(nodeId) as AppNodeHandler
                    ?? throw new OaxArgumentException("Only app nodes have parameters.");

                foreach (var (name, value) in values)
                {
                    // Settable runs even for an empty value, so removing the value of a password,
                    // hidden or otherwise unsettable parameter is refused as well.
                    var signature = Settable(node, name);

                    if (!string.IsNullOrEmpty(value))
                    {
                        Assign(signature.Clone(false), value, access.Project);
                    }
                }

                return AppNodesHoldingResults(node);
            }, ct).ConfigureAwait(false);

            // An empty text is shown in the approval as a removal; every other value is shown as
            // the text given.
            var summary = values.Select(entry => string.IsNullOrEmpty(entry.Value)
                    ? new OaxAssignmentSummary(entry.Key, null, OaxAssignmentDisplay.Removed)
                    : new OaxAssignmentSummary(entry.Key, entry.Value))
                .ToList();

            return await ApprovedChangeAsync(call,
                new OaxApprovalSubject(OaxApprovalKind.SetParameters,
                    AffectedNodeCount: affected, ParameterCount: values.Count, Assignments: summary),
                nodeId,
                mutation =>
                {
                    var node = (AppNodeHandler)mutation.Access.Ids.Node(nodeId);

                    // Each parameter is cleared before it is assigned, so an empty value leaves it
                    // with no assignment at all.
                    foreach (var (name, value) in values)
                    {
                        var signature = Settable(node, name);
                        signature.RemoveAllAssignments();

                        if (!string.IsNullOrEmpty(value))
                        {
                            Assign(signature, value, mutation.Access.Project);
                        }
                    }

                    return new { applied = true, nodeId, viewsUpdated = mutation.AfterParametersChanged(node) };
                }, ct).ConfigureAwait(false);
        }

        private static ApplicationLogic.ParameterSignatures.BaseParameterSignature Settable(AppNodeHandler node, string name, bool mapping = false)
        {
            // Names are matched exactly with ordinal comparison, and the first signature with that
            // name is used.
            var signature = node.App.ParameterSignatures.FirstOrDefault(candidate => string.Equals(candidate?.Name, name, System.StringComparison.Ordinal))
                ?? throw new OaxArgumentException($"The app of this node has no parameter '{name}'.");

            // Passwords, sensible and hidden parameters are always refused. Beyond that, a mapping
            // must be a ColumnMappingParameterSignature with MustBeReferenced false, and a plain
            // value needs IAssignableFromString, which makes the cast in Assign safe to rely on.
            if (signature is ApplicationLogic.ParameterSignatures.PasswordParameterSignature || signature.IsSensible || signature.IsHidden
                || (mapping ? signature is not ApplicationLogic.ParameterSignatures.ColumnMappingParameterSignature { MustBeReferenced: false }
                    : signature is not ApplicationLogic.ParameterSignatures.IAssignableFromString))
            {
                throw new OaxArgumentException($"The parameter '{name}' cannot be set through this tool; ask the user to set it.");
            }

            return signature;
        }

        private static void Assign(ApplicationLogic.ParameterSignatures.BaseParameterSignature signature, string value, ApplicationLogic.Project project)
        {
            // Parsing uses the invariant culture, so decimals are written with a dot. Only the
            // listed exception types become argument errors; any other exception propagates.
            try
            {
                ((ApplicationLogic.ParameterSignatures.IAssignableFromString)signature).AssignFromString(value, project, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (System.Exception ex) when (ex is System.FormatException or System.ArgumentException or System.OverflowException or ApplicationLogic.Exceptions.OAException)
            {
                throw new OaxArgumentException($"'{value}' is no valid value for the parameter '{signature.Name}': {ex.Message}");
            }
        }

        private async Task<object> RenameNodeAsync(OaxToolCall call, CancellationToken ct)
        {
            RequireReleased(OaxDataClass.Structure);
            RequireIdle();

            var nodeId = call.RequiredString("nodeId");
            // The new name is trimmed before the checks and before it is shown for approval.
            var name = call.RequiredString("name").Trim();

            await Context.BuildFromProjectAsync(access =>
            {
                var node = access.Ids.Node(nodeId);

                // The root is excluded even when it is also a group or app handler.
                if (node is not (GroupNodeHandler or AppNodeHandler) || node is RootNodeHandler)
                {
                    throw new OaxArgumentException("Only group and app nodes can be renamed.");
                }

                // App nodes can only be renamed with the NodeNames release level, while group
                // nodes can always be renamed.
                if (node is AppNodeHandler && !access.Has(OaxReleaseLevel.NodeNames))
                {
                    throw new OaxArgumentException("The names of app nodes are not released in this project, so they cannot be renamed. Group nodes can.");
                }

                // The value is discarded; the pass only runs the checks inside
                // BuildFromProjectAsync.
                return true;
            }, ct).ConfigureAwait(false);

            return await ApprovedChangeAsync(call,
                new OaxApprovalSubject(OaxApprovalKind.RenameNode, NewName: name),
                nodeId,
                mutation =>
                {
                    var node = mutation.Access.Ids.Node(nodeId);
                    node.DisplayName = name;

                    return new { applied = true, nodeId, viewsUpdated = mutation.AfterNodeRenamed(node) };
                }, ct).ConfigureAwait(false);
        }

        private async Task<object> MoveOrCopyAsync(OaxToolCall call, bool copy, CancellationToken ct)
        {
            RequireReleased(OaxDataClass.Structure);
            RequireIdle();

            var nodeId = call.RequiredString("nodeId");
            var targetId = call.RequiredString("targetId");
            var position = ParsePosition(call.String("position"));
            // Defaults to true and only matters for a copy; a move always takes the whole subtree.
            var includeSubtree = call.Bool("includeSubtree", true);

            var discardsResults = await Context.BuildFromProjectAsync(access =>
            {
                var node = access.Ids.Node(nodeId);
                var target = access.Ids.Node(targetId);

                // The moved or copied node must be executable and not the root, while the target
                // may be the root.
                if (node is not ExecutableNodeHandler || node is RootNodeHandler || target is not ExecutableNodeHandler)
                {
                    throw new OaxArgumentException("Only group and app nodes can be moved or copied, and only to a group, app or root node.");
                }

                // Computed for copies as well; the approval shows whether any app node in the
                // subtree holds results.
                return AppNodesHoldingResults(node) > 0;
            }, ct).ConfigureAwait(false);

            var subject = new OaxApprovalSubject(
                copy ? OaxApprovalKind.CopyNode : OaxApprovalKind.MoveNode,
                SubnodesIncluded: copy ? includeSubtree : true,
                NodePosition: PositionWord(position),
                MoveDiscardsResults: discardsResults);

            var result = await ApprovedChangeAsync(call, subject, nodeId, mutation =>
            {
                var node = mutation.Access.Ids.Node(nodeId);
                var target = mutation.Access.Ids.Node(targetId);

                if (!copy)
                {
                    mutation.MoveNode(new OaxMoveNodeRequest { Node = node, Destination = target, Position = position });
                    // The cast gives both returns of the lambda the common type object, which the
                    // anonymous type and CopyNode's result would not share otherwise.
                    return (object)new { applied = true, nodeId };
                }

                return mutation.CopyNode(new OaxCopyNodeRequest { Node = node, Destination = target, Position = position, IncludeSubtree = includeSubtree });
            }, ct, targetId).ConfigureAwait(false);

            // Only a copy returns a node handler, and its id comes from a rebuilt register.
            if (result is BaseNodeHandler copied)
            {
                return new { applied = true, nodeId = await FreshIdAsync(copied, ct).ConfigureAwait(false) };
            }

            if (!copy)
            {
                // After a move the register is invalidated, so the next id lookup rebuilds it from
                // the changed tree.
                Context.InvalidateNodeRegister();
            }

            return result;
        }

        /// <summary>
        /// The id of a node the change made: the register is built again so it holds the node.
        /// </summary>
        private async Task<string> FreshIdAsync(BaseNodeHandler node, CancellationToken ct)
        {
            // Invalidating before the build is what makes the register hold the node; a register
            // built before the change may not contain it.
            Context.InvalidateNodeRegister();
            return await Context.BuildFromProjectAsync(access => access.Ids.NodeId(node), ct).ConfigureAwait(false);
        }
    }
}
