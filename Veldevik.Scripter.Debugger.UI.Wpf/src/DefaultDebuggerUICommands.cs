/*
 * Gives WPF implementations of the two evaluate commands on top of the base default commands.
 * Evaluating an expression and evaluating the current exception both open the same modal
 * evaluation dialog for the debugger, differing only in one flag.
 */
using System.Windows;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.UI.Wpf.Evaluation;
using Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion;
using Veldevik.Scripter;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    public class DefaultDebuggerUICommands : BaseDefaultDebuggerUICommands
    {
        public DefaultDebuggerUICommands(IScriptDebuggerBase? debugger)
            : base(debugger)
        {
        }

        public override bool EvaluateExpression()
        {
            return this.EvaluateCore(false);
        }

        public override bool EvaluateCurrentException()
        {
            return this.EvaluateCore(true);
        }

        /// <summary>
        /// Returns false without a debugger, so callers know the command was not handled. Otherwise
        /// it returns true once the dialog closes, whatever the user did in it.
        /// </summary>
        protected virtual bool EvaluateCore(bool evaluateCurrentException)
        {
            if (this.Debugger == null)
                return false;

            // The custom completion option gives the dialog a factory that builds an
            // EvaluationCodeCompletionController for its site, debugger and text box.
            EvaluateDialog dlg = new EvaluateDialog(EvaluateDialog.CodeCompletionOptions.Custom(delegate (EvaluationCodeCompletionControllerBase.ISite s, IScriptDebuggerBase d, System.Windows.Controls.TextBox tb)
            {
                return new EvaluationCodeCompletionController(s, d, tb);
            }));

            dlg.Debugger = this.Debugger;
            dlg.EvaluateCurrentException = evaluateCurrentException;
            dlg.ShowDialog();
            return true;
        }
    }
}
