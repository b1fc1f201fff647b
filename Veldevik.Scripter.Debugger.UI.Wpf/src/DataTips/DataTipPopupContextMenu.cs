/*
 * Builds the right-click menu of a data tip popup, with commands that copy the names or values of
 * its results to the clipboard or add a watch. When the menu opens, the selected row index is
 * stored, but only for popups that show children. GetCurrentResult turns that stored index back
 * into a single result. Each copy command then copies either that one result or, if nothing is
 * selected, every result in the popup.
 */
using System;
using System.Windows.Controls;
using System.Text;
using System.Windows;
using System.Linq;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips
{
    internal class DataTipPopupContextMenu : ContextMenu
    {
        private DataTipPopup popup;
        private MenuItem copyMenuItem;
        private MenuItem copyExpressionMenuItem;
        private MenuItem copyValueMenuItem;
        private MenuItem editValueMenuItem;
        private MenuItem addWatchMenuItem;

        /// <summary>
        /// Selected row of the popup's list, saved when the menu opens; -1 means no selection, so
        /// commands act on all results.
        /// </summary>
        private int selectedIndex = -1;

        public DataTipPopupContextMenu(DataTipPopup popup)
        {
            this.popup = popup;

            copyMenuItem = new MenuItem();
            copyMenuItem.Header = "Copy";
            copyMenuItem.Command = new Common.Wpf.RelayCommand(DoCopy);
            copyMenuItem.Name = "cmiCopy";

            copyExpressionMenuItem = new MenuItem();
            copyExpressionMenuItem.Header = "Copy Expression";
            copyExpressionMenuItem.Command = new Common.Wpf.RelayCommand(DoCopyExpression);
            copyExpressionMenuItem.Name = "cmiCopyExpression";

            copyValueMenuItem = new MenuItem();
            copyValueMenuItem.Header = "Copy Value";
            copyValueMenuItem.Command = new Common.Wpf.RelayCommand(DoCopyValue);
            copyValueMenuItem.Name = "cmiCopyValue";

            editValueMenuItem = new MenuItem();
            editValueMenuItem.Header = "Edit Value";
            editValueMenuItem.Command = new Common.Wpf.RelayCommand(DoEditValue);
            editValueMenuItem.Name = "cmiEditValue";

            addWatchMenuItem = new MenuItem();
            addWatchMenuItem.Header = "Add Watch";
            addWatchMenuItem.Command = new Common.Wpf.RelayCommand(DoAddWatch);
            addWatchMenuItem.Name = "cmiAddWatch";

            Items.Add(copyMenuItem);
            Items.Add(copyExpressionMenuItem);
            Items.Add(copyValueMenuItem);
            Items.Add(new Separator());
            Items.Add(editValueMenuItem);
            Items.Add(addWatchMenuItem);

            // The selection is read when the menu opens, not when a command runs, so each command
            // sees the row that was selected when the menu appeared.
            Opened += ContextMenu_Opened;
        }

        /// <summary>
        /// Copies "name=value" lines for the selected result, or for all results when none is
        /// selected. For example, results a=1 and b=2 with no selection give "a=1" and "b=2" on
        /// separate lines.
        /// </summary>
        private void DoCopy()
        {
            StringBuilder builder = new StringBuilder();

            var result = GetCurrentResult();
            if (result != null)
            {
                // Copy name=value
                builder.AppendLine(string.Format("{0}={1}", result.Name, GetValue(result)));
            }
            else if (popup != null && popup.Results != null)
            {
                // Copy all names=values
                foreach (var r in popup.Results)
                    builder.AppendLine(string.Format("{0}={1}", r.Name, GetValue(r)));
            }
            string text = builder.ToString();
            // An empty popup produces no text, and the clipboard is then left unchanged.
            if (!string.IsNullOrEmpty(text))
                Clipboard.SetText(text);
        }

        /// <summary>
        /// Works like DoCopy but copies only the result names, one per line.
        /// </summary>
        private void DoCopyExpression()
        {
            StringBuilder builder = new StringBuilder();

            var result = GetCurrentResult();
            if (result != null)
            {
                // Copy name
                builder.AppendLine(result.Name);
            }
            else if (popup != null && popup.Results != null)
            {
                // Copy all names
                foreach (var r in popup.Results)
                    builder.AppendLine(r.Name);
            }
            string text = builder.ToString();
            if (!string.IsNullOrEmpty(text))
                Clipboard.SetText(text);
        }

        /// <summary>
        /// Works like DoCopy but copies only the values, as GetValue renders them, one per line.
        /// </summary>
        private void DoCopyValue()
        {
            StringBuilder builder = new StringBuilder();

            var result = GetCurrentResult();
            if (result != null)
            {
                // Copy value
                builder.AppendLine(GetValue(result));
            }
            else if (popup != null && popup.Results != null)
            {
                // Copy all values
                foreach (var r in popup.Results)
                    builder.AppendLine(GetValue(r));
            }
            string text = builder.ToString();
            if (!string.IsNullOrEmpty(text))
                Clipboard.SetText(text);
        }
        
        private void DoEditValue()
        {
        }

        /// <summary>
        /// Nothing happens when the popup has no parameters.
        /// </summary>
        private void DoAddWatch()
        {
            if (popup.Parameters == null)
                return;

            string watch = string.Empty;

            switch (popup.Parameters.EvaluationMode)
            {
                // A top-level value tip adds its own expression as a watch on the same popup.
                case DataTipEvaluationMode.Value:
                    // Use value
                    watch = popup.Parameters.Expression;
                    popup.RequestAddWatch(watch);
                    break;

                // A child tip does not add the watch itself. It walks up its owners past every
                // Children-mode tip to the first one that is not, and sends the request there.
                case DataTipEvaluationMode.Children:
                    // Find top parent
                    IDataTip owner = popup.Parameters.OwnerDataTip;
                    while (owner != null && owner.Parameters != null && owner.Parameters.EvaluationMode == DataTipEvaluationMode.Children)
                        owner = owner.Parameters.OwnerDataTip;

                    // Use selection or whole value
                    EvaluationResult result = GetCurrentResult();
                    // A selected child row gives its own expression; with no selection, the child
                    // popup's full expression is used.
                    watch = result != null ? result.Expression : popup.Parameters.Expression;

                    // If the chain ends at null or at a data tip that is not a DataTipPopup, no
                    // watch is added.
                    if (owner != null && owner is DataTipPopup)
                        ((DataTipPopup)owner).RequestAddWatch(watch);
                    break;
            }
        }

        /// <summary>
        /// Returns a result only in Children mode with a stored index inside the range of Results.
        /// For example, index 1 with three results gives the second one, and index -1 or 3 gives
        /// null. Value-mode popups always return null.
        /// </summary>
        private EvaluationResult GetCurrentResult()
        {
            if (popup != null && popup.Results != null && popup.Parameters.EvaluationMode == DataTipEvaluationMode.Children)
            {
                if (selectedIndex < 0 || selectedIndex >= popup.Results.Count())
                    return null;
                return popup.Results.ToList()[selectedIndex];
            }
            return null;
        }

        /// <summary>
        /// Checks the result types in order: value string, then error message, then group tag. Any
        /// other result type falls back to its expression text.
        /// </summary>
        private string GetValue(EvaluationResult value)
        {
            if (value is ValueEvaluationResult)
                return (value as ValueEvaluationResult).ValueString;

            if (value is ErrorEvaluationResult)
                return (value as ErrorEvaluationResult).ErrorMessage;

            if (value is GroupEvaluationResult)
                return (value as GroupEvaluationResult).Tag;

            return value.Expression;
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            selectedIndex = popup.Content != null && popup.Parameters.EvaluationMode == DataTipEvaluationMode.Children ? popup.Content.SelectedIndex : -1;
        }
    }
}
