/*
 * Modal dialog for assigning a new value to an expression. The caller fills LeftSideExpression and
 * RightSideExpression before showing it. On OK, the edited text is converted back and stored in
 * RightSideExpression, and DialogResult becomes true.
 */
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using System.Windows;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    public partial class SetValueDialog : Window
    {
        public SetValueDialog()
        {
            InitializeComponent();
            return;
        }

        public string? LeftSideExpression { get; set; }

        public string? RightSideExpression { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.leftSideExpressionTextBox.Text = this.LeftSideExpression;
            // The stored value is converted to user-facing text for editing. Focus and select-all
            // mean the user's typing replaces it.
            this.rightSideExpressionTextBox.Text = DebuggerEvaluationUtilities.EvalResultToUserString(this.RightSideExpression, null);
            this.rightSideExpressionTextBox.Focus();
            this.rightSideExpressionTextBox.SelectAll();
            this.UpdateControlsState();
            return;
        }

        private void UpdateControlsState()
        {
            // OK stays disabled while the right side is empty or only whitespace.
            this.okButton.IsEnabled =
                !string.IsNullOrWhiteSpace(this.rightSideExpressionTextBox.Text);
        }

        private void RightSideExpressionTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.UpdateControlsState();
            return;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Converted back with the inverse helper before storing. Setting DialogResult closes a
            // window shown with ShowDialog.
            this.RightSideExpression = DebuggerEvaluationUtilities.UserStringToEvalResult(this.rightSideExpressionTextBox.Text, null);
            this.DialogResult = true;
            return;
        }
    }
}
