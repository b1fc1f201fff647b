/*
 * Opens the debugger's evaluate dialog with custom code completion. Each expression the user adds
 * as a watch while the dialog is open goes into the Watches panel, and that panel is then brought
 * to the front. The panels given to the constructor are kept and are what the WatchAdded handler
 * writes to.
 */
using Veldevik.Scripter.Debugger.UI.Wpf;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Debugger UI commands which add evaluated expressions to the watches panel.
    /// </summary>
    internal class DefaultDebuggerUIControllerCommands : DefaultDebuggerUICommands
    {
        /// <summary>
        /// Only read by Dialog_WatchAdded; it is set once in the constructor.
        /// </summary>
        private IDebuggerPanels panels;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultDebuggerUIControllerCommands"/> class
        /// for the specified panels and debugger.
        /// </summary>
        /// <param name="panels">Related panels.</param>
        /// <param name="debugger">Related debugger.</param>
        public DefaultDebuggerUIControllerCommands(IDebuggerPanels panels, IScriptDebuggerBase debugger)
            : base(debugger)
        {
            this.panels = panels;
        }

        /// <inheritdoc/>
        protected override bool EvaluateCore(bool evaluateCurrentException)
        {
            // With no debugger, no dialog is shown and false is returned, so the dialog is only
            // ever built with a non-null debugger.
            if (Debugger is null)
                return false;

            var options = EvaluateDialog.CodeCompletionOptions.Custom(CreateCodeCompletionController);

            var dialog = new EvaluateDialog(options)
            {
                Debugger = Debugger,
                EvaluateCurrentException = evaluateCurrentException,
            };

            // Subscribed before ShowDialog because the modal call blocks until the dialog closes,
            // and watches are added while it is open. True is returned after it closes, whatever
            // the user did.
            dialog.WatchAdded += Dialog_WatchAdded;
            dialog.ShowDialog();

            return true;

            // Static local factory given to CodeCompletionOptions.Custom; it builds the completion
            // controller from the site, debugger and text box that the dialog supplies.
            static EvaluationCodeCompletionController CreateCodeCompletionController(
                EvaluationCodeCompletionControllerBase.ISite s,
                IScriptDebuggerBase d,
                System.Windows.Controls.TextBox tb)
            {
                return new EvaluationCodeCompletionController(s, d, tb);
            }
        }

        private void Dialog_WatchAdded(object? sender, WatchAddedEventArgs e)
        {
            panels.Watches.AddWatch(e.Expression);
            panels.FocusPanel(DebuggerPanelKinds.Watches);
        }
    }
}
