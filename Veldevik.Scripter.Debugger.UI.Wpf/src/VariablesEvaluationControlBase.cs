/*
 * Shared base for controls that show evaluation results in a tree. The Debugger setter calls
 * OnDebuggerChanged only when the reference actually changes. A non-null debugger gets a
 * controller built from its expression evaluator and the subclass's ResultsTreeView, while setting
 * null keeps the previous controller.
 */
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Base for variable panes. Its host callbacks are no-ops, and it replaces the tree controller
    /// whenever a debugger is assigned.
    /// </summary>
    public abstract class VariablesEvaluationControlBase : UserControl, EvaluationResultsTreeController.IHost
    {
        private IScriptDebuggerBase? debugger;

        /// <summary>
        /// Hidden from the property grid and not serialised by the designer.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase? Debugger
        {
            get => debugger;
            set
            {
                if (debugger != value)
                {
                    IScriptDebuggerBase? oldValue = debugger;
                    this.debugger = value;
                    OnDebuggerChanged(oldValue, value);
                }
            }
        }

        /// <summary>
        /// Null until a non-null debugger is assigned, so members using it, such as
        /// CancelEvaluationAsync, require that first.
        /// </summary>
        protected EvaluationResultsTreeController TreeController { get; private set; } = default!;

        /// <summary>
        /// Read when the debugger is set, so the subclass must have its tree view ready by then.
        /// </summary>
        protected abstract TreeView ResultsTreeView { get; }

        public Task CancelEvaluationAsync()
        {
            return TreeController.CancelEvaluationAsync();
        }

        void EvaluationResultsTreeController.IHost.OnStateChanged()
        {
        }

        void EvaluationResultsTreeController.IHost.OnNodeExpanded(TreeViewItem node)
        {
        }

        /// <summary>
        /// Overrides should call this base method so the controller is created.
        /// </summary>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase? oldValue, IScriptDebuggerBase? newValue)
        {
            if (newValue != null)
            {
                TreeController = new EvaluationResultsTreeController(
                    newValue.ExpressionEvaluator, ResultsTreeView, this);
            }
        }

        /// <summary>
        /// Wraps action in BeginInit and EndInit on the tree view to batch its changes; exceptions
        /// from either call are swallowed.
        /// </summary>
        protected async Task UpdateResultsTreeView(System.Func<Task> action)
        {
            try
            {
                ResultsTreeView.BeginInit();
            }
            catch
            {
            }

            await action();

            try
            {
                ResultsTreeView.EndInit();
            }
            catch
            {
            }
        }
    }
}
