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
		/// <summary>
		/// Decides the file filter of the program picker: .NET Core also allows .dll.
		/// </summary>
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
			// Assigns value as given, null included; the null-forgiving operator adds no check.
			set => startProgram = value!;
		}

		public bool StartExternalProgram
		{
			get => startExternalProgram;
			set
			{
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

		/// <summary>
		/// Only the text box is toggled here; the browse button follows the radio buttons or
		/// Window_Loaded.
		/// </summary>
		protected void OnStartExternalProgramChanged()
		{
			tbStartProgram.IsEnabled = startExternalProgram;
		}

		protected void OnIsDotnetCoreChanged()
		{
			if (isDotnetCore)
				openFileDialog.Filter = "Executable files (*.exe;*.dll)|*.exe;*.dll";
			else
				openFileDialog.Filter = "Executable files (*.exe)|*.exe";
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			tbCommandLineArgs.Text = commandLineArgs == null ? string.Empty :
				string.Join(" ", commandLineArgs);
			tbStartProgram.Text = startProgram;

			rbStartExternalProgram.IsChecked = startExternalProgram;
			rbStartProject.IsChecked = !startExternalProgram;

			tbStartProgram.IsEnabled = startExternalProgram;
			btStartProgram.IsEnabled = startExternalProgram;

			// Loading resets only the classic filter; the .NET Core filter comes from the
			// IsDotnetCore setter.
			if (!isDotnetCore)
				openFileDialog.Filter = "Executable files (*.exe) |*.exe";
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Empty text gives null rather than an empty array; splitting on single spaces keeps
			// empty entries, so "a  b" becomes "a", "", "b", and quoted arguments are split too.
			commandLineArgs = tbCommandLineArgs.Text != string.Empty
				? tbCommandLineArgs.Text.Split(' ') : null;
			startProgram = tbStartProgram.Text;
			// One of the two radio buttons is always checked after loading, so IsChecked is not
			// null here.
			startExternalProgram = (bool)rbStartExternalProgram.IsChecked!;

			DialogResult = true;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void StartProgramButton_Click(object sender, EventArgs e)
		{
			// ShowDialog returns false on cancel, leaving the path as it was.
			if (openFileDialog.ShowDialog()!.Value)
				tbStartProgram.Text = openFileDialog.FileName;
		}

		private void StartProjectButton_Checked(object sender, RoutedEventArgs e)
		{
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
