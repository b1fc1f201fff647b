/*
 * Edits the run settings: command-line arguments, the program to start, and whether to start it
 * instead of the project. The caller sets the properties, Window_Loaded copies them into the
 * controls, and OK copies the controls back and sets DialogResult; Cancel only closes, so the
 * properties keep their earlier values. The argument list goes through QuoteArgument on the way in
 * and SplitArguments on the way out. IsDotnetCore chooses which file types the browse dialog
 * offers.
 */
using System;

using Microsoft.Win32;

using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
	public partial class RunParameters : Window, IDisposable
	{
		private string[]? commandLineArgs;
		private string startProgram = string.Empty;
		private bool startExternalProgram = false;
		private bool isDotnetCore = false; // If this is false, .NET (Classic) project is assumed
		                                  // (for Host application).

		private OpenFileDialog openFileDialog = new()
		{
			Multiselect = false,
		};

		public RunParameters()
		{
			InitializeComponent();
		}

		public string[]? CommandLineArgs
		{
			get => commandLineArgs;
			set => commandLineArgs = value;
		}

		public string StartProgram
		{
			get => startProgram;
			set => startProgram = value!;
		}

		public bool StartExternalProgram
		{
			get => startExternalProgram;
			set
			{
				// Only a real change updates the start-program box's enabled state.
				if (startExternalProgram != value)
				{
					startExternalProgram = value;
					OnStartExternalProgramChanged();
				}
			}
		}

		public bool IsDotnetCore
		{
			get => isDotnetCore;
			set
			{
				if (isDotnetCore != value)
				{
					isDotnetCore = value;
					OnIsDotnetCoreChanged();
				}
			}
		}

		public void Dispose()
		{
		}

		protected void OnStartExternalProgramChanged()
		{
			tbStartProgram.IsEnabled = startExternalProgram;
		}

		protected void OnIsDotnetCoreChanged()
		{
			// With IsDotnetCore the browse dialog also lists .dll files; otherwise it lists only
			// .exe files.
			if (isDotnetCore)
				openFileDialog.Filter = "Executable files (*.exe;*.dll)|*.exe;*.dll";
			else
				openFileDialog.Filter = "Executable files (*.exe)|*.exe";
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Empty arguments and arguments holding whitespace are quoted, so SplitArguments reads
			// them back unchanged.
			tbCommandLineArgs.Text = commandLineArgs == null ? string.Empty :
				string.Join(" ", Array.ConvertAll(commandLineArgs, QuoteArgument));
			tbStartProgram.Text = startProgram;

			// Both radio buttons are set explicitly so that one of them is always checked.
			rbStartExternalProgram.IsChecked = startExternalProgram;
			rbStartProject.IsChecked = !startExternalProgram;

			tbStartProgram.IsEnabled = startExternalProgram;
			btStartProgram.IsEnabled = startExternalProgram;

			if (!isDotnetCore)
				openFileDialog.Filter = "Executable files (*.exe) |*.exe";
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Empty text gives null rather than an empty array; arguments are separated by
			// whitespace, and double quotes keep spaces inside one argument.
			commandLineArgs = tbCommandLineArgs.Text != string.Empty
				? SplitArguments(tbCommandLineArgs.Text) : null;
			startProgram = tbStartProgram.Text;
			startExternalProgram = (bool)rbStartExternalProgram.IsChecked!;

			// Setting DialogResult closes the modal window and makes ShowDialog return true.
			DialogResult = true;
		}

		private static string QuoteArgument(string arg)
		{
			// For example, "my app" becomes "\"my app\"" and an empty string becomes "\"\"", while
			// plain words pass through unchanged.
			if (string.IsNullOrEmpty(arg) || System.Linq.Enumerable.Any(arg, char.IsWhiteSpace))
				return "\"" + arg + "\"";

			return arg;
		}

		/// <summary>
		/// Tracing a "b c" "" gives three arguments: a, b c and an empty string; quotes can occur
		/// mid-word, so x"y z" gives the single argument xy z.
		/// </summary>
		private static string[] SplitArguments(string text)
		{
			var args = new System.Collections.Generic.List<string>();
			var current = new System.Text.StringBuilder();
			bool inQuotes = false, hasToken = false;
			foreach (char c in text)
			{
				if (c == '"')
				{
					inQuotes = !inQuotes;
					// A quote alone counts as content, which is how "" yields an empty argument
					// rather than nothing.
					hasToken = true;
				}
				else if (char.IsWhiteSpace(c) && !inQuotes)
				{
					// Runs of unquoted whitespace produce no empty arguments, so "a   b" gives a
					// and b.
					if (hasToken)
					{
						args.Add(current.ToString());
						current.Clear();
						hasToken = false;
					}
				}
				else
				{
					current.Append(c);
					hasToken = true;
				}
			}
			// Adds the last argument, which has no whitespace after it.
			if (hasToken)
				args.Add(current.ToString());
			return args.ToArray();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void StartProgramButton_Click(object sender, EventArgs e)
		{
			// The result is true only when the user confirms a file.
			if (openFileDialog.ShowDialog()!.Value)
				tbStartProgram.Text = openFileDialog.FileName;
		}

		private void StartProjectButton_Checked(object sender, RoutedEventArgs e)
		{
			// Both radio handlers read the external-program button, so either event keeps the path
			// box and browse button in step.
			tbStartProgram.IsEnabled = (bool)rbStartExternalProgram.IsChecked!;
			btStartProgram.IsEnabled = (bool)rbStartExternalProgram.IsChecked!;
		}

		private void StartExternalProgramButton_Checked(object sender, RoutedEventArgs e)
		{
			tbStartProgram.IsEnabled = (bool)rbStartExternalProgram.IsChecked!;
			btStartProgram.IsEnabled = (bool)rbStartExternalProgram.IsChecked!;
		}
	}
}
