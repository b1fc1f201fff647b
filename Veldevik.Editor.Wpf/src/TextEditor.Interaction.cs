/*
 * Handles the editor's mouse and menu interaction and its code-completion plumbing. A mouse press
 * is hit-tested first, then routed to outlining, the minimap, the code-action gutter image, the
 * gutter and bookmarks, or the caret and selection logic. The press leaves a selection state and a
 * few fields (needStartDrag, startDragPos, urlAtCursor, lbuttonClicks) that the release handler
 * reads to finish a selection, collapse an unused drag, or follow a Ctrl+clicked URL. Typed
 * characters may start completion through the parser or the configured trigger characters, and
 * accepted completions, snippets and code actions are written back inside one source update. The
 * rest builds the default context menu, loads gutter images and forwards property and position
 * changes to the subsystems.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using WpfColor = System.Windows.Media.Color;
using WpfRectangle = System.Windows.Rect;
using SysPoint = System.Drawing.Point;
using Size = System.Windows.Size;
using System.Windows.Automation.Peers;
using System.Windows.Threading;
using static Veldevik.Editor.Wpf.CodeCompletionBox;
using System.Linq;
using System.Windows.Media.TextFormatting;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using SDColor = System.Drawing.Color;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// Provides error information.
    /// </summary>
    public partial class TextEditor
    {
        /// <summary>
        /// Starts triple click timer.
        /// </summary>
        protected void StartTripleClickTimer()
        {
            // The timer is created once and reused. Its interval equals the system double-click
            // time, and its Tick handler resets the click count.
            if(tripleClickTimer == null)
            {
                tripleClickTimer = new DispatcherTimer();
                tripleClickTimer.Interval = TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime);
                tripleClickTimer.Tick += new EventHandler(DoTripleClick);
            }

            // Enables the timer for every counted press. When it ticks, DoTripleClick clears
            // lbuttonClicks, so a third click has to arrive before that happens.
            tripleClickTimer.IsEnabled = true;
        }

        /// <summary>
        /// Stop triple click timer
        /// </summary>
        protected void StopTripleClickTimer()
        {
            if(tripleClickTimer != null) tripleClickTimer.Stop();
            // Resetting the counter here means every path that stops the timer, whether by timeout
            // or after a completed triple click, starts the next sequence from zero.
            lbuttonClicks = 0;
        }

        /// <summary>
        /// On triple click timer event.
        /// </summary>
        protected void DoTripleClick(object? sender, EventArgs e)
        {
            // A tick means no further click came in time, so the current click sequence is
            // abandoned.
            StopTripleClickTimer();
        }

        /// <inheritdoc/>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // The press is marked handled so that containing elements do not also act on it.
            e.Handled = true;

            // This is cleared on every press and set again only when a press lands inside an
            // existing selection that may be dragged.
            needStartDrag = false;

            var info = new HitTestInfo();
            var pt = e.GetPosition(ContentArea);
            // The hit test classifies the point into flags (outline image, minimap, gutter,
            // bookmark, gutter image and so on) that decide which branch below handles the press.
            GetHitTest(pt, info);

            // A left click on an outline image toggles that region and returns before the mouse is
            // captured or focus is taken.
            if(e.ChangedButton == MouseButton.Left && (info.HitTest & HitTest.OutlineImage) != 0)
            {
                var index = info.OutlineIndex;
                if(Outlining.IsExpanded(index))
                    Outlining.Collapse(index);
                else
                    Outlining.Expand(index);
                return;
            }

            // Capturing keeps move and release events coming to the editor even when the pointer
            // leaves it. OnMouseUp releases the capture.
            Mouse.Capture(this);
            bool isMinimap = (info.HitTest & HitTest.Minimap) != 0;

            Focus();

            if(isMinimap)
            {
                // Only the left and right Ctrl keys are checked here.
                bool isCtrlShiftDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

                // Dragging the minimap needs three things: dragging must be allowed, the press
                // must be on the minimap border, and Ctrl must be held. Any other press on the
                // minimap is passed to its OnClick.
                if(minimap.AllowDrag && minimap.ContainsBorder((int)pt.X, (int)pt.Y)
                    && isCtrlShiftDown)
                {
                    CloseMinimapHint();
                    minimap.IsDragging = true;
                    return;
                }

                minimap.OnClick(new SysPoint((int)pt.X, (int)pt.Y));
                return;
            }

            var point = e.GetPosition(ContentArea);
            bool isLineEnd = false;
            // ScreenToText also reports through the ref flag whether the point maps to the end of
            // a display line. That flag is applied to displayLines before the caret moves.
            var pos = ScreenToText(point.X, point.Y, ref isLineEnd);

            // The caret moves for every button except the right one. A right press moves it only
            // when MoveOnRightButton is set and the press falls outside the selection, so
            // right-clicking a selection keeps it for the context menu.
            bool SetPosition = e.ChangedButton != MouseButton.Right ||
                ((NavigateOptions & NavigateOptions.MoveOnRightButton) != 0 && !selection.IsPosInSelection(pos));

            // Selection-changing behaviour on a left press is switched off as a whole when
            // NoDeselectOnClick is set.
            bool deselect = e.ChangedButton == MouseButton.Left &&
                (SelectionOptions.NoDeselectOnClick & selection.Options) == 0;

            bool isDblClick = e.ChangedButton == MouseButton.Left && e.ClickCount == 2;

            // Despite the name, this only means a left press with Ctrl held. It gates URL
            // detection and Ctrl+click word selection.
            bool canSetBookMark = e.ChangedButton == MouseButton.Left &&
                (Keyboard.Modifiers & ModifierKeys.Control) != 0;

            // True when no mouse-driven selection, word selection or drag is already in progress.
            bool isNoneMouseState = selection.SelectionState == SelectionState.None;

            // A press inside the current selection with drag-and-drop allowed is a possible drag
            // start, so the selection must not be cleared.
            bool startDragKeepSelection = isNoneMouseState &&
                selection.IsPosInSelection(pos) && (SelectionOptions.NoDragDrop & selection.Options) == 0;

            bool isGutter = (info.HitTest & HitTest.Gutter) != 0;

            // Kept in a field because OnMouseUp checks it before following a Ctrl+clicked URL.
            urlAtCursor = canSetBookMark && hyperText.IsUrlAtPoint(point.X, point.Y);

            // Clicks are counted toward a triple click only when triple-click line selection is on
            // and double-click line selection is off, for a deselecting left press outside the
            // gutter. WPF reports ClickCount 1, 2, 3 for successive presses, so the total goes 1,
            // then 3, then 6. The third press is the first to reach the limit of 4 tested below.
            if((SelectionOptions.SelectLineOnDblClick & Selection.Options) == 0 &&
                (SelectionOptions.SelectLineOnTripleClick & Selection.Options) != 0 &&
                e.ChangedButton == MouseButton.Left && deselect && (info.HitTest & HitTest.Gutter) == 0)
            {
                StartTripleClickTimer();
                lbuttonClicks += e.ClickCount;
            }

            // A double click on an outline button only expands the region. It never collapses it.
            if(isDblClick && (info.HitTest & HitTest.OutlineButton) != 0)
            {
                Outlining.Expand(info.OutlineIndex);
                return;
            }

            // A press on the code-action image in the gutter opens the code-action list when a
            // code-action position is known, and returns either way.
            if((info.HitTest & HitTest.GutterImage) != 0 && info.GutterImage == CodeActionImageIndex)
            {
                if(codeActionPos.X >= 0 && codeActionPos.Y >= 0)
                {
                    // The display line under the pointer is the number of lines fitting above
                    // point.Y plus the rounded vertical scroll origin. DisplayToScreen turns that
                    // line into the screen point whose Y anchors the list.
                    var originPoint = DisplayToScreen(0, GetLinesInHeight(point.Y)
                        + (int)Math.Round(scrolling.WindowOriginY));

                    var origin = TextView.TranslatePoint(point, TextView.CodeActionLayer);
                    // With code actions on the gutter the list starts at X = 1. Otherwise X is the
                    // difference between the point and its translation into the code-action layer,
                    // clamped at 0.
                    var screenX = CodeActionsOnGutter ? 1 : Math.Max(0, point.X - origin.X);
                    var screenPos = new SysPoint((int)screenX, (int)originPoint.Y + 1);
                    CompleteCodeActions(codeCompletionArgs, codeActionPos, codeActionStartPos, codeActionEndPos, screenPos);
                }

                return;
            }

            // Reached on the third click of a counted sequence. The line is selected, the counter
            // is reset through StopTripleClickTimer, and the SelectWord state lets OnMouseUp end
            // the selection without clearing it.
            if(deselect && lbuttonClicks >= 4)
            {
                selection.SelectLineOnTrippleClick();
                StopTripleClickTimer();
                selection.SelectionState = SelectionState.SelectWord;
                return;
            }

            // Double clicks are excluded so that Shift+double-click is handled by the word or line
            // selection further down.
            bool processClick = deselect && !isDblClick;

            // Shift+click extends the selection. If nothing is selected yet, both ends are
            // anchored at the caret before it moves, and OnSelect takes over from there. The
            // return skips the caret-moving block.
            if(processClick && (Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                if(selection.IsEmpty)
                    selection.UpdateSelRange(Position, Position);
                selection.SelectionState = SelectionState.Select;
                selection.OnSelect(this, null);
                return;
            }

            if(SetPosition)
            {
                displayLines.LineEnd = isLineEnd;
                // Clearing the selection and moving the caret happen inside one selection update
                // and one display-line update. The finally block re-enables both in reverse order
                // even if setting Position throws.
                selection.BeginUpdate();
                displayLines.DisableUpdate();
                try
                {
                    // The selection is cleared for a deselecting left press, or for a right press
                    // outside the selection. It is kept for double clicks, while a mouse selection
                    // is in progress, and when the press may start a drag of the selection.
                    bool clear = ((deselect && e.ChangedButton != MouseButton.Right) ||
                        (e.ChangedButton == MouseButton.Right
                        && !selection.IsPosInSelection(pos))) && !isDblClick
                        && isNoneMouseState && !startDragKeepSelection;
                    if(clear)
                        Selection.Clear();
                    Position = pos;
                }
                finally
                {
                    displayLines.EnableUpdate();
                    selection.EndUpdate();
                }
            }

            if((info.HitTest & HitTest.Gutter) != 0)
            {
                // The gutter item is located with coordinates relative to the editor. The event
                // carries the caret line, which has already moved if SetPosition was true.
                var gutterVisualItem = TextView.GutterLayer.TryGetVisualItemAtPoint(
                    e.GetPosition(this));
                if(gutterVisualItem != null)
                {
                    OnGutterItemMouseDown(this, new GutterMouseButtonEventArgs(e, Position.Y,
                        gutterVisualItem.ItemRect,
                        e.GetPosition(TextView.GutterLayer)));
                }

                // Clearing deselect stops the selection logic below from starting a selection from
                // a gutter press.
                deselect = false;

                // A ClickCount of 1 raises the gutter click. Any higher count raises the
                // double-click event.
                if(e.ClickCount == 1)
                    OnGutterClick(this, new EventArgs());
                else
                    OnGutterDlbClick(this, new EventArgs());

                if((info.HitTest & HitTest.BookMark) != 0)
                {
                    // The bookmark is matched by the gutter image index that was hit and the text
                    // line of the press.
                    IBookMark bookMark = Source.BookMarks.FindBookMark(info.GutterImage, pos.Y);
                    if(bookMark != null)
                    {
                        if(e.ClickCount == 1)
                            Source.BookMarks.OnClick(bookMark);
                        else
                            Source.BookMarks.OnDoubleClick(bookMark);
                    }
                }
            }

            if(deselect)
            {
                // A double click selects the whole line when SelectLineOnDblClick is set, or
                // otherwise the word at the caret. DeselectOnDblClick or NoSelectOnDblClick turns
                // this off.
                if(isDblClick
                    && (selection.Options & SelectionOptions.DeselectOnDblClick) == 0
                    && (SelectionOptions.NoSelectOnDblClick & selection.Options) == 0)
                {
                    if((SelectionOptions.SelectLineOnDblClick & selection.Options) != 0)
                        selection.SelectLine();
                    else
                    {
                        // The selection start is taken before the word is selected, and
                        // StartSelection is called after, so that following mouse moves extend
                        // from the word.
                        selection.UpdateSelStart(false);
                        selection.SelectWord();
                        selection.StartSelection();
                    }
                    selection.SelectionState = SelectionState.SelectWord;
                    return;
                }

                if(isNoneMouseState)
                {
                    // Ctrl+click selects the word only when SelectWordOnCtrlClick is set, the
                    // press is not on a URL or the gutter, and it falls outside the current
                    // selection.
                    if(canSetBookMark && !urlAtCursor && !isGutter
                        && (Selection.Options & SelectionOptions.SelectWordOnCtrlClick) != 0
                        && !Selection.IsPosInSelection(pos))
                    {
                        selection.UpdateSelStart(false);
                        selection.SelectWord();
                        selection.StartSelection();
                        selection.SelectionState = SelectionState.SelectWord;
                        return;
                    }
                    if(startDragKeepSelection)
                    {
                        // The selection is kept but no longer extended. needStartDrag and
                        // startDragPos record the press so a later drag can begin there. If no
                        // drag happens, OnMouseUp clears the selection.
                        selection.EndSelection();
                        selection.SelectionState = SelectionState.Drag;
                        needStartDrag = true;
                        startDragPos = point;
                    }
                    else
                    {
                        selection.Clear();
                        selection.SelectionState = SelectionState.Select;
                        // A new selection starts here unless beyond-end-of-file navigation is on
                        // and the press lies on or below the line count.
                        if((NavigateOptions & NavigateOptions.BeyondEof) == 0 || pos.Y < Lines.Count)
                            selection.StartSelection();
                    }
                    selection.UpdateSelStart(false);
                }
            }
            else if(e.ChangedButton == MouseButton.Right)
            {
                // A right press ends any selection still in progress so that mouse moves no longer
                // extend it.
                if(selection.SelectionState != SelectionState.None)
                    selection.EndSelection();
            }
        }

        /// <inheritdoc/>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // Releases the capture taken in OnMouseDown, whichever button is released.
            Mouse.Capture(null);

            var point = e.GetPosition(ContentArea);

            if(e.ChangedButton == MouseButton.Left)
            {
                switch(selection.SelectionState)
                {
                    // With no selection in progress, a left release clears the selection unless it
                    // happens on the code-action gutter image, which keeps the selection for the
                    // code-action list.
                    case SelectionState.None:
                        var info = new HitTestInfo();
                        var p = e.GetPosition(ContentArea);
                        GetHitTest(p, info);
                        if((info.HitTest & HitTest.GutterImage) == 0
                            || info.GutterImage != CodeActionImageIndex)
                            selection.Clear();
                        break;
                    case SelectionState.Drag:
                        // needStartDrag still being set means the press inside the selection never
                        // became a drag, so a plain click there collapses the selection.
                        if(needStartDrag)
                            selection.Clear();
                        selection.SelectionState = SelectionState.None;
                        break;
                    case SelectionState.Select:
                    case SelectionState.SelectLine:
                        selection.EndSelection();
                        // A mouse selection that ends on a position that is not a valid selection
                        // point is discarded.
                        if(!selection.IsValidSelectionPoint(Position))
                            selection.Clear();
                        break;
                    case SelectionState.SelectWord:
                        // The state is reset before EndSelection is called here, unlike the Select
                        // case, where EndSelection runs with the state unchanged.
                        selection.SelectionState = SelectionState.None;
                        selection.EndSelection();
                        break;
                }

                // Ctrl+release over a bookmark that carries a non-empty URL follows that URL and
                // skips the handling below.
                if(mouseBookMark != null && selection.SelectionState == SelectionState.None)
                {
                    if(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        string url = mouseBookMark.Url;
                        if(url != null && url != string.Empty)
                        {
                            hyperText.UrlJump(url);
                            return;
                        }
                    }
                }

                needStartDrag = false;

                // While symbol references are highlighted, a release clears them and starts
                // jumping to the declaration. The return skips the URL and minimap handling.
                if(HighlightSymbolReferences && Source.SymbolReference != null)
                {
                    ClearSymbolReference();
                    JumpToDeclarationAsync();
                    return;
                }

                // The URL is checked again at the release point, so a Ctrl+press on a URL followed
                // by a release elsewhere does not navigate.
                if(urlAtCursor && selection.SelectionState == SelectionState.None)
                {
                    if(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        string url;
                        if(hyperText.IsUrlAtPoint(point.X, point.Y, out url))
                        {
                            hyperText.UrlJump(url);
                            return;
                        }
                    }
                }

                // Any minimap drag or scroll that a press started ends with the left button
                // release.
                if(minimap.IsDragging || minimap.IsScrolling)
                    CancelDragging();
            }
        }

        /// <summary>
        /// Aborts dragging minimap.
        /// </summary>
        protected void CancelDragging()
        {
            // Clears the editor's own flag and both minimap modes, so neither a drag nor a scroll
            // survives.
            dragMinimap = false;
            minimap.CancelDragging();
            minimap.CancelScrolling();
        }

        /// <summary>
        /// Sends a notification that the contents of a block are being removed
        /// from the manipulation stack and from memory.
        /// </summary>
        /// <param name="rect">The screen rectangle of the block.</param>
        protected virtual void BlockDeleting(System.Drawing.Rectangle rect)
        {
            displayLines.BlockDeleting(rect);
        }

        /// <summary>
        /// Informs subordinate controls of text control's ContextPosition change.
        /// </summary>
        protected virtual void PositionChanged(UpdateReason reason, int deltaX, int deltaY)
        {
            // The same caret position and deltas go to the display lines and the selection, and to
            // the completion box and hint when they have been created.
            System.Drawing.Point pt = Position;
            displayLines.PositionChanged(reason, pt.X, pt.Y, deltaX, deltaY);
            selection.PositionChanged(Position.X, Position.Y, deltaX, deltaY);
            if(codeCompletionBox != null)
                codeCompletionBox.PositionChanged(Position.X, Position.Y, deltaX, deltaY);
            if(codeCompletionHint != null)
                codeCompletionHint.PositionChanged(Position.X, Position.Y, deltaX, deltaY);
        }

        /// <summary>
        /// Calls when code parser can't start for some reason.
        /// </summary>
        protected void StopCodeCompletionThread()
        {
            // Cancelling and dropping the token source means a running request sees cancellation
            // and the next request has to create a new source. The pending timer is stopped too.
            if(codeCompletionTokenSource != null)
            {
                codeCompletionTokenSource.Cancel();
                codeCompletionTokenSource = null;
            }
            DisableCodeCompletionTimer();
        }

        /// <summary>
        /// Tests if completion char and starts completion box.
        /// </summary>
        /// <returns>True if new char found and completion box will start.</returns>
        protected bool CodeCompletion(char ch, byte style, bool isValidText)
        {
            bool CodeCompletionInternal()
            {
                // IgnoreChars turns off character-triggered completion completely. The function
                // returns false before any timer or argument state is touched.
                bool intervalOption = CodeCompletionOptions.HasFlag(Editor.Wpf.CodeCompletionOptions.KeyPressInterval);
                bool ignoreChars = CodeCompletionOptions.HasFlag(Editor.Wpf.CodeCompletionOptions.IgnoreChars);

                if(ignoreChars) return false;

                // Any completion already scheduled is cancelled, so only the latest keystroke
                // decides whether one starts.
                DisableCodeCompletionTimer();
                // The delay starts at the default delay when KeyPressInterval is set, or 0
                // otherwise. The parser may change it through the ref argument before it is stored
                // in the arguments.
                int delay = intervalOption ? Veldevik.Common.Consts.DefaultCodeCompletionDelay : 0;

                // The parser is asked only when the completion box needs to be shown, because
                // NeedShowComboBox is evaluated first and short-circuits.
                if(NeedShowComboBox() &&
                    ((ISyntaxParser)Lexer).IsCodeCompletionChar(ch, style, ref delay))
                {
                    // The shared arguments are reset for each request, at the caret and with no
                    // specific completion type.
                    codeCompletionArgs.Init(CodeCompletionType.None, Position);
                    codeCompletionArgs.KeyChar = ch;
                    codeCompletionArgs.Interval = delay;
                    DoCodeCompletion(codeCompletionArgs);
                    return true;
                }
                else
                {
                    // The fallback uses the configured trigger characters. It applies only to text
                    // that IsValidText accepts and does not check NeedShowComboBox. For example, a
                    // listed character typed in a non-plain-text style starts completion even if
                    // the parser rejects it.
                    if(isValidText && Array.IndexOf(codeCompletionChars, ch) >= 0)
                    {
                        codeCompletionArgs.Init(CodeCompletionType.None, Position);
                        codeCompletionArgs.KeyChar = ch;
                        codeCompletionArgs.Interval = delay;
                        DoCodeCompletion(codeCompletionArgs);
                        return true;
                    }
                    return false;
                }
            }

            return CodeCompletionInternal();
        }

        /// <summary>
        /// Returns true if TextEditor needs start CodeCompletionBox.
        /// </summary>
        protected virtual bool NeedShowComboBox()
        {
            // Completion is wanted only when the source asks for it and no completion box is
            // currently shown, whether because none was created or because it is hidden.
            return Source.NeedCodeCompletion()
                && (codeCompletionBox == null || !codeCompletionBox.Visible);
        }

        /// <summary>
        /// Проверяет, являются ли текст или цвет текста достаточными для автоматического завершения кодирования раскладки.
        /// </summary>
        protected virtual bool IsValidText(byte style)
        {
            // Without a lexer every style counts as valid. With one, styles that the scheme marks
            // as plain text are rejected.
            if(Lexer == null) return true;

            return !Lexer.Scheme.IsPlainText(style);
        }

        /// <summary>
        /// Calls when CodeCompletionChars changed.
        /// </summary>
        protected virtual void OnCodeCompletionCharsChanged()
        {
            // The changed trigger characters are copied to any child split editors.
            UpdateChildSplitEditorProperties();
        }

        /// <summary>
        /// Resets outlining when strings were changed.
        /// </summary>
        protected virtual void OnStringsChanged()
        {
            // Outlining is dropped so that stale regions do not remain after the lines change.
            if(outlining.AllowOutlining)
                outlining.UnOutline();
        }

        /// <summary>
        /// Called when syntax coloring options have been changed.
        /// </summary>
        protected virtual void OnSyntaxChanged()
        {
            // Existing outlining is removed only when the new syntax no longer produces outline
            // text. The view and theme are then refreshed for the new styles.
            if(outlining.AllowOutlining && !Source.NeedOutlineText())
                outlining.UnOutline();
            DoFontChanged();
            ApplyTheme();
        }

        /// <summary>
        /// Updates the view after a font change.
        /// </summary>
        protected void DoFontChanged()
        {
            UpdateView();
        }

        /// <summary>
        /// Raises TextChanged event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The EventArgs argument.</param>
        protected virtual void OnTextChanged(object? sender, EventArgs e)
        {
            // Handlers receive the sender passed in, not necessarily this editor.
            if(TextChanged != null)
                TextChanged(sender, e);
        }

        /// <summary>
        /// Raises <see cref="SourceStateChanged"/> event.
        /// </summary>
        protected virtual void OnSourceStateChanged(NotifyState state, int first, int last)
        {
            // A single arguments object is reused for every notification, so handlers should copy
            // any values they need to keep. Update is always reset to false.
            if(SourceStateChanged != null)
            {
                notifyEventArgs.FirstChanged = first;
                notifyEventArgs.LastChanged = last;
                notifyEventArgs.State = state;
                notifyEventArgs.Update = false;
                SourceStateChanged(this, notifyEventArgs);
            }
            // OnStateChanged runs whether or not anyone subscribed to SourceStateChanged.
            OnStateChanged(Source, state);
        }

        /// <summary>
        /// Called when DefaultMenu json changed.
        /// </summary>
        protected virtual void OnDefaultMenuChanged()
        {
        }

        /// <summary>
        /// Called when UseDefaultMenu property was changed.
        /// </summary>
        protected virtual void OnUseDefaultMenuChanged()
        {
        }

        /// <summary>
        /// Creates default menu.
        /// </summary>
        protected virtual void InitDefaultMenu()
        {
            // A fresh menu is built on each call. Its style comes from the ContextMenuTemplate
            // resource in the control's Generic.xaml, and the as cast leaves the style null if
            // that key holds no Style.
            defaultMenu = new ContextMenu();
            // Load styles dictionary from generic resources: 
            ResourceDictionary? resDictionary = (ResourceDictionary)
            Application.LoadComponent(new Uri("/Veldevik.Editor.Wpf.v10;component/Themes/Generic.xaml",
            UriKind.Relative));

            if(resDictionary != null)
            {
                defaultMenu.Style = resDictionary["ContextMenuTemplate"] as Style;
            }

            miCut = new MenuItem();
            miCut.Name = StringConsts.MenuCutName;
            miCut.Header = StringConsts.MenuCutCaption;
            miCut.Command = new RelayCommand(CutCommandClick);
            // InputGestureText is only the shortcut shown in the menu. It binds no key by itself.
            miCut.InputGestureText = "Ctrl+X";

            miDelete = new MenuItem();
            miDelete.Name = StringConsts.MenuDeleteName;
            miDelete.Header = StringConsts.MenuDeleteCaption;
            miDelete.Command = new RelayCommand(DeleteCommandClick);
            miDelete.InputGestureText = "Del";

            miCopy = new MenuItem();
            miCopy.Name = StringConsts.MenuCopyCaption;
            miCopy.Header = StringConsts.MenuCopyCaption;
            miCopy.Command = new RelayCommand(CopyCommandClick);
            miCopy.InputGestureText = "Ctrl+C";

            miPaste = new MenuItem();
            miPaste.Name = StringConsts.MenuPasteName;
            miPaste.Header = StringConsts.MenuPasteCaption;
            miPaste.Command = new RelayCommand(PasteCommandClick);
            miPaste.InputGestureText = "Ctrl+V";

            miSearch = new MenuItem();
            miSearch.Name = StringConsts.MenuSearchName;
            miSearch.Header = StringConsts.SearchCaption;
            miSearch.Command = new RelayCommand(SearchCommandClick);
            miSearch.InputGestureText = "Ctrl+F";

            miReplace = new MenuItem();
            miReplace.Name = StringConsts.MenuReplaceName;
            // Ampersands are stripped from the replace caption, so no access-key marker shows in
            // the menu item.
            miReplace.Header = StringConsts.ReplaceCaption.Replace("&", string.Empty);
            miReplace.Command = new RelayCommand(ReplaceCommandClick);
            miReplace.InputGestureText = "Ctrl+H";

            // The items appear as cut, copy, paste, delete, a separator, then search and replace.
            defaultMenu.Items.Add(miCut);
            defaultMenu.Items.Add(miCopy);
            defaultMenu.Items.Add(miPaste);
            defaultMenu.Items.Add(miDelete);
            defaultMenu.Items.Add(new Separator());
            defaultMenu.Items.Add(miSearch);
            defaultMenu.Items.Add(miReplace);
        }

        /// <summary>
        /// Processes click of default menu's cut button.
        /// </summary>
        protected void CutCommandClick()
        {
            // The command checks CanCut again, so a click still does nothing when cutting is not
            // possible.
            if(CanCut)
                Cut();
        }

        /// <summary>
        /// Processes click of default menu's delete button.
        /// </summary>
        protected void DeleteCommandClick()
        {
            if(CanDelete)
                Delete();
        }

        /// <summary>
        /// Processes click of default menu's copy button.
        /// </summary>
        protected void CopyCommandClick()
        {
            if(CanCopy)
                Copy();
        }

        /// <summary>
        /// Processes click of default menu's paste button.
        /// </summary>
        protected void PasteCommandClick()
        {
            if(CanPaste)
                Paste();
        }

        /// <summary>
        /// Processes click of default menu's search button.
        /// </summary>
        protected void SearchCommandClick()
        {
            // Search and replace run without any availability check, and UpdateMenu never disables
            // them.
            Search();
        }

        /// <summary>
        /// Processes click of default menu's replace button.
        /// </summary>
        protected void ReplaceCommandClick()
        {
            Replace();
        }

        /// <summary>
        /// Shows default context menu.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // The menu is suppressed when the right-click came from the search dialog window or
            // from anything nested inside it, which the check finds by walking the visual parents
            // of the source.
            var originalSource = e.OriginalSource as DependencyObject;
            if(originalSource != null &&
                new[] { originalSource }.Concat(
                VisualTreeUtility.EnumerateParents(originalSource)).Any(
                x => x is PopupPanelSearchDialogWindow))
            {
                e.Handled = true;
                return;
            }

            if(useDefaultMenu)
            {
                // The default menu is assigned and its item states refreshed each time it opens,
                // so they follow the current caret line and clipboard.
                ContextMenu = DefaultMenu;
                UpdateMenu();
            }
        }

        /// <summary>
        /// Updates context default popup menu.
        /// </summary>
        protected virtual void UpdateMenu()
        {
            // An editing item is disabled when the editor or the caret's line is read-only. Copy
            // depends only on CanCopy.
            bool readonlyLine = ReadOnly || Source.LineIsReadonly(Position.Y);
            miCut.IsEnabled = CanCut && !readonlyLine;
            miCopy.IsEnabled = CanCopy;
            miPaste.IsEnabled = CanPaste && !readonlyLine;
            miDelete.IsEnabled = CanDelete && !readonlyLine;
        }

        /// <summary>
        /// Translates a point from text to screen coordinates.
        /// </summary>
        protected System.Windows.Point TextToScreen(int x, int y, bool lineEnd)
        {
            // Text coordinates become display coordinates first, so that the line-end flag can
            // choose between the end of one display line and the start of the next. Then they are
            // converted to screen coordinates.
            var pt = displayLines.PointToDisplayPoint(x, y, lineEnd);
            return DisplayToScreen(pt.X, pt.Y);
        }

        /// <summary>
        /// Recreates all property values and methods for a new text source.
        /// </summary>
        protected virtual void OnSourceChanged()
        {
            // The null check covers a source change before the display lines exist. The lines are
            // rebound first, and the outline, caret, scroll and selection are then rebuilt against
            // them.
            if(displayLines != null)
            {
                displayLines.Lines = Source.Lines;
                OnOutlineChanged(true);
                MakeVisible(Position);
                UpdateCaret();
                scrolling.UpdateScroll();
                selection.Clear();
                selection.Modified();
                Invalidate();
                ApplyThemeStyles();
            }
        }

        /// <summary>
        /// Creates a new instance of EditHyperText. Is called on control initialization.
        /// </summary>
        /// <returns>New EditHyperText object.</returns>
        protected virtual IEditHyperText CreateHyperText()
        {
            // Like the other Create methods below, this can be overridden to supply a different
            // implementation of the interface.
            return new EditHyperText(this);
        }

        /// <summary>
        /// Creates a new instance of EditSpelling. Is called on control initialization.
        /// </summary>
        /// <returns>New EditSpelling object.</returns>
        protected virtual IEditSpelling CreateSpelling()
        {
            return new EditSpelling(this);
        }

        /// <summary>
        /// Creates a new instance of DisplayStrings. Is called on control initialization.
        /// </summary>
        /// <returns>New DisplayStrings object.</returns>
        protected virtual IDisplayStrings CreateDisplayLines()
        {
            return new DisplayStrings(this, Lines);
        }

        /// <summary>
        /// Creates a new instance of Selection. Is called on control initialization.
        /// </summary>
        /// <returns>New Selection object.</returns>
        protected virtual ISelection CreateSelection()
        {
            return new Selection(this);
        }

        /// <summary>
        /// Creates a new instance of Minimap. Is called on control initialization.
        /// </summary>
        /// <returns>New Minimap object.</returns>
        protected virtual IMinimap CreateMinimap()
        {
            return new Minimap(this);
        }

        /// <summary>
        /// Creates a new instance of WhiteSpace. Is called on control initialization.
        /// </summary>
        /// <returns>New WhiteSpace object.</returns>
        protected virtual IWhiteSpace CreateWhiteSpace()
        {
            return new WhiteSpace(this);
        }

        /// <summary>
        /// Creates a new instance of SyntaxPaint. Is called on control initialization.
        /// </summary>
        /// <returns>New SyntaxPaint object.</returns>
        protected virtual ISyntaxPaint CreateSyntaxPaint()
        {
            return new SyntaxPaint(this);
        }

        /// <summary>
        /// Creates a new instance of Scrolling. Is called on control initialization.
        /// </summary>
        /// <returns>New Scrolling object.</returns>
        protected virtual IScrolling CreateScrolling()
        {
            return new Scrolling(this);
        }

        /// <summary>
        /// Creates a new instance of PrintingWpf. Is called on control initialization.
        /// </summary>
        /// <returns>New PrintingWpf object.</returns>
        protected virtual IPrintingWpf CreatePrinting()
        {
            return new PrintingWpf(this);
        }

        /// <summary>
        /// Creates a new instance of EditMargin. Is called on control initialization.
        /// </summary>
        /// <returns>New EditMargin object.</returns>
        protected virtual IMargin CreateEditMargin()
        {
            return new Margin(this);
        }

        /// <summary>
        /// Returns number of chars that can be written entirely within the specified width.
        /// </summary>
        /// <param name="width">The width in pixels.</param>
        /// <param name="exact">Is exact count of chars needed or to return next char if
        /// rest from width is less than char width.</param>
        /// <returns>Number of chars in width.</returns>
        protected int GetCharsInWidth(double width, bool exact)
        {
            double charWidth = WideSpaceWidth;
            // A zero character width returns 0, which avoids dividing by zero.
            if(charWidth == 0) return 0;
            int result = (int)(width / charWidth);

            // Leftover width rounds the count up when an exact count is not needed. With a char
            // width of 8, a width of 25 gives 3 exact or 4 otherwise, and a width of 24 gives 3
            // either way.
            if(!exact && (width % charWidth != 0))
                result++;

            return result;
        }

        /// <inheritdoc/>
        protected override Size MeasureOverride(Size constraint)
        {
            // In the designer the editor asks for a fixed 200 by 200 size.
            if(DesignerProperties.GetIsInDesignMode(this))
                return new Size(200, 200);
            else
                return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Called when <see cref="LineNumbersVisible"/> property changed.
        /// </summary>
        protected virtual void OnLineNumbersVisibleChanged()
        {
            // Each gutter-related property change ends in the same gutter refresh on TextView.
            TextView.OnGutterPropertiesChanged();
        }

        /// <summary>
        /// Called when <see cref="CodeActionsVisible"/> property changed.
        /// </summary>
        protected virtual void OnCodeActionsVisibleChanged()
        {
            TextView.OnGutterPropertiesChanged();
        }

        /// <summary>
        /// Called when <see cref="CodeActionsOnGutter"/> property changed.
        /// </summary>
        protected virtual void OnCodeActionsOnGutterChanged()
        {
            TextView.OnGutterPropertiesChanged();
        }

        /// <summary>
        /// Called when <see cref="GutterImageList"/> property changed.
        /// </summary>
        protected virtual void OnGutterPropertiesChanged()
        {
            TextView.OnGutterPropertiesChanged();
        }

        /// <summary>
        /// Called when minimap options were changed.
        /// </summary>
        protected virtual void OnMinimapPropertiesChanged()
        {
            TextView.OnMinimapPropertiesChanged();
        }

        /// <summary>
        /// Called when <see cref="DrawStructureGuideLines"/> was changed.
        /// </summary>
        protected virtual void OnDrawStructureGuideLinesChanged()
        {
            Invalidate();
        }


        /// <summary>
        /// Called when <see cref="GuideLinesDashedStyle"/> was changed.
        /// </summary>
        protected virtual void OnGuideLinesDashedStyleChanged()
        {
            Invalidate();
        }

        /// <summary>
        /// Loads default images to the GutterImageList.
        /// </summary>
        protected virtual void LoadDefaultGutterImages()
        {
            // Existing images are removed first, so a reload replaces the list instead of adding
            // to it.
            gutterImages.Clear();

            System.Windows.Forms.ImageList load(string suffix)
            {
                // The resource name is built from the custom suffix followed by either nothing or
                // HighDpi. With suffix X this loads GutterImagesX.png or GutterImagesXHighDpi.png.
                return ImageListHelper.FastLoadImageListFromStrip(typeof(TextEditor).Assembly,
                    $"Veldevik.Editor.Wpf.Images.GutterImages{GutterImagesResourceNameSuffix}{suffix}.png");
            }

            var scaledImages = new DisplayScaledImages(
                    () => load(string.Empty),
                    () => load("HighDpi"));
            var list = scaledImages.Images;

            if(list != null && list.Images != null)
            {
                // The images are added in their order in the strip.
                foreach(System.Drawing.Image image in list.Images)
                    SetImage(image);
            }
        }

        /// <summary>
        /// Gets and set custom part of name for gutter images resource.
        /// </summary>
        public string GutterImagesResourceNameSuffix
        {
            get
            {
                return gutterImagesResourceNameSuffix;
            }

            set
            {
                // Setting the same value does nothing. The image list is reloaded only after it
                // exists, and the completion button then gets the code-action image from the new
                // list.
                if(gutterImagesResourceNameSuffix == value)
                    return;

                gutterImagesResourceNameSuffix = value;

                if(gutterImages != null)
                    LoadDefaultGutterImages();

                if(codeCompletionButton != null)
                    codeCompletionButton.CompletionButton.Image = GetImage(CodeActionImageIndex);
            }
        }

        /// <summary>
        /// Called from second thread to request new completion items.
        /// </summary>
        protected void CodeCompletionAction()
        {
            if(Lexer is ISyntaxParser)
            {
                // Uses the shared codeCompletionArgs, which CodeCompletionStart prepared for and
                // CodeCompletionEnd reads afterwards.
                DoCodeCompletion((ISyntaxParser)Lexer, codeCompletionArgs.StartPosition,
                    codeCompletionArgs.NeedReparse, codeCompletionArgs);
            }
        }

        /// <summary>
        /// Called from main thread before starting to request completion items.
        /// </summary>
        protected void CodeCompletionStart()
        {
            ISyntaxParser? parser = Lexer as ISyntaxParser;

            // The parser is prepared with the current file name, the lines and its existing syntax
            // tree. Whether it reparses follows the flag in the shared completion arguments.
            if(parser != null)
                parser.Prepare(Source.FileName, Lines, parser.SyntaxTree,
                    codeCompletionArgs.NeedReparse, PrepareReason.ExecuteCodeCompletion);
        }

        /// <summary>
        /// Called from main thread after requesting of completion items was complete.
        /// </summary>
        protected void CodeCompletionEnd()
        {
            // Passes the completed shared arguments to OnNeedCompletion.
            OnNeedCompletion(codeCompletionArgs);
        }

        /// <summary>
        /// Closes CodeCompletionBox if it is open.
        /// </summary>
        protected virtual void ClosePopupWindow()
        {
            if(codeCompletionBox != null && codeCompletionBox.Visible)
                codeCompletionBox.Close(false);
        }

        /// <summary>
        /// Called when codeCompletionBox is closed.
        /// </summary>
        protected void CloseCodeCompletionBox(object sender, Syntax.ClosingEventArgs e)
        {
            // Only accepted closings insert anything. A snippet provider inserts its selected
            // snippet, and nothing happens when no snippet is selected. Any other provider inserts
            // only when it has text to insert.
            if(e.Accepted)
            {
                if(e.Provider is Veldevik.Syntax.CodeCompletion.ICodeSnippets)
                {
                    var snippet = e.Provider.SelectedItem as Veldevik.Syntax.CodeCompletion.ICodeSnippet;
                    if(snippet != null)
                        InsertCodeSnippet(snippet, e.StartPosition, e.EndPosition, e.UseIndent);
                }
                else if(!string.IsNullOrEmpty(e.Text) || !string.IsNullOrEmpty(e.InsertText))
                    OnCodeCompletionAccepted(e);
            }
        }

        /// <summary>
        /// HyperText clicked.
        /// </summary>
        protected void CodeCompletionHintHyperTextClicked(object sender, EventArgs e)
        {
            // Code fixes are requested for the error currently under the mouse, at its text
            // position, with a screen point of -1, -1.
            if(mouseError != null)
                CompleteCodeFixes(codeCompletionArgs, mouseError.Position, new SysPoint(-1, -1));
        }

        /// <summary>
        /// Called when codeCompletionHint is closed.
        /// </summary>
        protected void CloseCodeCompletionHint(object sender, Veldevik.Syntax.ClosingEventArgs e)
        {
            if(e.Accepted)
            {
                if(!string.IsNullOrEmpty(e.Text) || !string.IsNullOrEmpty(e.InsertText))
                    OnCodeCompletionAccepted(e);
            }
        }

        /// <summary>
        /// Called when completion string accepted.
        /// </summary>
        protected virtual void OnCodeCompletionAccepted(Veldevik.Syntax.ClosingEventArgs e)
        {
            // All insertions and extra operations run inside one source update, which ends in the
            // finally block even if an insertion throws.
            Source.BeginUpdate(UpdateReason.Insert);
            try
            {
                if(e.UseTextAndInsertText)
                {
                    if(e.InsertPosition.Y >= e.StartPosition.Y)
                    {
                        InsertTextFromProvider(e.Provider, e.InsertText, e.InsertPosition,
                            e.InsertEndPosition, e.CaretOffset, e.UseIndent, e.NeedSmartFormat, e.NeedSmartIndent, e.UseCaretSymbols);
                        InsertTextFromProvider(e.Provider, e.Text, e.StartPosition, e.EndPosition, -1,
                            e.UseIndent, e.NeedSmartFormat, e.NeedSmartIndent, e.UseCaretSymbols);
                    }
                    else
                    {
                        InsertTextFromProvider(e.Provider, e.Text, e.StartPosition, e.EndPosition, -1,
                            e.UseIndent, e.NeedSmartFormat, e.NeedSmartIndent, e.UseCaretSymbols);
                        InsertTextFromProvider(e.Provider, e.InsertText, e.InsertPosition,
                            e.InsertEndPosition, e.CaretOffset, e.UseIndent, e.NeedSmartFormat, e.NeedSmartIndent, e.UseCaretSymbols);
                    }
                }
                else
                {
                    // Otherwise InsertText is tried first, and Text is inserted only when that
                    // insertion reports false.
                    if(!InsertTextFromProvider(e.Provider, e.InsertText, e.InsertPosition,
                        e.InsertEndPosition, e.CaretOffset, e.UseIndent, e.NeedSmartFormat, e.NeedSmartIndent, e.UseCaretSymbols))
                    {
                        InsertTextFromProvider(e.Provider, e.Text, e.StartPosition, e.EndPosition, -1,
                            e.UseIndent, e.NeedSmartFormat, e.NeedSmartIndent, e.UseCaretSymbols);
                    }
                }

                if(e.Operations != null && e.Operations.Any())
                {
                    // Extra text operations from the provider are applied after the insertions,
                    // inside the same update.
                    Selection.ApplyTextChanges(e.Operations, false);
                }
            }
            finally
            {
                Source.EndUpdate();
            }
        }

        /// <summary>
        /// Called when codeCompletionHint is closed by clicking fix button.
        /// </summary>
        protected void CloseCodeCompletionButton(object sender, Veldevik.Syntax.ClosingEventArgs e)
        {
            if(e.Accepted)
            {
                // Only an ICodeActionItem has an effect here. If it carries both a fix and a
                // refactor, the fix is inserted first and then the refactor.
                var item = e.Provider.SelectedItem;
                if(item != null)
                {
                    var codeActionItem = (item as Veldevik.Syntax.CodeCompletion.ICodeActionItem);
                    if(codeActionItem?.CodeFix != null)
                        InsertCodeFix(codeActionItem, e.UseIndent);
                    if(codeActionItem?.CodeRefactor != null)
                        InsertCodeRefactor(codeActionItem, e.UseIndent);
                }
            }
        }
    }
}
