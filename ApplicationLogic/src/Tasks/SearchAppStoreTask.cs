/*
 * Searches the code of a flat list of apps, using either a regex or a plain pattern with a case
 * flag. Each app with matches adds an AppSearchResult to SearchResultDict under its GlobalID.
 * SearchMatchCount and GetSearchResultList read that map after the run. The constructors drop
 * unusable apps, and DoAction reports progress and checks for cancellation after each app.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using ApplicationLogic.Apps;
namespace ApplicationLogic.Tasks
{
  public class SearchAppStoreTask : BaseCancelableTask
  {
    private List<BaseApp> _searchApps = new();
    private Dictionary<string, Tuple<string, int>> imageKeyAndSizeDict = new();
    private bool _isCaseSensitive;
    private string _pattern = string.Empty;
    /// <summary>
    /// When non-null, the regex overload of PerformCodeSearch is used; otherwise _pattern with
    /// _isCaseSensitive.
    /// </summary>
    private Regex? _rx;
    private Project _prj;

    /// <summary>
    /// Totals SearchResultMatchCount over every stored result. An app with results of 3 and 1
    /// matches plus another app with 2 gives 6.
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
    /// Produces one block per GlobalID with a non-empty list, with lines joined by CRLF. Each block
    /// is a GlobalID header and a blank line, then for each result an "AppNode: [name] Version v"
    /// line. Under it come the outer keys indented two spaces and each inner key with its text
    /// indented four. A blank line separates results but does not follow the last one.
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

    public SortedDictionary<string, List<AppSearchResult>> SearchResultDict { get; set; } = [];

    /// <summary>
    /// Set at construction, so the elapsed time passed with progress also counts any wait before
    /// DoAction starts.
    /// </summary>
    private DateTime _start = DateTime.Now;


    public SearchAppStoreTask(
        Project useProject,
        ObservableCollection<BaseApp> allApps,
        Tuple<string, int> iconRoot, Tuple<string, int> iconGroup, Regex rxSearch)
    {
      _prj = useProject;
      // With a null or empty list nothing is set and DoAction raises Finished right away.
      if (allApps != null && (allApps.Count > 0)) {
        // Null apps and apps with a blank GlobalID are dropped, since results are keyed by
        // GlobalID.
        foreach (var app in allApps) {
          if (app != null && !string.IsNullOrWhiteSpace(app.GlobalID)) {
            _searchApps.Add(app);
          }
        }
        imageKeyAndSizeDict.TryAdd("method", iconRoot);
        imageKeyAndSizeDict.TryAdd("folder", iconGroup);
        _rx = rxSearch;
      }
    }

    public SearchAppStoreTask(
        Project useProject,
        ObservableCollection<BaseApp> allApps,
        Tuple<string, int> iconRoot, Tuple<string, int> iconGroup, string pattern, bool isCaseSensitive)
    {
      _prj = useProject;
      // Same filtering as the regex constructor. A null or empty list leaves the pattern and case
      // flag at their defaults.
      if (allApps != null && (allApps.Count > 0)) {
        foreach (var app in allApps) {
          if (app != null && !string.IsNullOrWhiteSpace(app.GlobalID)) {
            _searchApps.Add(app);
          }
        }
        imageKeyAndSizeDict.TryAdd("method", iconRoot);
        imageKeyAndSizeDict.TryAdd("folder", iconGroup);
        _pattern = pattern;
        _isCaseSensitive = isCaseSensitive;
      }
    }

    /// <summary>
    /// Raises Canceled here directly and cancels no database operation. The running loop stops only
    /// after the app it is currently searching.
    /// </summary>
    public override void CancelTask()
    {
      NordaRa.Logging.TraceEnterMethods();
      CancellationTokenSource.Cancel();
      RaiseCanceledEvent(new TaskEventArgs.TaskCanceledEventArgs(this));
      NordaRa.Logging.TraceLeaveMethods();
    }

    protected override void DoAction(CancellationToken token)
    {
      if (_searchApps.Count == 0) {
        RaiseFinishedEvent(new TaskEventArgs.TaskFinishedEventArgs(this));
        return;
      }
      int counterApps = 0;
      foreach (var app in _searchApps) {
        RaiseUpdateEvent(new TaskEventArgs.TaskUpdateEventArgs(this, string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_Testing, app.Name), true));
        // A failure in one app's search is swallowed so the remaining apps are still searched;
        // only non-empty results are stored.
        try {
          SortedDictionary<string, SortedDictionary<int, string>> searchResults = new();
          if (_rx != null) {
            searchResults = app.PerformCodeSearch(_prj, null, this, _rx);
          }
          else {
            searchResults = app.PerformCodeSearch(_prj, null, this, _pattern, _isCaseSensitive);
          }
          if (searchResults.Count > 0) {
            var appSearchResult = new AppSearchResult(app, imageKeyAndSizeDict, searchResults);
            if (!SearchResultDict.ContainsKey(app.GlobalID)) {
              SearchResultDict.Add(app.GlobalID, new List<AppSearchResult>());
            }
            SearchResultDict[app.GlobalID].Add(appSearchResult);
          }
        }
        catch {
        }
        // Reports counterApps before it is incremented, so 3 apps report processed counts 0, 1 and
        // 2 against a total of 3.
        RaiseProgressEvent(counterApps, counterApps, _searchApps.Count, _start);
        // A cancelled run returns without raising Finished.
        if (token.IsCancellationRequested) {
          RaiseCanceledEvent(new TaskEventArgs.TaskCanceledEventArgs(this));
          return;
        }
        counterApps++;
      }
      RaiseFinishedEvent(new TaskEventArgs.TaskFinishedEventArgs(this));
    }
  }
}
