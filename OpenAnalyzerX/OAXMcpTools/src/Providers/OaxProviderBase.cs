using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ApplicationLogic.Tree;

namespace OAXMcpTools.Providers
{
    /// <summary>
    /// What the providers share: the context, the consent check and the node vocabulary.
    /// </summary>
    public abstract class OaxProviderBase : IOaxSubToolProvider
    {
        protected OaxProviderBase(IOaxMcpContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        protected IOaxMcpContext Context { get; }

        public abstract IReadOnlyList<OaxTool> Tools { get; }

        /// <summary>
        /// Project content of the class goes out only once the user released the project; otherwise
        /// the call fails with what to tell the user.
        /// </summary>
        protected void RequireReleased(OaxDataClass dataClass)
        {
            var consent = Context.GetConsentState(dataClass);

            if (!consent.IsReleased)
            {
                throw new OaxUnavailableException($"The project is not released for AI access ({consent.State}).", consent.Hint);
            }
        }

        /// <summary>
        /// Another activity of the program (a run, a reload) keeps the project from being read.
        /// </summary>
        protected void RequireIdle()
        {
            if (Context.IsBusy(out var reason))
            {
                throw new OaxUnavailableException("openAnalyzerX is busy.", reason);
            }
        }

        /// <summary>
        /// The app ids as of now: the app register is built from the store snapshot (and the
        /// documented profiles).
        /// </summary>
        protected async Task<OaxIdScope> AppIdsAsync(CancellationToken ct)
        {
            await Context.GetAppStoreSnapshotAsync(ct).ConfigureAwait(false);
            return Context.IdHashes.CreateScope(Context.IdHashes.Nodes);
        }

        /// <summary>
        /// The answer of a tool whose question the user did not approve: nothing happened.
        /// </summary>
        protected static object NotApproved(OaxApprovalState state) => new
        {
            applied = false,
            approval = state,
            note = state == OaxApprovalState.Declined
                ? "The user declined. Nothing was changed; do not repeat the call unasked."
                : "The question was not answered. Nothing was changed."
        };

        /// <summary>
        /// Asks for the approval of a step about one node and, when given, runs the change.
        /// </summary>
        protected async Task<object> ApprovedChangeAsync(
            OaxToolCall call, OaxApprovalSubject subject, string nodeId, Func<OaxProjectMutation, object> change,
            CancellationToken ct, string destinationId = null)
        {
            var approval = await Context.AskForApprovalAsync(
                call.SessionId, subject,
                access => access.Ids.Node(nodeId), ct,
                destinationId is null ? null : access => access.Ids.Node(destinationId)).ConfigureAwait(false);

            if (approval != OaxApprovalState.Approved)
            {
                return NotApproved(approval);
            }

            return await Context.MutateProjectAsync(change, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// The app nodes of the subtree, the node included, that hold results (or those whose app
        /// the given test picks): clearing the node's results (a run, a parameter change) clears theirs too.
        /// </summary>
        protected static int AppNodesHoldingResults(BaseNodeHandler node, Func<ApplicationLogic.Apps.BaseApp, bool> picks = null)
        {
            var count = node is AppNodeHandler app && app.App is not null && (picks?.Invoke(app.App) ?? app.App.Results?.Count > 0) ? 1 : 0;

            foreach (var child in node.Children)
            {
                count += AppNodesHoldingResults(child, picks);
            }

            return count;
        }

        public static string NodeType(BaseNodeHandler node)
        {
            return node switch
            {
                RootNodeHandler => "root",
                SwitchNodeHandler => "switch",
                AppNodeHandler => "app",
                GroupNodeHandler => "group",
                ParameterNodeHandler => "parameter",
                PropertyNodeHandler => "property",
                ResultNodeHandler => "result",
                _ => "other"
            };
        }

        protected static NodeMovePosition ParsePosition(string position)
        {
            return position switch
            {
                null or "" or "inside" or "into" => NodeMovePosition.Into,
                "before" => NodeMovePosition.Before,
                "after" => NodeMovePosition.After,
                _ => throw new OaxArgumentException("The position must be 'before', 'after' or 'inside'.")
            };
        }

        protected static string PositionWord(NodeMovePosition position)
        {
            return position switch
            {
                NodeMovePosition.Before => "before",
                NodeMovePosition.After => "after",
                _ => "inside"
            };
        }

        protected static readonly string[] Positions = { "before", "after", "inside" };
    }
}
