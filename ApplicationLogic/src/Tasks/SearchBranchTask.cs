/*
 * Walks a tree branch depth-first from NodeHandler and searches the code of each app node, with
 * either a regex or a plain pattern and case flag. Non-app executable nodes pass straight through
 * to their children. Each app with matches adds an AppSearchResult carrying its tree path to
 * SearchResultDict. SearchMatchCount and GetSearchResultList read that map after the run. DoAction
 * wraps the recursive SearchBranch and raises Finished or Failed.
 */
using System.Text.RegularExpressions;
using ApplicationLogic.Apps;
using ApplicationLogic.Tree;

namespace ApplicationLogic.Tasks
{
  public class SearchBranchTask : ExecuteAppTask
  {
    private Dictionary<string, Tuple<string, int>> imageKeyAndSizeDict = new();
    private bool _isCaseSensitive;
    private string _pattern = string.Empty;
    private Regex? _rx;

    /// <summary>
    /// Sums the match counts of every stored result, the same way as in SearchAppStoreTask.
    /// </summary>
    public int SearchMatchCount {
      get {
        if (SearchResultDict.Count > 0) {
          int _result= 0;
          foreach (var item0 in SearchResultDict.Values) {
            foreach (var item in item0) {
              _result += item.SearchResultMatchCount;
            }
          }
          return _result;
        }
        return 0;
      }
    }

    /// <summary>
    /// Same text layout as in SearchAppStoreTask: one CRLF-joined block per GlobalID, with results
    /// separated by a blank line except after the last.
    /// </summary>
    public List<string> GetSearchResultList() 
    {
      List<string> result = new();
      if (SearchResultDict.Count > 0) {
        foreach (var appGlobalID in SearchResultDict.Keys) {
          if (SearchResultDict[appGlobalID] != null && (SearchResultDict[appGlobalID].Count > 0)) {
            List<string> _currSearchResult = new();
            _currSearchResult.Add($"App GlobalID: {appGlobalID}");
            _currSearchResult.Add("");
            int Iter = 1;
            int counterSteps = SearchResultDict[appGlobalID].Count;
            foreach (var pathAndAppStepSearchResult in SearchResultDict[appGlobalID]) {
              _currSearchResult.Add($"AppNode: [{pathAndAppStepSearchResult.DisplayName}] Version {pathAndAppStepSearchResult.VersionString}");
              foreach (var appproperty in pathAndAppStepSearchResult.SearchResultMatches.Keys) {
                _currSearchResult.Add($"  {appproperty}:");
                foreach (var lineInCode in pathAndAppStepSearchResult.SearchResultMatches[appproperty].Keys) {
                  _currSearchResult.Add($"    {lineInCode}: {pathAndAppStepSearchResult.SearchResultMatches[appproperty][lineInCode]}");
                }
              }
              if (Iter < counterSteps) {
                _currSearchResult.Add("");
              }
              Iter++;
            }
            result.Add(string.Join("\r\n", _currSearchResult));
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Keyed by App.GlobalID, so the same app placed in several nodes adds several results, each
    /// with its own tree path, to one list.
    /// </summary>
    public SortedDictionary<string, List<AppSearchResult>> SearchResultDict { get; set; } = [];

    private DateTime _start = DateTime.Now;


    /// <summary>
    /// The two tuples are stored under "method" and "folder", the keys AppSearchResult looks up
    /// through each root or group node's ImageKey.
    /// </summary>
    public SearchBranchTask(
        ExecutableNodeHandler nodeHandler,
        Tuple<string, int> imageKeyAndSizeTool,
        Tuple<string, int> imageKeyAndSizeRootFolder,
        Regex regex) : base(nodeHandler)
    {
      imageKeyAndSizeDict.TryAdd("method", imageKeyAndSizeTool);
      imageKeyAndSizeDict.TryAdd("folder", imageKeyAndSizeRootFolder);
      _rx = regex;
    }

    public SearchBranchTask(
        ExecutableNodeHandler nodeHandler,
        Tuple<string, int> imageKeyAndSizeTool,
        Tuple<string, int> imageKeyAndSizeRootFolder,
        string pattern,
        bool applyCaseSensitivity) : base(nodeHandler)
    {
      imageKeyAndSizeDict.TryAdd("method", imageKeyAndSizeTool);
      imageKeyAndSizeDict.TryAdd("folder", imageKeyAndSizeRootFolder);
      _pattern = pattern;
      _isCaseSensitive = applyCaseSensitivity;
    }

    /// <summary>
    /// Cancels the token and any running database operation; SearchBranch notices the token after
    /// the current app and between children.
    /// </summary>
    public override void CancelTask()
    {
      NordaRa.Logging.TraceEnterMethods();
      CancellationTokenSource.Cancel();
      NodeHandler.Project.Database.CancelOperation();
      NordaRa.Logging.TraceLeaveMethods();
    }

    /// <summary>
    /// Finished follows even a cancelled walk, because SearchBranch returns normally after raising
    /// Canceled. Only an exception outside the per-app catch leads to Failed instead.
    /// </summary>
    protected override void DoAction(CancellationToken token)
    {
      try {
        NordaRa.Logging.TraceEnterMethods();
        SearchBranch(NodeHandler, token);
        RaiseFinishedEvent(new TaskEventArgs.TaskFinishedEventArgs(this));
        NordaRa.Logging.TraceLeaveMethods();
      }
      catch (Exception exc) {
        RaiseFailedEvent(new TaskEventArgs.TaskFailedEventArgs(this, exc));
      }
    }

    private void SearchBranch(ExecutableNodeHandler nodeHandler, CancellationToken token)
    {
      RaiseUpdateEvent(new TaskEventArgs.TaskUpdateEventArgs(this, string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_Testing, nodeHandler.DisplayName), true));
      if (nodeHandler is AppNodeHandler appHandler) {
        // A failing search in one app is swallowed so the walk goes on; nodes without matches add
        // nothing.
        try {
          SortedDictionary<string, SortedDictionary<int, string>> searchResults = new();
          if (_rx != null) {
            searchResults = appHandler.SearchCode(this, _rx);
          }
          else {
            searchResults = appHandler.SearchCode(this, _pattern, _isCaseSensitive);
          }
          if (searchResults.Count > 0) {
            var appSearchResult = new AppSearchResult(appHandler, imageKeyAndSizeDict, searchResults);
            if(!SearchResultDict.ContainsKey(appHandler.App.GlobalID)) {
              SearchResultDict.Add(appHandler.App.GlobalID, new List<AppSearchResult>());
            }
            SearchResultDict[appHandler.App.GlobalID].Add(appSearchResult);
          }
        }
        catch (Exception) {
        }
        // Progress carries the running match total as both processed and written, with a total of
        // 0. After a first app with 4 matches it reports (4, 4, 0).
        int i = SearchMatchCount;
        RaiseProgressEvent(i, i, 0, _start);
        if (token.IsCancellationRequested) {
          RaiseCanceledEvent(new TaskEventArgs.TaskCanceledEventArgs(this));
          return;
        }
      }
      foreach (BaseNodeHandler child in nodeHandler.Children) {
        if (token.IsCancellationRequested) {
          RaiseCanceledEvent(new TaskEventArgs.TaskCanceledEventArgs(this));
          return;
        }
        if (child is ExecutableNodeHandler exnode) {
          // NodeHandler follows the recursion, so CancelTask reaches the project of the node being
          // searched.
          NodeHandler = exnode;
          SearchBranch(exnode, token);
        }
      }
    }
  }
}
