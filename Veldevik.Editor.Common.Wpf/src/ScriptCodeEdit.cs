using Veldevik.Editor.Wpf;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Drawing;
using System.Windows.Controls;
using Veldevik.Common;
using System.ComponentModel;
using Veldevik.Common.Wpf;

namespace Veldevik.Editor.Common.Wpf;

/// <summary>
/// Represents a script editor.
/// </summary>
public class ScriptCodeEdit : TextEditor, IScriptEdit
{
    /// <summary>
    /// Initializes static properties of the <see cref="ScriptCodeEdit"/> class.
    /// </summary>
	static ScriptCodeEdit()
	{
		// Keys are lower-case extensions with the leading dot, such as ".cs", because UpdateLexer
		// looks them up in that form.
		Parsers = new Dictionary<string, Type>();
	}

    /// <summary>
    /// Initializes a new instance of the <see cref="ScriptCodeEdit"/> class.
    /// </summary>
	public ScriptCodeEdit()
	{
		SourceStateChanged += OnSourceStateChanged;
        Selection.SelectionChanged += OnSelectionChanged;

		Outlining.AllowOutlining = true;
		HighlightReferences = true;
		HighlightSymbolReferences = true;
		LineModificatorsVisible = true;

		// Basing the style on TextEditor's own style keeps the base look for this derived type.
		// FindResource throws if that style is missing.
		Style = new Style(GetType(), FindResource(typeof(TextEditor)) as Style);
		Lines.UseSpaces = true;
	}

    /// <summary>
    /// Occurs after status has been changed.
    /// </summary>
	public new event EventHandler? StatusChanged;

    /// <summary>
    /// Occurs when parser has been changed.
    /// </summary>
	public new event EventHandler? ParserChanged;

	/// <summary>
	/// Gets if text has been modified. 
	/// </summary>
    public new bool Modified => Source.Modified;

    /// <summary>
    /// Gets or sets input text source.
    /// </summary>
    public override ITextSource Source
	{
		get
		{
			return base.Source;
		}

		set
		{
			var oldTextSource = base.Source;
			// The lexer is released only when the editor's own InnerTextSource is replaced by a
			// different source. Assigning the same source again keeps the lexer.
			if (oldTextSource == InnerTextSource &&
				(oldTextSource != value))
			{
				ReleaseLexer();
			}

			base.Source = value;

			// A lexer is created only when none is attached and a source exists; it is chosen from
			// that source's file name.
			if (Lexer is null && value is not null)
			{
				UpdateLexer();
			}
		}
	}

	/// <summary>
	/// Gets or sets file name. 
	/// </summary>
    public string FileName
    {
        get
        {
			if (Source is null)
				return string.Empty;
			
            return Source.FileName;
        }

        set
       {
			// Setting the same name returns early, so the lexer is not rebuilt. Without a source,
			// the name is dropped.
			if (FileName == value)
				return;
			
			if (Source is not null)
			{
				Source.FileName = value;
				UpdateLexer();
			}
        }
    }
    
    /// <summary>
    /// Gets the index of current line.
    /// </summary>
    public int CurrentLine => Position.Y;

	/// <summary>
    /// Gets the position within current line.
    /// </summary>
    public int CurrentChar => Position.X;

    /// <summary>
    /// Gets status text.
    /// </summary>
    /// <returns>Status text array.</returns>
    public string[] StatusText
    {
        get
        {
            // Line and column are shown one-based. Read-only takes precedence over modified, so
            // only one of the two appears.
            return new string[]{
                string.Format(StringConsts.StatusText, Position.Y + 1, Position.X + 1),
                Source.ReadOnly? StringConsts.StatusReadOnly : Source.Modified? StringConsts
					.           StatusModified : string.Empty,
                Source.Overwrite? StringConsts.StatusOverwrite : string.Empty
            };
        }
    }
    
    /// <summary>
    /// Gets status text.
    /// </summary>
    /// <returns>Status text array.</returns>
    public ScriptCodeEditStatus Status
	{
		get
		{
			return new ScriptCodeEditStatus(
                string.Format(StringConsts.StatusText, Position.Y + 1, Position.X + 1),
                Source.ReadOnly ? StringConsts.StatusReadOnly : Source.Modified ?
                StringConsts.StatusModified : string.Empty,
                Source.Overwrite ? StringConsts.StatusOverwrite : string.Empty);
		}
	}

    /// <summary>
    /// Gets or sets a TextEditor parser.
    /// </summary>
    public static CreateParserFunc? CreateParserFunc { get; set; }

    /// <summary>
    /// Selects entire text.
    /// </summary>
    public void SelectAll()
    {
        Selection.SelectAll();
    }

    /// <summary>
    /// Selects word surrounding caret.
    /// </summary>
    public void SelectWord()
    {
        Selection.SelectWord();
    }

    /// <summary>
    /// Undoes the last operation.
    /// </summary>
    public void Undo()
    {
        Source.Undo(false);
    }

    /// <summary>
    /// Redoes the last operation.
    /// </summary>
    public void Redo()
    {
        Source.Redo();
    }

    /// <summary>
    /// Begins lines update.
    /// </summary>
    /// <returns>Return value shows update level.</returns>
    public int BeginUpdate()
    {
        return Source.BeginUpdate();
    }

    /// <summary>
    /// Ends lines update.
    /// </summary>
    /// <returns>Return value shows update level.</returns>
    public int EndUpdate()
    {
        return Source.EndUpdate();
    }

    /// <summary>
    /// Saves text to a file.
    /// </summary>
    /// <param name="fileName">File name to save.</param>
    public void SaveFile(string fileName)
    {
        Source.SaveFile(fileName);
    }

	/// <summary>
	/// Gets or sets available parsers. 
	/// </summary>
	public static IDictionary<string, Type> Parsers { get; private set; }

    /// <summary>
    /// Loads file into the TextEditor.
    /// </summary>
    /// <param name="fileName">File name.</param>
    public void LoadFile(string fileName)
    {
		// The file name is set first so the lexer matches the new extension before the text loads.
		// Prepare runs after loading so the parser sees the full text.
		FileName = fileName;
        Source.LoadFile(fileName);
        if (Lexer is ISyntaxParser)
        {
            ((ISyntaxParser)Lexer).Prepare(fileName, (IStringList)Lines, PrepareReason.Load);
        }
    }

    /// <summary>
    /// Executes "Goto line" dialog.
    /// </summary>
    public void GotoLine()
    {
        int result = Position.Y;

        // result starts as the zero-based current line. The caret moves only if the dialog is
        // confirmed.
        if (GotoLineDialog.Execute(this, Lines.Count, ref result))
        {
            MoveToLine(result);
        }
    }

    /// <summary>
    /// Prints text.
    /// </summary>
    public void Print()
    {
        Printing.Print();
    }

    /// <summary>
    /// Shows "Print preview" dialog.
    /// </summary>
    public void PrintPreview()
    {
        Printing.ExecutePrintPreviewDialog(Parent);
    }

    /// <summary>
    /// Gets symbol at the cursor position.
    /// </summary>
    /// <returns>Symbol at cursor.</returns>
    public string GetSymbolAtCursor()
    {
        // The quick-info request is made synchronous and silent (no delay, no async, no
        // notification) so args.Provider is filled by the time ExecuteCodeCompletion returns.
        CodeCompletionArgs args = new();
        args.Init(CodeCompletionType.QuickInfo, Position);
        args.ToolTip = true;
        args.Interval = 0;
        args.Notify = false;
        args.AllowAsync = false;

        ExecuteCodeCompletion(args);

        IQuickInfo? info = args.Provider as IQuickInfo;
        // When there is no quick-info provider, for example with no parser or no symbol, the
        // result is an empty string.
        if (info is null)
            return string.Empty;

        return info.Symbol;
    }

    /// <summary>
    /// Gets the symbol at specified position.
    /// </summary>
    /// <param name="position">Position of the symbol to found.</param>
    /// <returns>
    /// Returns a symbol at the specified position if found; otherwise null.
    /// </returns>
    public object? GetSymbolAt(System.Drawing.Point position)
    {
        SymbolLocation? res = (Lexer as ISyntaxParser)?.FindDeclaration(position, true);

        if (res is null)
            return null;

        return res.Symbol;
    }

    /// <summary>
    /// Gets the text at the specified line.
    /// </summary>
    /// <param name="index">Index of the line of the text to found.</param>
    /// <returns>The text at the specified line.</returns>
    public new string GetLine(int index)
    {
        return Lines[index];
    }
    
    /// <summary>
    /// Called when selection has been changed.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="e">Event arguments.</param>
    protected void OnSelectionChanged(object? sender, EventArgs e)
    {
        // Selection changes move the caret, which changes the position shown in StatusText.
        if (StatusChanged != null)
            StatusChanged(this, e);
    }

    /// <summary>
    /// Called when source state has been changed.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="e">Event arguments.</param>
    protected void OnSourceStateChanged(object? sender, NotifyEventArgs e)
    {
        // The source state holds the read-only, modified and overwrite flags that StatusText
        // reports.
        if (StatusChanged != null)
            StatusChanged(this, e);
    }

    /// <summary>
    /// Called when parser has been changed.
    /// </summary>
    protected virtual void OnParserChanged()
    {
        if (ParserChanged != null)
            ParserChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Releases lexer (syntax highlighter, parser).
    /// </summary>
    protected virtual void ReleaseLexer()
    {
        // Lexer is cleared before disposal, so the editor never holds a disposed lexer.
        IDisposable? disp = Lexer as IDisposable;
        Lexer = null;
        if (disp != null)
        {
            disp.Dispose();
        }
    }

    /// <summary>
    /// Updates lexer according to the current file name.
    /// </summary>
	protected virtual void UpdateLexer()
	{
		ReleaseLexer();
		// Lower-casing lets "Script.CS" find the ".cs" entry. An empty FileName gives an empty
		// extension, which matches only if it is registered.
		string fileExt = Path.GetExtension(FileName).ToLower();
		
		// XML and resource files always use the built-in XmlParser, whatever Parsers contains.
		if (fileExt == ".xml" || fileExt == ".resx")
        {
            Lexer = new XmlParser();
		}
        else
        {
            Type? type;
            if (Parsers.TryGetValue(fileExt, out type))
            {
				// A registered CreateParserFunc takes precedence over Activator, which needs a
				// public parameterless constructor. A type that is not an ILexer leaves Lexer
				// null.
				if (CreateParserFunc != null)
					Lexer = CreateParserFunc(type);
				else
					Lexer = Activator.CreateInstance(type) as ILexer;
			}
		}

        // Only syntax parsers are given the file name.
        if (Lexer is ISyntaxParser)
			((ISyntaxParser)Lexer).FileName = FileName;
	}

    /// <summary>
    /// IScriptEdit members are implemented explicitly and forward to the TextEditor members of the
    /// same name.
    /// </summary>
    event EventHandler? IScriptEdit.ModifiedChanged
    {
        add
        {
            ModifiedChanged += value;
        }

        remove
        {
            ModifiedChanged -= value;
        }
    }

    DependencyObject? IScriptEdit.Parent => Parent;

    ContextMenu? IScriptEdit.DefaultMenu => DefaultMenu;

    bool IScriptEdit.CanCut => CanCut;

    bool IScriptEdit.CanCopy => CanCopy;

    bool IScriptEdit.CanPaste => CanPaste;

    bool IScriptEdit.CanDelete => CanDelete;

    bool IScriptEdit.CanUndo => CanUndo;

    bool IScriptEdit.CanRedo => CanRedo;

	string IScriptEdit.Text
	{
		get => Text;
		set => Text = value;
	}

	bool IScriptEdit.ApplyTemplate() => ApplyTemplate();

    void IScriptEdit.Cut() => Cut();

    void IScriptEdit.Copy() => Copy();

    void IScriptEdit.Paste() => Paste();

    void IScriptEdit.Delete() => Delete();

    void IScriptEdit.Search() => Search();

    void IScriptEdit.Replace() => Replace();
}

/// <summary>
/// Represents a status for script code editor.
/// </summary>
public class ScriptCodeEditStatus
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ScriptCodeEditStatus"/> class.
    /// </summary>
    /// <param name="position">Position.</param>
    /// <param name="modified">Modified.</param>
    /// <param name="overwrite">Overwrite.</param>
    public ScriptCodeEditStatus(string position, string modified, string overwrite)
    {
        // Each value is display text; an empty string means the flag is off.
        Position = position;
        Modified = modified;
        Overwrite = overwrite;
    }

    /// <summary>
    /// Gets position.
    /// </summary>
    public string Position { get; }

    /// <summary>
    /// Gets modified of the code editor.
    /// </summary>
    public string Modified { get; }

    /// <summary>
    /// Gets overwrite of the code editor.
    /// </summary>
    public string Overwrite { get; }
}
