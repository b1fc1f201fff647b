/*
 * Runs a BaseTask behind a modal progress window. The Loaded event starts the task. Task events
 * arrive on whatever thread raises them and are marshalled with Dispatcher.BeginInvoke onto the
 * window's controls. EndDialog ends the dialog once through DialogResult. A static counter shared
 * by every instance counts dialogs between task start and end. The window refuses to close before
 * the task ends; closing it instead asks a cancelable task to cancel. Closed detaches the task
 * events subscribed in the constructor and then shows any stored exception.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ApplicationLogic;
using ApplicationLogic.Tasks;
using auditAnalyzer;
using DevExpress.Xpf.Core;
using NordaRa;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Dialogs
{
    /// <summary>
    /// Fortschrittsdialog für eine Aufgabe: startet die Aufgabe beim Öffnen, zeigt ihre Meldungen
    /// und ihren Fortschritt und schließt sich, wenn sie endet. ShowDialog gibt true zurück, wenn die Aufgabe
    /// ohne Fehler und ohne Abbruch endete. Nur abbrechbare Aufgaben (BaseCancelableTask) haben die Abbrechen-Schaltfläche.
    /// </summary>
    public class TaskDialog : ThemedWindow
    {
        /// <summary>
        /// Shared by all instances and changed only through Interlocked. It goes up in
        /// TaskDialog_Loaded and down at most once per dialog in EndDialog.
        /// </summary>
        private static int _runningTasks = 0;

        /// <summary>
        /// True while any task dialog runs its task (MCP answers "busy" then).
        /// </summary>
        public static bool IsAnyTaskRunning { get { return Volatile.Read(ref _runningTasks) > 0; } }

        public MainWindow ParentWindow { get; private set; }

        public BaseTask Task { get; private set; }

        /// <summary>
        /// True when the task reported a failure.
        /// </summary>
        public bool TaskException { get; private set; }

        public bool TaskCanceled { get; private set; }

        private Exception _exception;
        private bool _running;
        private bool _ended;

        private readonly TextBlock txtMessage = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) };
        private readonly TextBlock txtProgress = new TextBlock { Margin = new Thickness(0, 6, 0, 0) };
        private readonly ProgressBar progressBar = new ProgressBar { Height = 18, Minimum = 0 };
        /// <summary>
        /// IsCancel makes Esc trigger this button's click.
        /// </summary>
        private readonly SimpleButton btnCancel = new SimpleButton { MinWidth = 90, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0), IsCancel = true };

        public TaskDialog(BaseTask task, string title, int steps, MainWindow parent)
        {
            Task = task;
            ParentWindow = parent;
            DialogSetup.Place(this, parent);
            Title = title;
            Width = 480;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;

            // Math.Max keeps the bar's range at least 1. For example, steps of 0 or -3 gives a
            // Maximum of 1. AddProgressStepsEvent can raise the Maximum later.
            progressBar.Maximum = Math.Max(1, steps);
            btnCancel.Content = Application.LanguageHandler.AllText.Labels.T_Cancel;
            btnCancel.Click += btnCancel_Click;
            btnCancel.Visibility = task is BaseCancelableTask ? Visibility.Visible : Visibility.Collapsed;

            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(txtMessage);
            panel.Children.Add(progressBar);
            panel.Children.Add(txtProgress);
            panel.Children.Add(btnCancel);
            Content = panel;

            // Each subscription here has a matching removal in TaskDialog_Closed, and the two
            // lists must stay in step.
            task.TaskUpdateEvent += Task_TaskUpdateEvent;
            task.TaskProgressEvent += Task_TaskProgressEvent;
            task.AddProgressStepsEvent += Task_AddProgressStepsEvent;
            task.TaskFailedEvent += Task_TaskFailedEvent;
            task.TaskFinishedEvent += Task_TaskFinishedEvent;
            if (task is BaseCancelableTask cancelable) cancelable.TaskCanceledEvent += Task_TaskCanceledEvent;

            Loaded += TaskDialog_Loaded;
            Closing += TaskDialog_Closing;
            Closed += TaskDialog_Closed;
        }

        /// <summary>
        /// Shows the row counts the project's database reports while it works on a table.
        /// </summary>
        public void RegisterCallback(Project project)
        {
            project?.Database?.RegisterCallback((countHandled, countWritten, countTotal, seconds) =>
            {
                // BeginInvoke queues the update onto the dialog's UI thread without blocking the
                // database's calling thread.
                Dispatcher.BeginInvoke(new Action(() => ShowCounts(countHandled, countWritten, countTotal, seconds)));
            });
        }

        private void ShowCounts(int countHandled, int countWritten, int countTotal, double seconds)
        {
            // N0 groups digits in the current culture and rounds away decimals. With 1500 handled,
            // 10000 total, 1200 written and 12.4 s, it shows "1,500 / 10,000 (1,200) - 12 s". With
            // a total of 0, the total is left out: "1,500 (1,200) - 12 s".
            txtProgress.Text = countTotal > 0
                ? string.Format("{0:N0} / {1:N0} ({2:N0}) - {3:N0} s", countHandled, countTotal, countWritten, seconds)
                : string.Format("{0:N0} ({1:N0}) - {2:N0} s", countHandled, countWritten, seconds);
        }

        private void TaskDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The counter is raised before StartTask, so IsAnyTaskRunning is already true while
            // the task starts up.
            Interlocked.Increment(ref _runningTasks);
            _running = true;
            try
            {
                Task.StartTask();
            }
            catch (Exception ex)
            {
                // If StartTask throws, EndDialog runs at once and closes the dialog with false.
                // The stored exception is then shown by TaskDialog_Closed.
                _exception = ex;
                TaskException = true;
                EndDialog();
            }
        }

        private void Task_TaskUpdateEvent(object sender, TaskEventArgs.TaskUpdateEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Blank messages keep the previous text. Increments stop at Maximum, so extra
                // steps do not overflow the bar.
                if (!string.IsNullOrWhiteSpace(e.Message)) txtMessage.Text = e.Message;
                if (e.IncrementProgress && progressBar.Value < progressBar.Maximum) progressBar.Value++;
            }));
        }

        private void Task_TaskProgressEvent(object sender, TaskEventArgs.TaskProgressEventArgs e)
        {
            // Elapsed seconds are measured when the dispatcher runs the action, not when the event
            // was raised.
            Dispatcher.BeginInvoke(new Action(() => ShowCounts(e.CountProcessed, e.CountWritten, e.CountTotal, DateTime.Now.Subtract(e.StartTime).TotalSeconds)));
        }

        private void Task_AddProgressStepsEvent(object sender, TaskEventArgs.TaskAddProgressStepsEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => progressBar.Maximum += e.Amount));
        }

        private void Task_TaskFailedEvent(object sender, TaskEventArgs.TaskFailedEventArgs e)
        {
            // Both fields are set on the raising thread before EndDialog is queued, so the queued
            // EndDialog sees the failure.
            _exception = e.Exception;
            TaskException = true;
            Dispatcher.BeginInvoke(new Action(EndDialog));
        }

        private void Task_TaskCanceledEvent(object sender, TaskEventArgs.TaskCanceledEventArgs e)
        {
            // This only records the flag and does not close the dialog; the finished or failed
            // event is expected to end it. The flag counts toward the dialog result only if it is
            // set before EndDialog runs.
            TaskCanceled = true;
        }

        private void Task_TaskFinishedEvent(object sender, TaskEventArgs.TaskFinishedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(EndDialog));
        }

        /// <summary>
        /// Closes the dialog once, when the task has ended (finished or failed).
        /// </summary>
        private void EndDialog()
        {
            // The _ended guard makes a second end event, such as finished after failed, do
            // nothing.
            if (_ended) return;
            _ended = true;
            if (_running)
            {
                _running = false;
                Interlocked.Decrement(ref _runningTasks);
            }
            // Setting DialogResult closes the modal window. Before the window is loaded there is
            // nothing to close, so only the flags change.
            if (IsLoaded) DialogResult = !TaskException && !TaskCanceled;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog stays open until the task reports its end.
                btnCancel.IsEnabled = false;
                (Task as BaseCancelableTask)?.CancelTask();
            }
            catch (Exception ex)
            {
                ParentWindow?.DisplayException(ex, this);
            }
        }

        private void TaskDialog_Closing(object sender, CancelEventArgs e)
        {
            // Closing the window while the task runs cancels the task instead.
            if (!_ended)
            {
                // Every close before the end is refused. For a non-cancelable task the window
                // simply stays open. For a cancelable one, a cancel request is sent once, while
                // the button is still enabled.
                e.Cancel = true;
                if (btnCancel.IsEnabled && Task is BaseCancelableTask) btnCancel_Click(btnCancel, new RoutedEventArgs());
            }
        }

        private void TaskDialog_Closed(object sender, EventArgs e)
        {
            Task.TaskUpdateEvent -= Task_TaskUpdateEvent;
            Task.TaskProgressEvent -= Task_TaskProgressEvent;
            Task.AddProgressStepsEvent -= Task_AddProgressStepsEvent;
            Task.TaskFailedEvent -= Task_TaskFailedEvent;
            Task.TaskFinishedEvent -= Task_TaskFinishedEvent;
            if (Task is BaseCancelableTask cancelable) cancelable.TaskCanceledEvent -= Task_TaskCanceledEvent;
            // The exception is shown without an owner, after this window has already closed.
            if (_exception != null && ParentWindow != null)
                ParentWindow.DisplayException(_exception);
        }
    }
}
