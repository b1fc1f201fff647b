using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;
namespace Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion
{
    /// <summary>
    /// Specifies how the selection in a code completion popup is changed.
    /// </summary>
    public enum ChangePopupSelectionCommand
    {
        /// <summary>
        /// Moves the selection up one item.
        /// </summary>
        Up,

        /// <summary>
        /// Moves the selection down one item.
        /// </summary>
        Down,

        /// <summary>
        /// Moves the selection up one view's worth of items.
        /// </summary>
        PageUp,

        /// <summary>
        /// Moves the selection down one view's worth of items.
        /// </summary>
        PageDown,
    }

    /// <summary>
    /// Specifies functionality for a code completion popup that is displayed while debugging. It contains the code
    /// completion options that are valid at the user's current location in the expression editor.
    /// </summary>
    public interface ICodeCompletionPopup
    {
        /// <summary>
        /// Gets a value indicating whether the code completion window is currently visible to the user.
        /// </summary>
        bool Visible { get; }

        /// <summary>
        /// Closes the code completion popup.
        /// </summary>
        void Close();

        /// <summary>
        /// Sets the items to be contained in the popup.
        /// </summary>
        /// <param name="items">
        /// The symbols contained in the popup.
        /// </param>
        void SetItems(IEnumerable<Symbol> items);

        /// <summary>
        /// Gets the items of the popup.
        /// </summary>
        /// <returns>The items of the popup.</returns>
        IEnumerable<string> GetItems();

        /// <summary>
        /// Gets the currently selected item in the popup, or null if there is nothing selected.
        /// </summary>
        /// <returns>The currently selected item in the popup; or null if nothing is currently selected.</returns>
        string GetSelectedItem();

        /// <summary>
        /// Changes the current selection.
        /// </summary>
        /// <param name="command">
        /// The command that decides what happens to the current selection.
        /// </param>
        void ChangeSelection(ChangePopupSelectionCommand command);

        /// <summary>
        /// Shows the code completion popup at the specified position.
        /// </summary>
        /// <param name="ownerControl">
        /// The Windows Presentation Foundation (WPF) control that serves as the logical parent of the popup.
        /// </param>
        /// <param name="position">The position, on screen, of where the popup is to be displayed.
        /// </param>
        void Show(Control ownerControl, Point position);
    }
}
