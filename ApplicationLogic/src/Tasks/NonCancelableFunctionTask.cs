
namespace ApplicationLogic.Tasks
{
  /// <summary>
  /// Wrapper type to get async work as return value from method request.
  /// The most valuable use case is a charged GetResult() method.
  /// </summary>
  /// <typeparam name="T">Function return type</typeparam>
  public class NonCancelableFunctionTask<T> : Tasks.BaseNonCancelableTask
  {
    public Func<T> Func;
    /// <summary>
    /// Stays default(T) when the function throws, or before it has run.
    /// </summary>
    private T Result;

    public NonCancelableFunctionTask() : base()
    {
    }

    public NonCancelableFunctionTask(Func<T> func)
    {
      Func = func;
    }

    /// <summary>
    /// Returns the result value when the task has succeeded.
    /// Busy waiting has to be performed in the calling function but not in the
    /// task method itself.
    /// </summary>
    public T GetResult()
    {
      return Result;
    }

    /// <summary>
    /// Finished is raised from the finally block, so it follows Failed when the function throws.
    /// </summary>
    protected override void DoAction()
    {
      try {
        NordaRa.Logging.TraceEnterMethods();
        RaiseUpdateEvent(new TaskEventArgs.TaskUpdateEventArgs(this,
            string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_Executing, Application.LanguageHandler.AllText.Labels.T_FunctionCall), true));
        Result = Func.Invoke();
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
