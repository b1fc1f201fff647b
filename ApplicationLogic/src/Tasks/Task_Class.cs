using ApplicationLogic.Apps;
using ApplicationLogic.Tree;
using NordaRa;
using static ApplicationLogic.Tasks.TaskEventArgs;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Globalization;

namespace ApplicationLogic.Tasks
{
    public class AsyncUITask : BaseTask
    {
        private readonly Func<Task> _asyncAction;

        public AsyncUITask(Func<Task> asyncAction)
        {
            _asyncAction = asyncAction;
        }

        /// <summary>
        /// Exceptions never reach the caller; they come back only through the failed event.
        /// </summary>
        public override void StartTask()
        {
            // Fire and forget: the task continues running in the background
            _ = RunAsync();
        }

        private async Task RunAsync()
        {
            try
            {
                // Execute the async action
                await _asyncAction();
                RaiseFinishedEvent(new TaskFinishedEventArgs(this));
            }
            catch (OperationCanceledException)
            {
                // Cancellation is reported as finished, not failed; this class raises no cancel
                // event.
                RaiseFinishedEvent(new TaskFinishedEventArgs(this));
            }
            catch (Exception ex)
            {
                RaiseFailedEvent(new TaskFailedEventArgs(this, ex));
            }
        }
    }

    //Task base class
    public abstract class BaseTask
    {

        // Events to allow the UI to stay informed about the progress of
        // the thread.
        public event EventHandler<TaskFinishedEventArgs>? TaskFinishedEvent;
        public event EventHandler<TaskFailedEventArgs>? TaskFailedEvent;
        public event EventHandler<TaskUpdateEventArgs>? TaskUpdateEvent;
        public event EventHandler<TaskGenericUpdatePatternSetterArgs>? TaskGenericUpdatePatternSetEvent;
        public event EventHandler<TaskProgressEventArgs>? TaskProgressEvent;
        public event EventHandler<TaskAddProgressStepsEventArgs>? AddProgressStepsEvent;

        //The task object and task refreshment events
        protected Task? Task;

        /// <summary>
        /// Set only through SetFailed; no code in this file reads it when raising events.
        /// </summary>
        private bool _hasFailed = false;

        public void SetFailed()
        {
            _hasFailed = true;
        }
        public bool HasFailed
        {
            get { return _hasFailed; }
        }

        protected virtual void RaiseFinishedEvent(TaskFinishedEventArgs e)
        {
            TaskFinishedEvent?.Invoke(this, e);
        }

        protected virtual void RaiseFailedEvent(TaskFailedEventArgs e)
        {
            TaskFailedEvent?.Invoke(this, e);
        }

        protected virtual void RaiseUpdateEvent(TaskUpdateEventArgs e)
        {
            TaskUpdateEvent?.Invoke(this, e);
        }

        public void RaiseUpdateEvent(string message, bool incrProgress = true)
        {
            ExecutionHeartbeat.Beat();
            TaskUpdateEvent?.Invoke(this, new TaskUpdateEventArgs(this, message, incrProgress));
        }

        //Sets the App GenericUpdatePatterns to synchronise with main UI
        //Used during BranchExecutes to ensure that they are updated only when UI is ready and not
        //influenced by sequential assignment done during branch execution
        public void RaiseGenericUpdatePatternSetEvent(AppNodeHandler appHandler, bool isBranchExec=false)
        {
            TaskGenericUpdatePatternSetEvent?.Invoke(this, new TaskGenericUpdatePatternSetterArgs(this, appHandler, isBranchExec));
        }

        public void RaiseProgressEvent(int countProcessed, int countWritten, int total, DateTime start)
        {
            TaskProgressEvent?.Invoke(this, new TaskProgressEventArgs(this, countProcessed, countWritten, total, start));
        }

        public void AddProgressSteps(int amount)
        {
            AddProgressStepsEvent?.Invoke(this, new TaskAddProgressStepsEventArgs(amount));
        }

        public abstract void StartTask();
    }

    public class ExecuteAppTask : BaseCancelableTask
    {
        public ExecutableNodeHandler NodeHandler { get; protected set; }

        public ExecuteAppTask(ExecutableNodeHandler nodeHandler)
        {
            this.NodeHandler = nodeHandler;
        }

        public override void CancelTask()
        {
            NordaRa.Logging.TraceEnterMethods();
            // The token is signalled and the database operation stopped, and the cancel event
            // fires at once, while DoAction may still be running.
            CancellationTokenSource.Cancel();
            NodeHandler.Project.Database.CancelOperation();
            RaiseCanceledEvent(new TaskCanceledEventArgs(this));
            NordaRa.Logging.TraceLeaveMethods();
        }

        protected override void DoAction(CancellationToken token)
        {
            //Directory of the executing assembly
            string exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Set culture for execution, fall back to current culture
            CultureInfo executeCulture = NodeHandler.Project.GetCultureForExecution();
            if (executeCulture != null)
            {
                // DefaultThreadCurrentCulture is process-wide, so threads created later also use
                // this culture, not only the current one.
                CultureInfo.DefaultThreadCurrentCulture = executeCulture;
                Thread.CurrentThread.CurrentCulture = executeCulture;
            }
            else
            {
                executeCulture = CultureInfo.CurrentCulture; // Fallback to current culture
            }
            
            // Culture of the AppNode; execute culture is restored after the AppNode runs
            CultureInfo cultureAppNode = null;
            
            // Set working directory to executable directory
            Directory.SetCurrentDirectory(exeDir);

            try
            {
                // Set working directory to project working directory
                // This is where the execution starts and where relative paths should be resolved
                if (NodeHandler.Project != null)
                {
                    if (!string.IsNullOrWhiteSpace(NodeHandler.Project.ProjectWorkingDirectory))
                    {
                        // First try to use project working directory
                        Directory.SetCurrentDirectory(Path.GetFullPath(NodeHandler.Project.ProjectWorkingDirectory));
                    }
                    else if (!string.IsNullOrWhiteSpace(NodeHandler.Project.ProjectSaveFilePath))
                    {
                        // Fallback to project save file path directory
                        Directory.SetCurrentDirectory(Path.GetDirectoryName(NodeHandler.Project.ProjectSaveFilePath));
                    }
                }
                NordaRa.Logging.TraceEnterMethods();

                //GenericUpdatePattern settings are done here during BranchExecution to ensure that they are updated only when UI is ready and not
                //influenced by sequential assignmnet done during branch exec
                if (NodeHandler is AppNodeHandler appHandler && !appHandler.App.IsFrozen)
                {
                    RaiseGenericUpdatePatternSetEvent(appHandler);
                }

                string notationIsCultureDiffNote = string.Empty;
                // try-catch block because GetApp() can fail    
                try
                {
                    if (NodeHandler is AppNodeHandler handler)
                    {
                        CultureInfo cultureNode = handler.GetCultureInfoForRuntime();
                        if (cultureNode != null && !cultureNode.Equals(executeCulture) && !string.IsNullOrWhiteSpace(cultureNode.Name))
                        {
                            notationIsCultureDiffNote = string.Format(Application.LanguageHandler.AllText.
                                Messages.Informations.T1_HeadlessModeAppNodeProjectCulture, cultureNode);
                        }
                    }
                }
                catch
                {
                    notationIsCultureDiffNote = string.Empty;
                }

                RaiseUpdateEvent(new TaskUpdateEventArgs(this, string.Format(Application.LanguageHandler.AllText.Messages.
                    Informations.T1_Executing, 
                    NodeHandler.DisplayName) + notationIsCultureDiffNote, true));

                // Set thread culture specific for AppNode executions
                // So Runtime Dlls use appNode culture (for instance processing a csv with same culture as during Wrapping)
                // If CultureInfo == null before appNode was executed, then use execute culture 
                AppNodeHandler app_node_handler = NodeHandler as AppNodeHandler;
                if (app_node_handler != null)
                {
                    cultureAppNode = app_node_handler.GetCultureInfoForRuntime();
                }

                // A null node culture leaves the execution culture in place.
                if (cultureAppNode != null)
                {
                    CultureInfo.DefaultThreadCurrentCulture = cultureAppNode;
                    Thread.CurrentThread.CurrentCulture = cultureAppNode;
                }
                
                // Now Node Handler can be executed with CultureInfo settings of Wrapping
                // To reset it afterwards
                ExecutionHeartbeat.BeginRun(1);
                ExecutionHeartbeat.StepStarted((NodeHandler as AppNodeHandler)?.LocalID);
                try
                {
                    NodeHandler.Execute(this);
                }
                finally
                {
                    ExecutionHeartbeat.StepEnded();
                    ExecutionHeartbeat.EndRun();
                }
                // A run that did not fail leaves the app NotExecuted; as in the branch task, it
                // counts as executed then (aborted when cancelled).
                if (NodeHandler is AppNodeHandler executedNode && !executedNode.App.IsFrozen && executedNode.App.ExecutionStatus == BaseApp.Status.NotExecuted)
                {
                    executedNode.App.ExecutionStatus = token.IsCancellationRequested ? BaseApp.Status.Aborted : BaseApp.Status.Executed;
                    executedNode.UpdateAll();
                }
                
                // Restore thread culture after AppNode execution
                if (cultureAppNode != null && executeCulture != null)
                {
                    CultureInfo.DefaultThreadCurrentCulture = executeCulture;
                    Thread.CurrentThread.CurrentCulture = executeCulture;
                }
                
                RaiseFinishedEvent(new TaskFinishedEventArgs(this));
                NordaRa.Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                // Restore thread culture even on exception
                if (cultureAppNode != null && executeCulture != null)
                {
                    CultureInfo.DefaultThreadCurrentCulture = executeCulture;
                    Thread.CurrentThread.CurrentCulture = executeCulture;
                }
                RaiseFailedEvent(new TaskFailedEventArgs(this, ex));
            }
            finally
            {
                // Restore executable directory as working directory
                Directory.SetCurrentDirectory(exeDir);
            }
        }
    }

    public abstract class BaseNonCancelableTask : BaseTask
    {
        //Default ctor
        protected BaseNonCancelableTask()
        {
            
        }

        protected abstract void DoAction();

        public override void StartTask()
        {
            // Exceptions escaping DoAction are stored in Task and not raised as events.
            Task = Task.Run(() =>
            {
                DoAction();
            });
        }
    }

    public abstract class BaseCancelableTask : BaseTask
    {
        // Events to allow the UI to stay informed about the progress of
        // the task.
        public event EventHandler<TaskCanceledEventArgs>? TaskCanceledEvent;
        // The cancellation token that allows the calling thread to cancel
        // the running task.
        protected CancellationTokenSource CancellationTokenSource;

        public BaseCancelableTask()
        {
            this.CancellationTokenSource = new CancellationTokenSource();
        }

        public abstract void CancelTask();

        protected virtual void RaiseCanceledEvent(TaskCanceledEventArgs e)
        {
            TaskCanceledEvent?.Invoke(this, e);
        }

        protected abstract void DoAction(CancellationToken token);

        public override void StartTask()
        {
            Task = Task.Run(() =>
            {
                DoAction(CancellationTokenSource.Token);
            });
        }
    }

    public class CancelableTask : BaseCancelableTask
    {
        public Action<CancellationToken>? Action;
        public CancelableTask() : base()
        {
        }

        public CancelableTask(Action<CancellationToken> action) : base()
        {
            Action = action;
        }

        public override void CancelTask()
        {
            NordaRa.Logging.TraceEnterMethods();
            CancellationTokenSource.Cancel();
            RaiseCanceledEvent(new TaskCanceledEventArgs(this));
            NordaRa.Logging.TraceLeaveMethods();
        }

        protected override void DoAction(CancellationToken token)
        {
            try
            {
                NordaRa.Logging.TraceEnterMethods();
                RaiseUpdateEvent(new TaskUpdateEventArgs(this, string.Format(Application.LanguageHandler.AllText.
                    Messages.Informations.T1_Executing, Application.LanguageHandler.AllText.Labels.T_Function), true));
                

                Action!.Invoke(token);
                NordaRa.Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                RaiseFailedEvent(new TaskFailedEventArgs(this, ex));
            }
            finally
            {
                // Finished is raised even after failure or cancellation, so listeners receive both
                // events on error.
                RaiseFinishedEvent(new TaskFinishedEventArgs(this));
            }
        }
    }

    public class CancelableFunctionTask<T> : BaseCancelableTask
    {
        public Func<CancellationToken, T>? Func;

        private T Result;

        public CancelableFunctionTask() : base()
        {
        }

        public CancelableFunctionTask(Func<CancellationToken, T> func) : base()
        {
            Func = func;
        }

        public override void CancelTask()
        {
            NordaRa.Logging.TraceEnterMethods();
            CancellationTokenSource.Cancel();
            RaiseCanceledEvent(new TaskCanceledEventArgs(this));
            NordaRa.Logging.TraceLeaveMethods();
        }

        /// <summary>
        /// Holds default(T) until Func completes, including after a failure.
        /// </summary>
        public T GetResult()
        {
            return Result;
        }

        protected override void DoAction(CancellationToken token)
        {
            try
            {
                NordaRa.Logging.TraceEnterMethods();
                RaiseUpdateEvent(new TaskUpdateEventArgs(this, string.Format(Application.LanguageHandler.AllText.
                    Messages.Informations.T1_Executing, Application.LanguageHandler.AllText.Labels.T_FunctionCall), true));

                Result = Func!.Invoke(token);
                NordaRa.Logging.TraceLeaveMethods();
            }
            catch (Exception ex)
            {
                RaiseFailedEvent(new TaskFailedEventArgs(this, ex));
            }
            finally
            {
                RaiseFinishedEvent(new TaskFinishedEventArgs(this));
            }
        }
    }
}
