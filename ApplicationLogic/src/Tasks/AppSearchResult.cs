/*
 * Packages the code search matches found in one app with its name, version and image. When built
 * from a tree node it also records the chain of nodes from the top of the tree down to that app.
 * SearchBranchTask builds it from an app node, so ResolveTreePath and CreateNewStep fill TreePath.
 * SearchAppStoreTask builds it from a bare app, which leaves TreePath null and AppNameLocal empty.
 * The matches form a two-level sorted map: the tasks' GetSearchResultList prints the outer keys as
 * headings and the inner integer keys as numbered lines.
 */
using System.IO;
using System.Text.Json;
using ApplicationLogic.Apps;
using ApplicationLogic.Tree;

namespace ApplicationLogic.Tasks
{
/// <summary>
/// Holds the code search matches of one app together with its display data and tree path.
/// </summary>
  public class AppSearchResult
  {
    public string AppNameGlobal { get; set; } = string.Empty;

    public string AppNameLocal { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string VersionString { get; set; } = string.Empty;

    public byte[] ImageRawdata { get; set; }

    public List<object[]> TreePath { get; set; }
    
    /// <summary>
    /// Never null after either constructor: null or empty input keeps a fresh empty map instead.
    /// </summary>
    public SortedDictionary<string, SortedDictionary<int, string>> SearchResultMatches { get;private set; }

    /// <summary>
    /// Sums the entry counts of every inner map, so outer keys holding 3 and 2 entries give 5.
    /// </summary>
    public int SearchResultMatchCount {
      get {
        int _result = 0;
        if (SearchResultMatches != null && SearchResultMatches.Count > 0) {
          foreach (var item0 in SearchResultMatches.Values) {

              _result += item0.Count;
          }
        }
        return _result;
      }
    }

    public AppSearchResult(
        AppNodeHandler appHandler,
        Dictionary<string, Tuple<string, int>> imageKeyAndSizeDict,
        SortedDictionary<string, SortedDictionary<int, string>> matches)
    {
      AppNameGlobal = appHandler.App.GlobalID;
      AppNameLocal = appHandler.LocalID;
      DisplayName = appHandler.DisplayName;
      VersionString = appHandler.App.VersionString;
      using var __image = new MemoryStream();
      ImageRawdata = appHandler.DisplayImageBytes;
      TreePath = ResolveTreePath(appHandler, imageKeyAndSizeDict);
      SearchResultMatches = new();
      if (matches != null && matches.Count > 0) {
        SearchResultMatches = matches;
      }
    }
    
    public AppSearchResult(
        BaseApp app,
        Dictionary<string, Tuple<string, int>> imageKeyAndSizeDict,
        SortedDictionary<string, SortedDictionary<int, string>> matches)
    {
      AppNameGlobal = app.GlobalID;
      DisplayName = app.Name;
      VersionString = app.VersionString;
      using var __image = new MemoryStream();
      ImageRawdata = app.EncodedSmallImage;
      SearchResultMatches = new();
      if (matches != null && matches.Count > 0) {
        SearchResultMatches = matches;
      }
    }

    /// <summary>
    /// Builds one path element. Slot 0 holds the trimmed display name, or "???" when the name is
    /// blank. Slot 1 holds the app's image bytes, or for root and group nodes the tuple looked up
    /// by their ImageKey. That lookup throws KeyNotFoundException for an absent key, and the tasks
    /// add only "method" and "folder". Other node types leave slot 1 null.
    /// </summary>
    private object[] CreateNewStep(ExecutableNodeHandler thisNodeHandler,
        Dictionary<string, Tuple<string, int>> imageKeyAndSizeDict)
    {
      var result = new object[2];
      if (!string.IsNullOrWhiteSpace(thisNodeHandler.DisplayName)) {
        result[0] = $"{thisNodeHandler.DisplayName.Trim()}";
      }
      else {
        result[0] = "???";
      }
      using var _image = new MemoryStream();
      if (thisNodeHandler is AppNodeHandler _appHandler) {
        result[1] = _appHandler.DisplayImageBytes;
      }
      else if (thisNodeHandler is RootNodeHandler _rootHandler) {
        result[1] = imageKeyAndSizeDict[_rootHandler.ImageKey];
      }
      else if (thisNodeHandler is GroupNodeHandler _groupHandler) {
        result[1] = imageKeyAndSizeDict[_groupHandler.ImageKey];
      }
      return result;
    }

    /// <summary>
    /// Starts at the app node and climbs ParentHandler while the parent is an
    /// ExecutableNodeHandler, then reverses the list. Root &gt; Group &gt; App therefore yields
    /// [Root, Group, App].
    /// </summary>
    private List<object[]> ResolveTreePath(
        AppNodeHandler appHandler,
        Dictionary<string, Tuple<string, int>> imageKeyAndSizeDict)
    {
      List<object[]> _treePath = new();
      _treePath.Add(CreateNewStep(appHandler, imageKeyAndSizeDict));
      ExecutableNodeHandler thisNodeHandler = appHandler;
      while (true) {
        if ((thisNodeHandler.ParentHandler == null)
            || (thisNodeHandler.ParentHandler is not ExecutableNodeHandler)) {
          break;
        }
        var nextNodeHandler = (ExecutableNodeHandler)thisNodeHandler.ParentHandler;
        _treePath.Add(CreateNewStep(nextNodeHandler, imageKeyAndSizeDict));
        thisNodeHandler = nextNodeHandler;
      }
      if (_treePath.Count > 0) {
        _treePath.Reverse();
      }
      return _treePath;
    }
  }
}
