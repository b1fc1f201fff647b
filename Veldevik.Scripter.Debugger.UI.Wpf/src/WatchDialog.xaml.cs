/*
 * Small dialog that asks for a watch expression. The OK button stays disabled until the expression
 * box holds non-whitespace text. OK ends the dialog with a true DialogResult, while Cancel closes
 * it without setting one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Common;
using Veldevik.Common.Wpf;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Interaction logic for WatchDialog.xaml
    /// </summary>
    public partial class WatchDialog
    {
        public WatchDialog()
        {
            InitializeComponent();
        }

        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>
        /// Runs after the base handler, once the window's native handle has been created.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.RemoveIcon(this);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog also closes it.
            DialogResult = true;
        }

        private void ExpressionTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButton();
        }

        private void UpdateButton()
        {
            okButton.IsEnabled = !string.IsNullOrWhiteSpace(expressionTextBox.Text);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadFromResource();
            // Sets the OK button's state for the initial text, before any edit raises TextChanged.
            UpdateButton();
            expressionTextBox.Focus();
        }

        private void LoadFromResource()
        {
            Title = StringConsts.WatchDlgCaption;
            expressionLabel.Content = StringConsts.ExpressionCaptionWatchDlg;
            okButton.Content = StringConsts.OKCaptionWatchDlg;
            cancelButton.Content = StringConsts.CancelCaptionWatchDlg;
        }
    }
}
