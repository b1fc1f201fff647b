/*
 * Builds a WPF "Debug" menu whose items compile, start, stop, break, step, evaluate and run to
 * cursor in an attached script debugger. Each click or keyboard binding first offers the command
 * to the optional CommandsListener; when that returns false or is absent, the command goes to a
 * DefaultDebuggerUICommands instance that is rebuilt whenever the Debugger property changes. Item
 * visibility follows the AllowedDebuggerCommands flags. Item enabled states follow the debugger's
 * state and are refreshed on its StateChanged event and every time the submenu opens.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Scripter.Debugger;
using Microsoft.Win32;
using Color = System.Windows.Media.Color;
using System.Windows.Input;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    public class DebugMenu : MenuItem
    {
        public MenuItem StartDebugMenuItem;
        public MenuItem StartWithoutDebugMenuItem;
        public MenuItem CompileMenuItem;
        public MenuItem StopDebugMenuItem;
        public MenuItem DebugBreakMenuItem;
        public MenuItem StepIntoMenuItem;
        public MenuItem StepOverMenuIem;
        public MenuItem StepOutMenuIem;
        public MenuItem EvaluateMenuItem;
        public MenuItem RunToCursorMenuItem;

        /// <summary>
        /// Current debugger. The menu keeps a StateChanged subscription on it for as long as it
        /// holds it.
        /// </summary>
        private IScriptDebuggerBase? debugger;
        /// <summary>
        /// Fallback command handler. It starts with no debugger so it is never null, and the
        /// Debugger setter replaces it so the defaults always target the current debugger.
        /// </summary>
        private IDebuggerUICommands defaultCommands;
        /// <summary>
        /// Bit flags for which items are visible; each item is shown when its flag is set in this
        /// value.
        /// </summary>
        private AllowedDebuggerCommands allowedDebuggerCommands = DebuggerConsts.DefaultAllowedDebuggerCommands;
        
        public DebugMenu()
        {
            this.InitializeComponent();
            
            // Created before any debugger exists, so DefaultCommands and the click handlers never
            // see a null handler.
            this.defaultCommands = new DefaultDebuggerUICommands(null);
            // Enabled states are recomputed on every opening, so the menu stays correct even when
            // no state change was reported.
            this.SubmenuOpened += this.DebugMenu_SubmenuOpened;

            this.UpdateDebugButtonsVisibility();
        }

        /// <summary>
        /// Raised by InvokePreStartup before any PreStartup command runs, whenever a run begins
        /// from the Start, Start Without Debugging or step items.
        /// </summary>
        public event EventHandler DebuggerPreStartup;

        /// <summary>
        /// Gets or sets debugger UI commands that override those set by <see cref="Debugger"/>.
        /// This property may be empty (set to <c>null</c>).
        /// </summary>
        [Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDebuggerUICommands? CommandsListener { get; set; }

        /// <summary>
        /// Gets or sets which commands are allowed user.
        /// Default value is <see cref="DebuggerConsts.DefaultAllowedDebuggerCommands"/>.
        /// </summary>
        public AllowedDebuggerCommands AllowedDebuggerCommands
        {
            get
            {
                return this.allowedDebuggerCommands;
            }

            set
            {
                // Only a real change reaches the virtual hook, so assigning the same flags does
                // not redo the visibility pass.
                if (this.allowedDebuggerCommands != value)
                {
                    this.allowedDebuggerCommands = value;
                    this.OnAllowedDebuggerCommandsChanged();
                }
            }
        }

        /// <summary>
        /// Gets default UI commands set by <see cref="Debugger"/>.
        /// </summary>
        [Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDebuggerUICommands DefaultCommands
        {
            get
            {
                return this.defaultCommands;
            }
        }

        /// <inheritdoc cref="IDebuggerUICommands.Debugger"/>
        [Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase? Debugger
        {
            get
            {
                return this.debugger;
            }

            set
            {
                // Reference equality makes re-assigning the same debugger a no-op, which avoids
                // subscribing to StateChanged twice.
                if (!ReferenceEquals(this.debugger, value))
                {
                    if (this.debugger != null)
                    {
                        this.debugger.StateChanged -= this.Debugger_StateChanged;
                    }

                    this.debugger = value;

                    if (this.debugger != null)
                    {
                        this.debugger.StateChanged += this.Debugger_StateChanged;
                    }

                    // The defaults are recreated rather than updated, so any earlier
                    // DefaultCommands reference keeps pointing at the previous debugger.
                    this.defaultCommands = new DefaultDebuggerUICommands(this.debugger);

                    this.UpdateDebugButtonsVisibility();
                    this.UpdateDebugButtons();
                }
            }
        }

        /// <summary>
        /// Updates Localizable information with the current resources.
        /// </summary>
        public void Localize()
        {
            // Resets the StartDebug header to the "start" caption even while paused;
            // UpdateDebugButtons restores the "continue" caption on the next refresh.
            this.LoadFromResource();
        }

        public void UpdateShortcut(CommandBindingCollection bindings, string commandName, KeyGesture gesture)
        {
            // Clears every gesture on the first command with this name and adds the single new
            // one. For example, ("Compile", F7) makes F7 replace F6. If nothing matches, the call
            // does nothing.
            var r = this.FindCommand(bindings, commandName);
            if (r != null)
            {
                r.InputGestures.Clear();
                r.InputGestures.Add(gesture);
            }
        }

        public void InstallKeyboardShortcuts(CommandBindingCollection? bindings)
        {
            // Each call adds one RoutedCommand owned by DebugMenu with one gesture. Executing it
            // calls the same handler a click would, passing this menu and fresh RoutedEventArgs.
            // The names given here are the ones UpdateShortcut looks up.
            void cp(string name, KeyGesture gesture, RoutedEventHandler eventHandler)
            {
                bindings!.Add(new CommandBinding(new RoutedCommand(name, typeof(DebugMenu), new InputGestureCollection(new KeyGesture[]
                {
                    gesture,
                })), (o, e) =>
                {
                    eventHandler(this, new RoutedEventArgs());
                }));
            }

            cp("Compile", new KeyGesture(Key.F6), this.CompileMenuItem_Click);
            cp("StartDebug", new KeyGesture(Key.F5), this.StartDebugMenuItem_Click);
            cp("StopDebug", new KeyGesture(Key.F5, ModifierKeys.Shift), this.StopDebugMenuItem_Click);
            cp("StepInto", new KeyGesture(Key.F11), this.StepIntoMenuItem_Click);
            cp("StepOver", new KeyGesture(Key.F10), this.StepOverMenuItem_Click);
            cp("Evaluate", new KeyGesture(Key.Q, ModifierKeys.Control | ModifierKeys.Alt), this.EvaluateExpressionMenuItem_Click);
        }

        /// <summary>
        /// Overrides should call the base so that item visibility keeps following the flags.
        /// </summary>
        protected virtual void OnAllowedDebuggerCommandsChanged()
        {
            this.UpdateDebugButtonsVisibility();
        }

        private static Image LoadImage(string imageName)
        {
            Image r = new Image();
            // The image name is appended to the fixed resource prefix, so "Compile" is looked up
            // under the namespace prefix followed by "Compile".
            r.Source = ScaledImageLoader.GetImage(typeof(DebugMenu), "Veldevik.Scripter.Debugger.UI.Wpf.Resources.", imageName);
            return r;
        }

        private RoutedCommand? FindCommand(CommandBindingCollection bindings, string name)
        {
            foreach (CommandBinding cb in bindings)
            {
                // Uses a case-sensitive comparison, and the first binding whose RoutedCommand name
                // matches wins.
                if (cb.Command is RoutedCommand c && string.Compare(c.Name, name) == 0)
                    return c;
            }

            return null;
        }

        private void InitImages()
        {
            this.CompileMenuItem.Icon = LoadImage("Compile");
            this.StepIntoMenuItem.Icon = LoadImage("StepIn");
            this.StepOverMenuIem.Icon = LoadImage("StepOver");
            this.StepOutMenuIem.Icon = LoadImage("StepOut");
            this.DebugBreakMenuItem.Icon = LoadImage("Break");
            this.StartDebugMenuItem.Icon = LoadImage("StartDebug");
            this.StartWithoutDebugMenuItem.Icon = LoadImage("StartWithoutDebug");
            this.StopDebugMenuItem.Icon = LoadImage("StopDebug");
            this.EvaluateMenuItem.Icon = LoadImage("Evaluate");
        }

        private void Debugger_StateChanged(object? sender, DebuggerStateChangedEventArgs e)
        {
            this.UpdateDebugButtons();
        }

        /// <summary>
        /// Builds the items in code. The order of the Items.Add calls is the order shown in the
        /// menu. Stop, Evaluate and RunToCursor start disabled until the first UpdateDebugButtons
        /// call.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006")]
        private void InitializeComponent()
        {
            this.CompileMenuItem = new MenuItem();
            this.StartDebugMenuItem = new MenuItem();
            this.StopDebugMenuItem = new MenuItem();
            this.DebugBreakMenuItem = new MenuItem();
            this.StepIntoMenuItem = new MenuItem();
            this.StepOverMenuIem = new MenuItem();
            this.StepOutMenuIem = new MenuItem();
            this.EvaluateMenuItem = new MenuItem();
            this.RunToCursorMenuItem = new MenuItem();
            this.StartWithoutDebugMenuItem = new MenuItem();

            this.Items.Add(this.CompileMenuItem);
            this.Items.Add(this.StartDebugMenuItem);
            this.Items.Add(this.StartWithoutDebugMenuItem);
            this.Items.Add(this.StopDebugMenuItem);
            this.Items.Add(this.DebugBreakMenuItem);
            this.Items.Add(this.StepIntoMenuItem);
            this.Items.Add(this.StepOverMenuIem);
            this.Items.Add(this.StepOutMenuIem);
            this.Items.Add(this.RunToCursorMenuItem);
            this.Items.Add(this.EvaluateMenuItem);

            // miDebug
            this.Name = "miDebug";
            this.Header = "Debug";

            // miCompile
            this.CompileMenuItem.Name = "miCompile";
            this.CompileMenuItem.InputGestureText = "F6";
            this.CompileMenuItem.Header = Veldevik.Common.StringConsts.DebuggerCompile;
            this.CompileMenuItem.Click += CompileMenuItem_Click;

            // miStartDebug
            this.StartDebugMenuItem.Name = "miStartDebug";
            this.StartDebugMenuItem.InputGestureText = "F5";
            this.StartDebugMenuItem.Header = Veldevik.Common.StringConsts.DebuggerStart;
            this.StartDebugMenuItem.Click += StartDebugMenuItem_Click;

            this.StartWithoutDebugMenuItem.Name = "miStartWithoutDebugMenuItem";
            this.StartWithoutDebugMenuItem.InputGestureText = "Ctrl+F5";
            this.StartWithoutDebugMenuItem.Header = Veldevik.Common.StringConsts.StartWithoutDebugging;
            this.StartWithoutDebugMenuItem.Click += StartWithoutDebugMenuItem_Click;

            // miStopDebug
            this.StopDebugMenuItem.Name = "miStopDebug";
            this.StopDebugMenuItem.InputGestureText = "Shift+F5";
            this.StopDebugMenuItem.Header = Veldevik.Common.StringConsts.DebuggerStop;
            this.StopDebugMenuItem.Click += StopDebugMenuItem_Click;
            this.StopDebugMenuItem.IsEnabled = false;

            // miDebugBreak
            this.DebugBreakMenuItem.Name = "miDebugBreak";
            this.DebugBreakMenuItem.Header = Veldevik.Common.StringConsts.DebuggerBreak;
            this.DebugBreakMenuItem.Click += DebugBreakMenuItem_Click;

            // miStepInto
            this.StepIntoMenuItem.Name = "miStepInto";
            this.StepIntoMenuItem.InputGestureText = "F11";
            this.StepIntoMenuItem.Header = Veldevik.Common.StringConsts.DebuggerStepInto;
            this.StepIntoMenuItem.Click += StepIntoMenuItem_Click;

            // miStepOver
            this.StepOverMenuIem.Name = "miStepOver";
            this.StepOverMenuIem.InputGestureText = "F10";
            this.StepOverMenuIem.Header = Veldevik.Common.StringConsts.DebuggerStepOver;
            this.StepOverMenuIem.Click += StepOverMenuItem_Click;

            // miStepOut
            this.StepOutMenuIem.Name = "miStepOut";
            this.StepOutMenuIem.InputGestureText = "Shift+F11";
            this.StepOutMenuIem.Header = Veldevik.Common.StringConsts.DebuggerStepOut;
            this.StepOutMenuIem.Click += StepOutMenuItem_Click;

            // miEvaluate
            this.EvaluateMenuItem.Name = "miEvaluate";
            this.EvaluateMenuItem.InputGestureText = "Shift+F9";
            this.EvaluateMenuItem.Header = Veldevik.Common.StringConsts.DebuggerEvaluate;
            this.EvaluateMenuItem.IsEnabled = false;
            this.EvaluateMenuItem.Click += EvaluateExpressionMenuItem_Click;

            // RunToCursorMenuItem
            this.RunToCursorMenuItem.Name = "RunToCursorMenuItem";
            this.RunToCursorMenuItem.InputGestureText = "Ctrl+F10";
            this.RunToCursorMenuItem.Header = Veldevik.Common.StringConsts.RunToCursor;
            this.RunToCursorMenuItem.IsEnabled = false;
            this.RunToCursorMenuItem.Click += RunToCursorMenuItem_Click;

            this.InitImages();
        }

        private void UpdateDebugButtonsVisibility()
        {
            // Dispatcher.Invoke runs the assignments synchronously on the menu's UI thread, so
            // this can be called from any thread.
            this.Dispatcher.Invoke(() =>
            {
            // A flag that is clear collapses its item instead of hiding it, so it takes no space.
            // For example, flags without Compile leave Compile collapsed and the other items
            // shown.
            this.StartDebugMenuItem.Visibility = (this.allowedDebuggerCommands & AllowedDebuggerCommands.Start) != 0 ? Visibility.Visible : Visibility.Collapsed;
            this.StartWithoutDebugMenuItem.Visibility = (this.allowedDebuggerCommands & AllowedDebuggerCommands.StartWithoutDebug) != 0 ? Visibility.Visible : Visibility.Collapsed;
            this.StopDebugMenuItem.Visibility = (this.allowedDebuggerCommands & AllowedDebuggerCommands.Stop) != 0 ? Visibility.Visible : Visibility.Collapsed;
                this.CompileMenuItem.Visibility = (this.allowedDebuggerCommands & AllowedDebuggerCommands.Compile) != 0 ? Visibility.Visible : Visibility.Collapsed;
            this.DebugBreakMenuItem.Visibility = (this.allowedDebuggerCommands & AllowedDebuggerCommands.Break) != 0 ? Visibility.Visible : Visibility.Collapsed;
            this.StepIntoMenuItem.Visibility = (this.allowedDebuggerCommands & AllowedDebuggerCommands.StepInto) != 0 ? Visibility.Visible : Visibility.Collapsed;
            this.StepOverMenuIem.Visibility = (this.allowedDebuggerCommands & AllowedDebuggerCommands.StepOver) != 0 ? Visibility.Visible : Visibility.Collapsed;
            this.StepOutMenuIem.Visibility = (this.allowedDebuggerCommands & AllowedDebuggerCommands.StepOut) != 0 ? Visibility.Visible : Visibility.Collapsed;
            this.EvaluateMenuItem.Visibility = (this.allowedDebuggerCommands & AllowedDebuggerCommands.Evaluate) != 0 ? Visibility.Visible : Visibility.Collapsed;
            this.RunToCursorMenuItem.Visibility = (this.allowedDebuggerCommands & AllowedDebuggerCommands.RunToCursor) != 0 ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void InvokePreStartup()
        {
            this.DebuggerPreStartup?.Invoke(this, EventArgs.Empty);

            // The default PreStartup runs only when no listener exists or the listener returns
            // false. The event above fires in either case.
            if (this.CommandsListener == null || !this.CommandsListener.PreStartup())
            {
                this.defaultCommands.PreStartup();
            }
        }

        private void DebugMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            this.UpdateDebugButtons();
        }

        private void UpdateDebugButtons()
        {
            // Runs on the UI thread through the dispatcher, because the debugger's StateChanged
            // handler calls this and may do so from any thread.
            this.Dispatcher.Invoke(() =>
            {
            // With no debugger the state is treated as NotStarted. Items that also test for a
            // debugger then stay disabled, and Stop, Break, StepOut and Evaluate are disabled by
            // the state alone.
            DebuggerState state = this.Debugger != null ? this.Debugger.State : DebuggerState.NotStarted;
            this.CompileMenuItem.IsEnabled = this.Debugger != null && state == DebuggerState.NotStarted;
            this.StartDebugMenuItem.IsEnabled = this.Debugger != null && (state == DebuggerState.NotStarted || state == DebuggerState.Paused);
                this.StartWithoutDebugMenuItem.IsEnabled = this.Debugger != null && state == DebuggerState.NotStarted;
                // One item serves both purposes. When Paused, it is enabled with the continue
                // caption and its click routes to Continue.
                this.StartDebugMenuItem.Header = state == DebuggerState.NotStarted ? Veldevik.Common.StringConsts.DebuggerStart : Veldevik.Common.StringConsts.DebuggerContinue;
                this.StopDebugMenuItem.IsEnabled = state != DebuggerState.NotStarted && state != DebuggerState.Stopping;
            this.DebugBreakMenuItem.IsEnabled = state == DebuggerState.Running;
            bool notEmpty = this.Debugger != null && (this.Debugger.Capabilities & DebuggerCapabilities.StepInto) != 0;
            // Step Into and Step Over share one rule. When Paused, they are enabled. When
            // NotStarted, they are enabled only if the debugger reports the StepInto capability,
            // so stepping can also begin a run.
            this.StepOverMenuIem.IsEnabled = this.StepIntoMenuItem.IsEnabled = this.Debugger != null && ((state == DebuggerState.Paused) || (state == DebuggerState.NotStarted && notEmpty));
            this.StepOutMenuIem.IsEnabled = state == DebuggerState.Paused;
                this.EvaluateMenuItem.IsEnabled = state == DebuggerState.Paused;
                this.RunToCursorMenuItem.IsEnabled = this.Debugger != null && (state == DebuggerState.Paused || state == DebuggerState.NotStarted);
            });
        }

        private void CompileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Every click handler follows this pattern: a listener that returns true has handled
            // the command, and otherwise the default runs.
            if (this.CommandsListener != null && this.CommandsListener.Compile())
                return;

            this.defaultCommands.Compile();
        }

        private void StartDebugMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The item is disabled without a debugger, but the F5 binding can still reach this
            // handler, so it does nothing then.
            if (this.Debugger == null)
                return;

            // A started debugger (for example, one that is paused) continues. Otherwise a new run
            // begins.
            if (this.Debugger!.IsStarted)
            {
                if (this.CommandsListener != null && this.CommandsListener.Continue())
                    return;

                this.defaultCommands.Continue();
            }
            else
            {
                // Ignored while already starting, so a repeated F5 does not start a second run.
                if (this.Debugger!.State == DebuggerState.Starting)
                    return;

                // Pre-startup runs before Start, whether the listener or the defaults then handle
                // it.
                this.InvokePreStartup();

                if (this.CommandsListener != null && this.CommandsListener.Start())
                    return;

                this.defaultCommands.Start();
            }
        }

        private void StartWithoutDebugMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.Debugger!.State == DebuggerState.Starting)
                return;

            // Same start sequence as StartDebug, without the IsStarted branch.
            this.InvokePreStartup();

            if (this.CommandsListener != null && this.CommandsListener.StartWithoutDebug())
                return;

            this.defaultCommands.StartWithoutDebug();
        }

        private void StopDebugMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.CommandsListener != null && this.CommandsListener.Stop())
                return;

            this.defaultCommands.Stop();
        }

        private void DebugBreakMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.CommandsListener != null && this.CommandsListener.Break())
                return;

            this.defaultCommands.Break();
        }

        private void StepIntoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.Debugger == null)
                return;

            // Stepping from a stopped debugger begins a run, so the pre-startup steps run first.
            if (!this.Debugger!.IsStarted)
            {
                this.InvokePreStartup();
            }

            if (this.CommandsListener != null && this.CommandsListener.StepInto())
                return;

            this.defaultCommands.StepInto();
        }

        private void StepOverMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.Debugger == null)
                return;

            if (!this.Debugger!.IsStarted)
            {
                // Same as Step Into: a step from the not-started state triggers pre-startup.
                this.InvokePreStartup();
            }

            if (this.CommandsListener != null && this.CommandsListener.StepOver())
                return;

            this.defaultCommands.StepOver();
        }

        private void StepOutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.CommandsListener != null && this.CommandsListener.StepOut())
                return;

            this.defaultCommands.StepOut();
        }

        private void EvaluateExpressionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.CommandsListener != null && CommandsListener.EvaluateExpression())
                return;

            defaultCommands.EvaluateExpression();
        }

        private void RunToCursorMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.CommandsListener != null && this.CommandsListener.RunToCursor())
                return;

            this.defaultCommands.RunToCursor();
        }

        /// <summary>
        /// Headers only. The other item properties, such as gestures and icons, are kept.
        /// </summary>
        private void LoadFromResource()
        {
            // Set the captions
            this.CompileMenuItem.Header = Veldevik.Common.StringConsts.DebuggerCompile;
            this.StartDebugMenuItem.Header = Veldevik.Common.StringConsts.DebuggerStart;
            this.StartWithoutDebugMenuItem.Header = Veldevik.Common.StringConsts.StartWithoutDebugging;
            this.StopDebugMenuItem.Header = Veldevik.Common.StringConsts.DebuggerStop;
            this.StepIntoMenuItem.Header = Veldevik.Common.StringConsts.DebuggerStepInto;
            this.StepOverMenuIem.Header = Veldevik.Common.StringConsts.DebuggerStepOver;
            this.EvaluateMenuItem.Header = Veldevik.Common.StringConsts.DebuggerEvaluate;
            this.RunToCursorMenuItem.Header = Veldevik.Common.StringConsts.RunToCursor;
            this.DebugBreakMenuItem.Header = Veldevik.Common.StringConsts.DebuggerBreak;
        }
    }
}
