/*
 * Nested payload classes that tasks hand to their Canceled, Failed, Finished, update,
 * pattern-setter, progress and step-count events, holding their values in public fields. The
 * progress and step-count classes do not derive from EventArgs.
 */
namespace ApplicationLogic.Tasks
{
  /// <summary>
  /// Contains event argument classes to be used
  /// when a BaseTask-descendants fire events to update the UI.
  /// </summary>
  public class TaskEventArgs
  {
    public class TaskCanceledEventArgs(BaseCancelableTask task) : EventArgs
    {
      public BaseCancelableTask Task = task;
    }

    public class TaskFailedEventArgs(BaseTask task, Exception exception) : EventArgs
    {
      public Exception Exception = exception;
      public BaseTask Task = task;
    }

    public class TaskFinishedEventArgs(BaseTask task) : EventArgs
    {
      public BaseTask Task = task;
    }

    public class TaskGenericUpdatePatternSetterArgs : EventArgs
    {
      public string Pattern;
      public BaseTask Task;
      public Project Project;
      public string AppNodeName;
      public bool IsBranchExec;

      /// <summary>
      /// Reads the app's GenericUpdatePattern, project and display name once, at construction;
      /// appHandler.App must not be null.
      /// </summary>
      public TaskGenericUpdatePatternSetterArgs(BaseTask task, Tree.AppNodeHandler appHandler, bool isBranchExec)
      {
        Task = task;
        Pattern = appHandler.App.GenericUpdatePattern;
        Project = appHandler.Project;
        AppNodeName = appHandler.DisplayName;
        IsBranchExec = isBranchExec;
      }
    }

    public class TaskUpdateEventArgs(BaseTask task, string message, bool incrProgress = true) : EventArgs
    {
      public string Message = message;
      public bool IncrementProgress = incrProgress;
      public BaseTask Task = task;
    }

    /// <summary>
    /// SearchAppStoreTask passes the app index as both processed and written, with the app count as
    /// total. SearchBranchTask passes its match total with a total of 0.
    /// </summary>
    public class TaskProgressEventArgs(BaseTask task, int countProcessed, int countWritten, int countTotal, DateTime startTime)
    {
      public BaseTask Task = task;
      public int CountProcessed = countProcessed;
      public int CountWritten = countWritten;
      public int CountTotal = countTotal;
      public DateTime StartTime = startTime;
    }

    public class TaskAddProgressStepsEventArgs(int amount)
    {
      public int Amount = amount;
    }
  }
}
