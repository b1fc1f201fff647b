using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;
using Point = System.Drawing.Point;

namespace Veldevik.Editor.Common.Wpf;

/// <summary>
/// Represents interface for managing and manipulating a script within a code editor.
/// </summary>
/// <remarks>IScriptEdit defines a comprehensive set of methods and properties for performing
/// operations such as text editing, file management, and navigation within the script. It includes operations
/// for cutting, copying, pasting, searching, replacing, and navigating between lines, as well as managing text,
/// positions, and status. This interface is essential for developers implementing custom code editors or script
/// management features in their applications.</remarks>
public interface IScriptEdit
{
    /// <summary>
    /// Occurs when the status of the script editing control changes.
    /// </summary>
    /// <remarks>
    /// Subscribe to this event to receive notifications whenever the editor's status is updated,
    /// allowing you to respond to state changes in real time.
    /// </remarks>
    event EventHandler StatusChanged;

    /// <summary>
    /// Occurs when the text content is changed.
    /// </summary>
    event EventHandler TextChanged;

    /// <summary>
    /// Occurs when the parser used by the editor changes.
    /// </summary>
    event EventHandler ParserChanged;

    /// <summary>
    /// Occurs when the value of the <see cref="IScriptEdit.Modified"/> property changes.
    /// </summary>
    event EventHandler ModifiedChanged;

    /// <summary>
    /// Gets the parent element that hosts the script editing control.
    /// Can be <c>null</c>.
    /// </summary>
    DependencyObject Parent { get; }

    /// <summary>
    /// Gets the context menu that appears when the user right-clicks within the text editor.
    /// </summary>
    ContextMenu DefaultMenu { get; }

    /// <summary>
    /// Gets a value indicating whether the current item can be cut.
    /// </summary>
    bool CanCut { get; }

    /// <summary>
    /// Gets a value indicating whether copy is now available.
    /// </summary>
    bool CanCopy { get; }

    /// <summary>
    /// Gets a value indicating whether paste is now available.
    /// </summary>
    bool CanPaste { get; }

    /// <summary>
    /// Gets a value indicating whether delete is now available.
    /// </summary>
    bool CanDelete { get; }

    /// <summary>
    /// Gets a value indicating whether undo is now available.
    /// </summary>
    bool CanUndo { get; }

    /// <summary>
    /// Gets a value indicating whether redo is now available.
    /// </summary>
    bool CanRedo { get; }

    /// <summary>
    /// Gets or sets the name of the file associated with the script.
    /// </summary>
    string FileName { get; set; }

    /// <summary>
    /// Gets or sets the full text content of the control.
    /// </summary>
    string Text { get; set; }

    /// <summary>
    /// Gets the lines of text that represent the control's status information.
    /// </summary>
    /// <remarks>
    /// Use this property to retrieve the status text displayed by the control.
    /// </remarks>
    string[] StatusText { get; }

    /// <summary>
    /// Gets the current status of the code editing operation.
    /// </summary>
    ScriptCodeEditStatus Status { get; }

    /// <summary>
    /// Gets or sets the position of the caret within the control.
    /// </summary>
    /// <remarks>
    /// The position is represented as a Point, where X and Y indicate the caret's coordinates.
    /// This property can be used to retrieve or update the current caret location, which may be useful for
    /// tasks such as restoring the caret after an operation or custom input handling.
    /// </remarks>
    Point Position { get; set; }

    /// <summary>
    /// Gets a value indicating whether the content has been modified.
    /// </summary>
    /// <remarks>
    /// Use this property to determine if there are unsaved changes in the control or
    /// data source.
    /// </remarks>
    bool Modified { get; }

    /// <summary>
    /// Gets the current line number of the caret.
    /// </summary>
    /// <remarks>
    /// This property can be used to retrieve the position of the caret within the control.
    /// </remarks>
    int CurrentLine { get; }

    /// <summary>
    /// Gets the current character the caret resides on.
    /// </summary>
    int CurrentChar { get; }

    /// <summary>
    /// Gets or sets a value indicating whether the text editing control is in read-only mode.
    /// </summary>
    /// <remarks>
    /// When read-only mode is enabled, the user cannot modify the text within the control.
    /// This property can be used to temporarily or permanently prevent edits to the displayed content.
    /// </remarks>
    bool ReadOnly { get; set; }

    /// <summary>
    /// Applies a predefined template associated with this instance.
    /// </summary>
    /// <returns>
    /// true if the operation is completed successfully; otherwise, false.
    /// </returns>
    bool ApplyTemplate();

    /// <summary>
    /// Attempts to set keyboard focus to the current control or element.
    /// </summary>
    /// <returns>true if the focus was successfully set; otherwise, false.</returns>
    bool Focus();

    /// <summary>
    /// Cuts the currently selected text.
    /// </summary>
    void Cut();

    /// <summary>
    /// Copies the current selection to the clipboard.
    /// </summary>
    void Copy();

    /// <summary>
    /// Pastes the contents of the clipboard into the editor control at the current cursor position.
    /// </summary>
    void Paste();

    /// <summary>
    /// Deletes the current selection or the character at the current cursor position.
    /// </summary>
    void Delete();

    /// <summary>
    /// Selects the entire contents of the text editor.
    /// </summary>
    void SelectAll();

    /// <summary>
    /// Selects the word that contains the current caret position in the text editor.
    /// </summary>
    void SelectWord();

    /// <summary>
    /// Reverts the last text modification in the editor, if undo is enabled.
    /// </summary>
    void Undo();

    /// <summary>
    /// Redoes the last undone operation in the editor.
    /// </summary>
    void Redo();

    /// <summary>
    /// Performs a search operation within the editor content using the current search parameters.
    /// </summary>
    void Search();

    /// <summary>
    /// Performs a search and replace operation within the text editor or content area.
    /// </summary>
    void Replace();

    /// <summary>
    /// Moves the caret to a specific line within the code editor.
    /// </summary>
    void GotoLine();

    /// <summary>
    /// Scrolls the script so that the text location specified by position is visible.
    /// </summary>
    /// <param name="position">A Point representing the x- and y-coordinates that are to be visible.</param>
    /// <param name="centerLine">true if the line in which the position is located should appear in the center of the
    /// screen; false if the default scroll methods should be used.</param>
    void MakeVisible(Point position, bool centerLine);

    /// <summary>
    /// Opens a specified file and loads its contents.
    /// </summary>
    /// <param name="fileName">The name of the file that is to be opened. The file must exist and be accessible.</param>
    void LoadFile(string fileName);

    /// <summary>
    /// Saves the content of the editor to the specified file.
    /// </summary>
    /// <param name="fileName">The full path and name of the file to save the content to.</param>
    void SaveFile(string fileName);

    /// <summary>
    /// Prints the current document.
    /// </summary>
    void Print();

    /// <summary>
    /// Displays a preview of the printed output for the current document.
    /// </summary>
    void PrintPreview();

    /// <summary>
    /// Finds the specified text within the object.
    /// </summary>
    /// <param name="text">The text to locate.</param>
    /// <returns>true if the text is found; otherwise, false.</returns>
    bool Find(string text);

    /// <summary>
    /// Moves the cursor to the specified line number within the code editor.
    /// </summary>
    /// <param name="y">The line number to which the cursor should be moved.</param>
    void MoveToLine(int y);

    /// <summary>
    /// Gets the symbol that is currently under the cursor in the code editor.
    /// </summary>
    /// <returns>A string representing the symbol found at the current cursor position in the
    /// editor.</returns>
    string GetSymbolAtCursor();

    /// <summary>
    /// Retrieves the symbol located at the specified position within the current editor context.
    /// </summary>
    /// <param name="position">The point whose coordinates represent the location of the symbol within the editor.</param>
    /// <returns>An object representing the symbol at the specified position if one is
    /// found; otherwise, null.</returns>
    object? GetSymbolAt(Point position);

    /// <summary>
    /// Moves the caret to the end of the current line.
    /// </summary>
    void MoveLineEnd();

    /// <summary>
    /// Begins an update to the control's appearance, suspending layout and repainting until
    /// <see cref="EndUpdate"/> is called.
    /// </summary>
    /// <returns>The current update count after beginning the update operation.</returns>
    /// <remarks>
    /// Always call <see cref="EndUpdate"/> after BeginUpdate to ensure the control is restored to a normal state.
    /// Calling this method multiple times nests update operations; the control will not repaint until the update
    /// count returns to zero.
    /// </remarks>
    int BeginUpdate();

    /// <summary>
    /// Completes the update process and restores the control to its previous state.
    /// </summary>
    /// <returns>The current update count after completing the update operation.</returns>
    /// <remarks>Call this method after suspending layout logic and repainting, typically following a
    /// call to the corresponding BeginUpdate method. Failure to call this method as a matching partner to
    /// BeginUpdate can leave the control in an unusable state and prevent further layout and repaint operations.
    /// EndUpdate must be called the same number of times as BeginUpdate in order to restore the control to normal
    /// behavior. Generally, it is recommended to use a try/finally block to ensure that this method is called.</remarks>
    int EndUpdate();

    /// <summary>
    /// Retrieves the text content of the line at the specified zero-based index.
    /// </summary>
    /// <param name="index">The zero-based index of the line to retrieve.</param>
    /// <returns>The text content of the specified line, or an empty string if the line is empty.</returns>
    string GetLine(int index);

    /// <summary>
    /// Finds the declaration associated with the current context.
    /// </summary>
    /// <returns>A <see cref="SymbolLocation"/> representing the declaration if found; otherwise,
    /// an empty <see cref="SymbolLocation"/> if no declaration could be located.</returns>
    SymbolLocation FindDeclaration();

    /// <summary>
    /// Finds the declaration associated with the symbol at the specified position, optionally including
    /// declarations from non-source files.
    /// </summary>
    /// <param name="position">The position, specified as a <see cref="Point"/>, for which to
    /// locate the declaration.</param>
    /// <param name="includeNonSource">Indicates whether non-source files should be considered when searching for the
    /// declaration;
    /// set to <see langword="true"/> to include non-source files, or <see langword="false"/> to restrict the search to
    /// source files only.
    /// The default is <see langword="false"/>.</param>
    /// <returns>A <see cref="SymbolLocation"/> representing the symbol declaration at the specified position, or an empty
    /// <see cref="SymbolLocation"/> if no declaration is found.</returns>
    SymbolLocation FindDeclaration(Point position, bool includeNonSource = false);

    /// <summary>
    /// Asynchronously finds the declaration for the current symbol.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation. The task result contains the <see
    /// cref="SymbolLocation"/>
    /// of the declaration if found; otherwise, an empty <see cref="SymbolLocation"/>.</returns>
    Task<SymbolLocation> FindDeclarationAsync();

    /// <summary>
    /// Asynchronously finds the declaration for the symbol at the specified position, optionally including
    /// non-source declarations.
    /// </summary>
    /// <param name="position">The position, represented as a <see cref="Point"/>, at which to search for
    /// the declaration.</param>
    /// <param name="includeNonSource">A value indicating whether the search should include declarations from non-source files; set to
    /// <see langword="true"/> to include non-source declarations, or <see langword="false"/> to search only source code.
    /// The default is <see langword="false"/>.</param>
    /// <returns>A task that, when completed, contains the <see cref="SymbolLocation"/> of the found declaration or an
    /// empty <see cref="SymbolLocation"/> if no declaration is found.</returns>
    Task<SymbolLocation> FindDeclarationAsync(Point position, bool includeNonSource = false);

    /// <summary>
    /// Locates all references to the symbol at the specified position and populates the provided collection with the
    /// results.
    /// </summary>
    /// <param name="position">The position in the document for which to search for references.</param>
    /// <param name="references">A collection that will be populated with the ranges of all located symbol references.</param>
    /// <returns>The number of references found and added to the collection.</returns>
    int FindReferences(Point position, IRangeList references);

    /// <summary>
    /// Asynchronously finds all references to the symbol at the specified position and populates the provided
    /// collection with their locations.
    /// </summary>
    /// <param name="position">The position in the document for which to locate references.</param>
    /// <param name="references">A collection that will be populated with the ranges of all references found for the specified position.</param>
    /// <returns>A task that represents the asynchronous search operation. The task result contains the number of
    /// references found.</returns>
    Task<int> FindReferencesAsync(Point position, IRangeList references);

    /// <summary>
    /// Locates all implementations of the symbol at the specified position and populates the provided collection with
    /// references to those implementations.
    /// </summary>
    /// <param name="position">The position in the document where the symbol of interest is located.</param>
    /// <param name="references">A collection that will be populated with references to the found implementations.</param>
    /// <returns>The number of implementations found and added to the <paramref name="references"/> collection.</returns>
    int FindImplementations(Point position, IRangeList references);

    /// <summary>
    /// Asynchronously finds all implementations of the symbol at the specified position and populates the provided
    /// collection with the results.
    /// </summary>
    /// <param name="position">The position in the document where the symbol of interest is located.</param>
    /// <param name="references">A collection that will be populated with the locations of all found implementations.</param>
    /// <returns>A task that represents the asynchronous find operation. The task result contains the number of implementations
    /// found.</returns>
    Task<int> FindImplementationsAsync(Point position, IRangeList references);

    /// <summary>
    /// Jumps to the declaration of the current symbol in the editor.
    /// </summary>
    void JumpToDeclaration();
}
