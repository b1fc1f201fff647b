/*
 * Runs a tree branch depth-first: app nodes are executed and then every executable child is
 * visited recursively. DoAction sets the working directory, disables child clearing when the
 * branch holds a frozen app, and brackets the run with ExecutionHeartbeat. It reports Finished or
 * Failed and restores the directory and clearing in its finally block. ExecuteBranch applies the
 * project culture, swaps in each app's own culture while it runs and then restores it. A false
 * switch, a failed app or a cancellation stops the descent below that node.
 */
using System.Globalization;
using System.Reflection;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Tree;
using NordaRa;

namespace ApplicationLogic.Tasks
{
  public class ExecuteBranchTask : ExecuteAppTask
  {
    public bool SkipExecutedApps { get; set; }

    public ExecuteBranchTask(ExecutableNodeHandler nodeHandler)
        : base(nodeHandler) { }

    public override void CancelTask()
    {
      Logging.TraceEnterMethods();
      CancellationTokenSource.Cancel();
      NodeHandler.Project.Database.CancelOperation();
      Logging.TraceLeaveMethods();
    }

    protected override void DoAction(CancellationToken token)
    {
      // The assembly's folder is the fallback and is restored in the finally block. The project's
      // working directory takes precedence over the folder of its save file.
      string? _saveDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      Directory.SetCurrentDirectory(_saveDirectory);
      try {
        if (NodeHandler.Project != null) {
          if (!string.IsNullOrWhiteSpace(NodeHandler.Project.ProjectWorkingDirectory)) {
            Directory.SetCurrentDirectory(Path.GetFullPath(NodeHandler.Project.ProjectWorkingDirectory));
          }
          else {
            if (!string.IsNullOrWhiteSpace(NodeHandler.Project.ProjectSaveFilePath)) {
              Directory.SetCurrentDirectory(Path.GetDirectoryName(NodeHandler.Project.ProjectSaveFilePath));
            }
          }
        }
        Logging.TraceEnterMethods();
        // A frozen app in the branch keeps its results: apps then clear only themselves, not
        // their descendants.
        if (ContainsFrozenApp(NodeHandler)) {
          AppNodeHandler.TurnOffChildClearing();
        }
        // EndRun sits in a finally block, so the heartbeat run is closed even when ExecuteBranch
        // throws.
        ExecutionHeartbeat.BeginRun(NodeHandler.CountProgressSteps());
        try {
          ExecuteBranch(NodeHandler, token);
        }
        finally {
          ExecutionHeartbeat.EndRun();
        }
        // Also reached after a cancellation, because ExecuteBranch returns normally after raising
        // Canceled. Only an escaping exception leads to Failed instead.
        RaiseFinishedEvent(new TaskEventArgs.TaskFinishedEventArgs(this));
        Logging.TraceLeaveMethods();
      }
      catch (Exception exc) {
        RaiseFailedEvent(new TaskEventArgs.TaskFailedEventArgs(this, exc));
      }
      finally {
        AppNodeHandler.TurnOnChildClearing();
        Directory.SetCurrentDirectory(_saveDirectory);
      }
    }

    /// <summary>
    /// App nodes answer through IsThisOrChildFrozen with no further recursion here; any other node
    /// is checked through its children.
    /// </summary>
    private static bool ContainsFrozenApp(BaseNodeHandler node) =>
        node is AppNodeHandler app ? app.IsThisOrChildFrozen() : node.Children.Any(ContainsFrozenApp);

    private void ExecuteBranch(ExecutableNodeHandler nodeHandler, CancellationToken token)
    {
      // Without a project culture, the current culture becomes the baseline. adjustedCulture is
      // therefore non-null from here on and is what each app's culture is swapped back to.
      CultureInfo? adjustedCulture = NodeHandler.Project.GetCultureForExecution();
      if (adjustedCulture != null) {
        CultureInfo.DefaultThreadCurrentCulture = adjustedCulture;
        Thread.CurrentThread.CurrentCulture = adjustedCulture;
      }
      else {
        adjustedCulture = CultureInfo.CurrentCulture;
      }
      // Builds an optional message suffix naming the app's runtime culture when it differs from
      // the baseline and has a name. Any exception simply leaves the suffix empty.
      string? _displayedCulture = string.Empty;
      try {
        if (nodeHandler is AppNodeHandler appNodeHandler) {
          CultureInfo? _runtimeCulture = appNodeHandler.GetCultureInfoForRuntime();
          if ((_runtimeCulture != null) && !_runtimeCulture.Equals(adjustedCulture)
              && !string.IsNullOrWhiteSpace(_runtimeCulture.Name)) {
            _displayedCulture = string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_HeadlessModeAppNodeProjectCulture, _runtimeCulture);
          }
        }
      }
      catch {
        _displayedCulture = string.Empty;
      }
      RaiseUpdateEvent(new TaskEventArgs.TaskUpdateEventArgs(this,
          string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_Executing, nodeHandler.DisplayName) + _displayedCulture,
          true));
      if (nodeHandler is AppNodeHandler appHandler) {
        bool _executeApp = true;
        // A skipped app still has its children visited, because control falls through to the child
        // loop.
        if (SkipExecutedApps && (appHandler.App != null)
            && (appHandler.App.ExecutionStatus == BaseApp.Status.Executed)
            && appHandler.App.HasTableResults) {
          _executeApp = false;
        }
        if (_executeApp) {
          CultureInfo? _appCulture = appHandler.GetCultureInfoForRuntime();
          try {
            // Set project patterns, if there are any.
            RaiseGenericUpdatePatternSetEvent(appHandler, isBranchExec: true);
            // Set app's culture.
            if (_appCulture != null) {
              CultureInfo.DefaultThreadCurrentCulture = _appCulture;
              Thread.CurrentThread.CurrentCulture = _appCulture;
            }
            ExecutionHeartbeat.StepStarted(appHandler.LocalID);
            try {
              appHandler.Execute(this);
            }
            finally {
              ExecutionHeartbeat.StepEnded();
            }
          }
          catch (ValidationException exc) when (exc.Code == ValidationStatus.ValidationCode.ReferencedObjectMissing) {
            // Restore last valid culture info
            if ((_appCulture != null) && (adjustedCulture != null)) {
              CultureInfo.DefaultThreadCurrentCulture = adjustedCulture;
              Thread.CurrentThread.CurrentCulture = adjustedCulture;
            }
            appHandler.App.ExecutionStatus = BaseApp.Status.Failed;
            appHandler.App.CreateResult(Application.LanguageHandler.AllText.Labels.T_Error, new ExceptionDataObject(exc), null);
            appHandler.UpdateProperty("StatusImage");
            return;
          }
          // Restore last valid culture info
          if ((_appCulture != null) && (adjustedCulture != null)) {
            CultureInfo.DefaultThreadCurrentCulture = adjustedCulture;
            Thread.CurrentThread.CurrentCulture = adjustedCulture;
          }
          // A non-frozen app still NotExecuted after Execute becomes Aborted or Executed depending
          // on the token. Any other status stops the descent below it. Frozen apps skip this
          // check.
          if (!appHandler.App.IsFrozen) {
            if (appHandler.App.ExecutionStatus == BaseApp.Status.NotExecuted) {
              appHandler.App.ExecutionStatus = token.IsCancellationRequested ? BaseApp.Status.Aborted : BaseApp.Status.Executed;
            }
            else {
              return;
            }
          }
          if (nodeHandler is SwitchNodeHandler switchHandler) {
            // A false switch skips its own children; DoAction raises Finished once the whole branch
            // is done.
            if (!switchHandler.Evaluate(this)) {
              return;
            }
          }
          if (token.IsCancellationRequested) {
            RaiseCanceledEvent(new TaskEventArgs.TaskCanceledEventArgs(this));
            return;
          }
        }
      }
      foreach (BaseNodeHandler child in nodeHandler.Children) {
        if (token.IsCancellationRequested) {
          RaiseCanceledEvent(new TaskEventArgs.TaskCanceledEventArgs(this));
          return;
        }
        if (child is ExecutableNodeHandler exnode) {
          // NodeHandler follows the recursion, so NodeHandler.Project and CancelTask refer to the
          // node being run. It is left on the last visited node.
          NodeHandler = exnode;
          ExecuteBranch(exnode, token);
        }
      }
    }
  }
}
