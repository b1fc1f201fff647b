/*
 * Runs a supplied Action as a task that cannot be cancelled. It posts an update, reports an
 * exception as Failed and always raises Finished from the finally block, so a failure yields
 * Failed followed by Finished.
 */
namespace ApplicationLogic.Tasks
{
  public class NonCancelableTask : Tasks.BaseNonCancelableTask
  {
    public Action Action;

    public NonCancelableTask() : base()
    {
    }

    public NonCancelableTask(Action action)
    {
      Action = action;
    }

    protected override void DoAction()
    {
      try {
        NordaRa.Logging.TraceEnterMethods();
        RaiseUpdateEvent(new TaskEventArgs.TaskUpdateEventArgs(
            this, string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_Executing,
                  Application.LanguageHandler.AllText.Labels.T_Function), 
                  true));
        // If Action was never set, Invoke throws NullReferenceException, which is reported as
        // Failed.
        Action.Invoke();
        NordaRa.Logging.TraceLeaveMethods();
      }
      catch (Exception exc) {
        RaiseFailedEvent(new TaskEventArgs.TaskFailedEventArgs(this, exc));
      }
      finally {
        RaiseFinishedEvent(new TaskEventArgs.TaskFinishedEventArgs(this));
      }
    }
  }
}
