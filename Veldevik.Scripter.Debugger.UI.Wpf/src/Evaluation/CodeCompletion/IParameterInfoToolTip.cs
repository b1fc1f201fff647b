using System.Windows;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;
namespace Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion
{
    /// <summary>
    /// Specifies functionality relating to a tool-tip that provides information about function overloads.
    /// </summary>
    public interface IParameterInfoToolTip
    {
        /// <summary>
        /// Gets a value indicating whether the tool-tip is currently visible to the user.
        /// </summary>
        bool Visible { get; }

        /// <summary>
        /// Gets the preferred size of the tool-tip.
        /// </summary>
        /// <returns>The size of the tool-tip.</returns>
        Size GetPreferredSize();

        /// <summary>
        /// Shows the tool-tip to the user at the given position.
        /// </summary>
        /// <param name="data">
        /// The <see cref="ParameterInfoSymbol" /> that contains parameter info about methods (and method overloads).
        /// </param>
        /// <param name="position">The position where the tool-tip is to be displayed.</param>
        void ShowPopup(ParameterInfoSymbol data, Point position);

        /// <summary>
        /// Closes the tool-tip.
        /// </summary>
        void Close();
    }
}
