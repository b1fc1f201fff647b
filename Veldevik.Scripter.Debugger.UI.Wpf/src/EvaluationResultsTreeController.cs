/*
 * Evaluates debugger expressions into a WPF TreeView and keeps the tree in step with the user's
 * expanding and collapsing. Root evaluation and lazy child evaluation both run through
 * PerformEvaluationTransaction. It first cancels and waits out any running evaluation, then sets
 * the in-progress flag and a fresh CancellationTokenSource, and notifies the host before and
 * after. While results arrive a placeholder node is shown. EvaluateRecursivelyAsync then builds
 * the nodes and re-expands those whose path is in the saved set. That set is rebuilt from the live
 * tree after every expand or collapse, so a later call with PreserveExpandedNodes can restore it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    public class EvaluationResultsTreeController
    {
        private readonly IExpressionEvaluator evaluator;
        private readonly TreeView treeView;
        private readonly EvaluationResultsTreeImages? images;
        private readonly IHost host;

        /// <summary>
        /// Volatile because CancelEvaluationAsync polls it in a loop until the transaction's
        /// finally block clears it.
        /// </summary>
        private volatile bool evaluationInProgress;
        /// <summary>
        /// Replaced at the start of each transaction and disposed in its finally block; the lambdas
        /// below read the field when they run, so they get the token of the transaction in
        /// progress.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = default!;
        /// <summary>
        /// Paths of expanded nodes as built by GetNodePath, for example "A&lt;#&gt;B" for a node
        /// with expression B under a root with expression A.
        /// </summary>
        private HashSet<string> expandedNodePaths = new();

        public EvaluationResultsTreeController(
            IExpressionEvaluator evaluator,
            TreeView treeView,
            IHost host)
        {
            this.evaluator = evaluator;
            this.treeView = treeView;
            this.host = host;
            // Built here, so the image lookups below never see null despite the nullable field
            // type.
            this.images = new();
        }

        public bool IsEvaluationInProgress => evaluationInProgress;

        /// <summary>
        /// Null-checked because the field is null before the first transaction.
        /// </summary>
        public bool IsCancellationRequested => cancellationTokenSource != null
            && cancellationTokenSource.IsCancellationRequested;

        /// <summary>
        /// Callbacks to the owning control: OnStateChanged fires whenever the in-progress or
        /// cancellation state changes, OnNodeExpanded on every node expansion before any lazy
        /// evaluation.
        /// </summary>
        public interface IHost
        {
            void OnStateChanged();

            void OnNodeExpanded(TreeViewItem node);
        }

        public EvaluationResult GetResultFromNode(TreeViewItem node)
        {
            return EvaluationResultsTreeHelper.GetResultFromNode(node);
        }

        /// <summary>
        /// Runs outside any transaction with a default token, so it cannot be cancelled through
        /// CancelEvaluationAsync and does not cancel a running evaluation.
        /// </summary>
        public async Task<EvaluationResult> SetExpressionValueAsync(
            string leftSideExpression,
            string rightSideExpression)
        {
            return await evaluator.SetExpressionValueAsync(
                leftSideExpression,
                rightSideExpression,
                default(CancellationToken));
        }

        public async Task EvaluateExpressionsAsync(
            IEnumerable<string> rootExpressions,
            EvaluationResultsTreeControllerOptions options)
        {
            try
            {
                bool preserveExpandedNodes = options.HasFlag(
                    EvaluationResultsTreeControllerOptions.PreserveExpandedNodes);

                // Evaluates the roots one at a time in the given order; if the in-progress flag is
                // cleared it stops and returns what it has collected so far.
                async Task<IEnumerable<EvaluationResult>> GetResults()
                {
                    var results = new List<EvaluationResult>();
                    foreach (string rootExpression in rootExpressions)
                    {
                        if (!evaluationInProgress)
                            break;

                        var result = await evaluator.EvaluateExpressionAsync(
                            rootExpression,
                            cancellationTokenSource!.Token);

                        results.Add(result);
                    }

                    return results;
                }

                // Shows the placeholder before the transaction starts, so it is already visible
                // while a previous evaluation is being cancelled.
                EvaluationResultsTreeHelper.ClearAndAddEvaluationInProgressNode(treeView.Items, images!);

                // With PreserveExpandedNodes the saved set itself is passed and entries are
                // removed from it as they are matched; otherwise an empty set means nothing is
                // re-expanded.
                await PerformEvaluationTransaction(() => EvaluateRecursivelyAsync(
                    GetResults,
                    treeView.Items,
                    preserveExpandedNodes ? expandedNodePaths : new HashSet<string>(),
                    isRootNode: true));
            }
            catch (OperationCanceledException)
            {
                // A cancelled root evaluation leaves an empty tree rather than the placeholder or
                // partial results.
                treeView.Items.Clear();
            }
        }

        /// <summary>
        /// Requests cancellation and notifies the host so it can show IsCancellationRequested. It
        /// then polls every 10 ms until the running transaction finishes and notifies again.
        /// Returns at once if nothing is running.
        /// </summary>
        public async Task CancelEvaluationAsync()
        {
            if (!IsEvaluationInProgress)
                return;

            cancellationTokenSource.Cancel();

            host.OnStateChanged();

            while (IsEvaluationInProgress)
                await Task.Delay(10);

            host.OnStateChanged();
        }

        private IEnumerable<string> GetExpandedNodePaths()
        {
            var result = new List<string>();
            GetExpandedNodePathsRecursive(treeView.Items, result);
            return result;
        }

        /// <summary>
        /// Depth first; children of a collapsed node are not visited, so an expanded node hidden
        /// under a collapsed parent is not recorded.
        /// </summary>
        private void GetExpandedNodePathsRecursive(ItemCollection nodes, List<string> result)
        {
            foreach (TreeViewItem node in nodes)
            {
                if (node.IsExpanded)
                {
                    result.Add(EvaluationResultsTreeHelper.GetNodePath(node));

                    GetExpandedNodePathsRecursive(node.Items, result);
                }
            }
        }

        /// <summary>
        /// Child evaluation goes through a transaction, so expanding a node cancels any evaluation
        /// already running, including a root one.
        /// </summary>
        private async void OnNodeExpanded(TreeViewItem node)
        {
            host.OnNodeExpanded(node);

            // Only nodes still holding the expansion dummy are evaluated; already populated nodes
            // just refresh the saved paths.
            if (EvaluationResultsTreeHelper.IsNodeToBeEvaluatedOnExpand(node))
            {
                try
                {
                    // An empty path set is passed, so grandchildren are not expanded
                    // automatically.
                    await PerformEvaluationTransaction(() => EvaluateRecursivelyAsync(
                        getResults: () => evaluator.EvaluateChildrenAsync(
                            EvaluationResultsTreeHelper.GetResultFromNode(node).Expression,
                            cancellationTokenSource.Token),
                        node.Items,
                        new(),
                        isRootNode: false));

                    node.IsExpanded = true;
                }
                catch (OperationCanceledException)
                {
                    // On cancellation the dummy is put back and the node collapsed, so the next
                    // expansion tries again.
                    EvaluationResultsTreeHelper.MakeNodeToBeEvaluatedOnExpand(node);
                }
            }

            // Runs after the evaluation so the expanded state of the new children is captured.
            UpdateExpandedNodePaths();
        }

        private void OnNodeCollapsed(TreeViewItem node)
        {
            UpdateExpandedNodePaths();
        }

        private void UpdateExpandedNodePaths()
        {
            expandedNodePaths = new HashSet<string>(GetExpandedNodePaths());
        }

        /// <summary>
        /// Shows a placeholder in resultNodes, awaits getResults and replaces the placeholder with
        /// one node per result. Then, for each new node whose path is in expandedNodePaths, it
        /// evaluates that node's children the same way and expands it. Children are evaluated one
        /// node at a time, after all siblings have been added.
        /// </summary>
        private async Task EvaluateRecursivelyAsync(
            Func<Task<IEnumerable<EvaluationResult>>> getResults,
            ItemCollection resultNodes,
            HashSet<string> expandedNodePaths,
            bool isRootNode)
        {
            // Show placeholder node
            EvaluationResultsTreeHelper.ClearAndAddEvaluationInProgressNode(resultNodes, images!);

            // If this throws, including on cancellation, the placeholder stays and the caller
            // handles the exception.
            var results = await getResults();

            resultNodes.Clear();

            var nodesToExpand = new List<TreeViewItem>();

            foreach (var result in results)
            {
                var node = EvaluationResultsTreeHelper.MakeResultNode(
                    result,
                    images!,
                    isRootNode,
                    OnNodeExpanded,
                    OnNodeCollapsed);

                // The node must be in the collection before its path is taken, since GetNodePath
                // follows Parent up the tree.
                resultNodes.Add(node);

                string nodePath = EvaluationResultsTreeHelper.GetNodePath(node);

                if (expandedNodePaths.Contains(nodePath))
                {
                    nodesToExpand.Add(node);
                    // Removing the path means each saved path causes at most one expansion within
                    // the run.
                    expandedNodePaths.Remove(nodePath);
                }
            }

            foreach (var childNode in nodesToExpand)
            {
                await EvaluateRecursivelyAsync(
                    getResults: () => evaluator.EvaluateChildrenAsync(
                        EvaluationResultsTreeHelper.GetResultFromNode(childNode).Expression,
                        cancellationTokenSource.Token),
                    childNode.Items,
                    expandedNodePaths,
                    isRootNode: false);

                // Expanding raises Expanded, whose handler finds no dummy left and only refreshes
                // the saved paths; that replaces the field, not the set this loop is using.
                childNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// Serialises evaluations: a running one is cancelled and awaited before the flag and a new
        /// token source are set. The finally block clears the flag, disposes the source and
        /// notifies the host even when action throws, which is what ends the wait in
        /// CancelEvaluationAsync.
        /// </summary>
        private async Task PerformEvaluationTransaction(Func<Task> action)
        {
            if (evaluationInProgress)
                await CancelEvaluationAsync();

            evaluationInProgress = true;
            cancellationTokenSource = new CancellationTokenSource();
            host.OnStateChanged();

            try
            {
                await action();
            }
            finally
            {
                evaluationInProgress = false;
                Utilities.Dispose(ref cancellationTokenSource);
                host.OnStateChanged();
            }
        }
    }
}
