/*
 * Runs a switch app as a tree node: Evaluate resets the node, lets the app decide a boolean from
 * this node and the task, marks the app executed, and then refreshes.
 */
namespace ApplicationLogic.Tree;

[System.Serializable]
public sealed class SwitchNodeHandler : AppNodeHandler
{
    internal SwitchNodeHandler() : base() {
    }

    public SwitchNodeHandler(ApplicationLogic.Apps.BaseApp app, Project project) : base(app, project) {
    }

    public bool Evaluate(ApplicationLogic.Tasks.BaseCancelableTask task) {
        ClearResults();
        ClearProperties();
        // Any app that isn't a SwitchApp returns false after the reset, and its status is left
        // unchanged.
        if (App is ApplicationLogic.Apps.SwitchApp a) {
            bool r = a.Evaluate(this, task);
            App.ExecutionStatus = ApplicationLogic.Apps.BaseApp.Status.Executed;
            UpdateAll();
            return r;
        }
        return false;
    }
}
