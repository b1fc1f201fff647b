/*
 * Runs a project's root branch task and blocks the console caller until it ends. The constructor
 * takes the task and subscribes to its events. Execute then starts the task and polls a flag every
 * 100 ms. The Finished or Failed handler sets that flag, and the handlers also print progress,
 * completion and exception text. Afterwards TaskFinished and TaskFailed report the outcome.
 */
using System;
using ApplicationLogic;
using ApplicationLogic.Tasks;
using static ApplicationLogic.Tasks.TaskEventArgs;
using ApplicationLogic.Tree;
using ApplicationLogic.Helper;

namespace HeadlessFramework
{
    public class ProjectExecutor
    {
        private BaseTask Task;

        private bool _isFinished;

        private bool _taskError;

        /// <summary>
        /// Takes the root node's branch task and subscribes to its events before anything starts
        /// it.
        /// </summary>
        public ProjectExecutor(Project project)
        {
            Task = project.RootNode.GetBranchExecuteTask();
            Task.TaskUpdateEvent += new EventHandler<TaskUpdateEventArgs>(Task_TaskUpdateEvent);
            Task.TaskFinishedEvent += new EventHandler<TaskFinishedEventArgs>(Task_TaskFinishedEvent);
            Task.TaskFailedEvent += new EventHandler<TaskFailedEventArgs>(Task_TaskFailedEvent);
        }

        public bool TaskFailed
        {
            get
            {
                return _taskError;
            }
        }

        public bool TaskFinished
        {
            get
            {
                return _isFinished;
            }
        }

        public void Execute()
        {
            Task.StartTask();
            // Only the Finished and Failed handlers set _isFinished, so this wait lasts until one
            // of those events has been raised.
            while (_isFinished == false)
            {
                System.Threading.Thread.Sleep(100);
            }
            // HasFailed is checked as well, so TaskFailed is set even when failure is recorded on
            // the task without the Failed event firing.
            if (Task.HasFailed)
            {
                _taskError = true;
            }
        }

        private void Task_TaskFailedEvent(object sender, TaskFailedEventArgs e)
        {
            _taskError = true;
            // The branch task raises only Failed on an exception, so the run ends here too.
            _isFinished = true;
            // This is the only call that passes false, so exception text reaches the print helper
            // with whitespace replacement turned off.
            WriteConsoleLine(e.Exception.ToString(), false);
        }

        private void Task_TaskFinishedEvent(object sender, TaskFinishedEventArgs e)
        {
            _isFinished = true;
            WriteConsoleLine(Application.LanguageHandler.AllText.Messages.Informations.T_ExecutionFinished, true);
        }

        private void Task_TaskUpdateEvent(object sender, TaskUpdateEventArgs e)
        {
            WriteConsoleLine(e.Message);
        }

        /// <summary>
        /// Update messages and the completion message use the default of true.
        /// </summary>
        private void WriteConsoleLine(string message, bool replaceWhitespace = true)
        {
            Console.WriteLine(ConsolePrintHelper.GetConsoleReadyMessageLine(message, replaceWhitespace));
        }
    }
}
