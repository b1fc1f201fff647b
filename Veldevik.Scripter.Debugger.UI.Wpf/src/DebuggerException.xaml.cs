/*
 * Shows an exception message and lets the user switch the debugger's break-on-exceptions and
 * break-on-unhandled-exceptions options, with each check box writing straight into
 * debugger.Options. LoadData copies the current option values into the check boxes under the
 * loading flag, so that filling them does not echo back through the Checked handlers. The evaluate
 * label is visible only while ExceptionEvaluationExpression is non-empty, and clicking it raises
 * OnEvaluate for the owner to handle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
	public partial class DebuggerException : Window, IDisposable
	{
		private IScriptDebuggerBase? debugger;
		private string? exceptionEvaluationExpression;
		/// <summary>
		/// True only while LoadData fills the check boxes, which makes both Checked handlers return
		/// early.
		/// </summary>
		private bool loading;

		public DebuggerException()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chains to the parameterless constructor so InitializeComponent creates the named
		/// controls before LoadData uses them.
		/// </summary>
		public DebuggerException(IScriptDebuggerBase debugger, string exceptionMessage)
			: this()
		{
			this.debugger = debugger;
			LoadData(exceptionMessage);
		}

		public event EventHandler? OnEvaluate;

		public string? ExceptionEvaluationExpression
		{
			get => exceptionEvaluationExpression;
			set
			{
				exceptionEvaluationExpression = value;
				// Hidden keeps the label's layout space, so showing it later does not shift the
				// window contents.
				EvaluateExceptionLabel.Visibility = !string.IsNullOrEmpty(value) ?
					Visibility.Visible : Visibility.Hidden;
			}
		}

		public void Dispose()
		{
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void LoadData(string exceptionMessage)
		{
			ExceptionMessageLabel.Text = exceptionMessage;

			if (debugger is not null)
			{
				loading = true;

				// The finally resets the flag even if reading the options throws, so the check
				// boxes keep writing to the options afterwards.
				try
				{
					BreakOnExceptionsCheckBox.IsChecked = debugger.Options!.BreakOnExceptions;
					BreakOnUnhandledExceptionsCheckBox.IsChecked =
						debugger.Options.BreakOnUnhandledExceptions;
				}
				finally
				{
					loading = false;
				}
			}
		}

		private void EvaluateExceptionLabel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (OnEvaluate is not null)
				OnEvaluate(this, EventArgs.Empty);
		}

		private void BreakOnExceptionsCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (loading)
				return;

			// Needs debugger set through the two-argument constructor, because the parameterless
			// one leaves it null.
			debugger!.Options!.BreakOnExceptions = (bool)BreakOnExceptionsCheckBox.IsChecked!;
		}

		private void BreakOnUnhandledExceptionsCheckBox_Checked(object sender,
			RoutedEventArgs e)
		{
			if (loading)
				return;

			debugger!.Options!.BreakOnUnhandledExceptions = (bool)BreakOnUnhandledExceptionsCheckBox
				.IsChecked!;
		}
	}
}
