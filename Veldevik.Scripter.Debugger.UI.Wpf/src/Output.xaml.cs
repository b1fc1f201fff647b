/*
 * Shows debugger log messages and everything written to Console in one read-only text view. The
 * constructor points Console output at a ConsoleWriter. That writer's WriteEvent, the debugger's
 * LogMessageReceived and CustomLog all feed ReceiveText, which buffers text in receivedText under
 * a lock and queues DisplayReceivedText on the dispatcher. DisplayReceivedText moves the buffer
 * into debugMessages and the text box. The Debug and General toggle buttons rebuild the text box
 * from the stored message lists, and when the dispatcher shuts down Console output is pointed back
 * at standard output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using Veldevik.Common;
using Veldevik.Common.Wpf;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    public partial class Output : INotifyPropertyChanged
    {
        internal class ConsoleWriterEventArgs : EventArgs
        {
            public ConsoleWriterEventArgs(
                string value)
            {
                Value = value;
            }

            public string Value { get; }
        }

        /// <summary>
        /// TextWriter that raises WriteEvent with each written character range before passing the
        /// range on to the base writer; the constructor installs it as Console.Out.
        /// </summary>
        internal class ConsoleWriter : TextWriter
        {
            public event EventHandler<ConsoleWriterEventArgs>? WriteEvent;

            public override Encoding Encoding
            {
                get
                {
                    return Encoding.UTF8;
                }
            }

            public override void Write(char[] buffer, int index, int count)
            {
                WriteEvent?.Invoke(this, new(new string(buffer, index, count)));
                base.Write(buffer, index, count);
            }
        }

        /// <summary>
        /// Text received but not yet shown; it is also the lock object shared by writers on any
        /// thread and by the dispatcher callback that drains it.
        /// </summary>
        private readonly StringBuilder receivedText = new();
        private ConsoleWriter? consoleOut;
        /// <summary>
        /// Both view flags start on, matching the InfoBrush backgrounds the constructor gives the
        /// two buttons; the click handlers flip the flag and the brush together.
        /// </summary>
        private bool showGeneral = true;
        private bool showDebug = true;
        private IList<string> generalMessages = new List<string>();
        private IList<string> debugMessages = new List<string>();
        private IScriptDebuggerBase? debugger;

        public Output()
        {
            InitializeComponent();
            consoleOut = new ConsoleWriter();
            consoleOut.WriteEvent += Debugger_ConsoleMessageReceived;
            Console.SetOut(consoleOut);
            debugButton.Background = SystemColors.InfoBrush;
            generalButton.Background = SystemColors.InfoBrush;
            // Without this, Console.Out would keep pointing at this control's writer after the UI
            // has shut down.
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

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
                // The identity check keeps a reassignment of the same debugger from subscribing
                // twice and from raising PropertyChanged for nothing; the old debugger is
                // unsubscribed first so it no longer feeds this view.
                if (debugger != value)
                {
                    if (debugger is not null)
                    {
                        debugger.LogMessageReceived -= Debugger_LogMessageReceived;
                    }

                    debugger = value;

                    if (debugger is not null)
                    {
                        debugger.LogMessageReceived += Debugger_LogMessageReceived;
                    }

                    RaisePropertyChanged(nameof(Debugger));
                }
            }
        }

        public string SelectedMessage
        {
            get
            {
                return outputTextBox.SelectedText;
            }
        }

        /// <summary>
        /// Synchronously runs an empty action at Background priority, so the call returns only
        /// after the dispatcher has worked through queued operations of higher priority, such as
        /// pending layout and rendering.
        /// </summary>
        public static void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(
                    () => { }));
        }

        /// <summary>
        /// Text still buffered in receivedText is not cleared here and appears when its queued
        /// display callback runs.
        /// </summary>
        public void Clear()
        {
            debugMessages.Clear();
            generalMessages.Clear();
            outputTextBox.Clear();
        }

        public void Localize()
        {
            LoadFromResource();
        }

        public void CustomLog(string message)
        {
            ReceiveText(message);
        }

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Every ReceiveText call queues one of these callbacks, but the first to run takes the
        /// whole buffer. For example, three quick writes "a", "b" and "c" can end up as a single
        /// "abc" entry, and the two later callbacks find the buffer empty and return. Text is
        /// recorded in debugMessages even while the debug view is hidden, so switching it back on
        /// shows it.
        /// </summary>
        private void DisplayReceivedText()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (receivedText)
                {
                    string text = receivedText.ToString();
                    if (text == string.Empty)
                    {
                        return;
                    }

                    debugMessages.Add(text);

                    if (showDebug)
                    {
                        outputTextBox.AppendText(text);
                        outputTextBox.ScrollToEnd();
                        // Collapsing the selection at the very end keeps the caret after the
                        // newest text.
                        outputTextBox.SelectionStart = outputTextBox.Text.Length;
                        outputTextBox.SelectionLength = 0;
                    }

                    receivedText.Clear();
                }
            }));
        }

        private void Dispatcher_ShutdownStarted(
            object? sender,
            EventArgs e)
        {
            Console.SetOut(
                new StreamWriter(Console.OpenStandardOutput())
                { AutoFlush = true });
        }

        /// <summary>
        /// May be called from any thread; only the append is done under the lock, and the UI update
        /// is left to the dispatcher.
        /// </summary>
        private void ReceiveText(string text)
        {
            lock (receivedText)
            {
                receivedText.Append(text);
            }

            DisplayReceivedText();
        }

        private void Debugger_LogMessageReceived(
            object? sender,
            LogMessageReceivedEventArgs e)
        {
            ReceiveText(e.Message);
        }

        private void Debugger_ConsoleMessageReceived(
            object? sender,
            ConsoleWriterEventArgs e)
        {
            ReceiveText(e.Value);
        }

        private void DebugButton_Click(object sender, RoutedEventArgs e)
        {
            showDebug = !showDebug;
            debugButton.Background = showDebug ? SystemColors.InfoBrush : SystemColors.ControlBrush;
            PopulateListbox();
        }

        private void GeneralButton_Click(object sender, RoutedEventArgs e)
        {
            showGeneral = !showGeneral;
            generalButton.Background = showGeneral ? SystemColors.InfoBrush : SystemColors.ControlBrush;
            PopulateListbox();
        }

        /// <summary>
        /// Rebuilds the whole text from scratch, debug messages first and then general ones, so the
        /// original interleaving between the two lists is not kept. Messages are joined with no
        /// separator, so any line breaks must come from the messages themselves.
        /// </summary>
        private void PopulateListbox()
        {
            StringBuilder messages = new();

            if (showDebug)
            {
                foreach (string message in debugMessages)
                {
                    messages.Append(message);
                }
            }

            if (showGeneral)
            {
                foreach (string message in generalMessages)
                {
                    messages.Append(message);
                }
            }

            outputTextBox.Text = messages.ToString();
            outputTextBox.SelectionLength = 0;
        }

        private void CopyContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string text = SelectedMessage;

            if (!string.IsNullOrEmpty(text))
            {
                Clipboard.SetText(text);
            }
        }

        private void ClearAllContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Clear();
        }

        private void OutputTextBox_ContextMenuOpening(
            object sender,
            System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Copy needs a non-empty selection and Clear All needs some text in the box.
            bool enabled = !string.IsNullOrEmpty(SelectedMessage);
            copyContextMenuItem.IsEnabled = enabled;
            clearAllContextMenuItem.IsEnabled = outputTextBox.Text.Length > 0;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadFromResource();
        }

        /// <summary>
        /// Runs both on load and from Localize, so the captions can be reapplied from StringConsts
        /// at any time.
        /// </summary>
        private void LoadFromResource()
        {
            copyContextMenuItem.Header = StringConsts.CopyCaption;
            clearAllContextMenuItem.Header = StringConsts.ClearAllCaption;
            debugButton.Content = StringConsts.DebugCaption;
            generalButton.Content = StringConsts.GeneralCaption;
        }
    }
}
