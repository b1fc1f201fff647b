/*
 * Lists the debugger's threads in a list view and lets the user switch to one. SetThreads turns
 * each ThreadInfo into a ListViewItemData row, using the debugger's ScopeResolutionService, when
 * there is one, for relative file paths and method names. Each row keeps its ThreadInfo in Tag, so
 * SelectedThread, double-click activation and Copy can get it back. The list is emptied through
 * the dispatcher whenever the attached debugger reports that execution resumed or debugging
 * stopped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.Windows.Input;
using System.Windows.Media;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Interaction logic for Threads.xaml
    /// </summary>
    public partial class Threads : INotifyPropertyChanged
    {
        /// <summary>
        /// Display data for one row, bound by the list view; Tag carries the ThreadInfo the row was
        /// built from.
        /// </summary>
        protected class ListViewItemData
        {
            public string? Name { get; set; }

            public string? Id { get; set; }

            public string? Scope { get; set; }

            public FontWeight FontWeight { get; set; }

            public object? Tag { get; set; }

            public Brush? Foreground { get; set; }
        }

        private IScriptDebuggerBase? debugger;

        public Threads()
        {
            InitializeComponent();
        }

        public event EventHandler<ThreadClickEventArgs>? ThreadClick;

        public event PropertyChangedEventHandler? PropertyChanged;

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
                // A reassignment of the same instance is ignored; handlers move from the old
                // debugger to the new one, so only the current debugger can clear the list.
                if (debugger != value)
                {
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

                    RaisePropertyChanged(nameof(Debugger));
                }
            }
        }

        /// <summary>
        /// Null when no row is selected or the selected row carries no ThreadInfo; with several
        /// rows selected, the list view's SelectedItem decides which thread is returned.
        /// </summary>
        public ThreadInfo? SelectedThread
        {
            get
            {
                var selected = lvThreads.SelectedItem;

                if (selected is not null
                    && selected is ListViewItemData listViewItemData)
                {
                    var tag = listViewItemData.Tag;

                    if (tag is not null
                        && tag is ThreadInfo threadInfo)
                    {
                        return threadInfo;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Replaces ItemsSource with a fresh collection on every call instead of updating rows in
        /// place, so the previous selection is not carried over.
        /// </summary>
        public virtual void SetThreads(ThreadInfo[] threads)
        {
            var resolver = debugger?.ScopeResolutionService;

            var items = new ObservableCollection<ListViewItemData>();

            foreach (var thread in threads)
            {
                var item = new ListViewItemData();
                // Name falls back in order: the file path made relative by the resolver, the raw
                // file path when there is no resolver, then the thread title when the thread has
                // no file.
                item.Name = thread.File is not null ?
                    resolver is not null ? resolver.GetRelativeFilePath(thread.File) : thread.File : thread.Title;
                item.Id = thread.ThreadId.ToString();
                item.Scope = GetMethodName(thread);
                item.Tag = thread;
                // The active thread is shown bold, and threads that cannot be activated are grayed
                // out using the same check the double-click handler applies.
                item.FontWeight = thread.IsActive ? FontWeights.Bold : FontWeights.Normal;
                item.Foreground = CanActivateThread(thread) ?
                    SystemColors.ControlTextBrush : SystemColors.GrayTextBrush;
                items.Add(item);
            }

            lvThreads.ItemsSource = items;
        }

        public void Localize()
        {
            LoadFromResource();
        }

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The clear is queued on the control's dispatcher rather than done inline.
        /// </summary>
        private void ClearThreadsList()
        {
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                lvThreads.ItemsSource = null;
            }));
        }

        private void Debugger_DebuggingStopped(object? sender, DebuggingStoppedEventArgs e)
        {
            // Queues a dispatcher call that itself queues the clear, so the list is emptied on a
            // later dispatcher pass.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                ClearThreadsList();
            }));
        }

        private void Debugger_ExecutionResumed(object? sender, ExecutionResumedEventArgs e)
        {
            ClearThreadsList();
        }

        /// <summary>
        /// Returns an empty string unless the thread has both a file and a line. The resolver is
        /// asked for the method at column 0 of that line and fills usedParameterNames as it goes;
        /// the names are joined with ", " and appended in parentheses. For example, method "Run"
        /// with names "a" and "b" gives "Run(a, b)", and with no names it stays "Run". Without a
        /// resolver the result stays empty.
        /// </summary>
        private string GetMethodName(ThreadInfo thread)
        {
            string methodName = string.Empty;

            if (thread.File is not null)
            {
                if (thread.Line is not null)
                {
                    IList<string> usedParameterNames = new List<string>();
                    var resolver = debugger?.ScopeResolutionService;
                    methodName = resolver is not null ? resolver.GetMethodName(
                        thread.File,
                        new System.Drawing.Point(0, thread.Line.Value),
                        usedParameterNames,
                        true,
                        true) : string.Empty;

                    string usedParamNames = string.Empty;

                    foreach (string usedParameterName in usedParameterNames)
                    {
                        usedParamNames += usedParamNames != string.Empty ?
                            string.Format(", {0}", usedParameterName) : usedParameterName;
                    }

                    if (usedParamNames != string.Empty)
                    {
                        methodName += string.Format("({0})", usedParamNames);
                    }
                }
            }

            return methodName;
        }

        private void ThreadsListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var thread = SelectedThread;
            if (thread is not null && CanActivateThread(thread))
            {
                // ThreadClick is raised before the debugger is asked to activate the thread, and
                // it fires even when no debugger is attached.
                ThreadClick?.Invoke(this, new() { Thread = thread });
                if (Debugger is not null)
                {
                    Debugger.ActivateThread(thread.ThreadId);
                }
            }
        }

        /// <summary>
        /// Threads with no managed frames cannot be activated; the same check decides the gray text
        /// in SetThreads.
        /// </summary>
        private bool CanActivateThread(ThreadInfo thread)
        {
            return !thread.HasNoManagedFrames;
        }

        /// <summary>
        /// Builds one Title/ID/Method block per selected row, separated by a line break; the
        /// clipboard is left untouched when nothing is selected.
        /// </summary>
        private void CopyContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder messages = new();

            if (lvThreads.SelectedItems.Count > 0)
            {
                for (int i = 0; i < lvThreads.SelectedItems.Count; i++)
                {
                    if (lvThreads.SelectedItems[i] is ListViewItemData lvi)
                    {
                        // SetThreads stores the ThreadInfo in each row's Tag, which this cast
                        // relies on.
                        var ti = (ThreadInfo)lvi.Tag!;

                        if (ti is not null)
                        {
                            var s = string.Format(
                                "Title: {0} \r\n ID: {1} \r\n Method: {2}",
                                ti.Title,
                                ti.ThreadId,
                                GetMethodName(ti));

                            if (messages.Length > 0)
                            {
                                messages.AppendLine();
                            }

                            messages.Append(s);
                        }
                    }
                }

                Clipboard.SetText(messages.ToString());
            }
        }

        private void ThreadsListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Copy is enabled only when SelectedThread finds a thread.
            bool enabled = SelectedThread is not null;
            cmiCopy!.IsEnabled = enabled;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadFromResource();
        }

        /// <summary>
        /// Column headers and the Copy caption come from StringConsts; Localize calls this again to
        /// reapply them.
        /// </summary>
        private void LoadFromResource()
        {
            chName.Header = StringConsts.ColumnHeaderName;
            chID.Header = StringConsts.ColumnHeaderID;
            chScope.Header = StringConsts.ColumnHeaderScope;
            cmiCopy.Header = StringConsts.CopyCaption;
        }
    }
}
