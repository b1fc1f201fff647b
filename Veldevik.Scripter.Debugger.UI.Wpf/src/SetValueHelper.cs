/*
 * Runs the Set Value flow for one result node. The node's name and current value fill a
 * SetValueDialog; on confirmation the new right-hand expression goes to the tree controller. An
 * error result is shown in a message box; any other result replaces the node's content. A null
 * node, or one without a value result, returns without showing anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;

using Veldevik.Scripter.Debugger.ExpressionEvaluation;

using Veldevik.Common.Wpf;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
	internal static class SetValueHelper
	{
		public static async Task ShowSetValueUIAsync(TreeViewItem? node, Window ownerWindow,
			EvaluationResultsTreeController treeController)
		{
			// The owner is checked before the node, so a null owner throws even when there is
			// nothing to edit.
			if (ownerWindow == null)
				throw new ArgumentNullException(nameof(ownerWindow));

			if (node?.Tag is not ValueEvaluationResult result)
				return;

			var dialog = new SetValueDialog()
			{
				LeftSideExpression = result.Expression, // i.e. Name
				RightSideExpression = result.ValueString, // i.e. Value
				Owner = ownerWindow,
			};

			if (dialog.ShowDialog().GetValueOrDefault())
			{
				// Set the value
				Cursor? oldCursor = Mouse.OverrideCursor;
				// The wait cursor stays on across the asynchronous set and is then put back to
				// whatever override was active before.
				Mouse.OverrideCursor = Cursors.Wait;

				EvaluationResult setValueResult = await treeController.SetExpressionValueAsync(
					result.Expression, dialog.RightSideExpression);

				Mouse.OverrideCursor = oldCursor;

				// Test for an error, and if it is found display it to the user
				if (setValueResult is ErrorEvaluationResult error)
				{
					string message = "Error while evaluating expression '" + error.Expression
						+ "': " + error.ErrorMessage;
					MessageBoxWpfHandler.Show(ownerWindow, message, "Set Value Error",
						MessageBoxButton.OK, MessageBoxImage.Error);
				}
				else // Else modify the TreeViewItem
				{
					// The last argument is true when the node has no Parent.
					EvaluationResultsTreeHelper.ChangeResultNode(node, setValueResult,
						node.Parent == null);
				}
			}
		}
	}
}
