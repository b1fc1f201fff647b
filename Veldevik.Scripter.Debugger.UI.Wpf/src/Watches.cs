/*
 * Keeps a user-edited list of watch expression strings and shows their evaluated results in a WPF
 * tree view. Expressions arrive from drag and drop, the add/edit dialog and public AddWatch calls.
 * After most list changes the whole list is re-evaluated through the shared TreeController, but
 * only while the debugger is started. A pending expression in currentExpression is selected and
 * cleared once an evaluation completes. When the current debugger stops, the tree is emptied but
 * the expression list is kept, so the same watches are evaluated again in a later session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Veldevik.Common;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

#nullable enable

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Represents the control that contains a collection of watches.
    /// </summary>
    /// <seealso cref="Veldevik.Scripter.Debugger.UI.Wpf.VariablesEvaluationControlBase" />
    public partial class Watches : VariablesEvaluationControlBase
    {
        /// <summary>
        /// The watches.
        /// </summary>
        protected List<string> watches = new List<string>();

        /// <summary>
        /// Expression to select after the next evaluation; an empty string means nothing is
        /// pending.
        /// </summary>
        private string currentExpression = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="Watches">Watches</see>
        /// class.
        /// </summary>
        public Watches()
        {
            this.InitializeComponent();
            // Drops are accepted as a copy only while the debugger is started, and the same rule
            // is applied on enter and on over.
            this.watchesTreeView.DragEnter += (o, e) => e.Effects = this.Debugger.IsStarted ?
                DragDropEffects.Copy : DragDropEffects.None;
            this.watchesTreeView.DragOver += (o, e) => e.Effects = this.Debugger.IsStarted ?
                DragDropEffects.Copy : DragDropEffects.None;
            this.watchesTreeView.Drop += (o, e) =>
            {
                if (this.Debugger.IsStarted)
                {
                    // Only string payloads become watches; any other data format yields null and
                    // the drop is ignored.
                    var str = e.Data.GetData(typeof(string)) as string;
                    if (str is not null)
                    {
                        this.AddWatch(str);
                    }
                }
            };
            this.watchesTreeView.AllowDrop = true;
        }

        /// <summary>
        /// Gets the currently selected watch.
        /// </summary>
        /// <value>The selected watch.</value>
        public string? SelectedWatch
        {
            get
            {
                // Null when nothing is selected or the selection is not a TreeViewItem.
                var selected = this.watchesTreeView.SelectedItem as TreeViewItem;
                if (selected is null)
                {
                    return null;
                }

                return TreeController.GetResultFromNode(selected)?.Expression;
            }
        }

        /// <summary>
        /// Gets the evaluation results that corresponds to the currently
        /// selected tree view node.
        /// </summary>
        /// <value>
        /// A <see cref="EvaluationResult">EvaluationResult</see> object or
        /// null if no node is currently selected.
        /// </value>
        protected EvaluationResult? SelectedResult
        {
            get
            {
                // Same null rule as SelectedWatch, but this returns the whole result object rather
                // than only its expression.
                var selected = this.watchesTreeView.SelectedItem as TreeViewItem;
                if (selected is null)
                {
                    return null;
                }

                return EvaluationResultsTreeHelper.GetResultFromNode(selected);
            }
        }

        /// <inheritdoc />
        protected override TreeView? ResultsTreeView => this.watchesTreeView;
        /// <summary>
        /// Adds the watch.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="checkIfExists">if set to <c>true</c> check if exists.</param>
        /// <param name="selectAdded">if set to <c>true</c> select added.</param>
        public void AddWatch(string expression, bool checkIfExists, bool selectAdded)
        {
            // With checkIfExists false the expression is always appended. With it true, an
            // existing entry is neither added again nor re-evaluated.
            if (!checkIfExists || !this.watches.Contains(expression))
            {
                this.watches.Add(expression);
                this.EvaluateWatchExpressions();
            }

            if (selectAdded)
            {
                // Recorded as the pending selection, which SelectCurrent applies and clears at the
                // end of an evaluation.
                this.currentExpression = expression;
            }
        }

        /// <summary>
        /// Adds the specified expression as a watch.
        /// </summary>
        /// <param name="expression">Expression to add as a watch.</param>
        public void AddWatch(string expression)
        {
            // Appends without a duplicate check, so dropping the same text twice lists it twice.
            this.watches.Add(expression);
            this.EvaluateWatchExpressions();
        }

        /// <summary>
        /// Performs evaluation of the watch expessions and places the
        /// results to the corresponding tree view.
        /// </summary>
        public virtual async void EvaluateWatchExpressions()
        {
            // While the debugger is stopped the list can still change, but the tree is left as it
            // is until the next evaluation.
            if (this.Debugger is null || !this.Debugger.IsStarted)
            {
                return;
            }

            await this.UpdateResultsTreeView(async () =>
            {
                // Re-evaluates every watch in list order; PreserveExpandedNodes is passed so nodes
                // the user had open can stay open across refreshes.
                await this.TreeController.EvaluateExpressionsAsync(
                    this.watches, EvaluationResultsTreeControllerOptions.PreserveExpandedNodes);
            });

            this.SelectCurrent();
        }

        /// <summary>
        /// Clears the watch expression collection.
        /// </summary>
        public void Clear()
        {
            // Empties the list and the tree directly, without an evaluation pass.
            this.watches.Clear();
            this.watchesTreeView.Items.Clear();
        }

        /// <summary>
        /// Localizes this instance by loading the menu captions from the
        /// string resources.
        /// </summary>
        public void Localize() => this.LoadFromResource();

        /// <summary>
        /// Selects the watch node that matches the expression to be selected.
        /// </summary>
        protected virtual void SelectCurrent()
        {
            if (!string.IsNullOrEmpty(this.currentExpression))
            {
                // Only top-level nodes are compared, so a child node with the same expression is
                // never selected.
                foreach (TreeViewItem item in this.watchesTreeView.Items)
                {
                    var result = TreeController.GetResultFromNode(item);
                    if (result is not null && result.Expression == this.currentExpression)
                    {
                        item.IsSelected = true;
                        break;
                    }
                }

                // Cleared even when no node matched, so a stale expression is not selected by a
                // later refresh.
                this.currentExpression = string.Empty;
            }
        }

        /// <inheritdoc />
        protected override void OnDebuggerChanged(IScriptDebuggerBase? oldValue, IScriptDebuggerBase? newValue)
        {
            base.OnDebuggerChanged(oldValue, newValue);
            // The DebuggingStopped handler moves from the old debugger to the new one, so only the
            // current debugger can clear the tree.
            if (oldValue is not null)
            {
                oldValue.DebuggingStopped -= this.Debugger_DebuggingStopped;
            }

            if (newValue is not null)
            {
                newValue.DebuggingStopped += this.Debugger_DebuggingStopped;
            }
        }

        private void AddWatchMenuItem_Click(object sender, EventArgs e) => ShowWatchDialog(null, true);

        private void ChangeWatch(string oldExpression, string newExpression)
        {
            // Replaces the first occurrence in place, keeping its position. For example, with
            // ["a","b","a"], changing "a" to "c" gives ["c","b","a"].
            int index = this.watches.IndexOf(oldExpression);
            if (index == -1)
            {
                throw new Exception();
            }

            this.watches[index] = newExpression;
        }

        private void DeleteWatchMenuItem_Click(object sender, EventArgs e) => DeleteSelectedWatch();

        private void DeleteSelectedWatch()
        {
            var watch = this.SelectedWatch;
            if (watch is null)
            {
                return;
            }

            // List.Remove drops only the first entry equal to the selected expression.
            this.watches.Remove(watch);
            this.EvaluateWatchExpressions();
        }

        private void EditWatchMenuItem_Click(object sender, EventArgs e) => ShowWatchDialog(this.SelectedWatch, false);

        private void ShowWatchDialog(string? expression, bool addWatch)
        {
            // Edit mode with no selected watch does nothing, so no empty dialog is shown.
            if (expression is null && !addWatch)
            {
                return;
            }

            var dialog = new WatchDialog();
            dialog.expressionTextBox.Text = expression;
            var result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool; both null and false are treated as a cancel.
            if (result is null || !result.Value)
            {
                return;
            }

            // Watch expression was entered correctly - add it.
            string newExpression = dialog.expressionTextBox.Text;
            if (addWatch)
            {
                this.AddWatch(newExpression);
            }
            else
            {
                // The non-null assertion holds because the early return above already rejects a
                // null expression in edit mode.
                this.ChangeWatch(expression!, newExpression);
                // ChangeWatch does not evaluate on its own, so the refresh is done here.
                this.EvaluateWatchExpressions();
            }
        }

        private void WatchesTreeView_NodeMouseDoubleClick(object sender, MouseEventArgs e) => ShowWatchDialog(this.SelectedWatch, false);

        private void WatchesTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                this.DeleteSelectedWatch();
            }
        }

        private void Debugger_DebuggingStopped(object sender, DebuggingStoppedEventArgs e)
        {
            void action()
            {
                this.watchesTreeView.Items.Clear();
            }

            // Tree items belong to the UI thread, so the clear is posted to the control's
            // dispatcher rather than run in the event's context.
            this.Dispatcher.BeginInvoke((Action)action);
        }

        private void CopyContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var expression = this.SelectedWatch;
            if (!string.IsNullOrEmpty(expression))
            {
                // Copies the expression text, not its value; a null or empty expression leaves the
                // clipboard unchanged.
                System.Windows.Clipboard.SetText(expression!);
            }
        }

        private void CopyValueContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var result = this.SelectedResult;
            if (result is not null)
            {
                // Only value results have a ValueString to copy; other result kinds are ignored.
                var valueResult = result as ValueEvaluationResult;
                if (valueResult is not null)
                {
                    var s = valueResult.ValueString;

                    if (!string.IsNullOrEmpty(s))
                    {
                        System.Windows.Clipboard.SetText(s);
                    }
                }
            }
        }

        private void ClearAllContextMenuItem_Click(object sender, RoutedEventArgs e) => Clear();

        private void UserControl_Loaded(object sender, RoutedEventArgs e) => LoadFromResource();

        /// <summary>
        /// Runs on Loaded and through Localize, so the captions can be refreshed after the UI
        /// language changes.
        /// </summary>
        private void LoadFromResource()
        {
            cmiCopy.Header = StringConsts.CopyCaption;
            cmiCopyValue.Header = StringConsts.CopyValueCaption;
            cmiClearAll.Header = StringConsts.ClearAllCaption;

            addWatchMenuItem.Header = StringConsts.AddWatchCaption;
            editWatchMenuItem.Header = StringConsts.EditWatchCaption;
            deleteWatchMenuItem.Header = StringConsts.DeleteWatchCaption;
        }

        private void WatchesTreeView_ContextMenuOpening(object sender, RoutedEventArgs e)
        {
            // Edit, delete and copy need a selected watch, while clear-all only needs the tree to
            // hold at least one item.
            editWatchMenuItem.IsEnabled = deleteWatchMenuItem.IsEnabled = cmiCopy.IsEnabled
                = !string.IsNullOrEmpty(this.SelectedWatch);
            cmiClearAll.IsEnabled = this.watchesTreeView.Items.Count > 0;

            // Set-value follows the node under the mouse cursor, not the selected node, and is
            // enabled only when that node holds a value result.
            var item = Veldevik.Common.Wpf.TreeViewUtility.GetItemAtMouseCursor(this.watchesTreeView);
            var valueResult = item?.Tag as ValueEvaluationResult;
            this.setValueMenuItem.IsEnabled = valueResult is not null;
            this.setValueMenuItem.Visibility = this.setValueSeparator.Visibility =
                this.Debugger is not null && (this.Debugger.Capabilities & ScriptDebuggerCapabilities.CanSetValue) != 0 ? Visibility.Visible : Visibility.Collapsed;

            // Saves the node under the cursor so SetValueMenuItem_Click acts on the node the menu
            // was opened over.
            this.contextMenu.Tag = item;
        }

        private async void SetValueMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The stored node may be null, in which case the cast yields null; the owning window
            // and the shared TreeController are passed along.
            await SetValueHelper.ShowSetValueUIAsync(this.contextMenu.Tag as TreeViewItem, Window.GetWindow(this), this.TreeController);
        }
    }
}
