/*
 * Shows evaluation results for local variables in a tree, building on
 * VariablesEvaluationControlBase. EvaluateVariables hands variable names to the TreeController
 * with the PreserveExpandedNodes option. When the debugger changes, the DebuggingStopped
 * subscription moves with it, and that event empties the tree. The context menu copies a node's
 * header text or value, raises AddToWatchClick with the node's expression, or opens a set-value
 * prompt when the debugger reports the CanSetValues capability.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Common;
using Veldevik.Common.Wpf;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Interaction logic for Locals.xaml
    /// </summary>
    public partial class Locals : VariablesEvaluationControlBase
    {
        public event EventHandler<AddToWatchClickEventArgs> AddToWatchClick;
        /// <summary>
        /// Initializes a new instance of the <see cref="Locals"/> class.
        /// </summary>
        public Locals()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the expression of the result attached to the selected node, or null when nothing
        /// is selected or the node has no result. The context menu enables Copy and Add to Watch
        /// from it.
        /// </summary>
        public string SelectedWatch
        {
            get
            {
                var item = localsTreeView.SelectedItem as TreeViewItem;
                if (item == null)
                    return null;

                var result = TreeController.GetResultFromNode(item);
                if (result == null)
                    return null;

                return result.Expression;
            }
        }

        public string SelectedText
        {
            get
            {
                var item = localsTreeView.SelectedItem as TreeViewItem;
                if (item == null)
                    return null;

                // Composite headers return the text of their first TextBlock, or an empty string
                // if there is none. Any other non-string header gives null.
                if(item.Header is StackPanel)
                {
                    foreach (UIElement child in ((StackPanel)item.Header).Children)
                    {
                        if (child is TextBlock)
                            return ((TextBlock)child).Text;
                    }

                    return string.Empty;
                }

                return item.Header as string;
            }
        }

        /// <summary>
        /// Gets the selected result.
        /// </summary>
        /// <value>
        /// The selected result.
        /// </value>
        protected EvaluationResult SelectedResult
        {
            get
            {
                TreeViewItem item = localsTreeView.SelectedItem as TreeViewItem;
                if (item == null)
                    return null;

                // Looks up the result through the static EvaluationResultsTreeHelper rather than
                // through TreeController as SelectedWatch does.
                return EvaluationResultsTreeHelper.GetResultFromNode(item);
            }
        }

        /// <summary>
        /// Gets the results tree view.
        /// </summary>
        protected override TreeView ResultsTreeView
        {
            get { return localsTreeView; }
        }

        /// <summary>
        /// Being async void, this returns to the caller before evaluation finishes, and the caller
        /// cannot await it.
        /// </summary>
        public virtual async void EvaluateVariables(IEnumerable<string> variableNames)
        {
            await UpdateResultsTreeView(async () =>
            {
                await TreeController.EvaluateExpressionsAsync(
                                variableNames,
                                EvaluationResultsTreeControllerOptions.PreserveExpandedNodes);
            });
        }

        /// <summary>
        /// Localize all messages.
        /// </summary>
        public void Localize()
        {
            LoadFromResource();
        }

        protected override void OnDebuggerChanged(IScriptDebuggerBase oldValue, IScriptDebuggerBase newValue)
        {
            // The base class handles its own change first; then the DebuggingStopped handler moves
            // from the old debugger to the new one.
            base.OnDebuggerChanged(oldValue, newValue);

            if (oldValue != null)
            {
                oldValue.DebuggingStopped -= Debugger_DebuggingStopped;
            }

            if (newValue != null)
            {
                newValue.DebuggingStopped += Debugger_DebuggingStopped;
            }
        }

        private void Debugger_DebuggingStopped(object sender, DebuggingStoppedEventArgs e)
        {
            // BeginInvoke queues the clear on the UI thread without blocking the thread that
            // raised the event.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                localsTreeView.Items.Clear();
            }));
        }

        private void CopyContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string
                str = SelectedText;
            if (!string.IsNullOrEmpty(str))
            {
                Clipboard.SetText(str);
            }
        }

        private void CopyValueContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            EvaluationResult
                result = SelectedResult;
            if (result != null)
            {
                ValueEvaluationResult
                    value = result as ValueEvaluationResult;
                // Only value results with a non-empty value string are copied; other result types
                // are ignored.
                if (value != null && !string.IsNullOrEmpty(value.ValueString))
                {
                    Clipboard.SetText(value.ValueString);
                }
            }
        }

        private void LocalsTreeView_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            bool enable = !(string.IsNullOrEmpty(this.SelectedWatch));
            this.cmiCopy.IsEnabled = enable;
            this.cmiAddToWatch.IsEnabled = enable;

            // Set Value targets the node under the mouse cursor, not the selection, and keeps it
            // in contextMenu.Tag for SetValueMenuItem_Click.
            TreeViewItem itm = TreeViewUtility.GetItemAtMouseCursor(localsTreeView);
            var result = (itm as FrameworkElement)?.Tag as ValueEvaluationResult;
            this.setValueMenuItem.IsEnabled = result != null;
            // The item and its separator are hidden when there is no debugger or the CanSetValues
            // flag is absent. When shown, the item is enabled only for a value result.
            this.setValueMenuItem.Visibility = setValueSeparator.Visibility =
                this.Debugger == null || (this.Debugger.Capabilities & DebuggerCapabilities.CanSetValues) == 0 ?
                Visibility.Collapsed : Visibility.Visible;
            this.contextMenu.Tag = itm;
        }

        private void AddToWatchContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string watch = SelectedWatch;
            // Raised only with a non-empty expression and at least one subscriber.
            if (!String.IsNullOrEmpty(watch) && AddToWatchClick != null)
            {
                AddToWatchClick(this, new AddToWatchClickEventArgs()
                {
                    Expression = watch
                });
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadFromResource();
        }

        /// <summary>
        /// Reads properties from resources.
        /// </summary>
        private void LoadFromResource()
        {
            cmiCopy.Header = StringConsts.CopyCaption;
            cmiCopyValue.Header = StringConsts.CopyValueCaption;
            cmiAddToWatch.Header = StringConsts.AddToWatchCaption;
        }

        private async void SetValueMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Uses the node captured when the menu opened, which may differ from the current
            // selection.
            await SetValueHelper.ShowSetValueUIAsync(contextMenu.Tag as TreeViewItem, Window.GetWindow(this),
                    TreeController);
        }
    }
}
