/*
 * Shows a debugger's call stack as rows in a ListView, one per non-null frame. SetFrames wraps
 * each frame in a ListViewItemData with its display text, an optional pointer image and a brush
 * that grays out frames that cannot be switched to, and keeps the frame in Tag. The Debugger
 * setter moves the resume and stop event handlers to the new debugger, and both events clear the
 * list. The context-menu check items toggle bits in showCallStack, which rebuilds the rows from
 * the items already shown. A double-click or Switch to Frame raises CallStackClick, redraws the
 * rows with the selected frame marked, and then asks the debugger to switch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI.Wpf;

/// <inheritdoc cref="UserControl"/>
public partial class CallStack : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Specifies which call stack details are shown.
    /// </summary>
    protected CallStackVisibility showCallStack = CallStackVisibility.ParameterTypes
        | CallStackVisibility.ParameterNames | CallStackVisibility.LineNumbers;

    /// <summary>
    /// Backing field for Debugger; its setter keeps the event subscriptions on this instance in
    /// step with it.
    /// </summary>
    private IScriptDebuggerBase? debugger;

    /// <summary>
    /// Initializes a new instance of the <see cref="CallStack"/> class.
    /// </summary>
    public CallStack()
    {
        InitializeComponent();
    }

    /// <inheritdoc cref="ScriptDebugger.CallStackClick"/>
    public event EventHandler<CallStackClickEventArgs>? CallStackClick;

    /// <summary>
    /// Occurs when stack frames changed.
    /// </summary>
    public event EventHandler? StackFramesChanged;

    /// <summary>
    /// Gets or sets debugger.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IScriptDebuggerBase? Debugger
    {
        get
        {
            return debugger;
        }

        set
        {
            // Assigning the same instance does nothing, so handlers are never added twice and
            // PropertyChanged is not raised.
            if (debugger != value)
            {
                // Detaching from the old debugger first means its later resume or stop events can
                // no longer clear this list.
                if (debugger is not null)
                {
                    debugger.ExecutionResumed -= Debugger_ExecutionResumed;
                    debugger.DebuggingStopped -= Debugger_DebuggingStopped;
                }

                debugger = value;

                if (debugger is not null)
                {
                    debugger.ExecutionResumed += Debugger_ExecutionResumed;
                    debugger.DebuggingStopped += Debugger_DebuggingStopped;
                }

                RaisePropertyChanged("Debugger");
            }
        }
    }

    /// <inheritdoc />
    public StackFrame? SelectedFrame => lvCallStack.SelectedItem is ListViewItemData { Tag: StackFrame frame }
        ? frame : null;

    /// <summary>
    /// Setter only; reads go to the field. A rebuild happens only when the flags actually change.
    /// </summary>
    private CallStackVisibility ShowCallStack
    {
        set
        {
            if (showCallStack != value)
            {
                showCallStack = value;
                OnShowCallStackChanged();
            }
        }
    }

    /// <inheritdoc cref="Control.Localize" />
    public void Localize() => LoadFromResource();

    /// <inheritdoc cref="IScriptDebugger.TrySwitchToTopUserStackFrame" />
    public virtual void TrySwitchToTopUserStackFrame()
    {
        if (Debugger is null)
        {
            return;
        }

        // Items run in display order, top frame first, so the first switchable frame wins. If none
        // qualifies, nothing happens. The cast relies on every row carrying a StackFrame in Tag,
        // which SetFrames ensures.
        foreach (var item in lvCallStack.Items)
        {
            var frame = (StackFrame)((ListViewItemData)item).Tag!;

            if (CanSwitchToFrame(frame))
            {
                Debugger.SwitchToStackFrame(frame);
                break;
            }
        }
    }

    /// <inheritdoc cref="ScriptDebugger.SetFrames(StackFrame[])" />
    public virtual void SetFrames(StackFrame[] frames)
    {
        var source = new ObservableCollection<ListViewItemData>();
        // Null entries are skipped and do not use up the first flag. For [null, A, B], A gets the
        // current-instruction image.
        bool first = true;

        foreach (var frame in frames)
        {
            if (frame is not null)
            {
                var lvItem = new ListViewItemData
                {
                    Text = GetCallStackString(frame),
                };

                // select is false here, so only the top row gets an image; the call-return image
                // appears only after UpdateCallStack runs.
                var name = GetImageName(first, false);
                if (name != string.Empty)
                {
                    lvItem.Image = new BitmapImage(new Uri(name, UriKind.Relative));
                }

                // Gray text marks frames that CanSwitchToFrame rejects; clicking them does
                // nothing.
                if (CanSwitchToFrame(frame))
                {
                    lvItem.Foreground = SystemColors.ControlTextBrush;
                }
                else
                {
                    lvItem.Foreground = SystemColors.GrayTextBrush;
                }

                // SelectedFrame, TrySwitchToTopUserStackFrame, UpdateCallStack and the copy
                // command all read the frame back from Tag.
                lvItem.Tag = frame;

                source.Add(lvItem);
                first = false;
            }
        }

        lvCallStack.ItemsSource = source;

        // Raised only after ItemsSource is replaced, so handlers see the new rows.
        if (StackFramesChanged is not null)
        {
            StackFramesChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Called when <see cref="ScriptDebugger.ShowCallStack"/> property is changed.
    /// </summary>
    protected void OnShowCallStackChanged() => UpdateCallStack();

    /// <summary>
    /// A frame is switchable only when it is user code, managed, has both Line and File, and that
    /// file exists on disk. File.Exists therefore runs for every row on every rebuild.
    /// </summary>
    private bool CanSwitchToFrame(StackFrame frame)
    {
        if (frame.IsMyCode && frame.IsManaged)
        {
            if (frame.Line is not null && frame.File is not null)
            {
                return File.Exists(frame.File);
            }
        }

        return false;
    }

    private string GetCallStackString(StackFrame frame)
    {
        string fe = string.Empty;
        string name = frame.Name;

        int u = frame.Name.IndexOf('(');
        int u2 = frame.Name.IndexOf(')');

        if (u >= 0 && u < u2)
        {
            // Strips the parameter list only when '(' comes before ')', so the list can be rebuilt
            // below from the scope resolution service; otherwise the name is kept whole. Example:
            // "Main (x)" has '(' at 5, so Substring(0, 5) trimmed gives "Main".
            name = frame.Name.Substring(0, u).Trim();
        }

        // lineStr stays empty when Line is null, which suppresses the line suffix below.
        string lineStr = frame.Line is not null ? frame.Line.ToString()! : string.Empty;

        fe = name;

        // Without both file and line, the text is only the name, possibly stripped. "Main (x)"
        // with no location shows as "Main".
        if (frame.File is not null && frame.Line is not null)
        {
            // The scope resolution service fills this list with parameter strings. If there is no
            // debugger or service, the list stays empty and no parentheses are added.
            IList<string>? resultStr = new List<string>();

            // The position passed is column 0 on the frame's line; the two booleans pass the
            // current name and type flags.
            debugger?.ScopeResolutionService?.GetMethodName(
                frame.File,
                new System.Drawing.Point(0, frame.Line.Value),
                resultStr,
                (showCallStack & CallStackVisibility.ParameterNames) != 0,
                (showCallStack & CallStackVisibility.ParameterTypes) != 0);

            string p = string.Empty;

            foreach (var s in resultStr)
            {
                p += p != string.Empty ? string.Format(", {0}", s) : s;
            }

            if (p != string.Empty)
            {
                fe += string.Format("({0})", p);
            }

            if ((showCallStack & CallStackVisibility.LineNumbers) != 0 && lineStr != string.Empty)
            {
                fe += string.Format(" Line {0}", lineStr);
            }
        }

        return fe;
    }

    private void ClearCallStackList()
    {
        // Dispatcher.BeginInvoke queues the clear on the control's dispatcher thread and returns
        // at once, whatever thread raised the event.
        Dispatcher.BeginInvoke(
            new Action(
                    () =>
                    {
                        lvCallStack.ItemsSource = null;
                    }));
    }

    private void Debugger_ExecutionResumed(object? sender, ExecutionResumedEventArgs e)
        => ClearCallStackList();

    private void Debugger_DebuggingStopped(object? sender, DebuggingStoppedEventArgs e)
    {
        // The outer BeginInvoke queues ClearCallStackList, which queues the actual clear again, so
        // the list empties on a later dispatcher pass.
        Dispatcher.BeginInvoke(
            new Action(
                    () =>
                    {
                        ClearCallStackList();
                    }));
    }

    /// <summary>
    /// Used by OnShowCallStackChanged to rebuild all rows after a visibility flag changes.
    /// </summary>
    private void UpdateCallStack() => UpdateCallStack(false);

    /// <summary>
    /// first takes priority over select. The top row always shows the current-instruction image
    /// even when selected, another selected row shows the call-return image, and all other rows
    /// have none.
    /// </summary>
    private string GetImageName(bool first, bool select)
    {
        if (first)
        {
            return string.Format("Images/{0}", "CurrentInstructionPointer_16x.png");
        }
        else if (select)
        {
            return string.Format("Images/{0}", "CallReturnInstructionPointer_16x.png");
        }

        return string.Empty;
    }

    /// <summary>
    /// Rebuilds from the rows currently bound, not from the original frames array, so text, images
    /// and brushes reflect the current flags and selection.
    /// </summary>
    private void UpdateCallStack(bool onlyImages)
    {
        var source = new ObservableCollection<ListViewItemData>();
        bool first = true;

        // The loop enumerates the old Items and fills a separate collection, and ItemsSource is
        // swapped only afterwards. This keeps the enumeration stable and lets SelectedFrame still
        // read the old selection inside the loop.
        foreach (ListViewItemData o in lvCallStack.Items)
        {
            StackFrame? frame = (StackFrame?)o.Tag;

            if (frame is not null)
            {
                var lvItem = new ListViewItemData
                {
                    Text = GetCallStackString(frame),
                };

                var name = GetImageName(first, frame.Equals(SelectedFrame));
                if (name != string.Empty)
                {
                    lvItem.Image = new BitmapImage(new Uri(name, UriKind.Relative));
                }

                if (CanSwitchToFrame(frame))
                {
                    lvItem.Foreground = SystemColors.ControlTextBrush;
                }
                else
                {
                    lvItem.Foreground = SystemColors.GrayTextBrush;
                }

                lvItem.Tag = frame;

                source.Add(lvItem);
                first = false;
            }
        }

        lvCallStack.ItemsSource = source;
    }

    private void CallStackListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        SwitchToFrame();
    }

    /// <summary>
    /// Only raises CallStackClick for navigation; unlike SwitchToFrame it neither redraws the rows
    /// nor switches the debugger.
    /// </summary>
    private void NavigateToCallstack()
    {
        StackFrame? frame = SelectedFrame;

        if (frame is not null && CanSwitchToFrame(frame) && CallStackClick is not null)
        {
            CallStackClick(this, new CallStackClickEventArgs { StackFrame = frame });
        }
    }

    /// <summary>
    /// The order is event, then redraw, then the debugger switch; any of them is skipped if the
    /// selected frame is missing or not switchable.
    /// </summary>
    private void SwitchToFrame()
    {
        StackFrame? frame = SelectedFrame;

        if (frame is not null && CanSwitchToFrame(frame))
        {
            if (CallStackClick is not null)
            {
                CallStackClick(this, new CallStackClickEventArgs { StackFrame = frame });
            }

            // Redraws the rows so the selected frame gets the call-return image.
            UpdateCallStack(true);

            if (Debugger is not null)
            {
                Debugger.SwitchToStackFrame(frame);
            }
        }
    }

    /// <summary>
    /// Copies the raw frame.Name, which keeps its original parameter list, not the formatted row
    /// text. One name per line, in SelectedItems order; the clipboard is untouched when nothing is
    /// selected.
    /// </summary>
    private void CopyContextMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var text = new System.Text.StringBuilder();

        if (lvCallStack.SelectedItems.Count > 0)
        {
            for (int counter = 0; counter < lvCallStack.SelectedItems.Count; counter++)
            {
                var lvid = lvCallStack.SelectedItems[counter] as ListViewItemData;

                if (lvid is not null)
                {
                    var frame = lvid.Tag as StackFrame;

                    if (frame is not null)
                    {
                        if (text.Length > 0)
                        {
                            text.AppendLine();
                        }

                        text.Append(frame.Name);
                    }
                }
            }

            Clipboard.SetText(text.ToString());
        }
    }

    private void SwitchToFrameContextMenuItem_Click(object sender, RoutedEventArgs e)
        => SwitchToFrame();

    private void GoToSourceCodeContextMenuItem_Click(object sender, RoutedEventArgs e)
        => NavigateToCallstack();

    /// <summary>
    /// The Checked and Unchecked handlers share this logic and read IsChecked, so either event sets
    /// or clears the bit. For example, 0x07 with line numbers unchecked gives 0x07 &amp; ~0x04 =
    /// 0x03.
    /// </summary>
    private void ShowLineNumbersMenuItem_Checked(object sender, RoutedEventArgs e)
    {
        ShowCallStack = miShowLineNumbers.IsChecked ? showCallStack | CallStackVisibility.LineNumbers
            : showCallStack & ~CallStackVisibility.LineNumbers;
    }

    private void ShowParameterNumbersMenuItem_Checked(object sender, RoutedEventArgs e)
    {
        ShowCallStack = miShowParameterNames.IsChecked ? showCallStack | CallStackVisibility.ParameterNames
            : showCallStack & ~CallStackVisibility.ParameterNames;
    }

    private void ShowparameterTypesMenuItem_Checked(object sender, RoutedEventArgs e)
    {
        ShowCallStack = miShowParameterTypes.IsChecked ? showCallStack | CallStackVisibility.ParameterTypes
            : showCallStack & ~CallStackVisibility.ParameterTypes;
    }

    private void ShowParameterTypesMenuItem_Unchecked(object sender, RoutedEventArgs e)
    {
        ShowCallStack = miShowParameterTypes.IsChecked ? showCallStack | CallStackVisibility.ParameterTypes
            : showCallStack & ~CallStackVisibility.ParameterTypes;
    }

    private void ShowParameterNamesMenuItem_Unchecked(object sender, RoutedEventArgs e)
    {
        ShowCallStack = miShowParameterNames.IsChecked ? showCallStack | CallStackVisibility.ParameterNames
            : showCallStack & ~CallStackVisibility.ParameterNames;
    }

    private void ShowLineNumbersMenuItem_Unchecked(object sender, RoutedEventArgs e)
    {
        ShowCallStack = miShowLineNumbers.IsChecked ? showCallStack | CallStackVisibility.LineNumbers
            : showCallStack & ~CallStackVisibility.LineNumbers;
    }

    /// <summary>
    /// Copy works on any selection, while Switch to Frame and Go to Source need exactly one
    /// selected row.
    /// </summary>
    private void CallStackListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        var hasFrame = SelectedFrame is not null;

        cmiCopy.IsEnabled = hasFrame;
        cmiSwitchToFrame.IsEnabled = hasFrame && lvCallStack.SelectedItems.Count == 1;
        cmiGoToSourceCode.IsEnabled = hasFrame && lvCallStack.SelectedItems.Count == 1;
    }

    /// <inheritdoc/>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <inheritdoc/>
    protected void RaisePropertyChanged(string name) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    /// <summary>
    /// Captions are set each time the control loads; Localize reruns the same loading on demand.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        LoadFromResource();
    }

    private void LoadFromResource()
    {
        chName.Header = Veldevik.Common.StringConsts.ColumnHeaderName;
        cmiCopy.Header = Veldevik.Common.StringConsts.CopyCaption;
        cmiSwitchToFrame.Header = Veldevik.Common.StringConsts.SwitchToFrameCaption;
        cmiGoToSourceCode.Header = Veldevik.Common.StringConsts.GoToSourceCodeCaption;
        miShowParameterTypes.Header = Veldevik.Common.StringConsts.ShowParameterTypesCaption;
        miShowParameterNames.Header = Veldevik.Common.StringConsts.ShowParameterNamesCaption;
        miShowLineNumbers.Header = Veldevik.Common.StringConsts.ShowLineNumbersCaption;
    }

    /// <summary>
    /// Represents data of the ListView.
    /// </summary>
    protected class ListViewItemData
    {
        /// <summary>
        /// Gets or sets text.
        /// </summary>
        public string? Text { get; set; }

        /// <summary>
        /// Gets or sets tag.
        /// </summary>
        public object? Tag { get; set; }

        /// <summary>
        /// Gets or sets image.
        /// </summary>
        public BitmapSource? Image { get; set; }

        /// <summary>
        /// Gets or sets foreground color.
        /// </summary>
        public Brush? Foreground { get; set; }
    }

    /// <summary>
    /// Specifies <see cref="CallStack"/> visibility
    /// </summary>
    [Flags]
    protected enum CallStackVisibility
    {
        /// <summary>
        /// Each value is a distinct bit so they can be combined; the default set in showCallStack
        /// is all three, 0x07.
        /// </summary>
        ParameterTypes = 0x01,
        ParameterNames = 0x02,
        LineNumbers = 0x04,
    }
}
