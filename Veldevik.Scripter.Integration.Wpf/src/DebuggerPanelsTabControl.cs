using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Veldevik.Editor.Common.Wpf;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI.Wpf;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// A standard debugger panels combined in a tab control.
    /// </summary>
    [DesignerCategory("Code")]
    public class DebuggerPanelsTabControl : TabControl, IDebuggerPanels
    {
        private readonly Panel[] panels;
        private IScriptDebuggerBase? debugger;
        private DebuggerPanelKinds visiblePanels = DebuggerPanelKinds.All;

        /// <summary>
        /// Initializes a new instance of the <see
        /// cref="DebuggerPanelsTabControl"/> class.
        /// </summary>
        public DebuggerPanelsTabControl()
        {
            // CreatePanels calls the virtual Create*Panel factories from the constructor, so an
            // override runs before the derived class's own constructor body and cannot rely on
            // fields that body sets. Panels must exist before UpdatePages builds tabs from them.
            panels = CreatePanels();
            UpdatePages();
        }

        /// <summary>
        /// Raised when active debugger panel changes.
        /// </summary>
        public event EventHandler? ActivePanelsChanged;

        /// <summary>
        /// Gets or sets which debugger panels are visible.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DebuggerPanelKinds VisiblePanels
        {
            get
            {
                return visiblePanels;
            }

            set
            {
                // Setting an equal value does nothing, so the tabs are not rebuilt. Any change
                // rebuilds every page, and the selection may change as a result.
                if (visiblePanels == value)
                {
                    return;
                }

                visiblePanels = value;

                UpdatePages();
            }
        }

        /// <summary>
        /// Gets or sets an associated debugger.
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
                // A reference comparison, so assigning the same debugger again does not call
                // OnDebuggerChanged. Null is accepted and is passed on to the panels to detach
                // them.
                if (debugger == value)
                {
                    return;
                }

                // The old value is saved before the field changes so overrides receive both, and
                // Debugger already returns the new value while they run.
                var oldValue = debugger;
                debugger = value;
                OnDebuggerChanged(oldValue, debugger);
            }
        }

        /// <summary>
        /// Gets an Output panel (<see cref="DebuggerPanelKinds.Output"/>).
        /// </summary>
        public Output Output { get; private set; } = default!;

        /// <summary>
        /// Gets an Errors panel  (<see cref="DebuggerPanelKinds.Errors"/>).
        /// </summary>
        public Errors Errors { get; private set; } = default!;

        /// <summary>
        /// Gets a Find results panel  (<see
        /// cref="DebuggerPanelKinds.FindResults"/>).
        /// </summary>
        public FindResults FindResults { get; private set; } = default!;

        /// <summary>
        /// Gets a Threads panel (<see cref="DebuggerPanelKinds.Threads"/>).
        /// </summary>
        public Threads Threads { get; private set; } = default!;

        /// <summary>
        /// Gets a Watches panel (<see cref="DebuggerPanelKinds.Watches"/>).
        /// </summary>
        public Watches Watches { get; private set; } = default!;

        /// <summary>
        /// Gets a Locals panel (<see cref="DebuggerPanelKinds.Locals"/>).
        /// </summary>
        public Locals Locals { get; private set; } = default!;

        /// <summary>
        /// Gets a Call Stack panel (<see cref="DebuggerPanelKinds.CallStack"/>
        /// ).
        /// </summary>
        public CallStack CallStack { get; private set; } = default!;

        /// <summary>
        /// Gets a Breakpoints panel (<see
        /// cref="DebuggerPanelKinds.Breakpoints"/>).
        /// </summary>
        public Breakpoints Breakpoints { get; private set; } = default!;

        private TabItem? SelectedTab
        {
            get
            {
                return SelectedItem as TabItem;
            }

            set
            {
                SelectedItem = value;
            }
        }

        /// <inheritdoc />
        public bool IsPanelActive(DebuggerPanelKinds panel)
        {
            // Assumes a tab is selected and that its Tag holds a Panel; with every panel hidden
            // there is no selected tab and this dereference fails. The argument may combine
            // several flags: the result is true when the active panel matches any of them.
            var currentPanel = (Panel)SelectedTab!.Tag!;
            return (currentPanel.Kind & panel) != 0;
        }

        /// <inheritdoc />
        public void FocusPanel(DebuggerPanelKinds panelKind)
        {
            // Matches the kind exactly, so pass a single flag; a combined value or a kind with no
            // panel makes First throw. If the panel is hidden its TabPage is null, and assigning
            // null clears the selection instead of throwing.
            SelectedTab = panels.First(x => x.Kind == panelKind).TabPage;
        }

        /// <summary>
        /// Called when <see cref="Output"/> is created in the constructor. You
        /// need to override this method to use your own panel.
        /// </summary>
        /// <returns></returns>
        protected virtual Output CreateOutputPanel()
        {
            return new Output();
        }

        /// <summary>
        /// Called when <see cref="Errors"/> is created in the constructor. You
        /// need to override this method to use your own panel.
        /// </summary>
        /// <returns></returns>
        protected virtual Errors CreateErrorsPanel()
        {
            return new Errors();
        }

        /// <summary>
        /// Called when <see cref="FindResults"/> is created in the constructor.
        /// You need to override this method to use your own panel.
        /// </summary>
        /// <returns></returns>
        protected virtual FindResults CreateFindResultsPanel()
        {
            return new FindResults();
        }

        /// <summary>
        /// Called when <see cref="Threads"/> is created in the constructor. You
        /// need to override this method to use your own panel.
        /// </summary>
        /// <returns></returns>
        protected virtual Threads CreateThreadsPanel()
        {
            return new Threads();
        }

        /// <summary>
        /// Called when <see cref="Watches"/> is created in the constructor. You
        /// need to override this method to use your own panel.
        /// </summary>
        /// <returns></returns>
        protected virtual Watches CreateWatchesPanel()
        {
            return new Watches();
        }

        /// <summary>
        /// Called when <see cref="Locals"/> is created in the constructor. You
        /// need to override this method to use your own panel.
        /// </summary>
        /// <returns></returns>
        protected virtual Locals CreateLocalsPanel()
        {
            return new Locals();
        }

        /// <summary>
        /// Called when <see cref="CallStack"/> is created in the constructor.
        /// You need to override this method to use your own panel.
        /// </summary>
        /// <returns></returns>
        protected virtual CallStack CreateCallStackPanel()
        {
            return new CallStack();
        }

        /// <summary>
        /// Called when <see cref="Breakpoints"/> is created in the constructor.
        /// You need to override this method to use your own panel.
        /// </summary>
        /// <returns></returns>
        protected virtual Breakpoints CreateBreakpointsPanel()
        {
            return new Breakpoints();
        }

        /// <inheritdoc/>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Raised before the base handler, so subscribers already see the new SelectedItem but
            // run ahead of any SelectionChanged handlers.
            ActivePanelsChanged?.Invoke(this, EventArgs.Empty);
            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Donwstream classes can implement this method to be notified when the
        /// value of the <see cref="Debugger"/> property will change. This
        /// implementation sets <see cref="IScriptDebuggerBase"/> for all
        /// child panels.
        /// </summary>
        /// <param name="oldValue">
        /// The old value of the <see cref="Debugger"/> property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the <see cref="Debugger"/> property.
        /// </param>
        protected virtual void OnDebuggerChanged(
            IScriptDebuggerBase? oldValue, IScriptDebuggerBase? newValue)
        {
            // FindResults is the only panel not handed the debugger here; overrides that add
            // panels should keep this list in step with CreatePanels.
            Breakpoints.Debugger = newValue;
            CallStack.Debugger = newValue;
            Output.Debugger = newValue;
            Locals.Debugger = newValue;
            Watches.Debugger = newValue;
            Errors.Debugger = newValue;
            Threads.Debugger = newValue;
        }

        private void UpdatePages()
        {
            RemoveAllPages();
            AddPagesForVisiblePanels();

            void RemoveAllPages()
            {
                // The loop runs before Items.Clear because it reads each page's Tag. Clearing
                // TabPage marks the panel as hidden so FocusPanel finds no stale page, and
                // clearing Content detaches the panel control from the old TabItem so the next
                // CreatePage can host it again.
                foreach (var i in Items.Cast<TabItem>())
                {
                    var panel = (Panel)i.Tag!;
                    panel.TabPage = null;
                    i.Content = null;
                }

                Items.Clear();
            }

            void AddPagesForVisiblePanels()
            {
                foreach (var panel in panels)
                {
                    // A panel is shown when its flag overlaps VisiblePanels. Pages are added in
                    // the order of the panels array, not in the order of the flags.
                    bool visible = (panel.Kind & VisiblePanels) != 0;
                    if (visible)
                    {
                        TabItem page = CreatePage(panel);
                        panel.TabPage = page;
                        Items.Add(page);
                    }
                }
            }

            TabItem CreatePage(Panel panel)
            {
                var page = new TabItem();
                page.Header = panel.Name;
                // IsPanelActive and RemoveAllPages cast Tag back to Panel, so every page in Items
                // must be created here.
                page.Tag = panel; // to avoid searching panel by page
                page.Content = panel.Control;
                return page;
            }
        }

        /// <summary>
        /// The order of the add calls sets the tab order: Output first, Find Results last. Each
        /// call also assigns the matching public property, so those properties are set only here,
        /// once, during construction.
        /// </summary>
        private Panel[] CreatePanels()
        {
            var panels = new List<Panel>();
            void add(string name, DebuggerPanelKinds kind, Control control)
            {
                panels.Add(new Panel(name, kind, control));
            }

            add("Output", DebuggerPanelKinds.Output, Output = CreateOutputPanel());
            add("Breakpoints", DebuggerPanelKinds.Breakpoints, Breakpoints = CreateBreakpointsPanel());
            add("Call Stack", DebuggerPanelKinds.CallStack, CallStack = CreateCallStackPanel());
            add("Locals", DebuggerPanelKinds.Locals, Locals = CreateLocalsPanel());
            add("Watches", DebuggerPanelKinds.Watches, Watches = CreateWatchesPanel());
            add("Threads", DebuggerPanelKinds.Threads, Threads = CreateThreadsPanel());
            add("Errors", DebuggerPanelKinds.Errors, Errors = CreateErrorsPanel());
            add("Find Results", DebuggerPanelKinds.FindResults, FindResults = CreateFindResultsPanel());

            return panels.ToArray();
        }

        /// <summary>
        /// Links a panel control to its display name, its kind flag and, while visible, the tab
        /// page that hosts it.
        /// </summary>
        private class Panel
        {
            public Panel(string name, DebuggerPanelKinds kind, Control control)
            {
                Name = name;
                Kind = kind;
                Control = control;
            }

            public string Name { get; }

            public DebuggerPanelKinds Kind { get; }

            public Control Control { get; }

            /// <summary>
            /// Null while the panel is hidden; UpdatePages sets it only for visible panels.
            /// </summary>
            public TabItem? TabPage { get; set; }
        }
    }
}
