using System;
using System.Windows.Controls;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion
{
    /// <summary>
    /// Settings of the parameter info tooltip of an expression text box.
    /// </summary>
    public class ParameterInfoToolTipConfiguration
    {
        public ParameterInfoToolTipConfiguration(Control ownerControl)
        {
            OwnerControl = ownerControl;
        }

        public Control OwnerControl { get; private set; }
    }

    /// <summary>
    /// Base of the code completion controllers of an expression text box.
    /// </summary>
    public abstract class EvaluationCodeCompletionControllerBase : IDisposable
    {
        /// <summary>
        /// The control that hosts the expression text box.
        /// </summary>
        public interface ISite
        {
            void Close();
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// Code completion for an expression text box, with the symbols the debugger resolves in the current scope.
    /// </summary>
    public class EvaluationCodeCompletionController : EvaluationCodeCompletionControllerBase
    {
        public EvaluationCodeCompletionController(ISite site, IScriptDebuggerBase debugger, TextBox expressionTextBox)
        {
            Site = site;
            Debugger = debugger;
            ExpressionTextBox = expressionTextBox;
        }

        protected ISite Site { get; private set; }

        protected IScriptDebuggerBase Debugger { get; private set; }

        protected TextBox ExpressionTextBox { get; private set; }

        protected virtual ICodeCompletionPopup CreateCodeCompletionPopup(CodeCompletionPopupConfiguration configuration)
        {
            return null;
        }

        protected virtual IParameterInfoToolTip CreateParameterInfoToolTip(ParameterInfoToolTipConfiguration configuration)
        {
            return null;
        }
    }
}
