/*
 * Evaluates the typed expression through the debugger's expression evaluator and shows the results
 * in a tree view. Assigning Debugger builds an EvaluationResultsTreeController and, when the
 * options allow, a code-completion controller, so Debugger has to be set before any evaluation.
 * The tree controller calls back through IHost.OnStateChanged, and UpdateControlsState then sets
 * the buttons and, once evaluation has ended, applies the pending focus and selection request in
 * expressionBoxState. Closing while an evaluation runs first cancels it and then closes again.
 * Selecting a result node copies its expression back into the text box.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion;

using Veldevik.Common.Wpf;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
	/// <summary>
	/// Implements the 'Evaluate' dialog (the window which appears when choosing the
	/// ScriptDebugger's Evaluate Expression UI command).
	/// </summary>
	public partial class EvaluateDialog :
		Window,
		EvaluationCodeCompletionControllerBase.ISite,
		EvaluationResultsTreeController.IHost
	{
		/// <summary>
		/// Factory for a custom code-completion controller; it receives this dialog as the site,
		/// the debugger and the expression box.
		/// </summary>
		public delegate EvaluationCodeCompletionController CreateCodeCompletionControllerDelegate(
			EvaluationCodeCompletionControllerBase.ISite site, IScriptDebuggerBase debugger, TextBox expressionTextBox);

		/// <summary>
		/// The flags combine: Focused | Selected (0x03) both refocuses the box and selects all of
		/// its text once evaluation finishes.
		/// </summary>
		[Flags]
		public enum ExpressionBoxState
		{
			None = 0,

			Focused = 0x01,
			Selected = 0x02,
		}

		/// <summary>
		/// The private constructor limits the choices to three: Enabled (default controller),
		/// Disabled (no controller) and Custom (enabled with a caller-supplied factory).
		/// </summary>
		public class CodeCompletionOptions
		{
			public static readonly CodeCompletionOptions Enabled = new(true, null);

			public static readonly CodeCompletionOptions Disabled = new(false, null);

			public bool CodeCompletionEnabled { get; private set; }

			/// <summary>
			/// Null for Enabled and Disabled; the Debugger setter then falls back to
			/// CreateDefaultCodeCompletionController.
			/// </summary>
			public CreateCodeCompletionControllerDelegate CreateCustomControllerFunc { get; private set; }

			public static CodeCompletionOptions Custom(CreateCodeCompletionControllerDelegate
				createCustomControllerFunc) => new(true, createCustomControllerFunc);

			private CodeCompletionOptions(bool codeCompletionEnabled, CreateCodeCompletionControllerDelegate
				createCustomControllerFunc)
			{
				CodeCompletionEnabled = codeCompletionEnabled;
				CreateCustomControllerFunc = createCustomControllerFunc;
			}
		}

		private IScriptDebuggerBase debugger;

		/// <summary>
		/// Focus and selection request recorded when an evaluation starts, applied and reset to
		/// None by UpdateControlsState once no evaluation is running.
		/// </summary>
		private ExpressionBoxState expressionBoxState;

		private EvaluationResultsTreeController treeController;
		private EvaluationCodeCompletionController codeCompletionController;
		private CodeCompletionOptions codeCompletionOptions;
		/// <summary>
		/// Makes OnShown run only on the first ContentRendered.
		/// </summary>
		private bool shown;

		/// <summary>
		/// Initializes a new instance of the EvaluateDialog class.
		/// </summary>
		public EvaluateDialog(CodeCompletionOptions? codeCompletionOptions = null)
		{
			InitializeComponent();

			// Passing no options, or null, means code completion with the default controller.
			this.codeCompletionOptions = codeCompletionOptions ?? CodeCompletionOptions.Enabled;
		}

		public event EventHandler<WatchAddedEventArgs>? WatchAdded;

		public IScriptDebuggerBase? Debugger
		{
			get => debugger;

			set
			{
				// Assigning the same debugger again does nothing, so the controllers are not
				// rebuilt.
				if (debugger != value)
				{
					debugger = value;

					if (debugger is not null)
					{
						treeController = new EvaluationResultsTreeController(debugger.ExpressionEvaluator,
							resultsTreeView, this);

						if (codeCompletionOptions.CodeCompletionEnabled)
						{
							CreateCodeCompletionControllerDelegate createControllerFunc =
								codeCompletionOptions.CreateCustomControllerFunc
								?? CreateDefaultCodeCompletionController;

							codeCompletionController = createControllerFunc(this, debugger, expressionTextBox);
						}
					}
					else
					{
						// Assigning null only disposes the code-completion controller; the tree
						// controller stays in place.
						Utilities.Dispose(ref codeCompletionController);
					}
				}
			}
		}

		public bool EvaluateCurrentException { get; set; }

		public string Expression
		{
			get => expressionTextBox.Text!;
			set
			{
				// Text is selected only when it actually changes, so setting the same expression
				// keeps the current selection.
				if (expressionTextBox.Text != value)
				{
					expressionTextBox.Text = value;
					expressionTextBox.SelectAll();
				}
			}
		}

		public string GetInitialExpression(string key)
		{
			return expressionTextBox.Text!;
		}

		public Task EvaluateCurrentExpressionAsync()
		{
			// Keeps focus only if the box had it when called, and does not select the text, unlike
			// the button and OnShown, which use Focused | Selected.
			ExpressionBoxState state = expressionTextBox.Focusable && expressionTextBox.IsFocused
				? ExpressionBoxState.Focused : ExpressionBoxState.None;
			return EvaluateCurrentExpressionAsync(state);
		}

		public void Localize()
		{
			LoadFromResource();
		}

		void EvaluationResultsTreeController.IHost.OnStateChanged()
		{
			UpdateControlsState();
		}

		/// <summary>
		/// Selecting the node fires ResultsTreeView_SelectedItemChanged, which copies the node's
		/// expression into the box.
		/// </summary>
		void EvaluationResultsTreeController.IHost.OnNodeExpanded(TreeViewItem node)
		{
			node.IsSelected = true;
		}

		/// <summary>
		/// Lets the code-completion controller close the dialog.
		/// </summary>
		void EvaluationCodeCompletionControllerBase.ISite.Close()
		{
			base.Close();
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			LoadFromResource();

			expressionTextBox.Focus();
		}

		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);

			if (!shown)
			{
				shown = true;

				OnShown();
			}
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			WindowHelper.HideMinimizeAndMaximizeButtons(this);
			WindowHelper.RemoveIcon(this);
		}

		protected override async void OnClosing(CancelEventArgs e)
		{
			// e.Cancel is set before the await because WPF reads it when this async method first
			// returns; the posted Close then finds no evaluation running and closes normally.
			if (treeController is not null && treeController.IsEvaluationInProgress)
			{
				e.Cancel = true;
				await treeController.CancelEvaluationAsync();
				// The await may end at once, and Close inside OnClosing throws, so the close is posted.
				_ = Dispatcher.BeginInvoke(new Action(Close));
				return;
			}

			base.OnClosing(e);
		}

		protected Task EvaluateCurrentExpressionAsync(ExpressionBoxState state)
		{
			// Stored so the OnStateChanged callback raised when this evaluation ends knows what to
			// do with the box.
			expressionBoxState = state;

			return treeController.EvaluateExpressionsAsync(new[] { expressionTextBox.Text! },
				EvaluationResultsTreeControllerOptions.None);
		}

		private void OnShown()
		{
			if (EvaluateCurrentException)
			{
				// When EvaluateCurrentException is set before showing, the fixed expression is
				// evaluated and the box stays disabled.
				expressionTextBox.Text = "$exception";
				expressionTextBox.IsEnabled = false;

				EvaluateCurrentExpressionAsync(ExpressionBoxState.Focused | ExpressionBoxState.Selected);
			}
		}

		private EvaluationCodeCompletionController CreateDefaultCodeCompletionController(
			EvaluationCodeCompletionControllerBase.ISite site, IScriptDebuggerBase debugger,
			TextBox expressionTextBox)
		{
			return new EvaluationCodeCompletionController(site, debugger, expressionTextBox);
		}

		private void AddWatchButton_Click(object sender, EventArgs e)
		{
			if (WatchAdded is not null)
			{
				WatchAdded(this, new WatchAddedEventArgs { Expression = expressionTextBox.Text! });
			}
		}

		private void UpdateControlsState()
		{
			UpdateControlsState(expressionBoxState);
		}

		private void UpdateControlsState(ExpressionBoxState state)
		{
			if (treeController == null)
				return;

			bool evaluationInProgress = treeController.IsEvaluationInProgress;

			// Both buttons need an idle evaluator and non-whitespace text; for example, "   "
			// disables them.
			addWatchButton.IsEnabled = evaluateButton.IsEnabled =
				!evaluationInProgress && !string.IsNullOrWhiteSpace(expressionTextBox.Text);

			evaluateButton.Visibility =
				(!evaluationInProgress && !string.IsNullOrWhiteSpace(expressionTextBox.Text))
				? Visibility.Visible : Visibility.Hidden;

			// In EvaluateCurrentException mode the box stays disabled even when idle.
			expressionTextBox.IsEnabled = !evaluationInProgress && !EvaluateCurrentException;

			closeButton.IsEnabled = !evaluationInProgress;
			// Enabled only until a cancel has been requested, so a second click cannot request it
			// again.
			cancelEvaluationButton.IsEnabled = evaluationInProgress && !treeController.IsCancellationRequested;

			if (!evaluationInProgress)
			{
				if ((state & ExpressionBoxState.Selected) != 0)
					expressionTextBox.SelectAll();

				if ((state & ExpressionBoxState.Focused) != 0
					&& expressionTextBox.Focusable)
					expressionTextBox.Focus();

				// Cleared so later refreshes, such as from TextChanged, do not reapply focus or
				// selection.
				expressionBoxState = ExpressionBoxState.None;
			}
		}

		private async void CancelEvaluationButton_Click(object sender, RoutedEventArgs e)
		{
			await treeController.CancelEvaluationAsync();
		}

		private void EvaluateButton_Click(object sender, EventArgs e)
		{
			EvaluateCurrentExpressionAsync(ExpressionBoxState.Focused | ExpressionBoxState.Selected);
		}

		private void ExpressionTextBox_TextChanged(object sender, EventArgs e)
		{
			UpdateControlsState();
		}

		private void ResultsTreeView_SelectedItemChanged(object sender,
			RoutedPropertyChangedEventArgs<object> e)
		{
			// Get the selected node and its expression (if any);
			object item = resultsTreeView.SelectedItem;

			if (item is TreeViewItem treeNode)
			{
				EvaluationResult? result = treeController.GetResultFromNode(treeNode);

				// Setting the text fires TextChanged, which refreshes the button states.
				if (result != null) // Valid nodes have expressions, but other (informational) nodes don't.
					expressionTextBox.Text = result.Expression;
			}
		}

		private void LoadFromResource()
		{
			// " Evaluate Expression" caption for the dialog box:
			Title = StringConsts.EvaluateDlgCaption;

			// Evaluate button:
			evaluateButton.Content = StringConsts.EvaluateCaptionEvaluateDlg;

			// "Add Watch" button:
			addWatchButton.Content = StringConsts.AddWatchCaptionEvaluateDlg;

			// Close button:
			closeButton.Content = StringConsts.CloseCaptionEvaluateDlg;
		}

		private void ResultsTreeView_ContextMenuOpening(object sender, RoutedEventArgs e)
		{
			TreeViewItem? node = TreeViewUtility.GetItemAtMouseCursor(resultsTreeView);
			ValueEvaluationResult? evalResult = node?.Tag as ValueEvaluationResult;

			// Needs both a value result under the cursor and every bit of SetValue present in the
			// debugger's capabilities.
			setValueMenuItem.IsEnabled =
				evalResult is not null // And is a value result (i.e. it is settable).
				&& ((Debugger!.Capabilities & ScriptDebuggerCapabilities.SetValue)
				== ScriptDebuggerCapabilities.SetValue); // And the debugger supports it.

			// Remembers the node under the cursor at opening, so Set Value acts on that node
			// rather than on the selected one.
			contextMenu.Tag = node;
		}

		private async void SetValueMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// A null or non-value node makes the helper return without showing anything.
			await SetValueHelper.ShowSetValueUIAsync((TreeViewItem?)contextMenu.Tag, this,
				treeController);
		}
	}
}
