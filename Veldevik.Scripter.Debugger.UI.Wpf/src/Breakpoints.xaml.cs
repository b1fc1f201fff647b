/*
 * A WPF list control shows the attached debugger's breakpoints and lets the user delete them,
 * enable or disable them, and jump to their source. The Debugger setter subscribes to the
 * breakpoint collection's Changed event, and UpdateList rebuilds the rows from that collection,
 * sorted by file path and then by line number. Row edits and menu commands write back to the
 * Breakpoint objects and the debugger, then tell the host through the BreakpointStateChanged,
 * BreakpointDeleted and BreakpointClick events. The shared updateCount counter suppresses list
 * rebuilds and re-entrant row handling while the control is applying its own changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Veldevik.Common;
using Veldevik.Common.Wpf;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    public partial class Breakpoints : UserControl
    {
        /// <summary>
        /// Positive while the control is changing breakpoint state itself. Breakpoints_Changed and
        /// Data_PropertyChanged both return early while it is above zero. Each increment is paired
        /// with a decrement in a finally block, so an exception cannot leave it stuck and silence
        /// later updates.
        /// </summary>
        protected int updateCount;

        private IScriptDebuggerBase? debugger;

        public Breakpoints()
        {
            this.InitializeComponent();

            // The same command instance serves both the context menu item and the Delete key, so
            // both paths run DeleteCommandClick.
            var relayCommand = new RelayCommand(this.DeleteCommandClick);
            this.miDeleteBreakpoint.Command = relayCommand;

            this.InputBindings.Add(new KeyBinding(relayCommand, new KeyGesture(Key.Delete)));
        }

        public event EventHandler<BreakpointClickEventArgs>? BreakpointClick;

        public event EventHandler<BreakpointChangedEventArgs>? BreakpointStateChanged;

        public event EventHandler<BreakpointChangedEventArgs>? BreakpointDeleted;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase? Debugger
        {
            get => this.debugger;

            // Moves the Changed subscription from the previous debugger to the new one, so a
            // replaced debugger no longer rebuilds this list. Assigning the debugger does not
            // refresh the rows; that waits for UpdateList or a Changed event.
            set
            {
                if (this.debugger == value)
                    return;

                if (this.debugger is not null)
                    this.debugger.Breakpoints.Changed -= this.Breakpoints_Changed;

                this.debugger = value;

                if (this.debugger is not null)
                    this.debugger.Breakpoints.Changed += this.Breakpoints_Changed;
            }
        }

        public Breakpoint? SelectedBreakpoint
        {
            get
            {
                // With several rows selected, this returns only the primary selected row's
                // breakpoint. It returns null when nothing is selected.
                object selectedItem = this.lvBreakpoints.SelectedItem;
                if (selectedItem != null && selectedItem is ListViewItemData item)
                    return item.Breakpoint;
                return null;
            }
        }

        public void Clear()
        {
            // The breakpoints are copied before the collection is cleared, so BreakpointDeleted
            // can still report them. With no debugger the list is emptied, and DeleteBreakpoints
            // raises nothing because the count is zero.
            IList<Breakpoint> breakpoints = new List<Breakpoint>();

            if (this.Debugger is not null)
            {
                foreach (Breakpoint breakpoint in this.Debugger.Breakpoints.Breakpoints)
                    breakpoints.Add(breakpoint);

                this.Debugger.Breakpoints.Clear();
            }

            this.lvBreakpoints.ItemsSource = null;

            this.DeleteBreakpoints(breakpoints);
        }

        public virtual void UpdateList()
        {
            if (this.Debugger is null)
                return;

            IScopeResolutionService scopeResolutionService = this.Debugger.ScopeResolutionService;
            ObservableCollection<ListViewItemData> collection = new();

            // The sort runs on path first and line second, so entries a:10, b:1 and a:3 come out
            // as a:3, a:10, b:1.
            var breakpoints = this.Debugger.Breakpoints.Breakpoints.ToList()
                .OrderBy(x => x.FilePath).ThenBy(x => x.LineNumber);
            foreach (var breakpoint in breakpoints)
            {
                // Without a resolution service, the full path is shown.
                var fileName = scopeResolutionService is not null
                    ? scopeResolutionService.GetRelativeFilePath(breakpoint.FilePath)
                    : breakpoint.FilePath;
                var description = $"file: {fileName} line: {breakpoint.LineNumber}";
                var item = new ListViewItemData();
                item.Description = description;
                if (breakpoint.Enabled)
                    item.Image = new BitmapImage(new Uri($"Images/{"BreakpointEnable_16x.png"}", UriKind.Relative));
                else
                    item.Image =
                        new BitmapImage(new Uri($"Images/{"BreakpointDisable_16x.png"}", UriKind.Relative));
                item.Breakpoint = breakpoint;
                // EnableBreakpoint is set before the handler is attached, so filling in the row
                // does not fire Data_PropertyChanged.
                item.EnableBreakpoint = breakpoint.Enabled;
                item.PropertyChanged += this.Data_PropertyChanged;
                collection.Add(item);
            }

            this.lvBreakpoints.ItemsSource = collection;
        }

        public void Toggle(string file, int line)
        {
            if (this.Debugger is null)
                return;

            // A match needs an exact path string and the same line. An existing breakpoint is
            // removed; otherwise a new one is added at that place.
            var firstBreakpoint =
                this.Debugger.Breakpoints.Breakpoints.FirstOrDefault(x => x.FilePath == file &&
                    x.LineNumber == line);
            if (firstBreakpoint != null)
                this.Debugger.Breakpoints.RemoveBreakpoint(firstBreakpoint);
            else
                this.Debugger.Breakpoints.AddBreakpoint(file, line);

            this.UpdateList();
        }

        public void Localize() => this.LoadFromResource();

        /// <summary>
        /// Writes Enabled straight onto the breakpoint object. The host is notified with the single
        /// breakpoint, and only when someone is subscribed.
        /// </summary>
        protected virtual void UpdateBreakpoint(Breakpoint breakpoint, bool enabled)
        {
            if (breakpoint is not null)
            {
                breakpoint.Enabled = enabled;
                if (this.BreakpointStateChanged is not null)
                {
                    BreakpointChangedEventArgs e = new BreakpointChangedEventArgs();
                    e.Breakpoint = breakpoint;
                    this.BreakpointStateChanged(this, e);
                }
            }
        }

        private void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only EnableBreakpoint changes matter here. The guard makes this a no-op while the
            // menu handler is setting EnableBreakpoint on rows itself.
            if (e.PropertyName == "EnableBreakpoint")
            {
                if (this.updateCount > 0)
                    return;

                // Raising the counter here also stops a Changed event caused by UpdateBreakpoint
                // from rebuilding the list in the middle of this handler.
                this.updateCount++;

                try
                {
                    var collection = this.lvBreakpoints.ItemsSource
                        as ObservableCollection<ListViewItemData>;

                    if (sender is ListViewItemData item)
                    {
                        var br = item.Breakpoint;
                        // Image raises no change notification. The ItemsSource reset below is what
                        // makes the list re-read the new icon.
                        item.Image = new BitmapImage(new Uri($"Images/{(item.EnableBreakpoint
                            ? "BreakpointEnable_16x.png" : "BreakpointDisable_16x.png")}",
                            UriKind.Relative));
                        this.UpdateBreakpoint(br, item.EnableBreakpoint);
                    }

                    this.lvBreakpoints.ItemsSource = null;
                    this.lvBreakpoints.ItemsSource = collection;
                }
                finally
                {
                    this.updateCount--;
                }
            }
        }

        /// <summary>
        /// A double-click does the same as the Go To Source menu item.
        /// </summary>
        private void BreakpointsListView_MouseDoubleClick(object sender, MouseButtonEventArgs e) =>
            this.NavigateToBreakpoint();

        private void NavigateToBreakpoint()
        {
            if (this.BreakpointClick is not null)
            {
                var br = this.SelectedBreakpoint;
                if (br is not null)
                {
                    BreakpointClickEventArgs clickArgs = new BreakpointClickEventArgs();
                    clickArgs.Breakpoint = br;
                    this.BreakpointClick(this, clickArgs);
                }
            }
        }

        private void DeleteBreakpoints(IList<Breakpoint> breakpoints)
        {
            // Nothing is raised for an empty list or when there are no subscribers.
            if (breakpoints.Count > 0 && this.BreakpointDeleted is not null)
            {
                BreakpointChangedEventArgs e = new BreakpointChangedEventArgs();
                e.Breakpoints = breakpoints;
                this.BreakpointDeleted(this, e);
            }
        }

        private void DeleteBreakpoint(Breakpoint breakpoint)
        {
            if (breakpoint is not null && this.BreakpointDeleted is not null)
            {
                BreakpointChangedEventArgs e = new BreakpointChangedEventArgs();
                e.Breakpoint = breakpoint;
                this.BreakpointDeleted(this, e);
            }
        }

        private void DeleteCommandClick()
        {
            if (this.Debugger is null)
                return;

            // The loop walks backwards because removing a row from the ItemsSource also drops it
            // from SelectedItems. A forward index would skip rows.
            if (this.lvBreakpoints.SelectedItems.Count > 1)
            {
                IList<Breakpoint> arr = new List<Breakpoint>();
                for (int i = this.lvBreakpoints.SelectedItems.Count - 1; i >= 0; i--)
                {
                    if (this.lvBreakpoints.SelectedItems[i] is ListViewItemData item)
                    {
                        var br = item.Breakpoint;
                        if (br is not null)
                        {
                            arr.Add(br);
                            ((ObservableCollection<ListViewItemData>)this.lvBreakpoints.ItemsSource).Remove(item);
                        }
                    }
                }

                // The debugger is updated after the rows are removed. The host then gets one event
                // carrying the whole batch.
                this.Debugger.Breakpoints.RemoveBreakpoints(arr);
                this.DeleteBreakpoints(arr);
            }
            else
            {
                var breakpoint = this.SelectedBreakpoint;
                if (breakpoint is not null)
                {
                    // If the debugger refuses the removal, the row stays, an error is shown and no
                    // deletion event is raised.
                    if (!this.Debugger.Breakpoints.RemoveBreakpoint(breakpoint))
                    {
                        MessageBoxWpfHandler.Show("Error while removing breakpoint.", "Error");
                        return;
                    }

                    if (this.lvBreakpoints.SelectedItem != null)
                        ((ObservableCollection<ListViewItemData>)this.lvBreakpoints.ItemsSource).Remove(
                            (ListViewItemData)this.lvBreakpoints.SelectedItem);

                    this.DeleteBreakpoint(breakpoint);
                }
            }
        }

        private void DisableBreakpointMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The counter is held for the whole loop. Setting EnableBreakpoint on each row then
            // skips Data_PropertyChanged, and Changed events do not rebuild the list mid-loop.
            this.updateCount++;
            try
            {
                if (this.lvBreakpoints.SelectedItems.Count > 0)
                {
                    var collection = this.lvBreakpoints.ItemsSource
                                            as ObservableCollection<ListViewItemData>;
                    // All selected rows get one target state, the inverse of the primary selected
                    // breakpoint. If it is enabled and the others are disabled, every selected row
                    // ends up disabled. With no primary breakpoint, the target is false.
                    bool flag = (this.SelectedBreakpoint is not null) ? !this.SelectedBreakpoint.Enabled : false;
                    for (int i = 0; i < this.lvBreakpoints.SelectedItems.Count; i++)
                    {
                        if (this.lvBreakpoints.SelectedItems[i] is ListViewItemData item)
                        {
                            item.EnableBreakpoint = flag;
                            item.Image = new BitmapImage(new Uri($"Images/{(flag
                                ? "BreakpointEnable_16x.png" : "BreakpointDisable_16x.png")}",
                                UriKind.Relative));

                            var br = item.Breakpoint;
                            if (br is not null)
                            {
                                this.UpdateBreakpoint(br, flag);
                            }
                        }
                    }

                    // The ItemsSource is reset so the list redraws the changed icons, which have
                    // no change notification.
                    this.lvBreakpoints.ItemsSource = null;
                    this.lvBreakpoints.ItemsSource = collection;
                }
            }
            finally
            {
                this.updateCount--;
            }
        }

        private void GoToSourceCodeMenuItem_Click(object sender, RoutedEventArgs e) =>
            this.NavigateToBreakpoint();

        private void BreakpointsListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Breakpoint? selectedBreakpoint = SelectedBreakpoint;
            bool flag = selectedBreakpoint is not null;
            this.miDeleteBreakpoint.IsEnabled = flag;
            this.miDisableBreakpoint.IsEnabled = flag;
            // Go To Source works on a single breakpoint, so it is enabled only for exactly one
            // selected row.
            this.miGoToSourceCode.IsEnabled = this.lvBreakpoints.SelectedItems.Count == 1;

            if (selectedBreakpoint is not null)
            {
                // The caption follows the primary selection's state, matching the toggle target
                // chosen in DisableBreakpointMenuItem_Click.
                this.miDisableBreakpoint.Header = selectedBreakpoint.Enabled
                    ? StringConsts.DisableBreakpointCaption : StringConsts.EnableBreakpointCaption;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) => this.LoadFromResource();

        /// <summary>
        /// This always sets the Disable caption. ContextMenuOpening corrects it to Enable when the
        /// selected breakpoint is off.
        /// </summary>
        private void LoadFromResource()
        {
            this.chName.Header = StringConsts.ColumnHeaderName;
            this.miDeleteBreakpoint.Header = StringConsts.DeleteBreakpointCaption;
            this.miDisableBreakpoint.Header = StringConsts.DisableBreakpointCaption;
            this.miGoToSourceCode.Header = StringConsts.GoToSourceCodeCaption;
        }

        private void Breakpoints_Changed(object sender, EventArgs e)
        {
            // Changes the control makes itself are already reflected in the rows, so no rebuild is
            // needed for them.
            if (this.updateCount > 0)
                return;

            this.UpdateList();
        }

        /// <summary>
        /// Row model for the list. Only EnableBreakpoint raises PropertyChanged; Description,
        /// Breakpoint and Image are plain properties, read again when the ItemsSource is reset.
        /// </summary>
        public class ListViewItemData : INotifyPropertyChanged
        {
            private bool enableBreakpoint;

            public event PropertyChangedEventHandler? PropertyChanged;

            public string? Description { get; set; }

            public Breakpoint? Breakpoint { get; set; }

            public BitmapSource? Image { get; set; }

            public bool EnableBreakpoint
            {
                get => this.enableBreakpoint;

                set
                {
                    // Assigning the current value raises no notification, so redundant writes do
                    // not reach Data_PropertyChanged.
                    if (this.enableBreakpoint == value)
                        return;
                    this.enableBreakpoint = value;
                    this.OnPropertyChanged("EnableBreakpoint");
                }
            }

            private void OnPropertyChanged(string name)
            {
                if (this.PropertyChanged is not null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
